/*
 * Renders a row of clickable headers, each paired with a tag cloud of issue field values, so that
 * clicking a header shows its cloud and hides all the others in the browser. Page_Load attaches to
 * every header an onclick script built by GenerateScriptToShow from the clouds' client ids.
 * Populate must be called by the host with a CloudColl: it first stores the collection's query
 * guid, then fills each cloud from the entry under its field key, passing a callback that turns a
 * cloud item into a NarrowQuery.aspx link. Those links all start from NarrowQueryBaseUrl, which
 * reads the stored guid and the request's pid, so the guid must be stored before any link is
 * built. The category and milestone clouds are filled only when the request has a pid, and the
 * project cloud only when it has none.
 */
using System;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using MantisLib;


namespace Mantis
{
    public partial class Clouds : System.Web.UI.UserControl
    {
        /// <summary>
        /// Query guid copied from the CloudColl in Populate and emitted as the qg parameter of
        /// every narrowing link; it stays null until Populate runs.
        /// </summary>
        private string _queryGuid;
        private string _targetID = String.Empty;

        protected System.Web.UI.WebControls.Panel Panel1;
        protected System.Web.UI.HtmlControls.HtmlGenericControl divTag;
        protected System.Web.UI.HtmlControls.HtmlGenericControl divType;
        protected System.Web.UI.HtmlControls.HtmlGenericControl divStatus;
        protected System.Web.UI.HtmlControls.HtmlGenericControl divPriority;
        protected System.Web.UI.HtmlControls.HtmlGenericControl divAssignee;
        protected System.Web.UI.HtmlControls.HtmlGenericControl divCategory;
        protected System.Web.UI.HtmlControls.HtmlGenericControl divMilestone;
        protected System.Web.UI.HtmlControls.HtmlGenericControl divReporter;
        protected System.Web.UI.HtmlControls.HtmlGenericControl divResolver;
        protected System.Web.UI.HtmlControls.HtmlGenericControl divTimeEstimate;
        protected System.Web.UI.HtmlControls.HtmlGenericControl divProject;
        protected System.Web.UI.HtmlControls.HtmlGenericControl divPlatform;
        protected MantisControlsLib.TagCloudFloaty CloudAssignee;
        protected MantisControlsLib.TagCloudFloaty CloudCategory;
        protected MantisControlsLib.TagCloudFloaty CloudMilestone;
        protected MantisControlsLib.TagCloudFloaty CloudPlatform;
        protected MantisControlsLib.TagCloudFloaty CloudPriority;
        protected MantisControlsLib.TagCloudFloaty CloudProject;
        protected MantisControlsLib.TagCloudFloaty CloudReporter;
        protected MantisControlsLib.TagCloudFloaty CloudResolver;
        protected MantisControlsLib.TagCloudFloaty CloudStatus;
        protected MantisControlsLib.TagCloudFloaty CloudTag;
        protected MantisControlsLib.TagCloudFloaty CloudType;

        public string TargetID
        {
            set { _targetID = value; }
        }

        /// <summary>
        /// Returns the rendered client id of the child whose server id is Panel1; FindControl
        /// returns null when no such child exists, so reading this then throws
        /// NullReferenceException.
        /// </summary>
        public string PanelID
        {
            get { return FindControl("Panel1").ClientID; }
        }

        /// <summary>
        /// Rebuilt on every load, postbacks included, so each onclick attribute always carries the
        /// current client ids of the clouds.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            divAssignee.Attributes["onclick"] = GenerateScriptToShow(CloudAssignee);
            divCategory.Attributes["onclick"] = GenerateScriptToShow(CloudCategory);
            divMilestone.Attributes["onclick"] = GenerateScriptToShow(CloudMilestone);
            divPlatform.Attributes["onclick"] = GenerateScriptToShow(CloudPlatform);
            divPriority.Attributes["onclick"] = GenerateScriptToShow(CloudPriority);
            divProject.Attributes["onclick"] = GenerateScriptToShow(CloudProject);
            divReporter.Attributes["onclick"] = GenerateScriptToShow(CloudReporter);
            divResolver.Attributes["onclick"] = GenerateScriptToShow(CloudResolver);
            divStatus.Attributes["onclick"] = GenerateScriptToShow(CloudStatus);
            divTag.Attributes["onclick"] = GenerateScriptToShow(CloudTag);
            divType.Attributes["onclick"] = GenerateScriptToShow(CloudType);
        }

