/*
 * Shows a form that creates a group or edits an existing one, driven by the IsAdd flag and the pid
 * and gid query-string values. Page_Load reads those values on every request. On first load it
 * decides whether the project picker is shown and, in edit mode, fills the form through
 * LoadGroupInfo, which also caches the group in session. On postback the cached group is reused,
 * so ButtonSubmit_Click can write the form fields onto it and send it to Helpers.ModifyGroup,
 * while add mode sends a new group to Helpers.AddGroup.
 */
namespace Mantis
{
	using System;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using MantisLib;
    using MantisControlsLib;
    using MantisServiceLib;

	public class AddEditGroupControl : System.Web.UI.UserControl
	{
        protected EditUsersInGroup ctrlEditUsers = new EditUsersInGroup();
        protected System.Web.UI.WebControls.Button ButtonSubmit;
        protected System.Web.UI.WebControls.Button ButtonCancel;
        protected System.Web.UI.WebControls.Label lblProject;
        protected System.Web.UI.WebControls.Label lblGroupName;
        protected System.Web.UI.WebControls.TextBox txtGroupName;
        protected System.Web.UI.WebControls.Label lblDescription;
        protected System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator2;
        protected MantisControlsLib.ProjectDropDownList ProjectDropDownList;
        protected System.Web.UI.HtmlControls.HtmlTableRow projectrow;
        private bool _bIsAdd = true;
        private int _nGID;
        /// <summary>
        /// Can be null after a lookup; LoadGroupInfo and ButtonSubmit_Click both check for that.
        /// </summary>
        private MantisGroup _mGroup = new MantisGroup();
        protected System.Web.UI.WebControls.TextBox txtDesc;
        protected System.Web.UI.WebControls.ValidationSummary ValidationSummary1;
        protected System.Web.UI.WebControls.RegularExpressionValidator RegularExpressionValidator1;
        /// <summary>
        /// Stays 0 when pid is absent or empty, and 0 means no fixed project.
        /// </summary>
        private int _nPID;

        /// <summary>
        /// Defaults to true; the host must set it before Load, because Page_Load copies it to
        /// ctrlEditUsers and branches on it.
        /// </summary>
        public bool IsAdd
        {
            get{ return _bIsAdd;}
            set{ _bIsAdd = value; }
        }

		private void Page_Load(object sender, System.EventArgs e)
		{
            txtGroupName.Focus();

            // check to see that there is a querystring projectid
            string pid = Request.QueryString["pid"];
            // Only null and empty fall back to 0; a non-numeric pid makes int.Parse throw
            // FormatException.
            if (pid != null && pid != string.Empty)
            {
                _nPID = int.Parse(pid);
            }           

            ctrlEditUsers.IsAdd = _bIsAdd;
            if( !_bIsAdd )
            {
                string gid = Request.QueryString["gid"]; 
                if( gid != null )
                {
                    // If gid is missing, _nGID stays 0 and the lookups use 0.
                    _nGID = int.Parse(gid);
                }
            }

            if( !Page.IsPostBack )
            {
                // Example: adding with pid=7 hides the picker and its row, and the submit uses 7;
                // adding with no pid shows the picker; editing always hides it.
                if( _bIsAdd && _nPID == 0)
                {
                    ProjectDropDownList.Visible = true;
                    lblProject.Visible = true;
                }
                else
                {
                    ProjectDropDownList.Visible = false;
                    lblProject.Visible = false;
                    projectrow.Visible = false;
                }

                if( !_bIsAdd )
                {
                    LoadGroupInfo();
                }
            }
            else // postback
            {
                if( !_bIsAdd )
                {
                    // On postback, edit mode takes the group from session (stored by
                    // LoadGroupInfo), so fields not on the form keep their loaded values. It is
                    // reloaded only when the session holds no group or another one.
                    _mGroup = Session["curGroup"] as MantisGroup;
                    if( _mGroup == null || _mGroup.ID != _nGID )
                    {
                        MantisServiceLib.Helpers.ListGroup(this.Page, _nGID, out _mGroup);
                    }
                }
            }
		}

		#region Web Form Designer generated code

		/// <summary>
		/// Raises Init event.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnInit(EventArgs e)
		{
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
			this.ButtonCancel.Click += new System.EventHandler(this.ButtonCancel_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

        #region LoadGroupInfo
        /// <summary>
        /// Fetches the group by _nGID and, only when one is found, fills the form and stores it
        /// under curGroup for the postback path in Page_Load.
        /// </summary>
        private void LoadGroupInfo()
        {
            MantisServiceLib.Helpers.ListGroup(this.Page, _nGID, out _mGroup);
            if(_mGroup != null)
            {
                this.txtGroupName.Text = _mGroup.Name;
                this.txtDesc.Text = _mGroup.Description;
                ctrlEditUsers.AssignedUsers = _mGroup.Members;
                Session["curGroup"] = _mGroup;
            }
        }
        #endregion

        #region ButtonSubmit/Cancel Events
        private void ButtonSubmit_Click(object sender, System.EventArgs e)
        {
            if (Page.IsValid)
            {
                if (_bIsAdd)
                {
                    _mGroup = new MantisGroup();
                    _mGroup.Name = this.txtGroupName.Text;
                    _mGroup.Description = this.txtDesc.Text;
                    _mGroup.Members = ctrlEditUsers.AssignedUsers;
                    // assign the group to one project only
                    if( _nPID == 0 )
                        _mGroup.ProjectID = int.Parse(this.ProjectDropDownList.SelectedValue);
                    else
                        _mGroup.ProjectID = _nPID;

                    Helpers.AddGroup(Page, _mGroup);
                }
                else
                {
                    // If neither the session nor the reload produced a group, the click saves
                    // nothing.
                    if (_mGroup == null)
                        return;
                    // Only ID, name, description and members are overwritten, so other loaded
                    // fields go back unchanged.
                    _mGroup.ID = _nGID;
                    _mGroup.Name = this.txtGroupName.Text;
                    _mGroup.Description = this.txtDesc.Text;
                    _mGroup.Members = ctrlEditUsers.AssignedUsers;

                    Helpers.ModifyGroup(Page, _mGroup);
                }
            }
        }

        private void ButtonCancel_Click(object sender, System.EventArgs e)
        {
            // Example: no pid gives the plain groups list; pid=7 passes "7" to
            // Helpers.GenerateProjURL for a project-scoped URL.
            if(_nPID == 0)
            {
                Response.Redirect("/VaultService/Admin/Groups.aspx");
                return;
            }
            
            // pass the projectid instead of groupid
            Response.Redirect(Helpers.GenerateProjURL("/VaultService/Admin/Groups.aspx",
                _nPID.ToString()));
        }
        #endregion
	}
}
