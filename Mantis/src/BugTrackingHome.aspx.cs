using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Data.SqlClient;
using MantisControlsLib;
using MantisLib;
using MantisServiceLib;
using VaultLib;


namespace Mantis
{
    /// <summary>
    /// This class controls and displays the Primary Bug Tracking page.  This page displays an overview of the 
    /// items that the user is currently working on, as well as a high level overview of recently completed item.
    /// 
    /// NOTE!!!! All information displayed on this page (including all summary statistics) is filtered based on
    /// the currently selected project, if the project drop down is displayed, or the user's default project.
    /// </summary>
    public class BugTrackingHome : DragnetPage
    {
        protected Label LabelAdds;
        protected Label LabelUpdates;
        protected Label LabelComments;
        protected LinkButton ButtonCustomize;
        protected BugTrackingTabs sidebar;
        protected Footer Footer1;
        protected HtmlGenericControl h1;
        protected ProjectNavBar ProjectNavBar1;
        protected Literal LiteralProj;
        protected Header Header1;
        protected PlaceHolder PlaceHolderAdded;
        protected PlaceHolder PlaceHolderUpdated;
        protected PlaceHolder PlaceHolderCommented;
        protected ProjectTitle ProjectTitle1;
        protected GridView GridViewItems;
        protected ListItemsControl ListItemsControlAdded;
        protected ListItemsControl ListItemsControlUpdated;
        protected ListItemsControl ListItemsControlCommented;
        protected Caption CaptionAdded;
        protected Caption CaptionUpdated;
        protected Caption CaptionCommented;
        protected Panel Panel1;
        protected Panel Panel2;
        protected Panel Panel3;

        protected string _strPID = string.Empty;

        /// <summary>
        /// Captions are wired to their panels' UniqueIDs before the lists load, so collapsing works
        /// on the first render.
        /// </summary>
        void Page_Load(object sender, System.EventArgs e)
        {
            CaptionAdded.ShowButtons = ItemListButtons.Customize;
            CaptionUpdated.ShowButtons = ItemListButtons.None;
            CaptionCommented.ShowButtons = ItemListButtons.None;

            CaptionAdded.CollapsePanel = Panel1.UniqueID;
            CaptionUpdated.CollapsePanel = Panel2.UniqueID;
            CaptionCommented.CollapsePanel = Panel3.UniqueID;

            LoadItems();
        }

        /// <summary>
        /// Reloads all three recent lists for the project in "pid", limited to the user's
        /// recent-row count.
        /// </summary>
        protected virtual void LoadItems()
        {
            // get query from the querystring
            _strPID = Request.QueryString["pid"];

            string strType = Request.QueryString["type"];

            MantisProject project = (MantisProject)this.Session["CurrentProject"];

            // pid == -1 implies show all.
            int top = Helpers.ListRecentRows(this.Page);

            // cast to page-specific master
            FortressItemTracking fMaster = (FortressItemTracking)this.Master;
            // A missing or non-numeric "pid" falls back to -1. The comment above says -1
            // means all projects.
            int pidInt;
            if (!int.TryParse(this._strPID, out pidInt))
                pidInt = -1;
            this.Page.Title = "Recent Items";
            fMaster.SelectedTab = "Recent Items";


            // ok, now populate the three listItemsControls and their associated captions
            // added
            // Some values are not populated because those particular columns are not shown
            ListItemsControlAdded.MantisItems = Helpers.ListRecentAddedItems(this.Page, pidInt, top, 0, false);

            // updated
            ListItemsControlUpdated.MantisItems = Helpers.ListRecentUpdatedItems(this.Page, pidInt, top, 0, false);

            // commented
            ListItemsControlCommented.MantisItems = Helpers.ListRecentCommentedItems(this.Page, pidInt, top, 0, false);
            return;
        }

        /// <summary>
        /// The lists are reloaded first and then each control is told to redraw, because assigning
        /// the data alone does not update the display.
        /// </summary>
        protected void customizeRecent_DisplayChanged(object sender,
            EventArgs e)
        {

            LoadItems();

            // don't forget to refresh the control, because datasource has been update
            ListItemsControlAdded.UpdateDisplay(GridType.Created);
            ListItemsControlCommented.UpdateDisplay(GridType.Commented);
            ListItemsControlUpdated.UpdateDisplay(GridType.Updated);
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
            this.Load += new System.EventHandler(this.Page_Load);
        }
        #endregion

        /// <summary>
        /// The sender and the Updated list are always refreshed, and the Added list only when a new
        /// item was added.
        /// </summary>
        protected void ItemRefreshNeeded(object sender, EventArgs e)
        {            
            LoadItems();

            // allow childcontrols to pass off the int row id that the user updated
            ((ListItemsControl)sender).Refresh();

            // This check prevents the Updated list from being refreshed twice when it raised the
            // event itself.
            if (!(sender.Equals(ListItemsControlUpdated)))
            {
                ListItemsControlUpdated.Refresh();
            }

            if ((e is ItemAddedEventArgs) && !(sender.Equals(ListItemsControlAdded)))
            {
                ListItemsControlAdded.Refresh();
            }
        }

        protected void ButtonCustomize_Click(object sender, EventArgs e)
        {
            // Passing true ends the response straight after the redirect, so nothing after this
            // line runs.
            Response.Redirect(Helpers.GenerateProjURL("DisplayPrefs.aspx", _strPID, "prev=Recent.aspx"), true);
        }
    }
}
