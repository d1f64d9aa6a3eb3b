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
    ///		Summary description for EditGroups.
    /// </summary>
    public class EditGroups : System.Web.UI.UserControl
    {
        protected System.Web.UI.WebControls.ListBox lbUnAssigned;
        protected System.Web.UI.WebControls.Button btnRight;
        protected System.Web.UI.WebControls.Button btnAllRight;
        protected System.Web.UI.WebControls.Button btnAllLeft;
        protected System.Web.UI.WebControls.Button btnLeft;
        protected System.Web.UI.WebControls.Label lblAssigned;
        protected System.Web.UI.WebControls.ListBox lbAssigned;

        private int _nUID;

		private bool _bIsAdd = true;
        /// <summary>
        /// specify if the AssignedUsers is Add new user or Edit user
        /// </summary>
        public bool IsAdd{set{_bIsAdd = value;}}

		
        private MantisGroupColl _aGroups = new MantisGroupColl();
        private MantisGroupColl _uGroups = new MantisGroupColl();
		private MantisUser _mUser = new MantisUser();
		public MantisUser User{set{_mUser = value;}}

        private MantisGroupColl _allGroups = new MantisGroupColl();

		/// <summary>
		/// groups assigned to the user
		/// </summary>
		public MantisGroupColl AssignedGroups
		{
			get
			{
				// Rebuilt on every read from the list box values, which are group IDs; int.Parse
				// throws if a value is not numeric.
				this._aGroups = new MantisGroupColl();
				foreach (ListItem l in this.lbAssigned.Items)
				{
					foreach (MantisGroup g in _allGroups)
					{
						if (g.ID == int.Parse(l.Value))
						{
							this._aGroups.Add(g);
						}
					}
				}
				return _aGroups;
			}
			set
			{
				// A null value is ignored, so the previous collection stays in place.
				if (value != null) 
                    _aGroups = value;
			}
		}
		private void Page_Load(object sender, System.EventArgs e)
		{
            string strUID = Request.QueryString["uid"];
            // int.Parse throws on a uid that is not numeric.
            if (strUID != null && strUID != string.Empty)
                _nUID = int.Parse(strUID);
			//give a border style, but no color -- this way the page can use the css color
			this.lbAssigned.BorderStyle = BorderStyle.Solid;
			if (!Page.IsPostBack)
			{
				

				this._allGroups = new MantisGroupColl();
				Helpers.ListGroups(this.Page, 0, out _allGroups);
				// All groups are kept in view state so that AssignedGroups can map IDs back to
				// groups on postback.
				this.ViewState["AllGroups"] = _allGroups;
			

				if(_bIsAdd)
				{
					// For user 1 in add mode, the unassigned list holds all groups except the
					// default admin group.
					if(_nUID == 1)
					{
						foreach (MantisGroup g in this._allGroups)
						{
							if (g.ID != 1) //default admin group
								this._uGroups.Add(g);
						}
					}
					else
						this._uGroups = this._allGroups; //all the groups
				}
				else//otherwise only list the unassigned groups
				{
					this.GetUnassignedGroups(this._allGroups);
				}

				//bind both list
				this.Bind();
			}
			else
			{
				// Restores the group list saved on the first load; this cast requires
				// MantisGroupColl to derive from ArrayList.
				ArrayList al = (ArrayList)this.ViewState["AllGroups"];
				foreach (MantisGroup g in al)
				{
					_allGroups.Add(g);
				}
			}
		}
        /// <summary>
        /// Binds only on the first load; on postback the list boxes keep their items through view
        /// state.
        /// </summary>
        protected void Bind()
        {
			
            //bind right box
			if(!Page.IsPostBack)
			{
				((ArrayList)this._uGroups).Sort();
				this.lbUnAssigned.DataSource = this._uGroups;
				this.lbUnAssigned.DataBind();

				//bind left box
				((ArrayList)this._aGroups).Sort();
				this.lbAssigned.DataSource = this._aGroups;
				this.lbAssigned.DataBind();
			}
        }

		private void GetUnassignedGroups(MantisGroupColl allGroups)
		{
			if(this._aGroups != null)
			{
				foreach (MantisGroup g in allGroups)
				{
					bool bFlag = false;
					foreach (MantisGroup g1 in this._aGroups)
					{
						if(g1.ID == g.ID)
						{
							bFlag = true;
							break;
						}
					}
					if(!bFlag)
					{
						// For user 1 the group with ID 1 is left out of the unassigned list.
						if(_nUID == 1)
						{
							if (g.ID != 1) //exclude top level admin group
								this._uGroups.Add(g);
						}
						else
							this._uGroups.Add(g);
					}
				}
			}
		}

        #region Web Form Designer generated code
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
		/// Selected items are collected first and removed afterwards, because removing them inside
		/// the foreach would break the enumeration.
		/// </summary>
		private void btnRight_Click(object sender, System.EventArgs e)
		{
			System.Collections.ArrayList list = new System.Collections.ArrayList();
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

		private void btnLeft_Click(object sender, System.EventArgs e)
		{
			System.Collections.ArrayList list = new System.Collections.ArrayList();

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
