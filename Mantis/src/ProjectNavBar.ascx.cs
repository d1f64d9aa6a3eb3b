/*
 * Renders the project navigation bar with its tab and go-to controls. On load it calls
 * ListTrackingStartPage for the page and then reads the project id from the "pid" query string.
 * When that id is 0 it falls back to the PID property and then to the session's current project.
 */
namespace Mantis
{
    using System;
    using System.Web;
    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;

    public class ProjectNavBar : System.Web.UI.UserControl
    {
		protected System.Web.UI.WebControls.HyperLink HyperLinkBugTracking;
		protected System.Web.UI.WebControls.HyperLink HyperLinkProjectAdmin;
		protected System.Web.UI.WebControls.HyperLink HyperLinkPreferences;
		protected System.Web.UI.HtmlControls.HtmlGenericControl bugtracking;
		protected System.Web.UI.HtmlControls.HtmlGenericControl projectadmin;
		protected System.Web.UI.HtmlControls.HtmlGenericControl preferences;
		protected Mantis.FortressMainTabs FortressMainTabs1;
		protected Mantis.GoToControl GoToControl1;
        private int _nPID = -1;

		/// <summary>
		/// Exposes the inner go-to control's button id so that a host page can reference it.
		/// </summary>
		public string GotoButtonID
		{
			get
			{
				return GoToControl1.GotoButtonID;
			}
		}

        public int PID
        {
            set { _nPID = value; }
        }

        public string SelectedLink
        {
            set  
            {
            }
            get 
            {
                return string.Empty;
            }
        }

        private void Page_Load(object sender, System.EventArgs e)
        {
			string strPID;
			int nPID;
			// int.Parse throws when "pid" is present but not a number; an absent or empty value
			// skips the resolution entirely.
			strPID = Request.QueryString["pid"];
			MantisServiceLib.Helpers.ListTrackingStartPage(Page);

			if (strPID != null && strPID.Length > 0)
			{
				nPID = int.Parse(strPID);

				if (nPID == 0)
				{
                    /*
                     *negative _nPID means that the constant PID was not set
                     */
                    if (_nPID != -1)
                    {
                        // For example, "pid=0" with PID set to 12 resolves to 12.
                        nPID = _nPID;
                    }
                    else
                    {
                        MantisLib.MantisProject currProj;
                        currProj = (MantisLib.MantisProject) Session["CurrentProject"];

                        // With no PID set and no project in session, loading stops here.
                        if (currProj == null)
                        {
                            return;
                        }

                        nPID = currProj.ID;
                    }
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
    }
}
