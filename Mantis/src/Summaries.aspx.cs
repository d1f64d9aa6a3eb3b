/*
 * Code-behind for the summaries page; on load it tells its master page to highlight the
 * "Summaries" tab.
 */
using System;
using System.Security;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Diagnostics.CodeAnalysis;
using MantisServiceLib;
using MantisControlsLib;
using MantisLib;
using MantisServiceAPI;


namespace Mantis
{
    public class Summaries : DragnetPage
    {
		protected BugTrackingTabs sidebar;
		protected MantisControlsLib.Footer Footer1;
		protected System.Web.UI.HtmlControls.HtmlGenericControl path;
		protected MantisControlsLib.ProjectTitle ProjectTitle1;
		protected System.Web.UI.HtmlControls.HtmlGenericControl h1;
		protected ProjectNavBar ProjectNavBar1;

        private void Page_Load(object sender, System.EventArgs e)
		{
			FortressItemTracking fortress;
			// The cast requires the page to run under the FortressItemTracking master; any other
			// master makes it throw InvalidCastException.
			fortress = (FortressItemTracking)Master;
			fortress.SelectedTab = "Summaries";
		}

        #region Web Form Designer generated code
        override protected void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            // InitializeComponent runs first so Page_Load is already attached to Load before base
            // initialisation continues.
            base.OnInit(e);
        }
		
        /// <summary>
        /// Initializt the component
        /// </summary>
        void InitializeComponent()
        {
            this.Load += new System.EventHandler(this.Page_Load);
        }
        #endregion
    }
}
