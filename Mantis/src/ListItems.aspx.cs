    /*
     * A page that hosts the item list and turns its toolbar actions into redirects. OnLoad reads
     * the project, the query GUID and the saved query ID from the query string. The button
     * handlers build URLs with the helper that carry these values on. The targets are this page
     * with a grouping flag, the batch edit page with the current items placed in session, or the
     * display preferences page with a link back.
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
	
	/// <summary>
	///	Writes the item table based on what query was created in previous pages
	/// </summary>
	public class ListItems : MantisServiceLib.DragnetPage
	{
        protected System.Web.UI.WebControls.LinkButton ButtonGrouped;
		protected System.Web.UI.WebControls.LinkButton ButtonBatchEdit;
		protected System.Web.UI.WebControls.LinkButton ButtonCustomize;
		protected MantisControlsLib.BugTrackingTabs BugTrackingTabs1;
		protected Mantis.Header Header1 = new Mantis.Header();
		protected Mantis.ProjectNavBar ProjectNavBar1 = new Mantis.ProjectNavBar();
		protected System.Web.UI.HtmlControls.HtmlForm Form1;
		protected string _pid = String.Empty;
		protected MantisControlsLib.BugTrackingTabs sidebar;
		protected MantisControlsLib.Footer Footer1;
		protected System.Web.UI.HtmlControls.HtmlGenericControl h1;
		protected System.Web.UI.WebControls.Literal LiteralProj;
		protected System.Web.UI.HtmlControls.HtmlGenericControl body;
		protected System.Web.UI.HtmlControls.HtmlGenericControl header;
		protected System.Web.UI.HtmlControls.HtmlGenericControl adjust;
		protected System.Web.UI.HtmlControls.HtmlGenericControl container;
		protected MantisControlsLib.ProjectTitle ProjectTitle1;
		protected Mantis.SaveQueryControl SaveQueryControl1;
		protected System.Web.UI.WebControls.PlaceHolder PlaceHolder1;
		protected Mantis.SortByMilestoneControl SortByMilestoneControl1 = new Mantis.SortByMilestoneControl();
		/// <summary>
		/// Value of qg. SummaryGrid stores a query filter in session under such a GUID and passes
		/// it here.
		/// </summary>
		private string _qguid = String.Empty;
		/// <summary>
		/// Saved query ID from qid. It is empty or null when the list did not come from a saved
		/// query.
		/// </summary>
		private string _sqID = String.Empty;


		public bool Grouped
		{
			get
			{
				// item_grouped must be in view state before this is read, because a missing entry
				// cannot be unboxed to bool.
				return (bool)ViewState["item_grouped"];
			}
		}

		public Button SaveQueryButton
		{
			get
			{
				// Always returns null.
				return null;
			}
		}
		
		protected override void OnLoad(EventArgs e)
		{
			_pid = Request.QueryString["pid"];
			_qguid = this.Request.QueryString["qg"];
			_sqID = this.Request.QueryString["qid"];
			this.Page.Title = "Items";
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
		}
		#endregion
		
		private void SortByMilestoneControl1_NotifySavedQueryChanged(object sender, System.EventArgs e)
		{
			SaveQueryControl1.UpdateButtons("Save Query");
		}
		private void ButtonGrouped_Click(object sender, System.EventArgs e)
		{
			string url = String.Empty;
			if (_sqID != null && _sqID != String.Empty)
			{
                // The grouping flag follows the button label: the text "Grouped" gives
                // grouped=true, and anything else gives grouped=false. The qid parameter is added
                // only for a saved query.
                url = MantisServiceLib.Helpers.GenerateProjURL("ListItems.aspx", _pid, new string[] { "grouped=" + (ButtonGrouped.Text == "Grouped" ? "true" : "false"), "querytype=" + 1, "qg=" + _qguid, "qid=" + _sqID });
			}
			else
			{
                url = MantisServiceLib.Helpers.GenerateProjURL("ListItems.aspx", _pid, new string[] { "grouped=" + (ButtonGrouped.Text == "Grouped" ? "true" : "false"), "querytype=" + 1, "qg=" + _qguid });
			}

			Response.Redirect(url);
		}

		private void ButtonBatchEdit_Click(object sender, System.EventArgs e)
		{
            // The current items are handed to the batch edit page in session under item_list, not
            // in the URL.
            Session["item_list"] = SortByMilestoneControl1.Items;
            Response.Redirect(MantisServiceLib.Helpers.GenerateProjURL("BatchEdit.aspx", _pid, null));
		}

		private void ButtonCustomize_Click(object sender, System.EventArgs e)
		{
            // When there is no saved query, an empty string is passed as the third element of the
            // parameter array.
            Response.Redirect(MantisServiceLib.Helpers.GenerateProjURL("DisplayPrefs.aspx", _pid, new string[] { "prev=ListItems.aspx",
            "qg=" + _qguid, ((_sqID != null && _sqID.Length > 0) ? "qid=" + _sqID : "") }));
		}
    }
}
