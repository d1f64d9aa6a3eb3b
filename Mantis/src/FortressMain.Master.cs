using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.ComponentModel;
using System.Collections;
using System.Reflection;
using MantisLib;

namespace Mantis
{
	/// <summary>
	///		Master page holding the header, menu, sidebar and footer.
	///	</summary>
	public class FortressMain : System.Web.UI.MasterPage
	{
		protected HtmlHead pagehead;
		protected HtmlLink brandingSytle;
		protected HtmlLink LinkShortcutIcon;
		protected ContentPlaceHolder head;
		protected ContentPlaceHolder helpers;
		protected HtmlGenericControl thebody;
		protected HtmlForm form1;
		protected ScriptManager ScriptManager1;
		protected Panel master_header;
		protected HyperLink HyperlinkUserName;
		protected HtmlGenericControl listItemServerHome;
		protected LinkButton LinkButtonServerHome;
		protected HtmlGenericControl listItemPrefs;
		protected HyperLink LinkButtonPrefs;
		protected HtmlGenericControl listItemHelp;
		protected HyperLink LinkButtonHelp;
		protected HtmlGenericControl listItemAbout;
		protected HyperLink LinkButtonAbout;
		protected HtmlGenericControl listItemLogout;
		protected LinkButton LinkButtonLogout;
		protected HtmlGenericControl menu;
		protected FortressMainTabs FortressMainTabs1;
		protected GoToControl GoToControl1;
		protected Panel sidebarpanel;
		protected ContentPlaceHolder ContentPlaceHolderSidebar;
		protected Panel panelmasterbody;
		protected Literal LiteralTitle;
		protected ContentPlaceHolder ProjectNavigation;
		protected ContentPlaceHolder ContentPlaceHolderButtons;
		protected ContentPlaceHolder ContentPlaceHolderBody;
		protected HyperLink HyperLinkDorlaRen;
		protected Label labelfooter;
		protected SiteMapDataSource SiteMapDataSource1;

	   #region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			base.OnInit(e);
			// Runs at init so the favicon link is set before the head renders.
			LinkShortcutIcon.Attributes["href"] = VaultLib.Brander.FavIconName;
		}
				#endregion
        private string _strHelpID = string.Empty;

		public string HelpID
		{
			get{return this._strHelpID;}
			set{this._strHelpID = value;}
		}
				
		/// <summary>
		/// Write-only; replaces the body element's onclick script.
		/// </summary>
		public string SetBodyAtribute
		{			
			set{thebody.Attributes["onclick"] = value;}
		}
		/// <summary>
		/// Project ID from the pid query or, failing that, the session; 0 means none.
		/// </summary>
		private int _nPID = 0;
		private MantisProject _mp = null;

		/// <summary>
		/// Joins the current node and its ancestors with " - ", so Details under Project under Home
		/// gives "Details - Project - Home". The node's Description becomes the help link's hid
		/// value.
		/// </summary>
		public void UpdatePageTitle()
		{
			this.Page.Title = VaultLib.Brander.ProductName;
			string t = string.Empty;

			if (System.Web.SiteMap.CurrentNode != null)
			{
				SiteMapNode sn = System.Web.SiteMap.CurrentNode;

				t = sn.Title;
				this.LinkButtonHelp.NavigateUrl = MantisServiceLib.Helpers.GenerateURL("Help.aspx", "hid=" + sn.Description);

				sn = sn.ParentNode;
				while(sn != null)
				{
					t = t + " - " + sn.Title;
					sn = sn.ParentNode;
				}
			}

			string s = this.Request.QueryString["pid"];
			if (s != null && s.Length > 0)
			{
				_nPID = Int32.Parse(s);
				SetProjectFromID();

				string c = this.Request.QueryString["itemid"];

				// The item ID is HTML-encoded before it enters the title; itemid=42 turns "Item
				// Details" into "Item 42".
				if (c != null && c.Length > 0)
                    t = t.Replace("Item Details", "Item " + HttpUtility.HtmlEncode(c));

				// Titles carry XXXPROJECTXXX in place of the project name; without a project, the
				// marker and one separator are removed, so "A - XXXPROJECTXXX - B" becomes "A -
				// B".
				if (_mp != null)
					t = t.Replace("XXXPROJECTXXX", _mp.NameHtml);
				else
				{
					t = t.Replace(" - XXXPROJECTXXX - ", " - ");
					t = t.Replace("XXXPROJECTXXX", "");
				}
			}

			// Overwrites the product name set at the start, even when t is empty.
			this.Page.Title = t;
		}
		
