	/*
	 * A user control that lets the user move a project's groups between an unassigned list box and
	 * an assigned list box. On the first request, Page_Load fetches the project's groups from the
	 * service, drops deleted ones and saves the rest in view state. It then fills both lists,
	 * splitting the groups by the AssignedGroups value set beforehand. On postbacks it only
	 * restores the full group list from view state. The four buttons move ListItem objects between
	 * the boxes, and reading AssignedGroups turns the assigned box back into group objects by
	 * matching IDs against the full list.
	 */
	namespace Mantis
{
    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.Web;
    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;
	using MantisLib;
	using MantisServiceLib;
	using MantisServiceAPI;

	public class EditPublicGroups : System.Web.UI.UserControl
	{
		protected System.Web.UI.WebControls.ListBox lbUnAssigned;
		protected System.Web.UI.WebControls.Button btnRight;
		protected System.Web.UI.WebControls.Button btnAllRight;
		protected System.Web.UI.WebControls.Button btnAllLeft;
		protected System.Web.UI.WebControls.Button btnLeft;
		protected System.Web.UI.WebControls.Label lblAssigned;
		protected System.Web.UI.WebControls.ListBox lbAssigned;
		private int _nPID;
		/// <summary>
		/// Non-deleted groups of the project, rebuilt on each request from the service or from view
		/// state. This is the lookup table that AssignedGroups matches against.
		/// </summary>
		private MantisGroupColl _allGroups = new MantisGroupColl();
		private MantisGroupColl _aGroups = new MantisGroupColl();
		private MantisGroupColl _uGroups = new MantisGroupColl();
		protected System.Web.UI.WebControls.Label lblHeader;
		protected System.Web.UI.WebControls.Label lblMessage;
		protected System.Web.UI.WebControls.Label Label1;
		protected System.Web.UI.WebControls.Label lblUnassigned;

		public MantisGroupColl AssignedGroups
		{
			get
			{

				// Rebuilt from the list box on each read, so it reflects moves made by the
				// buttons. An item whose ID is not in _allGroups is left out.
				_aGroups = new MantisGroupColl();
				foreach(ListItem lbi in lbAssigned.Items)
				{
					foreach(MantisGroup mg in _allGroups)
					{
						if(mg.ID == int.Parse(lbi.Value))
						{
							_aGroups.Add(mg);
						}
					}
				}

				return _aGroups;
			}
			set
			{
				// Null becomes an empty collection, so GetUnassignedGroups then treats every group
				// as unassigned. The setter must run before the first Load for the initial split
				// to use it.
				if(value != null)
				{
					_aGroups = value;
				}
				else
				{
					_aGroups = new MantisGroupColl();
				}
			}
		}

        public bool Enabled 
        {
            set
            {
		        // Enables or disables every label, list and button together. There is no getter.
		        lblUnassigned.Enabled = lblMessage.Enabled = lblHeader.Enabled = lbAssigned.Enabled = lbUnAssigned.Enabled = btnAllLeft.Enabled = btnAllRight.Enabled = btnRight.Enabled = btnLeft.Enabled =  lblAssigned.Enabled = value;
            }
                
        }
		
		private void Page_Load(object sender, System.EventArgs e)
		{
			string strPID = Request.QueryString["pid"];

			if(strPID != null && strPID != String.Empty)
			{
				_nPID = int.Parse(strPID);
			}

			//set border style of the assigned list
			lbAssigned.BorderStyle = BorderStyle.Solid;
		
			// The lists are filled only on the first request. After that, their contents,
			// including items the user moved, come back through view state.
			if(!Page.IsPostBack)
			{
				//get all the groups from the web service  
				MantisGroupColl groups = new MantisGroupColl();
                MantisServiceLib.Helpers.ListGroups(this.Page, _nPID, out groups);

                foreach (MantisGroup gr in groups)
                {
                    if (gr.Status != DbStatus.Deleted)
                    {
                        _allGroups.Add(gr);
                    }
                }

				this.ViewState["AllGroups"]  = _allGroups;
				GetUnassignedGroups(_allGroups);
				Bind();
			}
			else
			{
				// The cast expects the stored MantisGroupColl to be an ArrayList.
				ArrayList allBack = (ArrayList)this.ViewState["AllGroups"];
				foreach(MantisGroup mg in allBack)
				{
					_allGroups.Add(mg);
				}
			}		
		}

