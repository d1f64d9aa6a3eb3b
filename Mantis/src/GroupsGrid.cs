/*
 * Lists groups in a grid with Modify and Delete commands. The list is fetched once on first load
 * and kept in view state, so postbacks rebuild it without another call. Modify redirects to the
 * group's edit page, while Delete fills the ConfirmDelete control and shows it in place of the
 * grid.
 */
namespace Mantis
{
	using System;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using MantisLib;
	using System.Collections;

	/// <summary>
	///		Lists the groups and lets them be modified or deleted.
	///	</summary>
	public class GroupsGrid : UserControl
	{
		protected DataGrid DataGridGroups;
		protected ConfirmDelete cd = new ConfirmDelete();
		private MantisGroupColl _mGroups = new  MantisGroupColl();
		private int _nGid = 0;
		private int _nPid = 0;

		private void Page_Load(object sender, System.EventArgs e)
		{	
			string s = Request.QueryString["pid"];
			if (s != null && s != string.Empty)
				_nPid = Int32.Parse(s);
			else _nPid = 0;

			// Set on every request, postbacks included.
			cd.DelType = "deleteGroup";
		
			if(!this.Page.IsPostBack)
			{
				MantisServiceLib.Helpers.ListGroups(this.Page, _nPid, out _mGroups);
				Bind("");
				this.ViewState["groups"] = _mGroups;
			}
			else
			{
				// Refills _mGroups from the list saved on first load; the grid is not rebound on
				// postback.
				ArrayList a = (ArrayList)this.ViewState["groups"];
				foreach(MantisGroup mg in a)
					_mGroups.Add(mg);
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
			this.DataGridGroups.ItemCommand += new System.Web.UI.WebControls.DataGridCommandEventHandler(this.DataGridGroups_ItemCommand);
			this.DataGridGroups.ItemDataBound += new System.Web.UI.WebControls.DataGridItemEventHandler(this.DataGridGroups_ItemDataBound);
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion

		protected void Bind(string sortcolumn)
		{
			MantisGroupColl mgc;
			// With a pid, only groups with a positive ProjectID are bound; otherwise the whole
			// list is bound.
			if (_nPid > 0)
			{
				 mgc = new MantisGroupColl();
				foreach (MantisGroup mg in _mGroups)
				{
					if (mg.ProjectID > 0)
						mgc.Add(mg);
				}

			}
			else
				mgc = _mGroups;

			DataGridGroups.DataSource = mgc;
			DataGridGroups.DataBind();

		}

		private void DataGridGroups_ItemCommand(object source, DataGridCommandEventArgs e)
		{
			// Cell 0 must hold the group ID and cell 1 the name, as fixed by the grid's column
			// order.
			string s = e.Item.Cells[0].Text;
			_nGid = Int32.Parse(s);
			if (e.CommandName == "Modify")
			{
				Response.Redirect(MantisServiceLib.Helpers.GenerateProjURL("ModifyGroup.aspx", _nPid.ToString(), "gid=" + _nGid.ToString()));
			}
			else if (e.CommandName == "Delete")
			{
				string p = e.Item.Cells[1].Text;
				cd.DeleteName = p;
				cd.DeleteObject = _nGid;
				cd.UpdateMessage();
				DeleteGroup();
			}
		}

		private void DeleteGroup()
		{
			cd.Visible = true;
			DataGridGroups.Visible = false;
		}

		private void DataGridGroups_ItemDataBound(object sender, DataGridItemEventArgs e)
		{	
			string s = e.Item.Cells[1].Text;
			
			// For group 1, deleted groups and any group named admin in any letter case, cell 4
			// spans two columns and cell 5 is hidden.
			if(e.Item.Cells[0].Text == 1.ToString() || 
				e.Item.Cells[6].Text == DbStatus.Deleted.ToString() ||
				String.Compare(s, "admin", true) == 0)
			{
				e.Item.Cells[4].ColumnSpan = 2;
				e.Item.Cells[5].Visible = false;
			}
		}
	}
}
