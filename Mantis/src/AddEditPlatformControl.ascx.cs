/*
 * Admin grid for listing, adding, renaming and deleting platforms. Page_Load reloads the platform
 * list on every request, and each grid command maps its row's ItemIndex back into that list, so
 * the list's order must match the rows bound earlier. Editing or starting a delete disables the
 * add button, and deletion itself is handed to confirmDelete along with the platform's name and
 * ID.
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
	///		Summary description for AddEditPlatformControl.
	/// </summary>
	public class AddEditPlatformControl : System.Web.UI.UserControl
	{
		protected System.Web.UI.WebControls.DataGrid DataGrid1;
		protected System.Web.UI.WebControls.Label Label1;
		protected System.Web.UI.WebControls.TextBox txtTypeName;
		protected System.Web.UI.WebControls.LinkButton btnAddType;


		protected ConfirmDelete confirmDelete = new ConfirmDelete();
		
		private	MantisPlatformColl	_mPlatforms;


		private void Page_Load(object sender, EventArgs e)
		{
			// Put user code to initialize the page here

			Helpers.ListPlatforms( this.Page, out _mPlatforms );

			// Set on every request, and since Load runs before postback command handlers, it is in
			// place before any of them.
			confirmDelete.DelType = "deletePlatform";

			if ( ! Page.IsPostBack )
			{
				BindGrid();
			}
		}


		private void BindGrid()
		{
			DataGrid1.DataSource = _mPlatforms;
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
			this.btnAddType.Click += new System.EventHandler(this.btnAddType_Click);
			this.DataGrid1.CancelCommand += new System.Web.UI.WebControls.DataGridCommandEventHandler(this.CancelType);
			this.DataGrid1.EditCommand += new System.Web.UI.WebControls.DataGridCommandEventHandler(this.EditType);
			this.DataGrid1.UpdateCommand += new System.Web.UI.WebControls.DataGridCommandEventHandler(this.UpdateType);
			this.DataGrid1.DeleteCommand += new System.Web.UI.WebControls.DataGridCommandEventHandler(this.DeleteTypeValue);
			this.DataGrid1.ItemDataBound += new System.Web.UI.WebControls.DataGridItemEventHandler(this.DataGrid1_ItemDataBound);
			this.Load += new System.EventHandler(this.Page_Load);

		}

		private void EditType(object source, DataGridCommandEventArgs e)
		{
			btnAddType.Enabled = false;
			DataGrid1.EditItemIndex = e.Item.ItemIndex;
			BindGrid();
		}

		private void DeleteTypeValue(object source, DataGridCommandEventArgs e)
		{
			MantisPlatform t;

			t = _mPlatforms[ e.Item.ItemIndex ];

			// The grid is hidden while the confirmation shows, so no other row command can be
			// issued in the meantime.
			confirmDelete.Visible = true;
			confirmDelete.DeleteName = t.Label;
			confirmDelete.DeleteObject = t.ID;
			confirmDelete.UpdateMessage();
			DataGrid1.Visible = false;
			btnAddType.Enabled = false;

		}
		
		private void CancelType(object source, DataGridCommandEventArgs e)
		{
			DataGrid1.EditItemIndex = -1;
			BindGrid();
			btnAddType.Enabled = true;

		}

		
		private void UpdateType(object source, DataGridCommandEventArgs e)
		{
			MantisPlatform	t;
			TextBox			tt;

			t = _mPlatforms[ e.Item.ItemIndex ];

			// In edit mode, cell 1 holds the editor text box as its first control. Blank or
			// whitespace-only input leaves the label unchanged, but the row still leaves edit
			// mode.
			tt = (TextBox)(e.Item.Cells[1].Controls[0]);
			if ( tt.Text.Trim() != string.Empty )
			{
				t.Label = tt.Text;
				Helpers.ModifyPlatform( this.Page, t );
			}

			DataGrid1.EditItemIndex = -1;
			BindGrid();
			btnAddType.Enabled = true;

		}
		private void btnAddType_Click(object sender, System.EventArgs e)
		{
			// Only a fully empty box is skipped; after adding, the list is fetched again so the
			// new platform appears.
			if ( txtTypeName.Text != string.Empty )
			{
				MantisPlatform	pt = new MantisPlatform( txtTypeName.Text );
				Helpers.AddPlatform( this.Page, pt );
				Helpers.ListPlatforms( this.Page, out _mPlatforms );
				BindGrid();
			}
		}

		private void DataGrid1_ItemDataBound(object sender, DataGridItemEventArgs e)
		{
			int		nItemIndex = e.Item.ItemIndex;

			// Header and footer rows have index -1 and are skipped. For platform ID 1, the delete
			// control in cell 3 is hidden and the name shows in red, so that row cannot be deleted
			// from this grid.
			if ( nItemIndex >= 0 )
			{
				MantisPlatform	p = _mPlatforms[ nItemIndex ];

				if (p != null)
				{
					if ( p.ID == 1 )
					{
						e.Item.Cells[3].Controls[0].Visible = false;
						e.Item.Cells[1].ForeColor = Color.Red;
					}
				}
			}
		}
	}
}
