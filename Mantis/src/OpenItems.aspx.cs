using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using System.Data.SqlTypes;
using MantisLib;
using MantisControlsLib;

namespace Mantis {
	/// <summary>
	/// Code behind for OpenItems.aspx
	/// </summary>
	public class OpenItems : MantisServiceLib.DragnetPage {
		#region Page Static data
		/// <summary>
		/// Refreshed from the query string on each load; null when pid is absent.
		/// </summary>
		private string	 _pid = string.Empty;
        protected LinkButton ButtonGrouped;
        protected LinkButton ButtonBatchEdit;
        protected BugTrackingTabs BugTrackingTabs1;
        protected LinkButton ButtonCustomize;
        protected SortByMilestoneControl SortByMilestoneControl1 = new SortByMilestoneControl();
        protected BugTrackingTabs sidebar;
		protected MantisControlsLib.Footer Footer1;
        protected HtmlGenericControl h1;
        protected MantisControlsLib.ProjectTitle ProjectTitle2;
        protected ProjectNavBar ProjectNavBar1;
        protected HtmlGenericControl body;
        #endregion
        #region Page Members

		/// <summary>
		/// Handle page load
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Page_Load(object sender, System.EventArgs e)
		{
			//GETTING PID
			_pid = Request.QueryString["pid"];

            ((Mantis.FortressItemTracking)this.Master).SelectedTab = "Open";
        }
		#endregion //Page Members	

		#region Page Definition

		/// <summary>
		/// Init handler
		/// </summary>
		/// <param name="e"></param>
		override protected void OnInit(EventArgs e) {		
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			// Page_Load, wired above, casts Master to FortressItemTracking, so this page must use
			// that master or the cast throws.
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {    
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion // Page Definition
	}
}