        /// <summary>
        /// ClientID is the id the control's element carries in the rendered HTML, which is what the
        /// generated script passes to fShow, fHide and getElementById.
        /// </summary>
        private static string Id(Control c)
        {
            string s = c.ClientID.ToString(); 

            return s;
        }

        /// <summary>
        /// The script has one call per cloud, in the fixed order of the array below, followed by
        /// margin settings for the chosen cloud. For CloudTag it emits fHide for the ten other ids
        /// and fShow for the tag cloud's id at its own position in the sequence, then sets that
        /// element's marginLeft to 140px and marginTop to 0.
        /// </summary>
        private string GenerateScriptToShow(Control c)
        {
            string[] others = new string[]
            {
                Id(CloudAssignee),
                Id(CloudCategory),
                Id(CloudMilestone),
                Id(CloudPlatform),
                Id(CloudPriority),
                Id(CloudProject),
                Id(CloudReporter),
                Id(CloudResolver),
                Id(CloudStatus),
                Id(CloudTag),
                Id(CloudType)
            };

            // A null control gives a null id, which matches no client id, so every cloud gets
            // fHide and the margin statements are left out.
            string id = c == null ? null : Id(c);
            StringBuilder sb = new StringBuilder();

            foreach (string o in others)
            {
                // Ids are compared as strings, so the control passed in is matched by its rendered
                // client id.
                if (o == id)
                {
                    sb.Append("fShow('");
                }
                else
                {
                    sb.Append("fHide('");
                }
                sb.Append(o);
                sb.Append("'); ");
            }

            // Margins are set only when a cloud was chosen, since with a null id there is no
            // element to target.
            if (id != null)
            {
                sb.Append("document.getElementById('");
                sb.Append(id);
                sb.Append("').style.marginLeft='140px'; ");
                sb.Append("document.getElementById('");
                sb.Append(id);
                sb.Append("').style.marginTop='0';");
            }

            return sb.ToString();
        }


        /// <summary>
        /// Each cloud gets the entry stored under its field key in the collection together with its
        /// own link builder; the third argument is null for all of them. Divs for category,
        /// milestone and project are made visible only inside the same branch that fills their
        /// cloud, so in the other case they keep the visibility given by the markup.
        /// </summary>
        public void Populate(CloudColl clouds)
        {
            // Stored before any cloud is filled so that every link built by a callback, whenever
            // it runs, carries this guid in its qg parameter.
            _queryGuid = clouds.QueryGuid;

            CloudAssignee.Populate(clouds["assignee"], NarrowQueryByAssignee, null);

            // Category and milestone clouds apply within a single project, so they are filled only
            // when pid is present and non-empty.
            if (!string.IsNullOrEmpty(Request.QueryString["pid"]))
            {
                CloudCategory.Populate(clouds["category"], NarrowQueryByCategory, null);
                divCategory.Visible = true;
            }

            if (!string.IsNullOrEmpty(Request.QueryString["pid"]))
            {
                CloudMilestone.Populate(clouds["milestone"], NarrowQueryByMilestone, null);
                divMilestone.Visible = true;
            }

            CloudPlatform.Populate(clouds["platform"], NarrowQueryByPlatform, null);

            CloudPriority.Populate(clouds["priority"], NarrowQueryByPriority, null);

            // The opposite test from the category and milestone branches: the project cloud
            // appears only when no project is selected.
            if (string.IsNullOrEmpty(Request.QueryString["pid"]))
            {
                CloudProject.Populate(clouds["project"], NarrowQueryByProject, null);
                divProject.Visible = true;
            }

            CloudReporter.Populate(clouds["reporter"], NarrowQueryByReporter, null);
            CloudResolver.Populate(clouds["resolver"], NarrowQueryByResolver, null);

            CloudStatus.Populate(clouds["status"], NarrowQueryByStatus, null);
            CloudTag.Populate(clouds["tag"], NarrowQueryByTag, null);

            CloudType.Populate(clouds["type"], NarrowQueryByType, null);
        }

