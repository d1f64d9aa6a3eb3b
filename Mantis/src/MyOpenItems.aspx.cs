using System;
using System.Data.SqlClient;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using MantisControlsLib;
using MantisServiceLib;

namespace Mantis
{
	/// <summary>
	/// MyOpenItems shows the open work items for the current user
	/// </summary>
    public class MyOpenItems : DragnetPage
    {
        protected LinkButton ButtonGrouped;
        protected LinkButton ButtonBatchEdit;
        protected BugTrackingTabs BugTrackingTabs1;
        protected LinkButton ButtonCustomize;
        protected BugTrackingTabs sidebar;
        protected Footer Footer1;
        protected HtmlGenericControl h1;
        protected ProjectTitle ProjectTitle1;
        protected OpenTabs opentabs1;
        protected ProjectNavBar ProjectNavBar1;
        protected HtmlGenericControl body;

        protected SortByMilestoneControl SortByMilestoneControl1 =  new SortByMilestoneControl();
        private string _pid = string.Empty;

        /// <summary>
        /// _pid is kept as a raw string from the query string and may be null.
        /// </summary>
        private void Page_Load(object sender, System.EventArgs e)
        {
            // get query from the querystring
            _pid = Request.QueryString["pid"];

            // cast to page-specific master
            FortressItemTracking fMaster = (FortressItemTracking)this.Master;

            // this ensures the upper tabs stay highlighted
            fMaster.SelectedTab = "My Open";

            // Title of the page
            this.Page.Title = "My Open Items";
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
    }
}
