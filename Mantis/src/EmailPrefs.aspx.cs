    /*
     * Shows and saves a user's email notification preferences: the HTML mail choice, a global
     * notification setting and, when a pid is given, a setting for that project. Page_Load finds
     * the project name in session and shows the project section only when a pid is present. It
     * loads the current settings from the service on the first request and keeps each dropdown
     * enabled only while its checkbox is ticked. ButtonSubmit_Click turns each ticked checkbox
     * into a one-entry notification collection and sends both collections, plus the HTML flag, to
     * the service.
     */
    namespace Mantis
{
	using System;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using MantisLib;
	using MantisServiceLib;
	using MantisServiceAPI;
	
	public class EmailPrefs : MantisServiceLib.DragnetPage
	{
		/// <summary>
		/// Used in the labels when no project is found in session.
		/// </summary>
		private string _strProjTitle = "current";
		/// <summary>
		/// Re-read from the query string on every load, so any change LoadControlData makes to it
		/// does not carry over to a postback.
		/// </summary>
		private string _strPID = String.Empty;
		private bool _bHTML;
		private EmailNotificationColl _projectEN;
		private EmailNotificationColl _globalEN;
		protected MantisControlsLib.PreferenceTabs sidebar;
		protected MantisControlsLib.Footer Footer1;
		protected System.Web.UI.WebControls.Literal LiteralProjTitle;
		protected System.Web.UI.WebControls.Panel ProjectDiv;
		protected System.Web.UI.WebControls.CheckBox CheckBoxHTML;
		protected System.Web.UI.WebControls.CheckBox CheckBoxGlobal;
		protected System.Web.UI.WebControls.DropDownList DropDownListGlobal;
		protected System.Web.UI.WebControls.Button ButtonSubmit;
		protected System.Web.UI.WebControls.CheckBox CheckBoxProject;
		protected System.Web.UI.WebControls.DropDownList DropDownListProject;
		protected MantisControlsLib.ProjectTitle ProjectTitle1;
		protected System.Web.UI.WebControls.Label labelMessage;
		
		private void Page_Load(object sender, System.EventArgs e)
		{
			_strPID = this.Request.QueryString["pid"];
			this.Page.Title = "Email Preferences";

			// If no current project is in session, this falls back to a session table keyed by the
			// pid string. Any match is cached as the current project.
			MantisProject mProj = Session["CurrentProject"] as MantisProject;
			if(mProj == null)
			{
				System.Collections.Hashtable htbl = Session["Proj_ID_Hash"] as System.Collections.Hashtable;
				if(htbl != null)
				{
					mProj = htbl[_strPID] as MantisProject;
					if(mProj != null){
						Session["CurrentProject"] = mProj;	
					}
				}
			}

			if(mProj != null)
			{			
				_strProjTitle = mProj.Name;
			}

			if(String.IsNullOrEmpty(_strPID) == false)
			{
				ProjectDiv.Visible = true;
			}

			LiteralProjTitle.Text = String.Format("{0} Options", _strProjTitle);
			CheckBoxProject.Text = String.Format("Send email on activity for items in the {0} project", _strProjTitle);

			if(!this.Page.IsPostBack)
			{
				LoadControlData();
			}

			// Runs on every load so the dropdowns follow the checkbox state that was posted back.
			DropDownListProject.Enabled = CheckBoxProject.Checked;
			DropDownListGlobal.Enabled = CheckBoxGlobal.Checked;
		}

		private void LoadControlData()
		{
			// Both dropdowns get the values 1 and 2, which ButtonSubmit_Click parses and casts
			// back to EmailAction.
			ListItem liGlobalItemsAssNone = new ListItem("All items", 1.ToString());
			ListItem liGlobalItemsAssMe = new ListItem("Items assigned to me", 2.ToString());
			ListItem liProjectItemsAssNone = new ListItem("All items", 1.ToString());
			ListItem liProjectItemsAssMe = new ListItem("Items assigned to me", 2.ToString());
			
			DropDownListGlobal.Items.Add(liGlobalItemsAssNone);
			DropDownListGlobal.Items.Add(liGlobalItemsAssMe);
			DropDownListProject.Items.Add(liProjectItemsAssNone);
			DropDownListProject.Items.Add(liProjectItemsAssMe);

			if(_strPID == null || _strPID == String.Empty)
			{
				// A missing project is sent to the service as -1.
				_strPID = "-1";
			}

            MantisServiceLib.Helpers.ListEmailPrefs(this.Page, int.Parse(_strPID), out _bHTML, out _projectEN, out _globalEN);

			CheckBoxHTML.Checked = _bHTML;

			if(_projectEN != null)
			{
				CheckBoxProject.Checked = _projectEN.Count > 0;

				if(_projectEN.Count > 0)
				{
					// Only the first notification's action selects the dropdown entry. That value
					// must be one of the two added above.
					DropDownListProject.SelectedValue = ((int)_projectEN[0].EmailAction).ToString();
				}
			}
			
			// The next block overrides this when the collection exists. As a result, the box ends
			// up checked only when the global collection has at least one entry.
			CheckBoxGlobal.Checked = !(_globalEN == null);

			if(_globalEN != null)
			{
				CheckBoxGlobal.Checked = _globalEN.Count > 0;

				if(_globalEN.Count > 0)
				{
					DropDownListGlobal.SelectedValue = ((int)_globalEN[0].EmailAction).ToString();
				}
			}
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
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.ButtonSubmit.Click += new System.EventHandler(this.ButtonSubmit_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		private void ButtonSubmit_Click(object sender, System.EventArgs e)
		{
			EmailNotificationColl projectENColl = null;
			EmailNotificationColl globalENColl = null;
			int nPID = -1;

			// Uses the same -1 default as LoadControlData.
			if(_strPID == null || _strPID == String.Empty)
			{
				nPID = -1;
			}
			else
			{
				nPID = int.Parse(_strPID);
			}
			if(CheckBoxProject.Checked)
			{
				// An unchecked box leaves its collection null, and the service helper receives
				// that null for that scope. The project collection carries the project ID; the
				// global one carries 0.
				projectENColl = new EmailNotificationColl(nPID);
				EmailNotification en = new EmailNotification();
				en.EmailAction = (EmailAction)int.Parse(DropDownListProject.SelectedValue);
				en.ItemTypeID = 0;
				projectENColl.Add(en);
			}

			if(CheckBoxGlobal.Checked)
			{
				globalENColl = new EmailNotificationColl(0);
				EmailNotification en = new EmailNotification();
				en.EmailAction = (EmailAction)int.Parse(DropDownListGlobal.SelectedValue);
				en.ItemTypeID = 0;
				globalENColl.Add(en);
			}

			MantisServiceLib.Helpers.UpdateEmailPrefs(this.Page, CheckBoxHTML.Checked, nPID, projectENColl, globalENColl);
			labelMessage.Text = "Your email settings have been saved.";
		}
		
		protected void CheckBoxGlobal_CheckedChanged(object sender, System.EventArgs e)
		{
			DropDownListGlobal.Enabled = CheckBoxGlobal.Checked;
		}

		protected void CheckBoxProject_CheckedChanged(object sender, System.EventArgs e)
		{
			DropDownListProject.Enabled = CheckBoxProject.Checked;
		}
	}
}
