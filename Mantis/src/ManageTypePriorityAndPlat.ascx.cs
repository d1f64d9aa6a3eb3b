/*
 * Admin grid for item types. Page_Load reloads the type collection, row commands find their type
 * by ItemIndex, renames go through Helpers.ModifyType, and adds go through Helpers.AddType
 * followed by a fresh list. There is no ItemDataBound handler here, so every row shows its delete
 * control, whatever its ID.
 */
namespace Mantis
{
	using System;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;

	using MantisLib;
	using MantisServiceAPI;
	using MantisServiceLib;

	/// <summary>
	///		Summary description for AddEditTypeControl.
	/// </summary>
	public class AddEditTypeControl : System.Web.UI.UserControl
	{
		protected System.Web.UI.WebControls.DataGrid DataGrid1;
		protected System.Web.UI.WebControls.TextBox txtTypeName;
		protected System.Web.UI.WebControls.LinkButton btnAddType;

		protected ConfirmDelete confirmDelete = new ConfirmDelete();
		protected System.Web.UI.WebControls.Label Label1;

		private MantisItemTypeColl	_mTypeVals;


		private void Page_Load(object sender, System.EventArgs e)
		{
			// Put user code to initialize the page here
			Helpers.ListTypes( this.Page, out _mTypeVals );

			// The field is recreated on each request, so this value is set again every time.
			confirmDelete.DelType = "deleteType";

			if ( ! Page.IsPostBack )
			{
				BindGrid();
			}
		}


		private void BindGrid()
		{
			DataGrid1.DataSource = _mTypeVals;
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
			this.Load += new System.EventHandler(this.Page_Load);

		}

		private void EditType(object source, DataGridCommandEventArgs e)
		{
			btnAddType.Enabled = false;

			DataGrid1.EditItemIndex = e.Item.ItemIndex;
			BindGrid();
		}

		/// <summary>
		/// Shows confirmDelete with the type's label and ID and hides the grid; this handler itself
		/// deletes nothing.
		/// </summary>
		private void DeleteTypeValue(object source, DataGridCommandEventArgs e)
		{

			MantisItemType	t;

			t = _mTypeVals[ e.Item.ItemIndex ];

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
			MantisItemType	t;
			TextBox			tt;

			t = _mTypeVals[ e.Item.ItemIndex ];

			tt = (TextBox)(e.Item.Cells[1].Controls[0]);
			// Whitespace-only text leaves the label as it was, but the edit still ends and the add
			// button is enabled again.
			if ( tt.Text.Trim() != string.Empty )
			{
				t.Label = tt.Text;
				Helpers.ModifyType( this.Page, t );
			}

			DataGrid1.EditItemIndex = -1;
			BindGrid();

			btnAddType.Enabled = true;
		}
		private void btnAddType_Click(object sender, System.EventArgs e)
		{
			// Only an empty box is ignored; the refetch makes the new type appear in the rebound
			// grid.
			if ( txtTypeName.Text != string.Empty )
			{
				MantisItemType	itt = new MantisItemType( txtTypeName.Text );

				Helpers.AddType( this.Page, itt );
				Helpers.ListTypes( this.Page, out _mTypeVals );
				BindGrid();
			}
		}

	}
}
