/*
 * Admin grid for item priorities. Page_Load refetches the priority collection on every request,
 * row commands index into it by ItemIndex, and deletes go through confirmDelete once the grid is
 * hidden. Edit and delete disable btnAddPriority, and cancel or update enable it again, so a new
 * priority cannot be added while a row is being edited.
 */
namespace Mantis
{
	using System;
	using System.Drawing;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;

	using MantisLib;
	using MantisServiceAPI;
	using MantisServiceLib;

	/// <summary>
	///		Summary description for AddEditPriorityControl.
	/// </summary>
	public class AddEditPriorityControl : System.Web.UI.UserControl
	{
		protected System.Web.UI.WebControls.DataGrid DataGrid1;
		protected System.Web.UI.WebControls.TextBox txtPriorityName;
		protected System.Web.UI.WebControls.LinkButton btnAddPriority;

		protected ConfirmDelete confirmDelete = new ConfirmDelete();
		protected System.Web.UI.WebControls.Label Label1;
		
		private MantisPriorityColl	_mPriorities;


		private void Page_Load(object sender, EventArgs e)
		{
			// Put user code to initialize the page here
		
			Helpers.ListItemPriorities( Page, out _mPriorities );

			// Set during Load, so it is ready for BindGrid and for the command handlers, which run
			// after Load on a postback.
			confirmDelete.DelType = "deletePriority";
			
			if ( !Page.IsPostBack )
			{
				BindGrid();
			}
		}


		private void BindGrid()
		{
			DataGrid1.DataSource = _mPriorities;
			DataGrid1.DataBind();
		}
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
			this.btnAddPriority.Click += new System.EventHandler(this.btnAddPriority_Click);
			this.DataGrid1.CancelCommand += new System.Web.UI.WebControls.DataGridCommandEventHandler(this.CancelPriority);
			this.DataGrid1.EditCommand += new System.Web.UI.WebControls.DataGridCommandEventHandler(this.EditPriority);
			this.DataGrid1.UpdateCommand += new System.Web.UI.WebControls.DataGridCommandEventHandler(this.UpdatePriority);
			this.DataGrid1.DeleteCommand += new System.Web.UI.WebControls.DataGridCommandEventHandler(this.DeletePriority);
			this.DataGrid1.ItemDataBound += new System.Web.UI.WebControls.DataGridItemEventHandler(this.DataGrid1_ItemDataBound);
			this.Load += new System.EventHandler(this.Page_Load);

		}

		private void EditPriority(object source, DataGridCommandEventArgs e)
		{
			btnAddPriority.Enabled = false;
			DataGrid1.EditItemIndex = e.Item.ItemIndex;
			BindGrid();
		}

		private void DeletePriority(object source, DataGridCommandEventArgs e)
		{

			MantisPriority	p;

			p = _mPriorities[ e.Item.ItemIndex ];

			confirmDelete.Visible = true;
			confirmDelete.DeleteName = p.Label;
			confirmDelete.DeleteObject = p.ID;
			confirmDelete.UpdateMessage();
			// Hiding the grid leaves the confirmation as the only visible choice for this control.
			DataGrid1.Visible = false;
			btnAddPriority.Enabled = false;

		}
		
		private void CancelPriority(object source, DataGridCommandEventArgs e)
		{
			DataGrid1.EditItemIndex = -1;
			BindGrid();

			btnAddPriority.Enabled = true;
		}

		
		private void UpdatePriority(object source, DataGridCommandEventArgs e)
		{
			MantisPriority	p;
			TextBox			tt;

			p = _mPriorities[ e.Item.ItemIndex ];

			// The edit box is read from cell 1. Whitespace-only input skips ModifyItemPriority,
			// yet the row still leaves edit mode and the grid rebinds.
			tt = (TextBox)(e.Item.Cells[1].Controls[0]);
			if ( tt.Text.Trim() != string.Empty )
			{
				p.Label = tt.Text;
				Helpers.ModifyItemPriority( this.Page, p );
			}

			DataGrid1.EditItemIndex = -1;
			BindGrid();
			btnAddPriority.Enabled = true;
		}
		private void btnAddPriority_Click(object sender, System.EventArgs e)
		{
			if ( txtPriorityName.Text != string.Empty )
			{
				MantisPriority	mp = new MantisPriority( txtPriorityName.Text );

				Helpers.AddItemPriority( this.Page, mp );

				// Refetched so the grid shows the priority just added, not the list loaded in
				// Page_Load.
				Helpers.ListItemPriorities( Page, out _mPriorities );
				BindGrid();
			}
		}

		private void DataGrid1_ItemDataBound(object sender, DataGridItemEventArgs e)
		{
			// A row whose first cell reads exactly "-1" gets the error CSS class; this test runs
			// for every row, the header included.
			if ( e.Item.Cells[0].Text == "-1" )
			{
				e.Item.Cells[0].CssClass = "error";
			}
			int		nItemIndex = e.Item.ItemIndex;

			// For data rows, priority ID 1 loses its delete control in cell 3 and shows in red, so
			// it cannot be deleted from this grid.
			if ( nItemIndex >= 0 )
			{
				MantisPriority	d = _mPriorities[ nItemIndex ];

				if ( d != null )
				{
					if ( d.ID == 1 )
					{
						e.Item.Cells[3].Controls[0].Visible = false;
						e.Item.Cells[1].ForeColor = Color.Red;
					}
				}
			}
		}

	}
}