        /// <summary>
        /// Each builder appends one filter pair to the base URL: the item's Value as it stands, a
        /// literal plus, then the URL-encoded Name, and in a query string a plus decodes to a
        /// space. For an item with Value 3 and Name "In Progress", the status builder appends
        /// "&amp;status=3+In+Progress".
        /// </summary>
        private string NarrowQueryByAssignee(CloudItem tag)
        {
            return NarrowQueryBaseUrl + "&assignee=" + tag.Value + "+" + HttpUtility.UrlEncode(tag.Name);
        }

        private string NarrowQueryByCategory(CloudItem tag)
        {
            return NarrowQueryBaseUrl + "&category=" + tag.Value + "+" + HttpUtility.UrlEncode(tag.Name);
        }

        private string NarrowQueryByMilestone(CloudItem tag)
        {
            return NarrowQueryBaseUrl + "&milestone=" + tag.Value + "+" + HttpUtility.UrlEncode(tag.Name);
        }

        private string NarrowQueryByPlatform(CloudItem tag)
        {
            return NarrowQueryBaseUrl + "&platform=" + tag.Value + "+" + HttpUtility.UrlEncode(tag.Name);
        }

        private string NarrowQueryByPriority(CloudItem tag)
        {
            return NarrowQueryBaseUrl + "&priority=" + tag.Value + "+" + HttpUtility.UrlEncode(tag.Name);
        }

        private string NarrowQueryByProject(CloudItem tag)
        {
            return NarrowQueryBaseUrl + "&project=" + tag.Value + "+" + HttpUtility.UrlEncode(tag.Name);
        }

        private string NarrowQueryByReporter(CloudItem tag)
        {
            return NarrowQueryBaseUrl + "&reporter=" + tag.Value + "+" + HttpUtility.UrlEncode(tag.Name);
        }

        private string NarrowQueryByResolver(CloudItem tag)
        {
            return NarrowQueryBaseUrl + "&resolver=" + tag.Value + "+" + HttpUtility.UrlEncode(tag.Name);
        }

        private string NarrowQueryByStatus(CloudItem tag)
        {
            return NarrowQueryBaseUrl + "&status=" + tag.Value + "+" + HttpUtility.UrlEncode(tag.Name);
        }

        /// <summary>
        /// Tags carry only their Value, which is URL-encoded here; the Name is not sent.
        /// </summary>
        private string NarrowQueryByTag(CloudItem tag)
        {
            return NarrowQueryBaseUrl + "&tag=" + HttpUtility.UrlEncode(tag.Value);
        }

        private string NarrowQueryByTimeEstimate(CloudItem tag)
        {
            return NarrowQueryBaseUrl + "&timeestimate=" + tag.Value + "+" + HttpUtility.UrlEncode(tag.Name);
        }

        private string NarrowQueryByType(CloudItem tag)
        {
            return NarrowQueryBaseUrl + "&type=" + tag.Value + "+" + HttpUtility.UrlEncode(tag.Name);
        }

        /// <summary>
        /// With pid 12 and guid g this yields "NarrowQuery.aspx?pid=12&amp;qg=g", and with no pid
        /// "NarrowQuery.aspx?qg=g". The builders then append their "&amp;field=..." pairs after
        /// this. The pid is URL-encoded, while the guid is appended exactly as stored.
        /// </summary>
        private string NarrowQueryBaseUrl
        {
            get
            {
                StringBuilder sb = new StringBuilder("NarrowQuery.aspx?");
                if (!string.IsNullOrEmpty(Request.QueryString["pid"]))
                {
                    sb.Append("pid=");
                    sb.Append(HttpUtility.UrlEncode(Request.QueryString["pid"]));
                    sb.Append("&");
                }
                sb.Append("qg=");
                sb.Append(_queryGuid);
                return sb.ToString();
            }
        }
    }
}
