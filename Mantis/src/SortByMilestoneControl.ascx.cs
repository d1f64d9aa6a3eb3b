/*
 * Shows items from one of several report sources, either as a single list or split into groups by
 * milestone. Page_Load reads the query string and fetches items through GetItems on first load.
 * The items are kept in Session under "qitems" and the cloud collection in ViewState, and
 * postbacks reuse those copies. When grouped, GetItemListsByMilestone builds the groups into
 * MileGroup: the first group goes to ListItemsControlSingle under Caption1, and the rest bind to
 * Repeater1 rows. Refresh events from child controls call LoadStuff, which fetches again and
 * distributes the items the same way.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using MantisLib;
using MantisServiceLib;

namespace Mantis
{
	/// <summary>
	/// Summary description for SortByMilestoneControl.
	/// </summary>
    public class SortByMilestoneControl : System.Web.UI.UserControl
    {
        /// <summary>
        /// Keys into Session, ViewState and the query string; "qitems" and "qtype" hold the fetched
        /// items and the report type in Session.
        /// </summary>
        const string KEY_QITEMS = "qitems";
        const string KEY_CLOUDSTATE = "cloudsstate";
        const string KEY_MILEGROUP = "mileGroup";
        const string KEY_QG = "qg";
        const string KEY_GROUPED = "grouped";
        const string KEY_QTYPE = "qtype";

    #region controls
        protected QueryUpControl QueryUpControl1;
        protected Label LabelDescription;
        protected ListItemsControl ListItemsControlSingle;
        protected UpdatePanel UpdatePanel1;
        protected Repeater Repeater1;
        protected HyperLink LinkShowCloud;
        protected HyperLink ButtonCustomize;
        protected HyperLink ButtonGrouped;
        protected Label LabelCaption;
        protected Caption Caption1;
        protected Panel PanelCollapse1;
        protected Caption FirstCaptionOnPage;
        protected AjaxControlToolkit.HoverMenuExtender HoverMenuClouds;
        protected MantisControlsLib.OpenTabs OpenTabs1;
    #endregion

    #region private member vars
        private Hashtable _milesHash = new Hashtable();
        private Hashtable _mNameHash = new Hashtable();
        /// <summary>
        /// Project id from the pid query value. It is parsed with int.Parse for the open-items
        /// reports and for the (None) milestone, so those paths need it to be numeric.
        /// </summary>
        private String _pid = String.Empty;
        /// <summary>
        /// Saved query id. It stays -1 unless a qid query value is given, and only a value above 0
        /// raises NotifySavedQueryChanged on refresh.
        /// </summary>
        private int _nQid = -1;
        /// <summary>
        /// Tag clouds returned along with the items. GetItems resets it to null, and each report
        /// branch fills it and sets its QueryGuid.
        /// </summary>
        private MantisLib.CloudColl _clouds;
        /// <summary>
        /// Button flags shown by Caption1. GetItems replaces them per report type and adds AllItems
        /// when the list is not grouped.
        /// </summary>
        public ItemListButtons VisibleButtons = ItemListButtons.All;
        /// <summary>
        /// True by default; the open-items report types set it to false, so GetItemListsByMilestone
        /// keeps only active milestones.
        /// </summary>
        private bool _bShowInactive = true;
        private bool _bGrouped = false;
        /// <summary>
        /// Set when the user's column preferences include details; passed to each service call so
        /// that items come back with their details.
        /// </summary>
        private bool _bSendDetails = false;
        private MantisItemQueryFilter _qf = new MantisItemQueryFilter();
        private MantisItemExpandedColl _mItems = new MantisItemExpandedColl();
        /// <summary>
        /// Defaults to ReportingService; a qid query value switches it to SavedQuery in Page_Load.
        /// </summary>
        private int _queryType = (int)ReportTypes.ReportingService;

        /// <summary>
        /// The list's ReportTypes; the page sets it (the open items' pages), else the query string.
        /// </summary>
        public int QueryType
        {
            get { return _queryType; }
            set { _queryType = value; }
        }
    #endregion

        /// <summary>
        /// Raised on refresh, only while a saved query is shown, before the items are fetched
        /// again.
        /// </summary>
        public event System.EventHandler NotifySavedQueryChanged;


        public bool ShowInactiveMiles
        {
            get { return _bShowInactive; }
            set { _bShowInactive = value; }
        }
		public MantisItemQueryFilter QueryFilter
		{
			get { return _qf; }
			set { _qf = value; }
		}
        #region Properties

		public MantisItemExpandedColl Items
		{
			get { return _mItems; }
		}
		
		public System.Collections.ArrayList MileGroup
		{
			get
			{
				// When ViewState has no list, a new empty list is returned without being stored.
				// Callers that change the list must therefore assign it back through the setter,
				// as LoadStuff and Page_Load do after removing the first group.
				ArrayList slist = this.ViewState[KEY_MILEGROUP] as System.Collections.ArrayList;
				if(slist == null)
				{
					slist = new ArrayList();
				}
				return slist;
			}
			set { this.ViewState[KEY_MILEGROUP] = value; }
		}

        public string SelectedTab
        {
            get { return OpenTabs1.SelectedTab; }
            set { OpenTabs1.SelectedTab = value; } 
        }


        #endregion

		#region private methods
		// called directly by control; or when event "RefreshNeeded" is fired.
		private void LoadStuff(ListItemsControl c)
		{
			// Fetches again from the source chosen by _queryType.
			GetItems();

			// Session keeps the items and ViewState keeps the clouds, which is where Page_Load
			// looks for them on the next postback.
			Session[KEY_QITEMS] = _mItems;
			Session[KEY_QTYPE] = _queryType;
			this.ViewState[KEY_CLOUDSTATE] = _clouds;
			this.SaveViewState();

		// create milestone subgroups:
			if(!_bGrouped )
			{
                Caption1.SaveState = false;
                if (c != null)
                {
                    // The control that raised the refresh receives the full list. With no sender,
                    // the single list is filled and its caption is copied into Caption1.
                    c.MantisItems = _mItems;
                    c.Refresh();
                }
                else
                {
                    ListItemsControlSingle.MantisItems = _mItems;
                    ListItemsControlSingle.Refresh();
                    string captionLisItemsControlSingle = ListItemsControlSingle.GetCaption();
                    Caption1.UpdateCaption(captionLisItemsControlSingle);
                }
			}
			else
			{
				// Groups are rebuilt from the new items. The first group goes to the single list
				// and is then removed from MileGroup, so UpdateRepeater gets only the rest; for
				// example, groups for (None), Beta and Gamma put (None) on top and Beta and Gamma
				// in repeater rows.
				GetItemListsByMilestone();
				if(MileGroup != null && MileGroup.Count >0)
				{
					ArrayList alist = MileGroup;
					MilestoneItemGroup tdItems = (MilestoneItemGroup)alist[0];
					// ListItemsControlSingle takes the "execpt" list!
					ListItemsControlSingle.MantisItems = tdItems.Items;
					ListItemsControlSingle.Grouped = true;
					ListItemsControlSingle.Refresh();
					Caption1.Grouped = true;
					// For a milestone Beta with 4 items, the caption is "Beta <small>(4)".
					string cap = string.Format("{0} <small>({1})", tdItems.Milestone.NameHtml, tdItems.Items.Count);
					Caption1.UpdateCaption(cap);
					Caption1.Cid = tdItems.Milestone.ID.ToString();

					alist.Remove(tdItems);
					MileGroup = alist;
				}
				UpdateRepeater();
            }
           
		}// end mehod LoadStuff

		
		private void UpdateRepeater()
		{
			System.Web.UI.WebControls.RepeaterItemCollection lstItems = Repeater1.Items;
			int idx = 0;
			// Rows and remaining groups are matched by position. When their counts differ, the
			// page redirects to its own URL, so it loads as a first request and binds the repeater
			// again.
			if(Repeater1.Items.Count != MileGroup.Count)
			{
				Response.Redirect(this.Page.Request.Url.ToString()); 
				return;
			}
			foreach(RepeaterItem iter in lstItems)
			{
				ListItemsControl icControl = iter.FindControl("ListItemsControlMultiple") as ListItemsControl;
				Caption captionControl = iter.FindControl("Caption2") as Caption;

				// Each row's list control and caption are refilled from the group at the same
				// position, and the list is refreshed.
				icControl.MantisItems = ((MilestoneItemGroup)MileGroup[idx]).Items;
				icControl.Refresh();
				string cap = string.Format("{0} <small>({1})", ((MilestoneItemGroup)MileGroup[idx]).Milestone.NameHtml, ((MilestoneItemGroup)MileGroup[idx]).Items.Count);
				captionControl.UpdateCaption(cap);
				
				captionControl.Cid = ((MilestoneItemGroup)MileGroup[idx]).Milestone.ID.ToString();
				idx++;
			}
			
		}
		#endregion

		#region event handlers

		void Page_Load(object sender, System.EventArgs e)
		{
			// The query string values are read on every load, so postbacks see the same project,
			// grouping and saved query id.
			_pid = Request.QueryString["pid"];
			if(!string.IsNullOrEmpty(Request.QueryString[KEY_GROUPED] ))
			{
				// bool.Parse accepts only "true" or "false", in any letter case; any other value
				// throws a FormatException.
				_bGrouped = bool.Parse(Request.QueryString[KEY_GROUPED]);
			}
			string qid = Request.QueryString["qid"];

			if(qid != null && qid != string.Empty)
			{
				_nQid = int.Parse(qid);
				// A saved query id overrides any QueryType the page has set.
				_queryType = (int)ReportTypes.SavedQuery;
			}

			string[] cols = null;
			Helpers.ListQueryColumnPrefs(this.Page, out cols);
			if(cols != null)
			{
				foreach(string s in cols)
				{
					// The compare ignores case, so "Details" and "DETAILS" also match.
					if(string.Compare(s, "details", true)==0)
					{
						_bSendDetails = true;
						break;
					}
				}
			}


		// first time load of page -- all scalar properties should be set by now.
			if(!this.Page.IsPostBack)
			{
                // On first load, GetItems also sets _bGrouped for the per-project open-items
                // report types, so those lists are grouped before the check below.
                GetItems();
                // clouds!
                Session[KEY_QITEMS] = _mItems;
                Session[KEY_QTYPE] = _queryType;
                this.ViewState[KEY_CLOUDSTATE] = _clouds;
                
			}
            else
            // retrieve items from session state only!
            // we don't need to collect them from the service on every postback!
            {
                // On a postback the items come from Session. When the session no longer holds
                // the list saved on the first load, the items are fetched again and saved.
                ArrayList list = Session[KEY_QITEMS] as ArrayList;
                if (list == null)
                {
                    GetItems();
                    Session[KEY_QITEMS] = _mItems;
                    Session[KEY_QTYPE] = _queryType;
                    this.ViewState[KEY_CLOUDSTATE] = _clouds;
                }
                else
                {
                    foreach (MantisItemExpanded item in list)
                    {
                        _mItems.Add(item);
                    }
                    // The clouds are read back from ViewState only when the items come from
                    // Session.
                    _clouds = (CloudColl)this.ViewState[KEY_CLOUDSTATE];
                }
                // The clouds control is shown only when there are items and the cloud collection
                // carries a query key.
                if (_mItems != null && _mItems.Count > 0 && _clouds != null && _clouds.QueryGuid != null)
                {
                    Clouds1.Visible = true;
                }
            }

			// if it is a "grouped" query, we have to do the caption and grouping...else, the "LoadStuff" 
			// passes the caption and item colleciton to the subordinate ListControl.
			if(_bGrouped)
			{
				// Groups are rebuilt on every load from the current items and milestones, and the
				// first group is moved to the single list, as in LoadStuff.
				GetItemListsByMilestone();
				if(MileGroup != null && MileGroup.Count >0)
				{
					ArrayList alist = MileGroup;
					MilestoneItemGroup tdItems = (MilestoneItemGroup)alist[0];
					// ListItemsControlSingle takes the "execpt" list!
					ListItemsControlSingle.MantisItems = tdItems.Items;
					ListItemsControlSingle.Grouped =  true;
					Caption1.Grouped = true;

					Caption1.Cid = tdItems.Milestone.ID.ToString();

					alist.Remove(tdItems);
					MileGroup = alist;
				}
				// The repeater is bound only on first load. On postback its rows come back from
				// view state and get their captions and items in the loop below.
				if(!this.Page.IsPostBack )
				{
					Repeater1.DataSource = MileGroup;
					Repeater1.DataBind();
				}
				foreach(RepeaterItem ri in Repeater1.Items)
				{
					Caption c = ri.FindControl("Caption2") as Caption;
					// Rows and MileGroup entries are matched by ItemIndex, so both must keep the
					// same order and count.
					c.Cid = ((MilestoneItemGroup)MileGroup[ri.ItemIndex]).Milestone.ID.ToString();
					c.Text = string.Format("{0} <small>({1})"  , ((MilestoneItemGroup)MileGroup[ri.ItemIndex]).Milestone.NameHtml, ((MilestoneItemGroup)MileGroup[ri.ItemIndex]).Items.Count);
					((ListItemsControl)ri.FindControl("ListItemsControlMultiple")).MantisItems = ((MilestoneItemGroup)MileGroup[ri.ItemIndex]).Items;
				}
			}
			else // not grouped
			{
				ListItemsControlSingle.MantisItems = _mItems;
				// Without grouping, every item sits in the single list and the repeater is hidden.
				Repeater1.Visible = false;
                Caption1.SaveState = false;

            }


			Caption1.Text = ListItemsControlSingle.GetCaption(); 
			
			// The hover menu opens the clouds panel from the caption's cloud link, and the caption
			// collapses PanelCollapse1.
			HoverMenuClouds.TargetControlID = Caption1.CloudLinkID;
			HoverMenuClouds.PopupControlID = Clouds1.PanelID;
            Caption1.CollapsePanel = PanelCollapse1.UniqueID;
	
		}

        /// <summary>
        /// Builds the same caption text as UpdateRepeater from a milestone and an item collection
        /// passed as objects. They must be a MantisMilestone and a MantisItemExpandedColl, else the
        /// casts throw.
        /// </summary>
        public String GetCaption(Object Milestone, Object i)
        {
            return String.Format("{0} <small>({1})", ((MantisMilestone)Milestone).NameHtml, ((MantisItemExpandedColl)i).Count);
        }

		#endregion

        #region control event handlers

        private void QueryUpControl1_RefreshButtonClicked(object sender, EventArgs e)
        {
            // Switching to ReportingService makes LoadStuff query with the filter kept in Session
            // under the qg value. For a saved query, that is the filter GetItems stored there.
            _queryType = (int)ReportTypes.ReportingService;

            if (_nQid > 0 && NotifySavedQueryChanged != null)
            {
                NotifySavedQueryChanged(sender, e);
            }
            LoadStuff(null);
        }
        #endregion

		// functions unique to SingleListControl
		private void GetItems()
		{
			// Both results are reset first, so a report type with no matching case or tab ends
			// with an empty item list and a null cloud collection.
			_mItems = new MantisItemExpandedColl(); 
			_clouds=null;

            switch (_queryType)
            {
                case (int)ReportTypes.SavedQuery: 
                    string qGuid = Request.QueryString[KEY_QG];
                    SavedQuery sq = null;

                    // The lines below read sq and _clouds without null checks, so this call is
                    // expected to fill both.
                    MantisServiceLib.Helpers.RunSavedQuery(Session, _nQid, _bSendDetails, ref sq, out _mItems, out _clouds);


                    if (this.Page is ListItemsAllProjects)
                    {
                        VisibleButtons = (ItemListButtons.Customize | ItemListButtons.AllItems | ItemListButtons.Clouds | ItemListButtons.SavedQuery);
                    }
                    Guid g = Guid.NewGuid();
                    // The saved query's filter is stored in Session under the qg value, where the
                    // ReportingService case finds it after a refresh.
                    Session[qGuid] = sq.QueryFilter;
                    // For example, a title "Items for Alpha" with query name Bugs becomes "Bugs
                    // for Alpha".
                    this.Page.Title = this.Page.Title.Replace("Items", sq.Name);
                    _qf = sq.QueryFilter;
                    QueryUpControl1.Reload(sq.QueryFilter);
                    _clouds.QueryGuid = qGuid;
                    break;

                case (int)ReportTypes.ReportingService:
                    string queryGuid = Request.QueryString[KEY_QG];
                    if (this.Page is ListItemsAllProjects)
                    {
                        VisibleButtons = (ItemListButtons.Customize | ItemListButtons.AllItems | ItemListButtons.Clouds | ItemListButtons.SavedQuery);
                    }
                    try
                    {
                        // A missing Session entry, or one of another type (which makes the cast
                        // throw), leads to the error page.
                        _qf = (MantisItemQueryFilter)Session[queryGuid];
                    }
                    catch
                    {
                        Response.Redirect("Error.aspx");
                    }
                    if (_qf == null)
                    {
                        Response.Redirect("Error.aspx");
                    }

                    MantisServiceLib.Helpers.QueryItems(_qf, _bSendDetails, out _mItems, out _clouds);
                    _clouds.QueryGuid = queryGuid;
                    break;
                case (int)ReportTypes.OpenItems:
                    _bShowInactive = false;
                    QueryUpControl1.Visible = false;
                    _bGrouped = true;
                    VisibleButtons = (ItemListButtons.Customize | ItemListButtons.Grouped | ItemListButtons.Clouds );
                    OpenTabs1.Visible = true;
                    // Tab "1" lists open items and tab "2" resolved ones; the QueryGuid set on the
                    // clouds names which list they came from.
                    if (OpenTabs1.SelectedTab == "1")
                    {
                        // Passes 0 where the by-user reports pass the current user id from
                        // Session["curr_uid"].
                        MantisServiceLib.Helpers.ListOpenItems(Int32.Parse(_pid), out _mItems, 0, _bSendDetails, out _clouds);
                        _clouds.QueryGuid = "OpenItems";
                    }
                    else if (OpenTabs1.SelectedTab == "2")
                    {
                        MantisServiceLib.Helpers.ListResolvedItems(Int32.Parse(_pid), out _mItems, 0, _bSendDetails, out _clouds);
                        _clouds.QueryGuid = "UnresolvedItems";
                    }
                    break;
                case (int)ReportTypes.OpenItemsByUser:
                    _bShowInactive = false;
                    QueryUpControl1.Visible = false;
                    OpenTabs1.Visible = true;
                    _bGrouped = true;
                    VisibleButtons = (ItemListButtons.Customize | ItemListButtons.Grouped | ItemListButtons.Clouds );
                    if (OpenTabs1.SelectedTab == "1")
                    {
                        // Session["curr_uid"] must hold an int; a missing entry makes the unboxing
                        // cast throw.
                        MantisServiceLib.Helpers.ListOpenItems(Int32.Parse(_pid), out _mItems, (Int32)Session["curr_uid"], _bSendDetails, out _clouds);
                        _clouds.QueryGuid = "MyOpenItems";
                    }
                    else if (OpenTabs1.SelectedTab == "2")
                    {
                        MantisServiceLib.Helpers.ListResolvedItems(Int32.Parse(_pid), out _mItems, (Int32)Session["curr_uid"], _bSendDetails, out _clouds);
                        _clouds.QueryGuid = "MyUnresolvedItems";
                    }
                    break;
                // Unlike the per-project open-items types, the all-projects types leave _bGrouped
                // unchanged, so grouping follows the grouped query value.
                case (int)ReportTypes.OpenItemsByUserAllProjects:
                    _bShowInactive = false;
                    OpenTabs1.Visible = true;
                    QueryUpControl1.Visible = false;
                    VisibleButtons = ItemListButtons.Customize | ItemListButtons.Clouds;
                    if (OpenTabs1.SelectedTab == "1")
                    {
                        MantisServiceLib.Helpers.ListOpenItemsAllProjects(out _mItems, (Int32)Session["curr_uid"], _bSendDetails, out _clouds);
                        _clouds.QueryGuid = "MyOpenItemsAll";
                    }
                    else if (OpenTabs1.SelectedTab == "2")
                    {
                        MantisServiceLib.Helpers.ListResolvedItemsAllProjects(out _mItems, (Int32)Session["curr_uid"], _bSendDetails, out _clouds);
                        _clouds.QueryGuid = "MyUnresolvedItemsAll";
                    }
                    break;
                case (int)ReportTypes.OpenItemsAllProjects:
                    _bShowInactive = false;
                    QueryUpControl1.Visible = false;
                    VisibleButtons = (ItemListButtons.Customize | ItemListButtons.Clouds );
                    OpenTabs1.Visible = true;
                    if (OpenTabs1.SelectedTab == "1")
                    {
                        MantisServiceLib.Helpers.ListOpenItemsAllProjects(out _mItems, 0, _bSendDetails, out _clouds);
                        _clouds.QueryGuid = "OpenItemsAll";
                    }
                    else if (OpenTabs1.SelectedTab == "2")
                    {
                        MantisServiceLib.Helpers.ListResolvedItemsAllProjects(out _mItems, 0, _bSendDetails, out _clouds);
                        _clouds.QueryGuid = "UnresolvedItemsAll";
                    }
                    break;
                default:
                    break;
            }
            Clouds1.Visible = true;
            Clouds1.Populate(_clouds);
            
            // Caption1 gets the final button flags, with AllItems added only for ungrouped lists.
            if (!_bGrouped)
            {   
                VisibleButtons |= ItemListButtons.AllItems;
            }
            Caption1.ShowButtons = VisibleButtons;
            
        }// end GetItems

		/// <summary>
		/// Builds one group for each of the project's milestones that has items, in sorted
		/// milestone order, and stores the groups in MileGroup.
		/// </summary>
		private void GetItemListsByMilestone()
		{
			ArrayList listMilestones = new ArrayList();
			MantisMilestoneColl mmc = new MantisMilestoneColl();
			MantisMilestoneColl mmcFiltered = new MantisMilestoneColl();
			Helpers.ListMilestones(this.Page, out mmc);
			// With _bShowInactive false, only active milestones are kept; with it true, the
			// service's collection is used as it is.
			if(_bShowInactive)
			{
				mmcFiltered = mmc;
			}
			else
			{
				foreach(MantisMilestone mile in mmc)
				if(mile.Active)
				{
					mmcFiltered.Add(mile);
				}
			}
			mmcFiltered.Sort();
			
			// When Contains(0) is false, a (None) milestone with ID 0, an empty goal date and this
			// project's id is put first. It is then matched against the items like any other
			// milestone.
			if(! mmcFiltered.Contains(0))
			{
				mmcFiltered.Insert(0,new MantisMilestone(0, "(None)", string.Empty, MantisDate.EmptyDate(), int.Parse(_pid)));
			}
			foreach(MantisMilestone m in mmcFiltered)
			{
				MilestoneItemGroup tdigroup = new MilestoneItemGroup();
				tdigroup.Milestone = m;
				tdigroup.Items = new MantisItemExpandedColl();

				foreach(MantisItemExpanded i in _mItems)
				{
					// An item joins a group only when both its milestone goal date and its
					// milestone name equal the milestone's. An item whose name matches but whose
					// date differs joins no group.
					if(i.MilestoneDate == tdigroup.Milestone.GoalDate  && 	i.Milestone == tdigroup.Milestone.Name)
					{
						tdigroup.Items.Add(i);
					}
				}
				// Milestones with no items are left out, so MileGroup can be shorter than the
				// milestone list; for milestones A with 3 items and B with none, only A's group is
				// kept.
				if(tdigroup.Items.Count >0)
				{
					listMilestones.Add(tdigroup);
				}
			}
			MileGroup = listMilestones;
		}
		#region OnInit

		override protected void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
		}

		private void InitializeComponent()
		{
			this.Load+=new EventHandler(Page_Load);
			this.Init+=new EventHandler(SortByMilestoneControl_Init);
		}
		#endregion
		#region Event handlers
		private void SortByMilestoneControl_Init(object sender, EventArgs e)
		{
			// Handlers are attached during Init, before the child controls raise their postback
			// events.
			ListItemsControlSingle.RefreshNeeded+=new EventHandler(ItemRefreshNeeded);
			Caption1.NotifyShowAllClicked+=new EventHandler(Caption1_NotifyShowAllClicked);
			Repeater1.ItemDataBound+=new RepeaterItemEventHandler(Repeater1_ItemDataBound);
			Repeater1.ItemCreated+=new RepeaterItemEventHandler(Repeater1_ItemCreated);
			QueryUpControl1.RefreshButtonClicked += new EventHandler(QueryUpControl1_RefreshButtonClicked);
			
		}

		private void Caption1_NotifyShowAllClicked(object sender, EventArgs e)
		{
			// Show all on the main caption applies only to the single list.
			ListItemsControlSingle.ShowAll();
			
		}

		private void Repeater1_ItemDataBound(object sender, RepeaterItemEventArgs e)
		{
			if(Repeater1.Items != null && e.Item.ItemIndex > 0)
			{
				// This reads the row before the one being bound, so only from the second row on.
				Caption c = Repeater1.Items[e.Item.ItemIndex-1].FindControl("Caption2") as Caption;
				if(c != null)
				{
					c.Text = "???";
				}
			}
		}

		protected void ItemRefreshNeeded(object sender, EventArgs e)
		{
			// sender must be a ListItemsControl, else the cast throws; when the list is not
			// grouped, that control is refilled with all items.
			LoadStuff((ListItemsControl)sender);
		}

        private Clouds Clouds1
        {
            get
            {
                // Looks up a child control with the ID "_clouds"; the field of the same name holds
                // the cloud data, not this control.
                Clouds c = this.FindControl("_clouds") as Clouds;
                if (c != null)
                {
                    return c;
                }
                else
                {
                    // Throws rather than returning null, so every use of Clouds1 needs that child
                    // control to exist.
                    throw new Exception("Clouds control not found in SortByMilestoneControl.");
                }

            }
        }
	

		// everything happens when the repeater is loaded.  Has no actual controls...just the hooks
		// for the user controls:  Caption and ListItemsControl.
        protected void Repeater1_ItemCreated(object sender, RepeaterItemEventArgs e)
        {
            // Only ListItemType.Item and ListItemType.AlternatingItem rows are handled here.
            if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
            {
                Caption caption = e.Item.FindControl("Caption2") as Caption;

                ListItemsControl icControl = e.Item.FindControl("ListItemsControlMultiple") as ListItemsControl;

                // DataItem is set only while the repeater is being data-bound. Rows rebuilt from
                // view state on postback have none and skip this block; they get their items in
                // Page_Load instead.
                if (e.Item.DataItem != null)
                {
                    // The row's list control gets its milestone ID from the bound group.
                    icControl.Milestone = ((MilestoneItemGroup)e.Item.DataItem).Milestone.ID.ToString();

                    // this has to be done on each postback - the control is recreated!
                    if (this.Page.IsPostBack)
                    {
                        icControl.Refresh();
                    }
                }
            }

        }

		private void RefreshMilestoneNeeded(object sender, EventArgs e)
		{
			// Same as ItemRefreshNeeded: the sender is cast to ListItemsControl and passed to
			// LoadStuff.
			LoadStuff((ListItemsControl)sender);
		}

		private void lic_RefreshAllNeeded(object sender, EventArgs e)
		{
			// Passing null makes LoadStuff fill ListItemsControlSingle when the list is not
			// grouped.
			LoadStuff(null);
		}
		#endregion
	}	// end class SortByMilestoneControl
	#region Helper classes

	/// <summary>
	/// An ArrayList whose Add, Remove and indexer are typed to MilestoneItemGroup. Entries added
	/// through other ArrayList members make the indexer's cast throw.
	/// </summary>
	public class MilstoneItemGroupColl: ArrayList
	{
		public MilstoneItemGroupColl()
		{}
		public int Add(MilestoneItemGroup q)
		{
			return base.Add(q);
		}

		public void Remove(MilestoneItemGroup q)
		{
			base.Remove(q);
		}
		public void RemoveAt(int index)
		{
			base.RemoveAt(index);
		}
		new public MilestoneItemGroup this[int index]
		{
			get { return (MilestoneItemGroup)base[index]; }
			set { base[index] = value; }
		}
	}

	/// <summary>
	/// Serializable because MileGroup keeps these groups in ViewState, which holds only
	/// serializable types across postbacks.
	/// </summary>
	[Serializable]
	public class MilestoneItemGroup : IComparable
	{
		private MantisItemExpandedColl _mItems = new MantisItemExpandedColl();
		private MantisMilestone	 _milestone;

		public MilestoneItemGroup(){}
		public MilestoneItemGroup(MantisMilestone milestone, MantisItemExpandedColl mItems)
		{
			_milestone = milestone;
			_mItems = mItems;
		}

		public MantisItemExpandedColl Items
		{
			get { return _mItems  ; }
			set { _mItems = value ; } 
		}

		public MantisMilestone Milestone
		{
			get { return _milestone  ; }
			set { _milestone = value ; } 
		}

		// implementation of IComparable interface
		public int CompareTo(Object obj)
		{
			// Groups order by milestone goal date, earlier first, so a group with an earlier goal
			// date returns a negative number. obj must be a MilestoneItemGroup with a milestone,
			// else the cast or the property access throws.
			DateTime gdCurrent = _milestone.GoalDate;
			return gdCurrent.CompareTo( ((MilestoneItemGroup)obj).Milestone.GoalDate ) ; 
		}
	}

    #endregion

}
