/*
 * A user control that shows one project summary chosen by the sumtype query value. It displays
 * either the at-a-glance grid or a repeater bound to a summary collection fetched for the pid
 * query value. The choice is made in OnInit, so the active view and its data binding are set
 * before load. Page_Load only reads the same two query values again. GetCaption turns a milestone
 * name and goal date into a caption string.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using AjaxControlToolkit;

namespace Mantis {
	/// <summary>
	/// Summary description for SummariesControl.
	/// </summary>
	public class SummariesControl : System.Web.UI.UserControl {
		#region Page Variables
		/// <summary>
		/// Holds the raw sumtype query value. It is required, because CreateGrid calls ToLower on
		/// it.
		/// </summary>
		private string				_strSumType = string.Empty;
		/// <summary>
		/// Starts as "0", but OnInit overwrites it with the raw pid query value. Int32.Parse in
		/// CreateGrid needs that value to be an integer for any type other than at-a-glance.
		/// </summary>
		private string				_strPID = "0";
		/// <summary>
		/// Filled by ListSummary and then bound as the data source of whichever repeater the type
		/// selects.
		/// </summary>
		private MantisLib.MilestoneSummaryColl _mSumCol = new MantisLib.MilestoneSummaryColl();
		#endregion

		#region controls declarations
		protected MantisControlsLib.SummariesTabs SummariesTabs1;
        protected AtAGlanceGrid AtAGlanceGrid1;
		protected System.Web.UI.WebControls.PlaceHolder PlaceHolderGrid;
        protected AjaxControlToolkit.TabContainer stabs;
        protected AjaxControlToolkit.TabPanel TabPanelAAG;
		protected System.Web.UI.WebControls.PlaceHolder phAssignee;
		protected System.Web.UI.WebControls.Repeater RepeaterAssignee;
		protected System.Web.UI.WebControls.Repeater RepeaterCategory;
		protected System.Web.UI.WebControls.Repeater RepeaterReporter;
		protected System.Web.UI.WebControls.Repeater RepeaterResolver;
		protected System.Web.UI.WebControls.Repeater RepeaterStatus;
		protected System.Web.UI.WebControls.Repeater RepeaterPriority;
		protected System.Web.UI.WebControls.Repeater RepeaterTimeEstimate;
		protected System.Web.UI.WebControls.Repeater RepeaterPlatform;
		protected System.Web.UI.WebControls.MultiView MultiView1;
		protected System.Web.UI.WebControls.View ataglanceview;
		protected System.Web.UI.WebControls.View assigneeview;
		protected System.Web.UI.WebControls.View categoryview;
		protected System.Web.UI.WebControls.View reporterview;
		protected System.Web.UI.WebControls.View resolverview;
		protected System.Web.UI.WebControls.View statusview;
		protected System.Web.UI.WebControls.View priorityview;
		protected System.Web.UI.WebControls.View timestview;
		protected System.Web.UI.WebControls.View platformview;

		#endregion

        private bool _bIsPrintable = false;
        public bool IsPrintable
        {
            get
            {
                return _bIsPrintable;
            }
            set
            {
                _bIsPrintable = value;
            }
        }

		#region Page Members

		/// <summary>
		/// Init handler
		/// </summary>
		/// <param name="e"></param>
		override protected void OnInit(EventArgs e) {
			// InitializeComponent subscribes Page_Load, then base.OnInit raises Init. The grid is
			// built afterwards in this same call.
			InitializeComponent();
			base.OnInit(e);
			
			//GETTING SUMTYPE 
			_strSumType = Request.QueryString["sumtype"];
			_strPID = Request.QueryString["pid"];

			AtAGlanceGrid1.Caption = string.Empty;

			// Runs on every request, postback or not, because OnInit has no IsPostBack check.
			CreateGrid(_strSumType);
		}

		private void Page_Load(object sender, System.EventArgs e) {
			//GETTING SUMTYPE 
			_strSumType = Request.QueryString["sumtype"];
			_strPID = Request.QueryString["pid"];
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {    
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion // Page Members

		#region Code Behind Methods

		/// <summary>
		/// Creates the Summary Item Grid
		/// </summary>
		/// <param name="type"></param>
		private void CreateGrid(string type) {
			// Get project name

			// Set up heading etc.
			string strProject = "At-A-Glance";
			// The session holds the current project. Without one, the heading keeps the
			// "At-A-Glance" default.
			MantisLib.MantisProject proj = (MantisLib.MantisProject) Session["CurrentProject"];
			if(proj != null) {
				strProject = proj.Name;
			} // end if

			// At-a-glance needs no fetched summary, so it returns before ListSummary. For example,
			// "At-A-Glance" with a current project named Alpha selects view 0 and sets the title
			// to "Project Alpha At-A-Glance".
			switch(type.ToLower()) {
				case "at-a-glance":
					MultiView1.ActiveViewIndex = 0;
					Page.Title = "Project " + strProject + " At-A-Glance";
					return;
			}

			// Fetches the summary for the project and type. The type is passed as written, not
			// lowercased.
			MantisServiceLib.Helpers.ListSummary(this.Page, Int32.Parse(_strPID), type, out _mSumCol);

			// Matching ignores case. Each case binds its own repeater and picks a fixed MultiView
			// index: 1 assignee, 2 category, 3 platform, 4 priority, 5 reporter, 6 resolver, 7
			// status, 8 time-estimate. These indexes must stay in step with the view order in the
			// MultiView. An unknown type binds nothing and leaves the active view and title
			// unchanged.
			switch(type.ToLower()) {
				case "assignee":
					RepeaterAssignee.DataSource = _mSumCol;
					RepeaterAssignee.DataBind();
					Page.Title = "Assignee Summary";
					
					MultiView1.ActiveViewIndex = 1;
					break;
				case "reporter":
					RepeaterReporter.DataSource = _mSumCol;
					RepeaterReporter.DataBind();
					Page.Title = "Reporter Summary";
					MultiView1.ActiveViewIndex = 5;
					break;
				case "status":
					RepeaterStatus.DataSource = _mSumCol;
					RepeaterStatus.DataBind();
					Page.Title = "Status Summary";
					MultiView1.ActiveViewIndex = 7;
					break;
				case "resolver":
					RepeaterResolver.DataSource = _mSumCol;
					RepeaterResolver.DataBind();
					Page.Title = "Resolver Summary";
					MultiView1.ActiveViewIndex = 6;
					break;
				case "priority":
					RepeaterPriority.DataSource = _mSumCol;
					RepeaterPriority.DataBind();
					Page.Title = "Priority Summary";
					MultiView1.ActiveViewIndex = 4;
					break;
				case "time-estimate":
					RepeaterTimeEstimate.DataSource = _mSumCol;
					RepeaterTimeEstimate.DataBind();
					Page.Title = "Time-Estimate Summary";
					MultiView1.ActiveViewIndex = 8;
					break;
				case "platform":
					RepeaterPlatform.DataSource = _mSumCol;
					RepeaterPlatform.DataBind();
					Page.Title = "Platform Summary";
					MultiView1.ActiveViewIndex = 3;
					break;
				case "category":
					RepeaterCategory.DataSource = _mSumCol;
					RepeaterCategory.DataBind();
					Page.Title = "Category Summary";
					MultiView1.ActiveViewIndex = 2;
					break;
			}

		} // End CreateGrid

		/// <summary>
		/// n must be a string and gt a DateTime, or the casts throw InvalidCastException. When the
		/// date equals MantisDate.EmptyDate() or the name is "(none)" in any case, the result is
		/// "Milestone: (None)". Otherwise it is the name followed by the date in parentheses as
		/// two-digit day, current-culture month abbreviation and four-digit year. For example, name
		/// Beta gives "Milestone: Beta (" then that date and ")".
		/// </summary>
		public string GetCaption(object n, object gt) {
			string strCaption = string.Empty;
            string strNoneString = "(none)";
			string strNameDateFormat = string.Empty;

			string strIterationName = (string) n;
			DateTime iterGoalDate = (DateTime) gt;

			if (iterGoalDate == MantisLib.MantisDate.EmptyDate() ||
				strIterationName.ToLower() == strNoneString.ToLower()) {
                strNameDateFormat = "(None)";
                strCaption = string.Format("Milestone: {0}",strNameDateFormat);
            }
            else {
                strNameDateFormat = strIterationName;
                strCaption = string.Format("Milestone: {0} ({1})", strNameDateFormat , iterGoalDate.ToString("dd-MMM-yyyy"));
			}

			return strCaption;
		} // End GetCaption

		#endregion
	}
}
