/*
 * Hosts the query form for tracked items inside nested master pages. Page_Load records the "pid"
 * project value, marks the "Query" tab as selected on the FortressItemTracking master, and passes
 * the query control's tag-cloud script to the outer FortressMain master as a body attribute. The
 * customize link sends the user to DisplayPrefs.aspx for the same project with a "prev" value, so
 * that page redirects back after saving.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using MantisServiceLib;
using MantisLib;
using MantisControlsLib;

namespace Mantis
{
	/// <summary>
	/// Summary description for QueryItems.
	/// </summary>
    public class QueryItems : DragnetPage
    {
		protected System.Web.UI.WebControls.Label LabelKeyword;
        protected System.Web.UI.WebControls.Label labelSearch;
        protected System.Web.UI.WebControls.CheckBox CheckBoxDesc;
		protected System.Web.UI.WebControls.CheckBox CheckBoxDetails;
        protected System.Web.UI.WebControls.CheckBox CheckBoxComment;
        protected MantisControlsLib.TypeListBox TypeListBox1;
        protected System.Web.UI.WebControls.Label labelStaus;
		protected MantisControlsLib.StatusListBox StatusListBox1;
		protected MantisControlsLib.PriorityListBox PriorityListBox1;
		protected MantisControlsLib.UserDropDownList UserDropDownList1;
		protected System.Web.UI.WebControls.Label labelPriority;
		protected System.Web.UI.WebControls.Label labelType;
		protected System.Web.UI.WebControls.Label labelAssignee;
		protected System.Web.UI.WebControls.Label labelCategory;
		protected System.Web.UI.WebControls.Label LabelMilestone;
		protected System.Web.UI.WebControls.Label labelReporter;
		protected MantisControlsLib.CategoriesListBox CategoriesListBox1;
		protected MantisControlsLib.MilestonesListBox MilestonesListBox1;
		protected MantisControlsLib.UserDropDownList UserDropDownList2;
		protected System.Web.UI.WebControls.Label labelProject;
		protected System.Web.UI.WebControls.Label labelPlatform;
        protected MantisControlsLib.PlatformListBox PlatformListBox1;
		protected MantisControlsLib.ProjectDropDownList ProjectDropDownList1;
		protected System.Web.UI.WebControls.Label labelVersion;
		protected System.Web.UI.WebControls.Label labelCustom1;
		protected System.Web.UI.WebControls.Label labelCustom2;
        protected System.Web.UI.WebControls.TextBox textBoxVersion;
        protected System.Web.UI.WebControls.TextBox textBoxCust1;
        protected System.Web.UI.WebControls.TextBox textBoxCust2;
        protected System.Web.UI.WebControls.Label labelPrimary;
        protected System.Web.UI.WebControls.Label labelSecondary;
        protected System.Web.UI.WebControls.Button buttonSubmit;
        protected System.Web.UI.WebControls.Button buttonCancel;
        protected System.Web.UI.WebControls.TextBox textBoxKeyword;
		protected MantisControlsLib.BugTrackingTabs BugTrackingTabs1;
		protected MantisControlsLib.SortList sortListPrimary;
		protected MantisControlsLib.SortList sortListSecondary;
		protected System.Web.UI.WebControls.Label labelListItems;
		protected MantisControlsLib.BugTrackingTabs sidebar;
		protected MantisControlsLib.Footer Footer1;
		protected System.Web.UI.WebControls.CheckBox CheckBox1;
		protected System.Web.UI.WebControls.CheckBox CheckBox2;
		protected System.Web.UI.WebControls.CheckBox CheckBox3;
		protected System.Web.UI.WebControls.Label labelFrom;
		protected System.Web.UI.WebControls.Label labelTo;
		protected System.Web.UI.WebControls.Button buttonCalFrom;
		protected System.Web.UI.WebControls.Button buttonCal2;
		protected System.Web.UI.WebControls.Calendar Calendar1;
		protected System.Web.UI.WebControls.Calendar Calendar2;
		protected System.Web.UI.WebControls.TextBox textBoxFrom;
		protected System.Web.UI.WebControls.TextBox textBoxTo;
		protected System.Web.UI.WebControls.LinkButton ButtonCustomize;
        protected HtmlGenericControl h1;
        protected ProjectTitle ProjectTitle1;
        protected HtmlGenericControl body;
        /// <summary>
        /// Its ScriptToHideTagCloud value is read during Page_Load and passed to the outer master
        /// page.
        /// </summary>
        protected QueryItemsControl QueryItemsControl1 = new QueryItemsControl();
        /// <summary>
        /// Set on every load from the "pid" query value; it may be null when the query string has
        /// none.
        /// </summary>
        protected string _pid = string.Empty;
		  
 
		
		
        private void Page_Load(object sender, System.EventArgs e)
        {
          
           
          
            _pid = this.Page.Request.QueryString["pid"];
            // Both casts throw InvalidCastException if the page is placed under different master
            // page types.
            FortressItemTracking ma = (FortressItemTracking)this.Master;
            ma.SelectedTab = "Query";
            FortressMain masocial = (FortressMain)ma.Master;
            // The body attribute is set on each request, including postbacks, because master pages
            // are rebuilt for every request.
            masocial.SetBodyAtribute = this.QueryItemsControl1.ScriptToHideTagCloud;
            
            this.Page.Title = "Query";
        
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
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.ButtonCustomize.Click += new System.EventHandler(this.ButtonCustomize_Click);
            this.Load += new System.EventHandler(this.Page_Load);

        }
        #endregion

		private void ButtonCustomize_Click(object sender, System.EventArgs e)
		{
			// The "prev" parameter only makes DisplayPrefs redirect after a save. The actual
			// return address comes from the referer DisplayPrefs captures on its first request,
			// which for this redirect follows the browser's referer behaviour.
			Response.Redirect(Helpers.GenerateProjURL("DisplayPrefs.aspx", this._pid, "prev=QueryItems.aspx"));
		}

    
    }
}
