/*
 * Shows the current user's open items across all projects. Its load handler marks "My Open" as the
 * selected tab on the FortressServerHome master page and sets the page title. Page_Load is
 * attached to the Load event in InitializeComponent, which OnInit calls, and the declared controls
 * are bound from the page markup.
 */
using MantisLib;
using MantisServiceLib;
using System;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;


namespace Mantis
{

    public partial class MyOpenItemsAllProjects : MantisServiceLib.DragnetPage
    {
        protected MantisControlsLib.BugTrackingTabs BugTrackingTabs1;
        protected LinkButton ButtonCustomize;
        protected MantisControlsLib.ServerHomeMenu sidebar;
        protected MantisControlsLib.Footer Footer1;
        protected HtmlGenericControl h1;
        protected MantisControlsLib.ProjectTitle ProjectTitle1;
        protected ProjectNavBar ProjectNavBar1;
        protected HtmlGenericControl body;

        protected SortByMilestoneControl SortByMilestoneControl1 = new SortByMilestoneControl();
        private string _pid = string.Empty;
    

        /// <summary>
        /// The cast throws InvalidCastException if the page's master is not a FortressServerHome.
        /// </summary>
        private void Page_Load(object sender, System.EventArgs e)
        {
            FortressServerHome master = (FortressServerHome)Master;
            master.SelectedTab = "My Open";
            Page.Title = "My Open Items in All Projects";
        }

        #region Web Form Designer generated code
        /// <summary>
        /// InitializeComponent runs before base.OnInit, so the Load handler is attached before the
        /// Load event fires.
        /// </summary>
        protected override void OnInit(EventArgs e)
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
            this.Load += new System.EventHandler(this.Page_Load);

        }
        #endregion


    }
}
