/*
 * Writes the start of the HTML page itself during Load: the doctype, the head, a title chosen by
 * page type, meta tags and stylesheets. It also shows or hides the navigation links for the kind
 * of page. The hosting page sets IsLogin, IsError, IsAbout, HelpID, PID, Title and DocTitleType
 * before Load runs. For project pages, the project in session is checked against the requested
 * PID. If it differs or is missing, the project is looked up in the session's Proj_ID_Hash table,
 * and Helpers.ListProjects is called before a second lookup.
 */
using System;
using System.Collections;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using MantisLib;
using MantisServiceLib;
using MantisServiceAPI;
using VaultLib;

namespace Mantis
{
	public partial class Header : System.Web.UI.UserControl
	{
		#region consts
		#endregion
		#region enums
		#endregion
		#region fields
		String				_strTitle = String.Empty;
		String              _strPageType = String.Empty;
		String              _strDocTitle = String.Empty;
		String              _strProjName = String.Empty;
		/// <summary>
		/// -1 means the page set no PID; only then is the pid query value read.
		/// </summary>
		Int32               _nPID = -1;
		string              _strLogin = String.Empty;

		//Page-specific properties can be set here
		//is this the login page?
		private	bool		_bIsLogin;
		//is this an error page?
		private	bool		_bIsError;
		/// <summary>
		/// Checked after IsLogin and IsError, so it only matters when both of those are false.
		/// </summary>
		private bool        _bIsAbout;
		private	string		_strHelpID;

		/// <summary>
		/// Project resolved for a titleProject page. When found by lookup, it is also stored back
		/// into session as CurrentProject.
		/// </summary>
		private MantisProject   _mp = null;
		#endregion
		#region properties
		public virtual bool	IsLogin
		{
			set { _bIsLogin = value; }
		}
		public virtual bool IsAbout
		{
			set { _bIsAbout = value; }
		}
		public virtual bool	IsError
		{
			set { _bIsError = value; }
		}
		public string HelpID
		{
			get { return _strHelpID;	}
			set { _strHelpID = value;	}
		}
		/// <summary>
		/// Set by the page to override the pid query value; any value other than -1 is used as
		/// given.
		/// </summary>
		public int PID
		{
			get { return _nPID; }
			set { _nPID = value; }
		}
		public string	Title
		{
			get { return _strDocTitle;	}
			set { _strDocTitle = value;	}
		}
		public string	DocTitleType
		{
			get { return _strPageType;	}
			set { _strPageType = value;	}
		}
		/// <summary>
		/// Filled only for titleProject pages; otherwise it stays empty.
		/// </summary>
		public string ProjName
		{
			get { return _strProjName; }
		}
		#endregion
		#region event handlers
		private void Page_Load(object sender, System.EventArgs e)
		{
			// The help link carries HelpID as hid; a null HelpID gives "hid=" with no value.
			LinkButtonHelp.NavigateUrl = Helpers.GenerateURL("Help.aspx", new string[]{"hid=" + _strHelpID});

			Response.Write ("<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.0 Transitional//EN\" >");
			Response.Write("<HTML>\n");
			Response.Write("<HEAD runat=server>\n");
			// Only these three page types write a title. Any other DocTitleType gets no title, and
			// _strLogin stays empty.
			switch ( _strPageType )
			{
				case "titleNoProject":
					LinkButtonPrefs.NavigateUrl = "DisplayPrefs.aspx";
					try
					{
						// Any exception here, such as a resource string that does not fit the two
						// arguments, leaves the title out instead of failing the page.
						_strLogin = (String) Session["Login"];
						Response.Write( String.Format( Resources.PageStrings.GetString( _strPageType ), Server.HtmlEncode( _strLogin ), Server.HtmlEncode( _strDocTitle ) ) );
					}
					catch
					{
					}
					break;
				case "titleLogin":
					Response.Write( String.Format( Resources.PageStrings.GetString( _strPageType ) ) );
					break;
				case "titleProject":
					_strProjName = string.Empty;
					_strLogin = (String) Session["Login"];
					_mp = (MantisProject) (this.Page).Session["CurrentProject"];

					//make sure this is the project they intended
					if ( _nPID == -1 )
					{
						// A non-numeric pid makes int.Parse throw out of Load. An empty or absent
						// pid leaves the value at -1.
						String strPID = ( this.Page ).Request.QueryString["pid"];
						if (strPID != null && strPID != String.Empty)
							_nPID = int.Parse(strPID);
					}
					//double check on this with the current pid
					//check the ids if you dont have a project
					if ( _mp != null )
					{
						// Replaces a session project whose ID differs from the requested PID.
						CheckForConsistancy();
					}

					if ( _mp == null  )
					{
						// Runs when there was no session project, or when the consistency check
						// found none. It does nothing unless PID is positive.
						SetProjectFromID();
					}
					
					if ( _mp != null )
					{
						_strProjName = _mp.Name;		
					}
					
					// The preferences link carries the PID even when it is still -1.
					LinkButtonPrefs.NavigateUrl = Helpers.GenerateProjURL("DisplayPrefs.aspx", _nPID.ToString(), null);
					Response.Write(String.Format(Resources.PageStrings.GetString(_strPageType), Server.HtmlEncode(_strProjName), Server.HtmlEncode(_strLogin), Server.HtmlEncode(_strDocTitle)));

					break;
			}
			Response.Write ("<meta name=\"GENERATOR\" Content=\"Microsoft Visual Studio .NET 7.1\">");
			Response.Write ("<meta name=\"CODE_LANGUAGE\" Content=\"C#\">");
			Response.Write ("<meta name=\"vs_defaultClientScript\" content=\"JavaScript\">");
			Response.Write ("<meta name=\"vs_targetSchema\" content=\"http://schemas.microsoft.com/intellisense/ie5\">");
			Response.Write ("<LINK href=\"Style/vaultpro.css\" type=\"text/css\" rel=\"stylesheet\">");
			Response.Write (String.Format("<link href='Style/{0}' type='text/css' rel='stylesheet' />", VaultLib.Brander.BrandingCSS));
			Response.Write(String.Format("<link rel=\"shortcut icon\" href=\"../VaultService/{0}\" type=\"image/x-icon\" />", VaultLib.Brander.FavIconName));
			
			LinkButtonHelp.Visible = true;

			// The flags are checked in order, so IsLogin wins over IsError and IsAbout. All three
			// hide logout and server home; only the about page also hides its own link.
			if ( _bIsLogin )
			{
				LinkButtonLogout.Visible = false;
				LinkButtonServerHome.Visible = false;
				listItemServerHome.Visible = false;
				listItemLogout.Visible = false;
			}
			else if ( _bIsError )
			{
				LinkButtonLogout.Visible = false;
				LinkButtonServerHome.Visible = false;
				listItemServerHome.Visible = false;
				listItemLogout.Visible = false;

			}
			else if ( _bIsAbout )
			{
				LinkButtonLogout.Visible = false;
				LinkButtonServerHome.Visible = false;
				listItemServerHome.Visible = false;
				listItemLogout.Visible = false;
                LinkButtonAbout.Visible = false;
                listItemAbout.Visible = false;
			}
			else
			{
				LinkButtonLogout.Visible = true;
				LinkButtonServerHome.Visible = true;
                LinkButtonAbout.Visible = true;
				listItemServerHome.Visible = true;
				listItemLogout.Visible = true;
				LabelUsername.Text = "You are logged in as: " + Server.HtmlEncode(_strLogin);
				LabelUsername.Visible = true;
			}

		}

		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			// InitializeComponent runs before base.OnInit, so the Load handler is attached before
			// the Load event fires.
			base.OnInit(e);
		}

		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.LinkButtonServerHome.Click += new System.EventHandler(this.LinkButtonServerHome_Click);
			this.LinkButtonLogout.Click += new System.EventHandler(this.LinkButtonLogout_Click);
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion
		#region public and general methods
		/// <summary>
		/// Looks the PID up in the session Proj_ID_Hash table, whose keys are PID strings. A miss
		/// or a missing table goes to RefreshProjectInfo. A PID of 0 or below leaves _mp unchanged.
		/// </summary>
		void SetProjectFromID()
		{
			if ( _nPID > 0 )
			{
				Hashtable hashPID = (Hashtable)Page.Session["Proj_ID_Hash"];
				if ( hashPID != null )
				{
					_mp = (MantisProject)hashPID[ _nPID.ToString() ];
					if ( _mp != null )
					{
						Page.Session["CurrentProject"] = _mp;
					}
					else
					{
						RefreshProjectInfo();
					}
				}
				else
				{
					RefreshProjectInfo();
				}
			}
		}

