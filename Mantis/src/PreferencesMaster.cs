/*
 * Master page for the preferences pages that highlights the tab matching the concrete type of the
 * content page using it.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace Mantis
{
	public class PreferencesMaster : System.Web.UI.MasterPage
	{
		protected System.Web.UI.WebControls.ContentPlaceHolder ContentPlaceHolderBodyInProject;		
		protected MantisControlsLib.PreferenceTabs PreferenceTabs1;

		/// <summary>
		/// Tests the content page's type in order. A page of any other type leaves SelectedTab
		/// untouched here. Adding a preferences page means adding a branch with that tab's exact
		/// text.
		/// </summary>
		protected void Page_Load(object sender, System.EventArgs e)
		{
            // Adjust the SelectedTab, no matter what pages are using this Master
            if (this.Page is DisplayPrefs)
            {
                PreferenceTabs1.SelectedTab = "Display";
            }
            else if(this.Page is EmailPrefs)
            {
                PreferenceTabs1.SelectedTab = "Email";
            }
            else if(this.Page is ManageQueries)
            {
                PreferenceTabs1.SelectedTab = "Manage Queries";
            }
            else if(this.Page is Password)
            {
                PreferenceTabs1.SelectedTab = "Password";
            }
		}
	}
}
