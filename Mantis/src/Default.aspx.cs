/*
 * Builds the projects at-a-glance page. It reads the user's start page and permissions and loads
 * the project list once, keeping it in ViewState for postbacks. It then sorts the list and adds
 * one AtAGlanceGrid per active project to PlaceHolder1, each with a caption linking to that
 * project's start page. An empty project list shows an error label, and users with admin rights
 * also see a second label.
 */
using System;
using System.Collections;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Text;

namespace Mantis
{
	public class Default : MantisServiceLib.DragnetPage
	{
		#region Controls
		protected Table TableTabs;
		protected Header Header1;
		protected MantisControlsLib.ServerHomeMenu sidebar;
		protected MantisControlsLib.Footer Footer1;
		protected PlaceHolder PlaceHolder1;
		protected Label LabelError;
		protected Label LabelError2;
		protected GoToControl GoToControl1;
		#endregion

		#region Privates
		/// <summary>
		/// Filled from the service on first load and from ViewState on postback, then sorted before
		/// any grid is built.
		/// </summary>
		MantisLib.MantisProjectColl _mProjects = new MantisLib.MantisProjectColl();
		#endregion



		#region Control event handlers
		private void Page_Load(object sender, System.EventArgs e)
		{
			string startPage = MantisServiceLib.Helpers.ListTrackingStartPage(this.Page);
			MantisLib.UserPermissions up = null;

			MantisServiceLib.Helpers.ListUserPermissions(this.Page, out up);

			// The master page must be a FortressServerHome, else this cast throws; its Projects
			// tab is marked as selected.
			FortressServerHome mp = (FortressServerHome)this.Master;
            mp.SelectedTab = "Projects";
			this.Page.Title = "Projects At-A-Glance";
			// populate list of projects:
            if (!this.Page.IsPostBack)
            {
                MantisServiceLib.Helpers.ListProjects(this.Page, out _mProjects);
                // Set to null on each first load of this page, so no project picked on an earlier
                // page stays in the session.
                Session["CurrentProject"] = null;

                if (_mProjects.Count == 0)
                {
                    LabelError.Text = Resources.PageStrings.GetString("noProjects");
                    LabelError.Visible = true;
                    if (up.HasAdminRights)
                    {
                        LabelError2.Visible = true;
                    }

                }
                // Saved so that postbacks rebuild the list without calling the service again; the
                // else branch reads it back.
                ViewState["projectCollection"] = _mProjects;

            }
            else
            {
                // Read back as an ArrayList; when ViewState has no entry, _mProjects stays empty
                // and no grids are added.
                ArrayList alist = (ArrayList)this.ViewState["projectCollection"];
                if(alist != null)
                {
                foreach (MantisLib.MantisProject mp1 in alist)
                {
                    _mProjects.Add(mp1);
                }
                }

            }
			_mProjects.Sort();

			foreach(MantisLib.MantisProject p in _mProjects)
			{
				if(p.Active)
				{


					string url1 = string.Empty;

					// Start pages are compared case-insensitively, so "summaries.aspx" matches.
					// The three known pages each get one extra query value, and any other start
					// page gets none.
					if (startPage.ToLower() == "Summaries.aspx".ToLower())
					{
                       
                        string url = MantisServiceLib.Helpers.GenerateProjURL(startPage , p.ID.ToString(), new [] {"sumtype=at-a-glance"});
                        url1 = url;
					}
                    else if(startPage.ToLower() == "MyOpenItems.aspx".ToLower())
                    { 
                     string url = MantisServiceLib.Helpers.GenerateProjURL(startPage , p.ID.ToString(), new [] {"qg=myopenitems"});
                     url1 = url;
                    }
                    else if (startPage.ToLower() == "OpenItems.aspx".ToLower())
                    {

                        string url = MantisServiceLib.Helpers.GenerateProjURL(startPage , p.ID.ToString(), new [] {"qg=openitems"});
                        url1 = url;    
                   }
					else
					{
                        url1 = MantisServiceLib.Helpers.GenerateProjURL(startPage, p.ID.ToString(), null);

					}

					HtmlTableRow tr = new HtmlTableRow();
						

                    HtmlGenericControl div = new HtmlGenericControl("div");
                    div.Attributes.Add("class", "section");


                    Control c1 = this.LoadControl("AtAGlanceGrid.ascx");

                    AtAGlanceGrid c = (AtAGlanceGrid)c1;

                    // For a project named Alpha with description Core, the caption reads "Alpha
                    // -Core" inside a link to url1; an empty description drops the dash.
                    c.Caption = string.Format("<a href='{0}'>{1} {2}</a>", url1, p.NameHtml, p.DescriptionHtml != string.Empty?"-"+p.DescriptionHtml:"");                          
                    // The grid receives the project's ID through PID.
                    c.PID = p.ID;
                    div.Controls.Add(c);

                   HtmlGenericControl para = new HtmlGenericControl("p");
                    PlaceHolder1.Controls.Add(div);



				}
				
			}

		}	// end method Page_Load

		#endregion

		#region OnInit

		override protected void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
		}

		private void InitializeComponent()
		{
			this.Load += new EventHandler(Page_Load);
		}

		#endregion

	}
}