		void CheckForConsistancy( )
		{
			// Only a PID of 0 skips the check. The unset value -1 still takes part in the
			// comparison and is looked up as the key "-1".
			if ( _nPID != 0 &&_mp.ID != _nPID )
			{
				Hashtable hashPID = (Hashtable)Page.Session["Proj_ID_Hash"];
				if ( hashPID != null )
				{
					_mp = (MantisProject)hashPID[ _nPID.ToString() ];
					if ( _mp != null )
					{
						Page.Session["CurrentProject"] = _mp;
					}
					else
					{
						RefreshProjectInfo();
					}
				}
				else
				{
					RefreshProjectInfo();
				}
			}
		}

		/// <summary>
		/// Calls Helpers.ListProjects, then retries the Proj_ID_Hash lookup. If the table or the
		/// entry is still missing, _mp keeps its current value.
		/// </summary>
		void RefreshProjectInfo()
		{
			// if the id is not correctly set then pull the list
			MantisProjectColl projects = null;
			Helpers.ListProjects( Page, out projects );

			try
			{
				Hashtable hashPID = (Hashtable)Page.Session["Proj_ID_Hash"];
				if ( hashPID != null )
				{
					_mp = (MantisProject)hashPID[ _nPID.ToString() ];
					if ( _mp != null )
					{
						Page.Session["CurrentProject"] = _mp;
					}
				}
			}
			catch
			{
				// Rethrows unchanged, so errors reach the caller and then Load.
				throw;
			}
		}
		#endregion
		#region event handlers

		private void LinkButtonServerHome_Click(object sender, System.EventArgs e)
		{
			// Clears the current project so the home page starts without one.
			Session["CurrentProject"] = null;
			Response.Redirect("Default.aspx");
		}

		private void LinkButtonHelp_Click(object sender, System.EventArgs e)
		{
		}

		private void LinkButtonLogout_Click(object sender, System.EventArgs e)
		{
			// log out, go to the login page remove all sessions
			if (Response.Cookies["login_cookie"] != null) 
			{
				// Setting the expiry to a day in the past makes the browser drop the login cookie.
				// Helpers.DeleteSession is then called with the session and the response.
				Response.Cookies["login_cookie"].Expires = System.DateTime.Now.AddDays( -1d); 
			}
			Helpers.DeleteSession( Session, Response );
		}
		#endregion
	}
}
