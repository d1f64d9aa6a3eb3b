/*
 * Master page for item-tracking pages. Content pages fill two placeholders and choose the
 * highlighted tab by writing SelectedTab, which passes straight through to the tabs control.
 * HideProjectNavForPage checks the file name of the request path against a short list of audit
 * pages.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.IO;

namespace Mantis {
	public class FortressItemTracking : System.Web.UI.MasterPage	{
		protected MantisControlsLib.BugTrackingTabs BugTrackingTabs1;
		protected MantisControlsLib.ProjectSwitch ProjectSwitch1;
		protected System.Web.UI.WebControls.ContentPlaceHolder ContentPlaceHolderButtonsInProject;
		protected System.Web.UI.ScriptManagerProxy ScriptManagerProxy1;
		protected System.Web.UI.WebControls.ContentPlaceHolder ContentPlaceHolderBodyInProject;

		/// <summary>
		/// Write-only. It forwards to BugTrackingTabs1, so a content page sets it once the control
		/// tree exists, as OpenItems does in its Page_Load.
		/// </summary>
		public string SelectedTab { set { this.BugTrackingTabs1.SelectedTab = value; } }

		protected override void OnInit(EventArgs e)
		{
			base.OnInit (e);
		}
		
		protected void Page_Load(object sender, System.EventArgs e)
		{
		}	

		/// <summary>
		/// Add this code to any page that uses this Master-Page that needs the Project Nav Bar, but shouldn't be changing the
		/// contextual project.
		/// </summary>
		protected bool HideProjectNavForPage()
		{
			bool result = true;
			if (Request != null && Request.Path != null)
			{
				string currentPage = System.IO.Path.GetFileName(Request.Path);
				// The comparisons ignore case, so "audit.aspx" also matches. The result is false
				// only for the three audit pages. It stays true otherwise, including when there is
				// no request or path.
				result = (String.Compare(currentPage, "Audit.aspx", true) != 0 &&
						  String.Compare(currentPage, "AuditDetailDiff.aspx", true) != 0 &&
						  String.Compare(currentPage, "AuditDetails.aspx", true) != 0);
			} 
			return result;
		}
	}
}
