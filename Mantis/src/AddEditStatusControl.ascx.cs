/*
 * Lists item status values in an editable grid and lets the user add, rename or re-classify them,
 * with deletion routed through a confirmation control. Page_Load fetches the status collection on
 * every request. Each grid handler looks up its row's status by item index in that collection, so
 * grid rows must stay in collection order. Add and update save through Helpers and refetch the
 * collection before rebinding. The fixed OPEN and CLOSED statuses are shown in red when bound.
 */
namespace Mantis
{
	using System;
	using System.ComponentModel;
	using System.Data;
	using System.Drawing;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using MantisLib;
	using MantisServiceLib;
    using MantisControlsLib;

	public class AddEditStatusControl : System.Web.UI.UserControl
	{
        protected ConfirmDelete confirmDelete = new ConfirmDelete();
		protected System.Web.UI.WebControls.TextBox txtStatusName;
		protected System.Web.UI.WebControls.LinkButton btnAddStatus;
		protected System.Web.UI.WebControls.DataGrid DataGrid1;
		protected System.Web.UI.WebControls.Label Label1;
        protected MantisControlsLib.StatusMeaningList DropDownList1;
        protected MantisControlsLib.StatusMeaningList Dropdownlist2;
        protected System.Web.UI.WebControls.Label Label2;

        /// <summary>
        /// Grid item indexes point straight into this collection.
        /// </summary>
        private MantisLib.MantisStatusColl _mStatusVals;

		private void Page_Load(object sender, System.EventArgs e)
		{
			// Load runs before postback event handlers, so they see the current collection.
			Helpers.ListItemStatusValues(Page, out _mStatusVals);

            confirmDelete.DelType = "deleteStatus";

            // Later requests keep the grid from view state until a handler rebinds it.
            if(!Page.IsPostBack)
            {
                BindGrid();
            }
        }


        private void BindGrid()
        {
            DataGrid1.DataSource = _mStatusVals;
            DataGrid1.DataBind();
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
			this.btnAddStatus.Click += new System.EventHandler(this.btnAddStatus_Click);
            this.DataGrid1.CancelCommand += new DataGridCommandEventHandler(this.CancelStatus);
            this.DataGrid1.EditCommand += new DataGridCommandEventHandler(this.EditStatus);
            this.DataGrid1.UpdateCommand += new DataGridCommandEventHandler(this.UpdateStatus);
            this.DataGrid1.DeleteCommand += new DataGridCommandEventHandler(this.DeleteStatus);
            this.DataGrid1.ItemDataBound += new System.Web.UI.WebControls.DataGridItemEventHandler(this.DataGrid1_ItemDataBound);
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion

        #region EditStatus
        private void EditStatus(Object source, DataGridCommandEventArgs e)
        {
            // Stays disabled until CancelStatus or UpdateStatus leaves edit mode.
            this.btnAddStatus.Enabled = false;
            DataGrid1.EditItemIndex = e.Item.ItemIndex;
            BindGrid();
        }
        #endregion

        #region DeleteStatus
        private void DeleteStatus(Object source, DataGridCommandEventArgs e)
        {
            // Nothing is removed here; the label and ID go to the confirmation, and the grid is
            // hidden meanwhile.
            MantisStatus status = _mStatusVals[e.Item.ItemIndex];
            confirmDelete.Visible = true;
            confirmDelete.DeleteName = status.Label;
            confirmDelete.DeleteObject = status.ID;
            confirmDelete.UpdateMessage();
            DataGrid1.Visible = false;
            btnAddStatus.Enabled = false;
        }

        public bool IsStatusMeaningVisible(object statusID)
        {
            // statusID must be a boxed int, or the cast throws InvalidCastException.
            if( (int)statusID == (int)Enum.ItemStatusFixedID.OPEN ||
                (int)statusID == (int)Enum.ItemStatusFixedID.CLOSED)
                return false;
            return true;
        }
        #endregion

        #region CancelStatus


        private void CancelStatus(Object source, DataGridCommandEventArgs e)
        {
            DataGrid1.EditItemIndex = -1;
            this.BindGrid();
            btnAddStatus.Enabled = true;
        }
        #endregion

        #region UpdateStatus
        private void UpdateStatus(Object source, DataGridCommandEventArgs e)
        {
            MantisStatus status = _mStatusVals[e.Item.ItemIndex];
            // The label TextBox must be the first control of the second cell, and the meaning list
            // is found in the third cell by its ID.
            TextBox textbox = (TextBox)e.Item.Cells[1].Controls[0];
            StatusMeaningList mngList = null;
            foreach(System.Web.UI.Control c in e.Item.Cells[2].Controls)
                if(c.ID == "statusMeaning")
                {
                    mngList = (StatusMeaningList)c;
                    break;
                }

            // A blank or whitespace label skips the save, but the row still leaves edit mode
            // below.
            if (textbox.Text.Trim() != string.Empty)
            {
                status.Label = textbox.Text;
                status.StatusMeaning = (ItemStatusType)int.Parse(mngList.SelectedValue);
                Helpers.ModifyItemStatus(Page, status);
                Helpers.ListItemStatusValues(Page, out _mStatusVals);
            }
 
            
            DataGrid1.EditItemIndex = -1;
            this.BindGrid();
            btnAddStatus.Enabled = true;
        }
        #endregion

		private void btnAddStatus_Click(object sender, System.EventArgs e)
		{
            // The meaning comes from DropDownList1, whose value must parse as an int.
            if (txtStatusName.Text != string.Empty)
            {
                MantisStatus stat = new MantisStatus(txtStatusName.Text);
                stat.StatusMeaning = (ItemStatusType)int.Parse(DropDownList1.SelectedValue);
                Helpers.AddItemStatus(Page, stat);
                Helpers.ListItemStatusValues(Page, out _mStatusVals);
                BindGrid();
            }
        }

        private void DataGrid1_ItemDataBound(object sender, System.Web.UI.WebControls.DataGridItemEventArgs e)
        {
            int index = e.Item.ItemIndex;
            // Header and footer items have ItemIndex -1, so only data rows read the collection.
            if(index >= 0) // header does not count
            {
                MantisStatus stat = (MantisStatus)_mStatusVals[index];
                if(stat != null)
                {
                    // For these rows the first control in the fifth cell is hidden.
                    if( stat.ID == (int)Enum.ItemStatusFixedID.OPEN ||
                        stat.ID == (int)Enum.ItemStatusFixedID.CLOSED)
                    {
                        e.Item.Cells[4].Controls[0].Visible = false;
                        e.Item.Cells[1].ForeColor = Color.Red;
                    }
                }
            }

        }
	}
}
