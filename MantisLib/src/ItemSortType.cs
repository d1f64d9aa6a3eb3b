/*
 * Display names of the columns item lists can be sorted by, plus a builder for a case-insensitive
 * set of those names. GetAllSortColumns builds a new dictionary on every call, so a caller can
 * change its copy without affecting any other caller. Every key maps to true, so only whether a
 * key is present carries meaning.
 */
using System;
using System.Collections.Generic;

namespace MantisLib
{
  public class ItemSortType
  {
    public const string ITEMID = "ID";
    public const string DESCRIPTION = "Description";
    public const string CREATED = "Date Created";
    public const string MILESTONE = "Milestone";
    public const string PRIORITY = "Priority";
    /// <summary>
    /// TIME_EST is the only constant here not added by GetAllSortColumns, so a lookup of "Time
    /// Estimate" in that dictionary finds nothing, while "Time Estimate Value" and "Time Estimate
    /// Unit" are found.
    /// </summary>
    public const string TIME_EST = "Time Estimate";
    public const string ASSIGNEE = "Assignee";
    public const string RESOLVER = "Resolver";
    public const string REPORTER = "Reporter";
    public const string STATUS = "Status";
    public const string LAST_MODIFIED = "Date Modified";
    public const string LAST_MODIFIED_USER = "Modified By";
    public const string CATEGORY = "Category";
    public const string PROJECT = "Project";
    public const string PLATFORM = "Platform";
    public const string TYPE = "Type";
    public const string DETAILS = "Details";
    /// <summary>
    /// Unlike its neighbours this value is lower-case with an underscore; the case-insensitive
    /// dictionary does not make "date_time" match "Date Created" or any other key.
    /// </summary>
    public const string DATETIME = "date_time";
    public const string LAST_COMMENTED = "Last Commented";
    public const string LAST_COMMENTED_USER = "Last Commented By";
    /// <summary>
    /// These values differ only in case from CustomLabel's "custom1" and "custom2", so a lookup of
    /// those lower-case strings in the dictionary below still finds these keys.
    /// </summary>
    public const string CUSTOM1 = "Custom1";
    public const string CUSTOM2 = "Custom2";
    public const string ACCESSTYPE = "Access Type";
    public const string TAGS = "Tags";
    public const string VERSION= "Version";
    public const string TIMEESTIMATE_VALUE = "Time Estimate Value";
    public const string TIMEESTIMATE_UNIT = "Time Estimate Unit";
    public const string DUE_DATE = "Due Date";

        public static Dictionary<string, bool> GetAllSortColumns ()
                {
          // CurrentCultureIgnoreCase lets "priority" or "PRIORITY" find the "Priority" key; the
          // comparison follows the current thread's culture.
          Dictionary<string,bool> dBoolHash = new Dictionary<string,bool> (StringComparer.CurrentCultureIgnoreCase);
          // Assigning through the indexer instead of calling Add means a repeated key would
          // overwrite its entry instead of throwing.
          dBoolHash[ITEMID] = true;
          dBoolHash[DESCRIPTION] = true;
          dBoolHash[CREATED] = true;
          dBoolHash[MILESTONE] = true;
          dBoolHash[PRIORITY] = true;
          dBoolHash[ASSIGNEE] = true;
          dBoolHash[RESOLVER] = true;
          dBoolHash[REPORTER] = true;
          dBoolHash[STATUS] = true;
          dBoolHash[LAST_MODIFIED] = true;
          dBoolHash[LAST_MODIFIED_USER] = true;
          dBoolHash[CATEGORY] = true;
          dBoolHash[PROJECT] = true;
          dBoolHash[PLATFORM] = true;
          dBoolHash[TYPE] = true;
          dBoolHash[DETAILS] = true;
          dBoolHash[DATETIME] = true;
          dBoolHash[LAST_COMMENTED] = true;
          dBoolHash[LAST_COMMENTED_USER] = true;
          dBoolHash[CUSTOM1] = true;
          dBoolHash[CUSTOM2] = true;
          dBoolHash[ACCESSTYPE] = true;
          dBoolHash[TAGS] = true;
          dBoolHash[VERSION] = true;
          dBoolHash[TIMEESTIMATE_VALUE] = true;
          dBoolHash[TIMEESTIMATE_UNIT] = true;
          dBoolHash[DUE_DATE] = true;

          return dBoolHash;
        }
    }
}
