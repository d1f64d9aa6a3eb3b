/*
 * Lists the current user's recent items in one project in three grids: added, updated and
 * commented. Each grid is a ListItemsControl under a Caption that can collapse its panel.
 * Page_Load configures the captions and then calls LoadItems on every request, postbacks included.
 * LoadItems reads the project id from the query string and the row count from
 * Helpers.ListRecentRows, then fills all three grids. The event handlers call LoadItems again
 * before they redisplay or refresh grids. The project id kept in _strPID is later reused to build
 * the customize link.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using MantisServiceLib;
using MantisLib;

namespace Mantis
{
	public class MyRecent : DragnetPage
	{
		protected System.Web.UI.WebControls.Label LabelAdds;
		protected System.Web.UI.WebControls.Label LabelUpdates;
		protected System.Web.UI.WebControls.Label LabelComments;
		protected System.Web.UI.WebControls.LinkButton ButtonCustomize;
		protected MantisControlsLib.BugTrackingTabs sidebar;
		protected MantisControlsLib.Footer Footer1;
		protected System.Web.UI.HtmlControls.HtmlGenericControl h1;
		protected ProjectNavBar ProjectNavBar1;
		protected System.Web.UI.WebControls.Literal LiteralProj;
		protected Header Header1;
		protected System.Web.UI.WebControls.PlaceHolder PlaceHolderAdded;
		protected System.Web.UI.WebControls.PlaceHolder PlaceHolderUpdated;
		protected System.Web.UI.WebControls.PlaceHolder PlaceHolderCommented;
		protected MantisControlsLib.ProjectTitle ProjectTitle1;
		protected System.Web.UI.WebControls.GridView GridViewItems;
		protected ListItemsControl ListItemsControlAdded;
		protected ListItemsControl ListItemsControlUpdated;
		protected ListItemsControl ListItemsControlCommented;
		protected Caption CaptionAdded;
		protected Caption CaptionUpdated;
		protected Caption CaptionCommented;
		protected System.Web.UI.WebControls.Panel Panel1;
		protected System.Web.UI.WebControls.Panel Panel2;
		protected System.Web.UI.WebControls.Panel Panel3;

		/// <summary>
		/// LoadItems fills this from the "pid" query value. ButtonCustomize_Click reads it, which
		/// works because Page_Load, and so LoadItems, runs before postback click handlers.
		/// </summary>
		protected string _strPID=string.Empty;

		//Overridden OnInit
		protected override void OnInit(EventArgs e)
		{
			this.InitializeComponent();
			base.OnInit(e);
		}
		private void InitializeComponent()
		{
			this.Load += new System.EventHandler(this.Page_Load);
		}

        #region Methods

        void Page_Load(object sender, EventArgs e)
		{
            // Only the Added caption offers the Customize button. The other two captions show no
            // buttons.
            CaptionAdded.ShowButtons = ItemListButtons.Customize;
            CaptionCommented.ShowButtons = ItemListButtons.None;
            CaptionUpdated.ShowButtons = ItemListButtons.None;

            // Each caption is tied to its own panel by the panel's UniqueID, so Added collapses
            // Panel1, Updated collapses Panel2 and Commented collapses Panel3.
            CaptionAdded.CollapsePanel = Panel1.UniqueID;
            CaptionUpdated.CollapsePanel = Panel2.UniqueID;
            CaptionCommented.CollapsePanel = Panel3.UniqueID;

            LoadItems();
        }

		protected virtual void LoadItems()
		{
			_strPID=this.Request.QueryString["pid"];
			string itemtype=this.Request.QueryString["type"];
			MantisProject curProj=(MantisProject)Session["CurrentProject"];

			int numItems = Helpers.ListRecentRows(this.Page);
			// The cast throws if the page's master is not a FortressItemTracking.
			FortressItemTracking fortressMaster= (FortressItemTracking) Page.Master;
			// Int32.Parse has no guard here, so a missing or non-numeric "pid" throws and stops
			// the page.
			int PID=Int32.Parse(_strPID);
			this.Page.Title = "My Recent Items";
			fortressMaster.SelectedTab="My Recent Items";

            // All three lists use the same numItems limit from the user's recent-rows setting.
            this.ListItemsControlAdded.MantisItems= Helpers.ListMyRecentAddedItems( this.Page, PID, numItems);
            this.ListItemsControlUpdated.MantisItems= Helpers.ListMyRecentUpdatedItems( this.Page, PID, numItems);
            this.ListItemsControlCommented.MantisItems= Helpers.ListMyRecentCommentedItems( this.Page, PID, numItems);
		}
        #endregion

        /// <summary>
        /// Reloads all three lists but redisplays only the Added grid, as GridType.Created.
        /// </summary>
        private void ListItemsControlAdded_RecentAddsRefreshNeeded(object sender, EventArgs e)
        {
            this.LoadItems();
            this.ListItemsControlAdded.UpdateDisplay(GridType.Created);
        }

        protected void customizeRecent_DisplayChanged(object sender, EventArgs e)
        {
            LoadItems();
            this.ListItemsControlAdded.UpdateDisplay(GridType.Created);
            this.ListItemsControlCommented.UpdateDisplay(GridType.Commented);
            this.ListItemsControlUpdated.UpdateDisplay(GridType.Updated);
        }

		/// <summary>
		/// The cast assumes the sender is one of the ListItemsControls. The sending grid is
		/// refreshed first. The Updated grid is also refreshed unless it was the sender, and the
		/// Added grid only when the event args are ItemAddedEventArgs. The sender checks keep any
		/// grid from being refreshed twice.
		/// </summary>
		protected void ItemRefreshNeeded(object sender,EventArgs e)
		{
            this.LoadItems();
            ((ListItemsControl)sender).Refresh();

            if (!sender.Equals(this.ListItemsControlUpdated))
                this.ListItemsControlUpdated.Refresh();

            if (e is ItemAddedEventArgs && !sender.Equals(this.ListItemsControlAdded))
                this.ListItemsControlAdded.Refresh();
		}

		protected void ButtonCustomize_Click(object sender, System.EventArgs e)
		{
			// Passes prev=MyRecent.aspx as an extra parameter. The true argument ends the current
			// response right after the redirect.
			Response.Redirect(Helpers.GenerateProjURL("DisplayPrefs.aspx",_strPID,new string[] { "prev=MyRecent.aspx" }),true);
		}
	}
}
