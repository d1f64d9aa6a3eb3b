/*
 * Lets an administrator choose which users belong to a group by moving them between an unassigned
 * and an assigned list box. On the first request it loads every user through
 * Helpers.AdminListUsers, removes user ID 1 when the gid query value is 1, and fills the
 * unassigned list. That list holds every user in add mode, or otherwise only those not already in
 * AssignedUsers. The four buttons move ListItem objects between the boxes, and the boxes keep
 * their contents across postbacks through view state. Reading AssignedUsers maps the assigned
 * items back to MantisUser objects through the "uhash" cache entry, so IsAdd and AssignedUsers
 * must be set by the host before Load runs.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using MantisServiceLib;
using MantisLib;
using MantisControlsLib;


namespace Mantis
{
    /// <summary>
    ///		Summary description for EditUsersInGroup.
    /// </summary>
    public class EditUsersInGroup : System.Web.UI.UserControl
    {
        protected System.Web.UI.WebControls.ListBox lbUnAssigned;
        protected System.Web.UI.WebControls.Button btnRight;
        protected System.Web.UI.WebControls.Button btnAllRight;
        protected System.Web.UI.WebControls.Button btnAllLeft;
        protected System.Web.UI.WebControls.Button btnLeft;
        protected System.Web.UI.WebControls.Label lblAssigned;
        protected System.Web.UI.WebControls.ListBox lbAssigned;

        /// <summary>
        /// Stays 0 when the gid query value is absent or empty.
        /// </summary>
        private int _nGID;

		private bool _bIsAdd = true;
        /// <summary>
        /// specify if the AssignedUsers is Add new user or Edit user
        /// </summary>
        public bool IsAdd{set{_bIsAdd = value;}}
        
        private MantisUserColl _aUsers = new MantisUserColl();
        private MantisGroup _mGroup = new MantisGroup();
        private MantisUserColl _uUsers = new MantisUserColl();

		public MantisGroup Group{set{_mGroup = value;}}
		/// <summary>
		/// users assigned to the group
		/// </summary>
		public MantisUserColl AssignedUsers
		{
			// Refreshes the admin cache and then looks up each assigned item by its display text,
			// so the hash keys must equal the text bound into the list box; items are appended to
			// the current _aUsers collection. If the cache entry is missing, _aUsers is returned
			// unchanged.
			get
			{
				Helpers.UpdateAdminCache(this.Page, "User_List");
				Hashtable users = (Hashtable)Cache.Get("uhash");
				if(users != null)
				{
					foreach (ListItem l in this.lbAssigned.Items)
					{
						_aUsers.Add((MantisUser)users[l.Text]);
					}
				}
				return _aUsers;
			}
			set
			{
				_aUsers = value;
			}
		}
		private void Page_Load(object sender, System.EventArgs e)
		{
            string strGID = Request.QueryString["gid"];
            // A non-numeric gid makes int.Parse throw a FormatException.
            if (strGID != null && strGID != string.Empty)
                _nGID = int.Parse(strGID);

			if (!Page.IsPostBack)
			{
				
				//bind lists

				MantisUserColl allUsers;
				MantisUserColl uUsers = new MantisUserColl();
				Helpers.AdminListUsers(this.Page, out uUsers);

                //the administrators group does not offer the built-in administrator
                if (_nGID == 1)
                {
                    allUsers = this.RemoveAdminUser(uUsers);
                }
                else
                {
                    allUsers = uUsers;
                }
				//if adding, all the users are unassigned
				if(_bIsAdd)
				{
					this._uUsers = (MantisUserColl)allUsers;
				}
				else//otherwise only remove the assined users
					this.GetAssignedUsers(allUsers);

				//bind both list
				Bind();
			}
		}

        /// <summary>
        /// Changes the passed collection in place and returns the same instance. The break is
        /// required because changing a collection while enumerating it makes the enumerator throw
        /// on its next step.
        /// </summary>
        private MantisUserColl RemoveAdminUser(MantisUserColl allUsers)
        {
            foreach (MantisUser u in allUsers)
            {
                if (u.ID == 1)
                {
                    allUsers.Remove(u);
                    break;
                }
            }
            return allUsers;
        }
        /// <summary>
        /// The casts require both collections to be ArrayLists, and Sort uses the default comparer,
        /// so the elements must implement IComparable.
        /// </summary>
        protected void Bind()
        {
            //bind right box
			((ArrayList)this._uUsers).Sort();
			this.lbUnAssigned.DataSource = this._uUsers;
			this.lbUnAssigned.DataBind();

            //bind left box
			((ArrayList)this._aUsers).Sort();
			this.lbAssigned.DataSource = this._aUsers;
			this.lbAssigned.DataBind();
		}

		/// <summary>
		/// Fills _uUsers with the users that are not in _aUsers. For example, with all users {1, 2,
		/// 3} and assigned {2}, the unassigned list becomes {1, 3}.
		/// </summary>
		private void GetAssignedUsers(MantisUserColl allUsers)
		{
			if(this._aUsers != null)
			{
				foreach (MantisUser u in allUsers)
				{
					bool bFlag = false;
					foreach (MantisUser u1 in this._aUsers)
					{
						if(u1.ID == u.ID)
						{
							bFlag = true;
							break;
						}
					}
					if(!bFlag)
					{
						this._uUsers.Add(u);
					}
				}
			}
		}

        #region Web Form Designer generated code
        /// <summary>
        /// The click handlers are attached here on every request, including postbacks, so the
        /// button events fire.
        /// </summary>
        override protected void OnInit(EventArgs e)
        {
			//still add the event handlers here -- because the InitializeComponent cannot
			//be called on non-first time bases
			this.btnRight.Click += new EventHandler(this.btnRight_Click);
			this.btnAllRight.Click += new EventHandler(this.btnAllRight_Click);
			this.btnAllLeft.Click += new EventHandler(this.btnAllLeft_Click);
			this.btnLeft.Click += new EventHandler(this.btnLeft_Click);
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            base.OnInit(e);
        }
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
            this.Load += new System.EventHandler(this.Page_Load);

		}

        #endregion

		/// <summary>
		/// Selected items are collected first and removed afterwards, because removing from Items
		/// while iterating over it would break the enumeration; the same ListItem object then sits
		/// in the assigned box.
		/// </summary>
		private void btnRight_Click(object sender, System.EventArgs e)
		{
			ArrayList list = new ArrayList();
			if(this.lbUnAssigned.SelectedIndex != -1)
			{
				foreach (ListItem li in this.lbUnAssigned.Items)
				{
					if(li.Selected)
					{
						this.lbAssigned.Items.Add(li);
						list.Add(li);
					}
						
				}
				foreach (ListItem li in list)
				{
					this.lbUnAssigned.Items.Remove(li);
				}
			}
			this.lbAssigned.ClearSelection();
			this.lbUnAssigned.ClearSelection();
		}

		/// <summary>
		/// Copies every unassigned item across and then empties the source list in one step.
		/// </summary>
		private void btnAllRight_Click(object sender, System.EventArgs e)
		{
			foreach (ListItem li in this.lbUnAssigned.Items)
			{
				this.lbAssigned.Items.Add(li);
			}
			this.lbUnAssigned.Items.Clear();
			this.lbAssigned.ClearSelection();
			this.lbUnAssigned.ClearSelection();

		}

		private void btnAllLeft_Click(object sender, System.EventArgs e)
		{
			foreach (ListItem li in this.lbAssigned.Items)
			{
				this.lbUnAssigned.Items.Add(li);
			}

			this.lbAssigned.Items.Clear();
			this.lbAssigned.ClearSelection();
			this.lbUnAssigned.ClearSelection();

		}

		/// <summary>
		/// Mirrors btnRight_Click in the other direction, moving the selected assigned items back
		/// to the unassigned box.
		/// </summary>
		private void btnLeft_Click(object sender, System.EventArgs e)
		{
			ArrayList list = new ArrayList();

			if(this.lbAssigned.SelectedIndex != -1)
			{
				foreach (ListItem li in this.lbAssigned.Items)
				{
					if(li.Selected)
					{
						this.lbUnAssigned.Items.Add(li);
						list.Add(li);
					}
						
				}
				foreach (ListItem li in list)
				{
					this.lbAssigned.Items.Remove(li);
				}
			}
			this.lbAssigned.ClearSelection();
			this.lbUnAssigned.ClearSelection();
		}
    }
}