		/// <summary>
		/// LiteralTitle takes the page's own title, because UpdatePageTitle only replaces it at the
		/// end of this method.
		/// </summary>
		protected void Page_Load(object sender, System.EventArgs e)
		{
			this.LiteralTitle.Text = Page.Title;
			if (VaultLib.Brander.IsVaultStd())
				brandingSytle.Attributes["href"] = "Style/vaultstdbranding.css";

			if (this.Page is AddItemExternal)
				this.master_header.Visible = false;

            try
            {
                AssemblyCopyrightAttribute attribute = (AssemblyCopyrightAttribute)Attribute.GetCustomAttribute(System.Reflection.Assembly.GetExecutingAssembly(), typeof(AssemblyCopyrightAttribute));
                labelfooter.Text = attribute.Copyright;
            }
            catch
            {
                labelfooter.Text = "Copyright © 2004-2012, ";
            }

			// The name is shown only for a non-empty string; a non-string session value makes the
			// cast throw and hides the link.
			try
			{
				string s = (string)this.Session["Login"];
				if (s != null && s.Length > 0)
				{
                    HyperlinkUserName.Text = s;
					HyperlinkUserName.Visible = true;
				}
			}
			catch
			{
                HyperlinkUserName.Visible = false;
			}

			UpdatePageTitle();
		}

		/// <summary>
		/// Without a positive query ID the session pid is used; a miss in Proj_ID_Hash, or no table
		/// at all, goes to RefreshProjectInfo.
		/// </summary>
		private void SetProjectFromID()
		{
			if (_nPID <=0)
			{
				if (this.Session["pid"] != null)
					_nPID = (int)Session["pid"];
			}
			
			if (_nPID > 0)
			{
				Hashtable ht = (Hashtable)this.Page.Session["Proj_ID_Hash"];
				if (ht != null)
				{
					_mp = (MantisProject)ht[_nPID.ToString()];
					if (_mp != null)
						this.Page.Session["CurrentProject"] = _mp;
					else
						RefreshProjectInfo();
				}
				else
					RefreshProjectInfo();
			}			
		}

		private void CheckForConsistancy()
		{
			if (_nPID != 0 && _mp.ID != _nPID)
			{
				Hashtable ht = (Hashtable)this.Page.Session["Proj_ID_Hash"];
				if (ht != null)
				{
					_mp = (MantisProject)ht[_nPID.ToString()];
					if (_mp != null)
						this.Page.Session["CurrentProject"] = _mp;
					else
						RefreshProjectInfo();
				}
				else
					RefreshProjectInfo();
			}
		}


		/// <summary>
		/// Calls ListProjects, then reads Proj_ID_Hash again; if the project is still missing, _mp
		/// ends null and CurrentProject keeps its old value.
		/// </summary>
		private void RefreshProjectInfo()
		{
			MantisProjectColl mpc = null;
			MantisServiceLib.Helpers.ListProjects(this.Page, out mpc);
			try
			{
				Hashtable ht = (Hashtable)this.Page.Session["Proj_ID_Hash"];
				if (ht != null)
				{
					_mp = (MantisProject)ht[_nPID.ToString()];
					if (_mp != null)
						this.Page.Session["CurrentProject"] = _mp;
					
				}
			}
			catch
			{
				throw;
			}
		}

		private void LinkButtonHelp_Click(object sender, System.EventArgs e)
		{
		}

		protected void LinkButtonLogout_Click1(object sender, System.EventArgs e)
		{
			if (this.Response.Cookies["login_cookie"] != null)
				this.Response.Cookies["login_cookie"].Expires = System.DateTime.Now.AddDays(-1);
	
			MantisServiceLib.Helpers.DeleteSession(this.Session, this.Response);
		}

		/// <summary>
		/// Clearing CurrentProject first leaves no project selected on Default.aspx.
		/// </summary>
		protected void LinkButtonServerHome_Click1(object sender, System.EventArgs e)
		{
			this.Session["CurrentProject"] = null;
			Response.Redirect("Default.aspx");
		}
	}
}