		protected void Bind()
		{
			// On a postback this does nothing, so the boxes are not reset over the user's moves.
			if(!Page.IsPostBack)
			{
				_uGroups.Sort();
				this.lbUnAssigned.DataSource = _uGroups;
				lbUnAssigned.DataBind();
				_aGroups.Sort();
				this.lbAssigned.DataSource = _aGroups;
				lbAssigned.DataBind();
			}
		}
	
		/// <summary>
		/// Puts into _uGroups every group whose ID is not in _aGroups. For example, all groups 1, 2
		/// and 3 with group 2 assigned gives 1 and 3.
		/// </summary>
		private void GetUnassignedGroups(MantisGroupColl allGroups)
		{
			if(_aGroups != null)
			{
				foreach (MantisGroup mg in allGroups)
				{
					bool found = false;
					foreach (MantisGroup mga in _aGroups)
					{
						if(mga.ID == mg.ID)
						{
							found = true;
							break;
						}
					}
					if(!found)
					{
						_uGroups.Add(mg);
					}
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
			this.btnRight.Click += new System.EventHandler(this.btnRight_Click);
			this.btnAllRight.Click += new System.EventHandler(this.btnAllRight_Click);
			this.btnAllLeft.Click += new System.EventHandler(this.btnAllLeft_Click);
			this.btnLeft.Click += new System.EventHandler(this.btnLeft_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
		
		
		private void btnRight_Click(object sender, System.EventArgs e)
		{
			ArrayList selected = new ArrayList();
			// Selected items are collected first and removed after the loop, because removing from
			// Items while enumerating it would throw.
			if(lbUnAssigned.SelectedIndex != -1)
			{
				foreach(ListItem li in lbUnAssigned.Items)
				{
					if(li.Selected)
					{
						lbAssigned.Items.Add(li);
						selected.Add(li);
					}
				}
				foreach(ListItem li in selected)
				{
					lbUnAssigned.Items.Remove(li);
				}
			}
			// Moved ListItem objects keep their Selected flag, so both boxes are cleared to leave
			// nothing selected.
			lbAssigned.ClearSelection();
			lbUnAssigned.ClearSelection();
		}
	
	
		private void btnAllRight_Click(object sender, System.EventArgs e)
		{
			foreach(ListItem li in lbUnAssigned.Items)
			{
				lbAssigned.Items.Add(li);
			}
			// Clear runs after the loop for the same reason: the collection cannot change while it
			// is being enumerated.
			lbUnAssigned.Items.Clear();
			lbAssigned.ClearSelection();
			lbUnAssigned.ClearSelection();
		}
	
		private void btnAllLeft_Click(object sender, System.EventArgs e)
		{
			foreach(ListItem li in lbAssigned.Items)
			{
				lbUnAssigned.Items.Add(li);
			}
			lbAssigned.Items.Clear();
			lbAssigned.ClearSelection();
			lbUnAssigned.ClearSelection();
		}
		
		/// <summary>
		/// Works like btnRight_Click in the other direction, moving selected items from the
		/// assigned box back to the unassigned box.
		/// </summary>
		private void btnLeft_Click(object sender, System.EventArgs e)
		{
			ArrayList selected = new ArrayList();
			if(lbAssigned.SelectedIndex != -1)
			{
				foreach(ListItem li in lbAssigned.Items)
				{
					if(li.Selected)
					{
						lbUnAssigned.Items.Add(li);
						selected.Add(li);
					}
				}
				foreach(ListItem li in selected)
				{
					lbAssigned.Items.Remove(li);
				}
			}
			lbAssigned.ClearSelection();
			lbUnAssigned.ClearSelection();
		}
	}
}
