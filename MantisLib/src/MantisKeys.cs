/*
 * String keys under which values are stored and read back, grouped by comments into view-state,
 * session and query-string keys, plus a few format strings. Writer and reader both refer to the
 * same constant, so changing a value renames the slot for every user of it at once, while any data
 * already saved under the old name is no longer found.
 */
using System;

namespace MantisLib
{
  public sealed class MantisKeys
  {
    // Viewstate Keys
    public const string ALL_USER_LIST = "allusers";
    public const string DIFFID = "diffid";
    public const string IS_ADMIN  = "IsAdmin";
    public const string IS_PROJ_ADMIN  = "IsProjAdmin";
    public const string ITEM_ID = "itemid";
    public const string PROJ_ID = "pid";
    public const string UID = "uid";
    public const string WHEN = "when";

    // Session Keys
    public const string PROJECT_LIST = "Project_List";
    public const string USER_LIST = "User_List";
    public const string PROJID_HASH = "Proj_ID_Hash";
    public const string CURR_PROJECT = "CurrentProject";
    public const string LOGIN = "Login";
    public const string AUTH_TICKET = "SGM_AUTHTICKET";
    public const string ASSIGNED_GROUPS = "AssignedGroups";
    public const string UNASSIGNED_GROUPS = "UnassignedGroups";
    public const string UGROUP_HASH = "ugrouphash";
    public const string AGROUP_HASH = "agrouphash";
    /// <summary>
    /// GROUPID_HASH and GROUPID both hold "gid", so wherever both are used in the same store they
    /// name one slot and overwrite each other.
    /// </summary>
    public const string GROUPID_HASH = "gid";
    public const string CURR_USER = "curUser";
    public const string CURR_GROUP = "curGroup";
    public const string ERROR_MESS = "error";

    public const string GROUP_LIST = "GroupList";
    public const string GROUPID = "gid";

    public const string DELETE_NAME = "dname";

    public const string USERNAME_HASH = "uhash";

    public const string MILESTONE_LIST = "Milestone_List";

    public const string CURR_MILE = "curr_mile";

    public const string CATEGORY_LIST = "catlist";

    public const string PROJECT_CACHE =  "projectsession";

    public const string CAT_ID = "catid";

    public const string STATUSES = "statuses";
    public const string PRIORITIES = "priorities";

    public const string CURR_PRIORITY = "curr_pri";
    public const string CURR_STAT = "curr_stat";
    public const string CURR_TYPE = "curr_type";

    public const string TYPES = "types";
    public const string PLATFORMS = "platforms";
    public const string TIME_ESTS = "time_ests";
    public const string TIME_UNITS = "time_units";
    public const string TIME_LOG_TYPES = "time_log_types";
    public const string CURR_PLATFORM = "curr_plat";
    public const string CURR_TR = "curr_tr";

    public const string ITEM_COLUMNS = "it_columns";
    public const string QUERY_OBJECT = "query_object";
    public const string ITEMS_LIST = "item_list";
    /// <summary>
    /// A format string for String.Format; a list ID of 42 gives the key "item_list_42", which keeps
    /// several lists apart.
    /// </summary>
    public const string ITEM_LIST_GUID_FMT = "item_list_{0}";
    public const string CURR_UID = "curr_uid";
    public const string USER_PREFS = "user_prefs";
    /// <summary>
    /// This has the same text as UserPrefName.START_PAGE, and QUERY_HIDE_INACTIVE below matches
    /// UserPrefName.HIDE_INACTIVE.
    /// </summary>
    public const string STARTPAGE = "start_page";
    public const string DRAGNET_SETTINGS = "dragnet_settings";

    public const string USER_PERMS = "userperms";

    public const string LOGIN_COOKIE = "login_cookie";

    public const string QUERYNODE_COOKIE = "querynode_cookie";
    public const string QUERYNODE_ALL_COOKIE = "querynodeall_cookie";

    /// <summary>
    /// Ends in a slash, so a file name can be appended directly, as in "FEEDS/" + name.
    /// </summary>
    public const string FEED_DIR = "FEEDS/";

    public const string PROJECT = "project";

    public const string QUERY_HIDE_INACTIVE = "queryhideinactive";
    public const string SAVED_QUERIES = "savedqueries";
    public const string QUERY_ID = "qid";
    public const string QUERY_NAME = "qname";
    /// <summary>
    /// Filled by String.Format with a query ID; for example, 7 gives "qname_7".
    /// </summary>
    public const string QUERY_NAME_FMT = "qname_{0}";

    // Query String Keys
    public const string QUERY_ITEM_LIST_GUID = "ig";
    /// <summary>
    /// With String.Format, ID 3 gives "title_3" here and "cols_3" for SAVEDRESULTS_COLS_FMT.
    /// </summary>
    public const string SAVEDRESULTS_TITLE_FMT = "title_{0}";
    public const string SAVEDRESULTS_COLS_FMT = "cols_{0}";
    /// <summary>
    /// The two constants after this key are named as type choices and hold "tab" and "html".
    /// </summary>
    public const string SAVEDRESULTS_TYPE = "type";
    public const string SAVERDESULTS_TYPE_TSV = "tab";
    public const string SAVEDRESULTS_TYPE_HTML = "html";

    MantisKeys() {}
  }
}
