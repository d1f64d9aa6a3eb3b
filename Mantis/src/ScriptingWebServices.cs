/*
 * Serves two session-aware script web methods to the browser. One returns tag suggestions for an
 * auto-complete box; the other returns an HTML summary of one item. The tag method caches the
 * project's tag cloud in Session under a key built from the project id, so the service is asked
 * again only while that cache entry is empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.Services;
using System.Web.Script.Serialization;
using System.Web.Script;
using System.Web.Script.Services;
using AjaxControlToolkit;
using MantisServiceLib;
using System.ComponentModel;
using MantisLib;
using MantisServiceAPI;

namespace Mantis
{
    [ScriptService]
    [WebService(Namespace = "http://www.dorlaren.com/schemas/vaultproscript")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
   [System.ComponentModel.ToolboxItem(false)] 
    public class ScriptingWebServices : System.Web.Services.WebService
    {
        /// <summary>
        /// Set from Session["pid"] on each tag call. It stays 0 when that entry is missing or not
        /// an int, because the cast throws and the catch ignores the error.
        /// </summary>
        int pid;
        
        [WebMethod(EnableSession=true)]
        public string[] GetAutoCompleteTags(string prefixText, int count, string contextKey)
        {
            try
            {
                pid = (int)Session["pid"];
            }
            catch
            {
            }
            Cloud c = null;

            {
                // Cache key example: project 12 uses "12-alltags".
                c = Session[pid + "-alltags"] as Cloud;
            }

            if (c == null)
            {
                MantisServiceAPI.MantisServiceAPI.GetOpenItemTags(MantisServiceLib.Helpers.GetCurrUIDAndUpdateSession(Session), pid, true, out c);
            }
            if (c != null)
            {

                Session[pid + "-alltags"] = c;
                String[] r = c.GetItemsStartingWith(prefixText, (string[])null);
                
                return r;
            }
            // An empty array, rather than null, is returned when no cloud could be had.
            return new string[] { };
        }

        // used from UpdatePanel on each ListItemControl -- you click on the expand panel on a mantis item
        // (the see "x" and get "+").  See ListItemsControl javascript for more.
        [WebMethod(EnableSession=true)]
        public string GetItemDetails(string contextKey)
        {

            MantisLib.MantisItemFullDetail item = new MantisLib.MantisItemFullDetail();
            List<MantisServiceLib.Helpers.NotationMatches> matches;

            MantisServiceLib.Helpers.ListItemDetails(Session, int.Parse(contextKey), out item);

            string h = item.DetailsHtml;

            // Placeholders: {0} assignee, {1} milestone, {2} parsed details, {3} ID, {4} status,
            // {5} priority, {6} category, {7} HTML-encoded description.
            string output = "<div class=details><h1>Item {3} - {7}</h1><b>Status:  </b>{4}<br><b>Priority:  </b>{5}<br><b>Assignee:  </b>{0}<br><b>Category:  </b>{6}" +
                "<br><b>Milestone:  </b>{1}<br><b>Details:  </b>{2}<br></div>";

            string output2 = string.Format(output, item.AssigneeHtml, item.MilestoneHtml, MantisServiceLib.Helpers.ParseNotation(item.Details, out matches, true, item.Html), item.ID, item.StatusHtml, item.PriorityHtml, item.CategoryHtml, HttpUtility.HtmlEncode(item.Description));

            // Output of 8000 characters or more is cut to its first 8000 characters and followed
            // by a "more..." link to the item's ShowItem page within its project.
            if (output2.Length >= 8000)
            {
                output2 = output2.Substring(0, 8000);
                string itemUrl = MantisServiceLib.Helpers.GenerateProjURL("ShowItem.aspx", item.ProjectID.ToString(), new string[] { "itemid=" + item.ID });

                output2 += string.Format("<a href='{0}'> more... </a>", itemUrl);
            }
            return output2;

        }// end WebMethod GetItemDetails
    } // end class ScriptingWebMethods
}
