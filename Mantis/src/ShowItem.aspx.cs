/*
 * Shows one item and, when the session holds an item list for the incoming "ig" key, a sidebar
 * grid of that list with hover popups and wrap-around previous/next links. Page_Load reads the
 * current item id from the query string, loads the list from session, binds it to the grid and
 * then computes the navigation URLs. Row creation and the URL helpers all compare against the item
 * id that Page_Load stored, so they depend on Page_Load running first. Each navigation URL is the
 * current request URL with its "itemid=" value swapped for another item's id.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using MantisLib;


namespace Mantis
{
	/// <summary>
	/// Code-behind for the item view. The protected control fields are bound by ASP.NET to the
	/// markup controls that have the same IDs.
	/// </summary>
	public class ShowItem : MantisServiceLib.DragnetPage
	{
		protected MantisControlsLib.BugTrackingTabs BugTrackingTabs1;
		protected System.Web.UI.HtmlControls.HtmlGenericControl h1;
		protected System.Web.UI.WebControls.Literal LiteralTitle;
		protected MantisControlsLib.ProjectTitle ProjectTitle1;
		protected ProjectNavBar ProjectNavBar1;
		protected Header Header1;
		protected System.Web.UI.WebControls.Wizard Wizard1;
		protected System.Web.UI.WebControls.Panel PanelWizard;
		protected ItemDetailsControl details;
		protected System.Web.UI.WebControls.ImageButton StepPreviousButton;
		protected System.Web.UI.WebControls.ImageButton StepNextButton;
		protected System.Web.UI.WebControls.HyperLink HyperLinkPrev;
		protected System.Web.UI.WebControls.HyperLink HyperLinkNext;
		protected System.Web.UI.WebControls.GridView GridViewItemList;
		protected System.Web.UI.HtmlControls.HtmlTableCell tdSidebar;

		/// <summary>
		/// Holds the current item id as text. Page_Load overwrites it from the "itemid" query
		/// value, and row highlighting and URL rewriting match against it.
		/// </summary>
		private string _strItemID = "0";
		private string _strPID = string.Empty;

		private void Page_Load(object sender, System.EventArgs e)
		{
			// ShowWithDelay opens a popup only after 1000 ms. MouseOutFunction clears that timer,
			// so a quick mouse-over that leaves within a second never shows the popup.
			string strBuffer =@"<script>

                                var Timer;
                                var Timer2;
                                
                                
                                function MouseOutFunction(comp1) 
                                {
                                    clearTimeout(Timer);    
                                    $find(comp1).hidePopup();                                    
                                }

                                function ShowWithDelay(comp1)
                                {
                                    Timer = setTimeout(function(){Show(comp1);},1000);  
                                }
                                function Show(comp1)
                                {            
                                    $find(comp1).showPopup();        
                                }
                               
                                function HideWithDelay(comp1)
                                {        
                                    Timer2 = setTimeout(function(){Hide(comp1);},3000);  

                                }
                            
                            function Hide(comp1)
                            {
                                $find(comp1).hidePopup();
                                clearTimeout(Timer2);
                                clearTimeout(Timer);
                                
                            }

                           
                            </script>";

			this.Page.Title = "Item Details";
			
			if (!Page.ClientScript.IsClientScriptBlockRegistered("MouseOver"))
			{
				this.Page.ClientScript.RegisterStartupScript(this.GetType(), "MouseOver", strBuffer);
			}

			// Both branches read the same value, so the item id comes from the query string on
			// first load and on postback alike.
			if (!IsPostBack)
			{
				_strItemID = Request.QueryString["itemid"];

			}
			else
			{
				_strItemID = Request.QueryString["itemid"];
			}

			_strPID = Request.QueryString["pid"];

			// the first param is a match with what is in Navigation.cs
			string strListGuid = Request.QueryString["ig"];

			// If there is no "ig" value, the key is just "item_list". A missing entry or a value
			// of another type gives null, which hides the sidebar below.
			MantisItemExpandedColl ar = Session["item_list" + (strListGuid ?? "")] as MantisItemExpandedColl;

			// Any non-empty "new" value drops the stored list and clears its session entry, so
			// later requests with the same key also find no list.
			if (Request.QueryString["new"] != null && Request.QueryString["new"].Length > 0)
			{
				ar = null;
				Session["item_list" + (strListGuid ?? "")] = null;
				tdSidebar.Visible = false;
			}

			// The DataSource is reassigned on every load, including postbacks.
			// GridViewItemList_PageIndexChanging runs after Page_Load and rebinds without setting
			// a source, so it relies on this.
			if (ar != null && ar.Count > 0)
			{
				details.Visible = true;

				GridViewItemList.DataSource = ar;
				GridViewItemList.DataBind();
                
				// Final URLs
				string prevURL, nextURL;

				GetPostBackUrls(ar, _strItemID, out prevURL, out nextURL);

                try
                {
				        HyperLinkNext.NavigateUrl = nextURL;
                }
                catch
                {
                }

                try
                {
				        HyperLinkPrev.NavigateUrl = prevURL;
                }
                catch
                {
                }
			}
			else
			{
				tdSidebar.Visible = false;
			}
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			// InitializeComponent is called before base.OnInit, so the Load, RowCreated and
			// PageIndexChanging handlers are attached before the page raises those events.
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.Load += new System.EventHandler(this.Page_Load);
            GridViewItemList.RowCreated+=new GridViewRowEventHandler(GridViewItemList_RowCreated);
            GridViewItemList.PageIndexChanging += new GridViewPageEventHandler(GridViewItemList_PageIndexChanging);

		}
		#endregion

        private void GridViewItemList_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            // The grid must be rebound after the page index is set, or the new page's rows are not
            // shown.
            GridViewItemList.PageIndex = e.NewPageIndex;
            GridViewItemList.DataBind();
        }
        private void GridViewItemList_RowCreated(object sender, GridViewRowEventArgs e)
        {
            // Header, footer and pager rows carry no item and are skipped.
            if (e.Row.RowType == DataControlRowType.DataRow) 
            {
                MantisItemExpanded _item = e.Row.DataItem as MantisItemExpanded;
                if (_item != null) 
                {
                    // The row for the item being viewed gets the "selected" CSS class, compared as
                    // text against the query string id.
                    if (_item.ID.ToString() == _strItemID) 
                    {
                        HyperLink _hyperLink = e.Row.FindControl("HyperLink1") as HyperLink;
                        if (_hyperLink  != null) 
                        {
                            _hyperLink.CssClass = "wizardsidbar_list selected";
                        }
                    }
                    AjaxControlToolkit.PopupControlExtender popup = e.Row.FindControl("ImageView_PopupControlExtender") as AjaxControlToolkit.PopupControlExtender;
                    // The behavior id includes the item id, so each row's popup has its own id
                    // that the client-side $find calls can locate.
                    string behaviorid = "pce_gridvieitems" + _item.ID;
                    popup.BehaviorID = behaviorid;
                    Label ImageViewOver = e.Row.FindControl("ImageView1") as Label;

                    // Call show / hide functions from javascript
                    string popupshowfunction = "ShowWithDelay('" + behaviorid + "')";
                    string popuphidefunction = "MouseOutFunction('" + behaviorid + "')";

                    // Mouse-over starts the delayed show, and mouse-out cancels any pending show
                    // and hides the popup.
                    ImageViewOver.Attributes.Add("onmouseover", popupshowfunction);
                    ImageViewOver.Attributes.Add("onmouseout", popuphidefunction);

                }
            }
            
        }
		

		/// <summary>
		/// Changes the location of the list to another item
		/// </summary>
		public string GetSideURL(object o)
		{
			// Get the current URL
			string strURL = Request.Url.ToString();
		    
			// Replace the itemID and return
			string strNewURL = strURL.Replace("itemid=" + _strItemID, "itemid=" +  (int)o);
			return strNewURL;
		}
		
        /// <summary>
        /// Finds the list position of the item whose id text equals the itemid argument, then
        /// builds links to its neighbours with wrap-around. For ids [5, 8, 12]: at 8 the links are
        /// prev 5 and next 12; at 5 they are prev 12 and next 8; at 12 they are prev 8 and next 5.
        /// If no id matches, both URLs stay empty. The caller must pass a non-empty list, because
        /// ar[0] is read before the loop.
        /// </summary>
        public void GetPostBackUrls(ArrayList ar, string itemid, out string prevURL, out string nextURL)
        {
            string currentURL = Request.Url.ToString(), prevItem, nextItem;

            int intCountItems = ((MantisItemExpanded)ar[0]).ID;
            prevItem = intCountItems.ToString();

            intCountItems = ((MantisItemExpanded)ar[ar.Count - 1]).ID;
            nextItem = intCountItems.ToString();

            prevURL = string.Empty;
            nextURL = string.Empty;
            int i;
            for (i = 0; i < ar.Count; i++)
            {
                intCountItems = ((MantisItemExpanded)ar[i]).ID;
                string crrItem = intCountItems.ToString();

                if (crrItem == itemid)
                {
                    if (i == 0)
                    {
                        // The first item wraps back to the last item as its previous link.
                        prevURL = currentURL.Replace("itemid=" + _strItemID, "itemid=" + ((MantisItemExpanded)ar[ar.Count - 1]).ID.ToString());
                    }
                    else
                    {
                        prevURL = currentURL.Replace("itemid=" + _strItemID, "itemid=" + prevItem);
                    }

                    if (i < ar.Count - 1)
                    {
                        intCountItems = ((MantisItemExpanded)ar[i + 1]).ID;
                        nextItem = intCountItems.ToString();

                        nextURL = currentURL.Replace("itemid=" + _strItemID, "itemid=" + nextItem);
                    }
                    else
                    {
                        // The last item wraps forward to the first item as its next link.
                        nextURL = currentURL.Replace("itemid=" + _strItemID, "itemid=" + ((MantisItemExpanded)ar[0]).ID.ToString());
                    }

                    break;
                }

                // Set only after a non-matching item, so by the time a match is found it holds the
                // id of the item just before it.
                prevItem = crrItem; // Remember previous item
            }
        }
		
        protected void SideBarList_OnItemCreated(object sender, DataListItemEventArgs e)
        {
            if (e.Item.DataItem != null)
            {
                string id = Request.QueryString["itemid"];

                WizardStep step = e.Item.DataItem as WizardStep;
                LinkButton link = e.Item.FindControl("SideBarButton") as LinkButton;

                if (link != null)
                {

                    // Final buttons
                    string currentURL = Request.Url.ToString();
                    // Swaps the query's "itemid" value for the wizard step's ID, so the sidebar
                    // button posts back to the page for that step.
                    link.PostBackUrl = currentURL.Replace("itemid=" + id, "itemid=" + step.ID);
                }
            }
        }

		private void a1_SubmitButtonClicked(object sender, System.EventArgs e)
		{
			AddEditCommentControl ctrl = (AddEditCommentControl)sender;
			int itemID = ctrl.ItemID;
		}

	}
	
	
}
