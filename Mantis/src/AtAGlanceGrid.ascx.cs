/*
 * Shows a grid of per-milestone summary rows for one project and turns a row button click into a
 * stored item query. Page_Load works out the project id and loads the rows on the first request,
 * keeping them in view state. On each postback it rebuilds the collection from view state.
 * GridView1_RowCommand uses that rebuilt collection to find the clicked milestone's display text
 * and builds a MantisItemQueryFilter from the command name. It then stores the filter in session
 * under a new Guid and redirects to ListItems.aspx with that token.
 */
namespace Mantis
{
    using System;
    using System.Web;
    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;
	using System.Collections;
	using MantisLib;
	using MantisServiceLib;
	using System.Diagnostics.CodeAnalysis;

    public class AtAGlanceGrid : System.Web.UI.UserControl
    {
        protected System.Web.UI.WebControls.TextBox TextBoxDescription;
		protected System.Web.UI.WebControls.LinkButton LinkButtonAdd;

        /// <summary>
        /// Holds -1 until set through PID or replaced by a "pid" query string value; it is written
        /// into the filter, into Session["pid"] and into the redirect URL.
        /// </summary>
        private int _nPID = -1;
		private String _strPID = "0";

		private MilestoneAaGColl _maagColl;
		protected System.Web.UI.WebControls.GridView GridView1;

		
 
        public int PID
        {
            set { _nPID = value; }
        }
		
		protected String _caption;
		protected Mantis.Caption Caption1;
		protected System.Web.UI.WebControls.Panel Panel1;
		
		public string Caption
		{
			set { _caption = value; }
		}

        private void Page_Load(object sender, System.EventArgs e)
		{
			_maagColl = new MilestoneAaGColl();
			_strPID = Request.QueryString["pid"];
			
			Caption1.Text = _caption;
			Caption1.CollapsePanel = Panel1.UniqueID;
			Caption1.ShowButtons = ItemListButtons.None;

			// A non-empty "pid" query string overrides any value given through PID; Int32.Parse
			// throws if that value is not a number.
			if (_strPID != null && _strPID != String.Empty)
			{
				_nPID = Int32.Parse(_strPID);
			}
			Caption1.Cid = _nPID.ToString();
			
			if (!Page.IsPostBack)
			{
				Helpers.ListAtAGlance(Page, _nPID, out _maagColl);

			    // The rows are kept in view state so that postbacks can rebuild _maagColl without
			    // fetching the list again.
			    this.ViewState["aagItems"] = _maagColl;
			
			    GridView1.DataSource = _maagColl;
			    GridView1.DataBind();
			}
			else
			{
				// Load runs before the grid's command event, so this refill is what gives
				// GridView1_RowCommand its milestone list to search.
				ArrayList colTmp = (ArrayList)this.ViewState["aagItems"];

				foreach (MilestoneAaG m in colTmp) 
				{
					_maagColl.Add(m);
				}
			}
        }

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		protected void GridView1_RowCommand(object sender, GridViewCommandEventArgs e)
		{
			Int32 milestone = 0;
			MantisItemQueryFilter queryFilter = new MantisItemQueryFilter();
			
			String strMilestone = string.Empty;
			Guid token;

			// CommandArgument carries the milestone id as text; if no row has that id, the
			// milestone string stays empty.
			milestone = Int32.Parse((String)e.CommandArgument);
			queryFilter.Milestones = new int[1] { milestone };

			foreach (MilestoneAaG o in _maagColl)
			{
				if (o.MilestoneID == milestone)
				{
					strMilestone = o.MilestoneHtml;
					break;
				}
			}

			queryFilter.MilestoneStrings = new string[] { strMilestone };
			queryFilter.ProjectLevelFilterID = _nPID;
			Session["pid"] = _nPID;
			String[] stats;

			// Based on the button clicked
			queryFilter.Statuses = Helpers.GetOpenStatusIDs();
			// Statuses was set to the open status ids just above, so getmyopen, geturgent,
			// getunassigned and any unmatched command name keep that open-status restriction,
			// while the other cases replace it.
			switch (e.CommandName)
			{
				case "getopenitems":
					
					stats = null;
					queryFilter.Statuses = Helpers.GetOpenStatusIDs(ref stats);
					queryFilter.StatusStrings = stats;
					break;

				case "getunresolveditems":
					
					stats = null;
					queryFilter.Statuses = Helpers.GetCompletedStatusIDs(ref stats);
					queryFilter.StatusStrings = stats;
					break;

				case "getmyopen":
					
					// These cases unbox curr_uid and read Login from session, so both must already
					// be set by a login step such as the one in the feed page.
					queryFilter.Assignees = new int[1] { (Int32)Session["curr_uid"] };
					queryFilter.AssigneeStrings = new string[1] { (String)Session["Login"] };
					break;

				case "getmyunresolved":

					queryFilter.Resolvers = new int[1] { (Int32)Session["curr_uid"] };
					queryFilter.ResolverStrings = new string[1] { (String)Session["Login"] };

					stats = null;
					queryFilter.Statuses = Helpers.GetCompletedStatusIDs(ref stats);
					queryFilter.StatusStrings = stats;
					break;

				case "geturgent":
					
					queryFilter.Priorities = new int[1] { (Int32)PriorityVal.Urgent };
					queryFilter.PriorityStrings = new string[1] { PriorityVal.Urgent.ToString() };
					break;

				case "getunassigned":
					
					queryFilter.Assignees = new int[1] { 0 };
					queryFilter.AssigneeStrings = new string[1] { "(None)" };
					break;
			}

			// The filter reaches ListItems.aspx through session; only the token string travels in
			// the "qg" query parameter.
			token = Guid.NewGuid();
			Session[token.ToString()] = queryFilter;

            Response.Redirect(MantisServiceLib.Helpers.GenerateProjURL("ListItems.aspx", _nPID.ToString(), "qg=" + token.ToString()));
        }
    }
}
