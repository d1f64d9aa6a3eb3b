/*
 * Streams a one-time, tab-delimited download of saved item search results that an earlier request
 * left in session state. Page_Load uses the query value "ig" as a suffix to read and then remove
 * four session entries: the file name, the chosen column names, an optional title line, and the
 * item collection. If the name and the collection are present, it writes the title, then a header
 * row from GetHeaderForWriteItems, then one row per item from GetDataForWriteItems, each as UTF-8
 * text ending in a newline. Otherwise the response is cleared and carries an error status. Both
 * row builders walk the same fixed column order, so header and data columns line up.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Text;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using MantisLib;
using MantisServiceLib;
using System.Net;

namespace Mantis
{
    public partial class GetSavedResults : System.Web.UI.Page
    {
        #region fields
        /// <summary>
        /// Output format selectors passed to the row builders. Only TAB has a case there; any other
        /// value leaves the builder empty.
        /// </summary>
        private const int TAB = 0x1;
        private const int COMMA = 0x2;
        #endregion fields
        #region event handlers
        protected void Page_Load(object sender, EventArgs e)
        {
            // Reused for each of the four session keys. Each key is removed right after it is
            // read, so a saved result can be downloaded only once: a repeat request finds nothing
            // and gets 400.
            String strKeyToRetrieveLast = null;
            //Default to error
            HttpStatusCode ret = System.Net.HttpStatusCode.BadRequest;

            //step 1 - check to see if there is a qid present
            String strKey = Request.QueryString["ig"];

            //step 2 - build the session key for this query
            strKeyToRetrieveLast = string.Format("qname_{0}", strKey);

            // Stays null when the entry is missing or is not a string, because the cast failure is
            // swallowed. A null or empty name later leads to the 400 response.
            String strName = null;
            try
            {
                //step 3 - retrieve the list from the session variables
                strName = (String)Session[ strKeyToRetrieveLast ];
            }
            catch
            {
                //do nothing, we have a problem somewhere
            }
            // Removal runs even when the read failed, so a bad entry is not left in the session
            // for the next request.
            try
            {
                //remove the item from the session
                Session.Remove(strKeyToRetrieveLast);
            }
            catch
            {
                //do nothing, we have a problem somewhere
            }

            // Column names from the session, compared ignoring case in the current culture, so
            // "id" and "ID" both match the fixed names the builders look up. Only the keys matter
            // here; the bool values are never read.
            Dictionary<string, bool> hashtable = new Dictionary<string,bool>( StringComparer.CurrentCultureIgnoreCase );

            //step 2 - build the session key for this query
            strKeyToRetrieveLast = string.Format("cols_{0}", strKey);
            try
            {
                //step 3 - retrieve the list from the session variables
                List<string> cols = (List<string>)Session[strKeyToRetrieveLast];
                // A missing list leaves the dictionary empty, which selects all columns below.
                // Null names are skipped because a Dictionary key cannot be null.
                if (cols != null)
                {
                    foreach (String colname in cols)
                    {
                        if ( colname != null )
                        {
                            // Assigning through the indexer instead of Add lets duplicate names,
                            // including ones that differ only by case, collapse into one entry
                            // without an exception.
                            hashtable[colname] = true;
                        }
                    }
                }
            }
            catch
            {
                //do nothing, we have a problem somewhere
            }
            try
            {
                //remove the item from the session
                Session.Remove(strKeyToRetrieveLast);
            }
            catch
            {
                //do nothing, we have a problem somewhere
            }
            // An empty selection means every column. The dictionary is replaced, so its key
            // comparer is whatever GetAllSortColumns builds.
            if( hashtable.Count == 0)
            {
                //get all columns
                hashtable = ItemSortType.GetAllSortColumns();
            }
            //make sure ID is in the list of columns
            hashtable["ID"] = true;

            //step 2 - build the session key for this query
            strKeyToRetrieveLast = string.Format("title_{0}", strKey);

            // Optional. When it is null or empty, no title line is written and the file starts
            // with the header row.
            String strTitle = null;
            try
            {
                strTitle = (String)Session[ strKeyToRetrieveLast ];
            }
            catch
            {
                //do nothing, we have a problem somewhere
            }
            try
            {
                Session.Remove( strKeyToRetrieveLast );
            }
            catch
            {
                //do nothing, we have a problem somewhere
            }

            // The items to export. A missing entry, or one of another type, leaves this null and
            // leads to the 400 response.
            MantisItemExpandedColl mantisColl = null;
            try
            {
                //step 2 - build the session key for this query
                strKeyToRetrieveLast = String.Format("item_list_{0}", strKey);
                // step 3 - retrieve the datatable from the session variables
                mantisColl = (MantisItemExpandedColl)Session[strKeyToRetrieveLast];
            }
            catch
            {
                //do nothing, we have a problem somewhere
            }
            // Removes the item_list_ key built in the block above, even if the cast there failed.
            try
            {
                Session.Remove(strKeyToRetrieveLast);
            }
            catch
            {
                //do nothing, we have a problem somewhere
            }
            // Both the file name and the items are required; without either one, ret stays
            // BadRequest.
            if( !String.IsNullOrEmpty( strName) 
                && mantisColl != null )
            {
                byte[] byffer = null;
                try
                {
                    byffer = null;
                    // The status is set before any body bytes are written. If a later exception
                    // occurs, it is replaced by 500 below.
                    ret = System.Net.HttpStatusCode.OK;
                    Response.StatusCode = ( int ) ret;
                    // A generic content type is used, and the session name becomes the file name
                    // in the content-disposition header.
                    Response.ContentType = "application/x-unknown";

                    Response.AddHeader("content-disposition", String.Format("{0}={1}", "filename", strName));

                    if (!String.IsNullOrEmpty(strTitle))
                    {
                        // The title line goes first. It is encoded as UTF-8 with no byte order
                        // mark, since GetBytes emits none.
                        byffer = Encoding.UTF8.GetBytes(String.Format("{0}{1}", strTitle, Environment.NewLine));
                        WriteToResponseAsChunk(Response, byffer, 0x0, byffer.Length);
                    }

                    // One builder is shared by the header and every row. Each builder call clears
                    // it before appending.
                    StringBuilder strB = new StringBuilder();
                    // Header names come from the same column set as the rows, so each column
                    // appears in both or in neither.
                    GetHeaderForWriteItems(TAB, hashtable, ref strB);
                    byffer = Encoding.UTF8.GetBytes(String.Format("{0}{1}", strB.ToString(),
                        Environment.NewLine));

                    //write the header
                    WriteToResponseAsChunk(Response, byffer, 0x0, byffer.Length);

                    // Null entries in the collection are skipped and produce no line.
                    foreach (MantisItemExpanded mi in mantisColl)
                    {
                        if (mi != null)
                        {
                            GetDataForWriteItems(TAB, hashtable, mi, ref strB);
                            byffer = Encoding.UTF8.GetBytes(String.Format("{0}{1}", strB.ToString(),
                                Environment.NewLine));

                            WriteToResponseAsChunk(Response, byffer, 0x0, byffer.Length);
                        }
                    }

                    //always write an end chunk
                    WriteToResponseAsChunk(Response, null, 0, 0);
                }
                catch (Exception err)
                {
                    // Logs the failure and switches the status to 500, so the block below clears
                    // buffered output.
                    Helpers.LogException("GetSavedResults::Page_Load", err, 1);
                    ret = HttpStatusCode.InternalServerError;
                }
            }
            // Reached for 400 (missing data) and 500 (exception). Buffered body output is dropped
            // and the error status is set.
            if( ret != HttpStatusCode.OK)
            {
                Response.Clear();
                Response.StatusCode = (int)ret;
            }
            // Ends the request here, so nothing from the page markup follows the file body.
            Response.End();
        }
        /// <summary>
        /// Writes a piece of the file as it is; the web server in front frames the body. A null
        /// buffer (the end of the file) writes nothing.
        /// </summary>
        void WriteToResponseAsChunk(HttpResponse response, byte []b, int nOffset, int nLen)
        {
            // Writes straight to the output stream using the given offset and length. Every caller
            // passes offset 0 and the buffer's full length.
            if( b != null )
            {
                response.OutputStream.Write( b, nOffset, nLen );
            }
        }
#endregion event handlers
        #region public and general methods
        /// <summary>
        /// Builds the header row into sb for the columns present in hashCols, in a fixed order that
        /// GetDataForWriteItems repeats. A null builder is left alone, and a null column set leaves
        /// the builder cleared.
        /// </summary>
        void GetHeaderForWriteItems(int nType, Dictionary<string, bool> hashCols, ref StringBuilder sb)
        {
            if (sb != null)
            {
                sb.Clear();
                if (hashCols != null)
                {
                    switch (nType)
                    {
                        case TAB://tab delimited
                        {
                            // Each selected name is appended followed by a tab, and the trailing
                            // tab is trimmed at the end. Example: with only ID and Status
                            // selected, sb holds "ID\tStatus\t" and ends as "ID\tStatus".
                            if (hashCols.ContainsKey("ID"))
                            {
                                sb.AppendFormat("{0}\t", "ID");
                            }
                            if (hashCols.ContainsKey("Type"))
                            {
                                sb.AppendFormat("{0}\t", "Type");
                            }
                            if (hashCols.ContainsKey("Platform"))
                            {
                                sb.AppendFormat("{0}\t", "Platform");
                            }
                            if (hashCols.ContainsKey("Description"))
                            {
                                sb.AppendFormat("{0}\t", "Description");
                            }
                            if (hashCols.ContainsKey("Status"))
                            {
                                sb.AppendFormat("{0}\t", "Status");
                            }
                            if (hashCols.ContainsKey("Assignee"))
                            {
                                sb.AppendFormat("{0}\t", "Assignee");
                            }
                            if (hashCols.ContainsKey("Resolver"))
                            {
                                sb.AppendFormat("{0}\t", "Resolver");
                            }
                            if (hashCols.ContainsKey("Project"))
                            {
                                sb.AppendFormat("{0}\t", "Project");
                            }
                            if (hashCols.ContainsKey("Category"))
                            {
                                sb.AppendFormat("{0}\t", "Category");
                            }
                            if (hashCols.ContainsKey("Milestone"))
                            {
                                sb.AppendFormat("{0}\t", "Milestone");
                            }
                            if (hashCols.ContainsKey("Priority"))
                            {
                                sb.AppendFormat("{0}\t", "Priority");
                            }
                            if (hashCols.ContainsKey("Date Created"))
                            {
                                sb.AppendFormat("{0}\t", "Date Created");
                            }
                            if (hashCols.ContainsKey("Date Modified"))
                            {
                                sb.AppendFormat("{0}\t", "Date Modified");
                            }
                            if (hashCols.ContainsKey("Modified By"))
                            {
                                sb.AppendFormat("{0}\t", "Modified By");
                            }
                            if (hashCols.ContainsKey("Reporter"))
                            {
                                sb.AppendFormat("{0}\t", "Reporter");
                            }
                            if (hashCols.ContainsKey("Version"))
                            {
                                sb.AppendFormat("{0}\t", "Version");
                            }
                            if (hashCols.ContainsKey("Custom1"))
                            {
                                // The header uses the label stored in application state under
                                // custom1. If that entry is missing or is not a MantisCustomLabel,
                                // the cast or the Label read throws and the catch keeps "Custom1".
                                // An empty label also falls back to "Custom1".
                                string strLabel = "Custom1";
                                try
                                {
                                    MantisCustomLabel mc2 = (MantisCustomLabel)Application["custom1"];
                                    strLabel = ( !String.IsNullOrEmpty(mc2.Label))?mc2.Label:"Custom1";
                                }
                                catch
                                {
                                }
                                // The label is free text, so tabs and line breaks become spaces;
                                // this keeps the header on one line with the right number of
                                // fields. "\r\n" is replaced before the single characters so it
                                // becomes one space, not two.
                                sb.AppendFormat("{0}\t", strLabel.Replace('\t', ' ').Replace("\r\n", " ").Replace('\r', ' ').Replace('\n', ' '));
                            }
                            if (hashCols.ContainsKey("Custom2"))
                            {
                                // Same fallback as Custom1, using the custom2 application entry.
                                string strLabel = "Custom2";
                                try
                                {
                                    MantisCustomLabel mc2 = (MantisCustomLabel)Application["custom2"];
                                    strLabel = (!String.IsNullOrEmpty(mc2.Label)) ? mc2.Label : "Custom2";
                                }
                                catch
                                {
                                }
                                sb.AppendFormat("{0}\t", strLabel.Replace('\t', ' ').Replace("\r\n", " ").Replace('\r', ' ').Replace('\n', ' '));
                            }
                            if (hashCols.ContainsKey("Last Commented"))
                            {
                                sb.AppendFormat("{0}\t", "Last Commented");
                            }
                            if (hashCols.ContainsKey("Last Commented By"))
                            {
                                sb.AppendFormat("{0}\t", "Last Commented By");
                            }
                            if (hashCols.ContainsKey("Access Type"))
                            {
                                sb.AppendFormat("{0}\t", "Access Type");
                            }
                            if (hashCols.ContainsKey("Tags"))
                            {
                                sb.AppendFormat("{0}\t", "Tags");
                            }
                            if (hashCols.ContainsKey("Details"))
                            {
                                sb.AppendFormat("{0}\t", "Details");
                            }
                            // Drops the last tab. Page_Load always adds ID, so at least one field
                            // ending in a tab is present here; an empty builder would make this
                            // line throw.
                            sb.Length -= 1;
                            break;
                        }
                        // Other formats produce an empty row, since sb was already cleared.
                        default:
                            break;
                    }
                }
            }
        }
        /// <summary>
        /// Builds one item's data row into sb, matching the header's column order and its
        /// tab-then-trim layout.
        /// </summary>
        void GetDataForWriteItems(int nType, Dictionary<string, bool> hashCols, MantisItemExpanded mie, ref StringBuilder sb)
        {
            if (sb != null)
            {
                sb.Clear();
                if (hashCols != null)
                {
                    switch (nType)
                    {
                        case TAB://tab delimited
                        {
                            if (hashCols.ContainsKey("ID"))
                            {
                                // Fields written without Replace, such as the ID and the dates, go
                                // through AppendFormat using the current culture's formatting.
                                sb.AppendFormat("{0}\t", mie.ID);
                            }
                            if (hashCols.ContainsKey("Type"))
                            {
                                sb.AppendFormat("{0}\t", mie.Type);
                            }
                            if (hashCols.ContainsKey("Platform"))
                            {
                                // Single-line fields only have tabs replaced, so an embedded tab
                                // cannot shift later columns. A null field value throws here,
                                // which ends the export with status 500.
                                sb.AppendFormat("{0}\t", mie.Platform.Replace('\t', ' '));
                            }
                            if (hashCols.ContainsKey("Description"))
                            {
                                // Free-text fields also have line breaks flattened, so each item
                                // stays on one line. Example: "a\tb\r\nc" becomes "a b c".
                                sb.AppendFormat("{0}\t", mie.Description.Replace('\t', ' ').Replace("\r\n", " ").Replace('\r', ' ').Replace('\n', ' '));
                            }
                            if (hashCols.ContainsKey("Status"))
                            {
                                sb.AppendFormat("{0}\t", mie.Status.Replace('\t', ' '));
                            }
                            if (hashCols.ContainsKey("Assignee"))
                            {
                                sb.AppendFormat("{0}\t", mie.Assignee.Replace('\t', ' '));
                            }
                            if (hashCols.ContainsKey("Resolver"))
                            {
                                sb.AppendFormat("{0}\t", mie.Resolver.Replace('\t', ' '));
                            }
                            if (hashCols.ContainsKey("Project"))
                            {
                                sb.AppendFormat("{0}\t", mie.Project.Replace('\t', ' '));
                            }
                            if (hashCols.ContainsKey("Category"))
                            {
                                sb.AppendFormat("{0}\t", mie.Category.Replace('\t', ' '));
                            }
                            if (hashCols.ContainsKey("Milestone"))
                            {
                                sb.AppendFormat("{0}\t", mie.Milestone.Replace('\t', ' '));
                            }
                            if (hashCols.ContainsKey("Priority"))
                            {
                                sb.AppendFormat("{0}\t", mie.Priority.Replace('\t', ' '));
                            }
                            if (hashCols.ContainsKey("Date Created"))
                            {
                                sb.AppendFormat("{0}\t", mie.Created);
                            }
                            if (hashCols.ContainsKey("Date Modified"))
                            {
                                sb.AppendFormat("{0}\t", mie.LastModified);
                            }
                            if (hashCols.ContainsKey("Modified By"))
                            {
                                sb.AppendFormat("{0}\t", mie.LastModifiedUser.Replace('\t', ' '));
                            }
                            if (hashCols.ContainsKey("Reporter"))
                            {
                                sb.AppendFormat("{0}\t", mie.Reporter.Replace('\t', ' '));
                            }
                            if (hashCols.ContainsKey("Version"))
                            {
                                sb.AppendFormat("{0}\t", mie.Version.Replace('\t', ' '));
                            }
                            if (hashCols.ContainsKey("Custom1"))
                            {
                                sb.AppendFormat("{0}\t", mie.Custom1.Replace('\t', ' ').Replace("\r\n", " ").Replace('\r', ' ').Replace('\n', ' '));
                            }
                            if (hashCols.ContainsKey("Custom2"))
                            {
                                sb.AppendFormat("{0}\t", mie.Custom2.Replace('\t', ' ').Replace("\r\n", " ").Replace('\r', ' ').Replace('\n', ' '));
                            }
                            if (hashCols.ContainsKey("Last Commented"))
                            {
                                sb.AppendFormat("{0}\t", mie.LastCommented);
                            }
                            if (hashCols.ContainsKey("Last Commented By"))
                            {
                                sb.AppendFormat("{0}\t", mie.LastCommentedUser.Replace('\t', ' '));
                            }
                            if (hashCols.ContainsKey("Access Type"))
                            {
                                // The access type is converted to text first, so the same tab
                                // replacement applies.
                                sb.AppendFormat("{0}\t", mie.ItemAccessType.ToString().Replace('\t', ' '));
                            }
                            if (hashCols.ContainsKey("Tags"))
                            {
                                sb.AppendFormat("{0}\t", mie.Tags.Replace('\t', ' ').Replace("\r\n", " ").Replace('\r', ' ').Replace('\n', ' '));
                            }
                            if (hashCols.ContainsKey("Details"))
                            {
                                sb.AppendFormat("{0}\t", mie.Details.Replace('\t', ' ').Replace("\r\n", " ").Replace('\r', ' ').Replace('\n', ' '));
                            }
                            // Trims the final tab, as in the header. ID is always selected, so the
                            // row is never empty at this point.
                            sb.Length -= 1;
                            break;
                        }
                        default:
                            break;
                    }
                }
            }
        }
#endregion general methods
    }
}
