using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Mantis
{
	/// <summary>
	/// Query page to reach from an item view.  This page simply redirects to the 
	/// appropriate ListItems[AllProjects] page, having rebuilt the filter with the appropriate
	/// changes.
	/// </summary>
	public partial class NarrowQuery : System.Web.UI.Page
	{
        /// <summary>
        /// Every narrowing field replaces the filter's list for that field with the one chosen
        /// value, while tags are added to the #all# list. Fields absent from the query string keep
        /// whatever the saved filter had.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            // First, rebuild the query filter
            MantisLib.MantisItemQueryFilter query = GetQueryFromGuid();

            // Response.Redirect(string) ends the response with a ThreadAbortException, so the null
            // query is never dereferenced below.
            if (query == null)     // Try to recover
            {
                Response.Redirect("Default.aspx");
            }

            // Make a copy so that the server can throw out the original
            MantisLib.MantisItemQueryFilter newQuery = query.ShallowCopy();

            // Apply all the expected filters
            if (Request.QueryString["assignee"] != null)
            {
                int intValue;
                string strValue;
                // The test reads QueryString but the value comes from Request.Params, which also
                // searches form, cookie and server variables; QueryString wins there, so both
                // normally give the same text.
                ParseField(Request.Params["assignee"], out intValue, out strValue);

                // The numeric IDs and display strings are kept as parallel single-element arrays.
                newQuery.Assignees = new int[] { intValue };
                newQuery.AssigneeStrings = new string[] { strValue };
            }

            if (Request.QueryString["category"] != null)
            {
                int intValue;
                string strValue;
                ParseField(Request.Params["category"], out intValue, out strValue);

                newQuery.Categories = new int[] { intValue };
                newQuery.CategoryStrings = new string[] { strValue };
            }

            if (Request.QueryString["milestone"] != null)
            {
                int intValue;
                string strValue;
                ParseField(Request.Params["milestone"], out intValue, out strValue);

                newQuery.Milestones = new int[] { intValue };
                newQuery.MilestoneStrings = new string[] { strValue };
            }

            if (Request.QueryString["platform"] != null)
            {
                int intValue;
                string strValue;
                ParseField(Request.Params["platform"], out intValue, out strValue);

                newQuery.Platforms = new int[] { intValue };
                newQuery.PlatformStrings = new string[] { strValue };
            }

            if (Request.QueryString["priority"] != null)
            {
                int intValue;
                string strValue;
                ParseField(Request.Params["priority"], out intValue, out strValue);

                newQuery.Priorities = new int[] { intValue };
                newQuery.PriorityStrings = new string[] { strValue };
            }

            if (Request.QueryString["project"] != null)
            {
                int intValue;
                string strValue;
                ParseField(Request.Params["project"], out intValue, out strValue);

                newQuery.Projects = new int[] { intValue };
                newQuery.ProjectStrings = new string[] { strValue };
            }

            if (Request.QueryString["reporter"] != null)
            {
                int intValue;
                string strValue;
                ParseField(Request.Params["reporter"], out intValue, out strValue);

                newQuery.Reporters = new int[] { intValue };
                newQuery.ReporterStrings = new string[] { strValue };
            }
            
            if (Request.QueryString["resolver"] != null)
            {
                int intValue;
                string strValue;
                ParseField(Request.Params["resolver"], out intValue, out strValue);

                newQuery.Resolvers = new int[] { intValue };
                newQuery.ResolverStrings = new string[] { strValue };
            }

            if (Request.QueryString["status"] != null)
            {
                int intValue;
                string strValue;
                ParseField(Request.Params["status"], out intValue, out strValue);

                newQuery.Statuses = new int[] { intValue };
                newQuery.StatusStrings = new string[] { strValue };
            }
            
            // Adding to #all# narrows the search, while a matching #any# entry would be redundant
            // with it.
            if (Request.QueryString["tag"] != null)     // This one's tricky... we need to ADD a tag
            {
                string strTag = Request.QueryString["tag"];

                // Is it a new #all# tag?
                if (newQuery.AllTags == null)
                {
                    newQuery.AllTags = new string[] { strTag };
                }
                else
                {
                    // Is the tag there already?
                    bool foundTag = false;

                    foreach (string tag in newQuery.AllTags)
                    {
                        if (tag == strTag)
                        {
                            foundTag = true;
                            break;
                        }
                    }

                    // Duplicates are skipped, so passing the same tag twice leaves AllTags
                    // unchanged.
                    if (!foundTag)     // Add it if not there
                    {
                        // The array is grown by one and the new tag goes last, e.g. {"ui","db"}
                        // plus "net" gives {"ui","db","net"}.
                        string[] allTagsPlus = new string[newQuery.AllTags.Length + 1];

                        newQuery.AllTags.CopyTo(allTagsPlus, 0);
                        allTagsPlus[allTagsPlus.Length - 1] = strTag;
                        newQuery.AllTags = allTagsPlus;
                    }
                }

                // If it's in the #any# list, remove it
                if (newQuery.AnyTags != null)
                {
                    // Is the tag there already?
                    bool foundTag = false;

                    foreach (string tag in newQuery.AnyTags)
                    {
                        if (tag == strTag)
                        {
                            foundTag = true;
                            break;
                        }
                    }

                    if (foundTag)
                    {
                        // The whole #any# list is dropped, not only the matching tag; other #any#
                        // tags are lost too.
                        newQuery.AnyTags = null;
                    }
                }
            }

            if (Request.QueryString["type"] != null)
            {
                int intValue;
                string strValue;
                ParseField(Request.Params["type"], out intValue, out strValue);

                newQuery.Types = new int[] { intValue };
                newQuery.TypeStrings = new string[] { strValue };
            }

            // Finally, save the new guid
            string strNewGuid = System.Guid.NewGuid().ToString();
            // The filter lives in session state under a fresh GUID, and the list page finds it
            // through the qg parameter.
            Session[strNewGuid] = newQuery;

            // Now redirect to ListItems.
            string url;
            // A project id keeps the user on that project's list; without one the all-projects
            // list is used.
            if (!string.IsNullOrEmpty(Request.QueryString["pid"]))
            {
                url = "ListItems.aspx?pid=" + Request.QueryString["pid"] + "&";
            }
            else
            {
                url = "ListItemsAllProjects.aspx?";
            }

            url += "qg=" + strNewGuid;
            // Passing true ends the response here, so nothing after this line runs.
            Response.Redirect(url, true);
        }

        /// <summary>
        /// Parse a field into an ID and a value
        /// </summary>
        static void ParseField(string param, out int id, out string name)
        {
            // The value must look like "<id> <name>", e.g. "12 John Smith" gives id 12 and name
            // "John Smith"; limiting the split to 2 keeps spaces inside the name. A value without
            // a space makes parts[1] throw, and a non-numeric id makes int.Parse throw.
            string[] parts = param.Split(new char[] { ' ' }, 2);
            id = int.Parse(parts[0]);
            name = parts[1];
        }

        /// <summary>
        /// Retrieve the query from the guid passed in the QueryString
        /// </summary>
        /// <returns>Retrieved query or null if error</returns>
        private MantisLib.MantisItemQueryFilter GetQueryFromGuid()
        {
            string guid = Request.QueryString["qg"];

            if (guid == null)
            {
                return null;
            }

            // These four names (and their "All" forms of the all-projects lists, where the project
            // is 0) are built-in queries rebuilt for the current project; any other
            // value is looked up as a session key. A CurrentUserId argument limits the query to
            // the signed-in user, and 0 leaves it unrestricted.
            switch (guid)
            {
                case "OpenItemsAll":
                case "OpenItems":
                    return MantisServiceLib.Helpers.OpenItemsQuery(Pid, 0);

                case "MyOpenItemsAll":
                case "MyOpenItems":
                    return MantisServiceLib.Helpers.OpenItemsQuery(Pid, MantisServiceLib.Helpers.CurrentUserId);

                case "UnresolvedItemsAll":
                case "UnresolvedItems":
                    return MantisServiceLib.Helpers.UnresolvedItemsQuery(Pid, 0);

                case "MyUnresolvedItemsAll":
                case "MyUnresolvedItems":
                    return MantisServiceLib.Helpers.UnresolvedItemsQuery(Pid, MantisServiceLib.Helpers.CurrentUserId);
            }

            // The as cast gives null both for an expired session entry and for an object of
            // another type.
            return Session[guid] as MantisLib.MantisItemQueryFilter;
        }

        /// <summary>
        /// Current project id
        /// </summary>
        private int Pid
        {
            get
            {
                // Null or blank are OK, they mean allprojects
                if (!string.IsNullOrEmpty(Request.QueryString["pid"]))
                {
                    // A non-numeric pid makes int.Parse throw here.
                    return int.Parse(Request.QueryString["pid"]);
                }

                // 0 stands for all projects.
                return 0;
            }
        }
	}
}
