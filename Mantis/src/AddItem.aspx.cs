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
	/// Summary description for AddItem.
	/// </summary>
    public class AddItem : DragnetPage
    {
        protected MantisControlsLib.BugTrackingTabs BugTrackingTabs1 = new MantisControlsLib.BugTrackingTabs();
        protected MantisControlsLib.BugTrackingTabs sidebar;
        protected AddEditItemControl AddEditItemControl1 = new AddEditItemControl();
        protected System.Web.UI.WebControls.LinkButton ButtonCustomize;
        protected MantisControlsLib.Footer Footer1;
        protected HtmlGenericControl h1;
        protected ProjectTitle ProjectTitle1;
        protected HtmlGenericControl body;
        

        /// <summary>
        /// Relies on the master page being FortressItemTracking, whose own master is FortressMain;
        /// any other master makes these casts throw.
        /// </summary>
        private void Page_Load(object sender, System.EventArgs e)
        {
            this.Page.Title = "Add Item";
            BugTrackingTabs1.ParentPage = this.Page;
            FortressItemTracking ma = (FortressItemTracking)this.Master;
            // Marks the "Add" tab as the active one in the master page.
            ma.SelectedTab = "Add";
            FortressMain masocial = (FortressMain)ma.Master;
            // Passes the control's script to the outer master as a body attribute so that it runs
            // on the page body.
            masocial.SetBodyAtribute = this.AddEditItemControl1.ScriptToHideTagCloud;

        }

        #region Web Form Designer generated code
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
