/*
 * Shows a list of work items in a paged, sortable GridView with a checkbox on each row, and lets
 * the user add items, batch-change status, priority, assignee, category or milestone, open items,
 * or export the list for download. The listed items live in ViewState under "listitems" and are
 * copied to Session under "item_list" plus a per-instance GUID; selections gather in ViewState
 * "CheckedItems" as the user pages. Init wires the value repeaters and builds the columns, Load
 * picks the editable or read-only view and binds on the first request, and PreRender attaches the
 * hover popups. Each change goes through ModifyItemsInList or AddNewItemToList, which call
 * Helpers, re-query with the filter kept in Session and rebind. The RefreshNeeded and
 * RefreshMilestoneNeeded events let an outer container reload after changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using AjaxControlToolkit;
using MantisServiceLib;

namespace Mantis
{
	/// <summary>
	/// Implementing INamingContainer gives child controls IDs prefixed with this instance's ID, so
	/// several instances can sit on one page without clashing control IDs.
	/// </summary>
	public class ListItemsControl : System.Web.UI.UserControl, System.Web.UI.INamingContainer
	{
	#region Declarations
        protected Literal LiteralTotal;
        /// <summary>
        /// Custom field labels read from Application state in ListItemsControl_Init. CreateField
        /// compares column names against their Label, so both must be set before CreateGridView
        /// runs.
        /// </summary>
        private MantisLib.MantisCustomLabel c1;
        private MantisLib.MantisCustomLabel c2;
        /// <summary>
        /// Replaced in Page_Load by the session entry named by the "qg" query value. It becomes
        /// null when that entry is missing, and every later use checks for null.
        /// </summary>
        MantisLib.MantisItemQueryFilter _qf = new MantisLib.MantisItemQueryFilter();
		private bool _bIsPrintable = false;
		/// <summary>
		/// Zero keeps the GridView's own page size. A positive value set before Load overrides it.
		/// </summary>
		private int _itemsOnPage = 0;
		/// <summary>
		/// Holds the "pid" query value as text. "0", which also replaces a missing or empty value,
		/// means all projects. Several handlers pass it to int.Parse, so a non-numeric pid throws
		/// there.
		/// </summary>
		private string _strPID = "0";
        /// <summary>
        /// Header names of the columns to show, rebuilt by CalcVisibleColumnsVar.
        /// SaveWorkItemsToFile also puts it in Session so the export can use the same columns.
        /// </summary>
        private List<string> _listVisibleColumns = new List<string>();
        /// <summary>
        /// Shows the query description used by "add with current settings". It is hidden for the
        /// Commented, Created and Updated grid types, and when the filter gives no description.
        /// </summary>
        protected Label LabelOptionAddCurrent;
        protected HtmlGenericControl total = new HtmlGenericControl("div");
        /// <summary>
        /// Starts as Items. ListItemsControl_Init switches it to ItemsAllProjects when pid is 0,
        /// before the columns are built, so the Project column is added.
        /// </summary>
        private GridType _gridType = GridType.Items;
        protected Label LabelMilestone;
        protected Label LabelCat;
        protected Label LabelAdd;
        protected Label LabelEdit;
        protected Label LabelUser;
        protected Label LabelCategory;
        protected Label LabelSave;
        protected Label LabelSaveReadOnly;
        protected Label LabelStatus;
        protected Label LabelPriority;
        protected LinkButton LinkButtonSaveSelectedReadOnly;
        protected LinkButton LinkButtonSaveAllReadOnly;
        protected DropDownExtender DropDownExtenderSave;
        protected DropDownExtender DropDownExtenderSaveReadOnly;
        protected DropDownExtender DropDownExtenderAdd;
        protected DropDownExtender DropDownExtenderEdit;
        protected DropDownExtender DropDownExtenderStatus;
        protected DropDownExtender DropDownExtenderPriority;
        protected DropDownExtender DropDownExtenderUsers;
        protected Panel PanelEdit;
        protected Panel PanelUsers;
        protected Panel PanelCategory;
        protected Panel PanelSave;
        protected Panel PanelSaveReadOnly;
        protected Panel PanelMilestone;
        protected Panel PanelStatus;
        protected Panel PanelPriority;
        protected Panel PanelAdd;
        protected HtmlTable TableEditable;
        protected MultiView MultiView1;
        protected View ViewEditable;
        protected View ViewReadOnly;
        protected UpdatePanelAnimationExtender UpdatePanelGridView_AnimationExtender;

		/// <summary>
		/// Asynchronous "Batch Edit" clicked event
		/// </summary>
		public event EventHandler BatchEditClicked;
		/// <summary>An event for refreshing items</summary>                
        public event EventHandler RefreshNeeded;
        /// <summary>
        /// Raised with a MilestoneChangedEventArg carrying a milestone ID, in grouped mode, after a
        /// milestone change succeeds or an item is added.
        /// </summary>
        public event EventHandler RefreshMilestoneNeeded;

        /// <summary>Gets or sets the grid type</summary>
        public GridType Type
        {
            // Only changes the field and caption. The columns are not rebuilt until UpdateDisplay
            // or CreateGridView is called with the new type.
            get { return _gridType; }
            set
            {
                _gridType = value;
                // The setter touches LabelOptionAddCurrent, so it can only be used once the child
                // controls exist. Items and ItemsAllProjects fall to the default caption "Items".
                switch (value)
                {
                    case GridType.Commented:
                        _strCaption = "Comments";
                        LabelOptionAddCurrent.Visible = false;
                        break;
                    case GridType.Created:
                        _strCaption = "Additions";
                        LabelOptionAddCurrent.Visible = false;
                        break;
                    case GridType.Updated:
                        _strCaption = "Updates";
                        LabelOptionAddCurrent.Visible = false;
                        break;
                    default:
                        _strCaption = "Items";
                        break;
                }
            }
        }
		/// <summary>
		/// Write-only. It has effect only when assigned before Page_Load, which copies it into
		/// GridViewWorkItems.PageSize.
		/// </summary>
		public int ItemsOnPage
		{
			set { _itemsOnPage = value; }
		}
        public string Caption
        {
            get { return _strCaption; }
            set { _strCaption = value; }
        }
		public bool IsPrintable
		{
			get { return _bIsPrintable; }
			set { _bIsPrintable = value;  }
		}
        /// <summary>
        /// Builds the header text. In grouped mode with items, the caption is first replaced by the
        /// first item's milestone HTML. The count is then appended, so 12 items give
        /// "...&lt;small&gt;(12)&lt;/small&gt;". An empty list gives "(0)" and hides the list
        /// buttons. The suffix is appended to the _strCaption field itself, not to a copy.
        /// </summary>
        public string GetCaption()
        {
            if (IsGrouped() && MantisItems != null && MantisItems.Count > 0)
            {
                 _strCaption = MantisItems[0].MilestoneHtml;
            }

            if (MantisItems != null && MantisItems.Count > 0)
                _strCaption += String.Format("<small>({0})</small>",MantisItems.Count.ToString());
            else
            {
                _strCaption += "<small>(0)</small>";
                PanelListButtons.Visible = false;
            }
            return _strCaption;
        }

        [Bindable(true),
        Category("Appearance"),
        DefaultValue(""),
        Localizable(true)]
        public MantisLib.MantisItemExpandedColl CheckedItems
        {
            get
            {
                // When ViewState has no entry, a new empty collection is returned without being
                // stored. Changes made to it are kept only if it is assigned back through the
                // setter.
                MantisLib.MantisItemExpandedColl meic = (MantisLib.MantisItemExpandedColl)ViewState["CheckedItems"];
                return ((meic == null) ? new MantisLib.MantisItemExpandedColl() : meic);
            }
            set
            {
                // Anything stored in ViewState must be serializable, so the collection goes
                // through the page's view state on every postback.
                ViewState["CheckedItems"] = value;
            }

        }

        [Bindable(true),
        Category("Appearance"),
        DefaultValue(""),
        Localizable(true)]
        public bool Grouped
        {
            get
            {
                object grouped = this.ViewState["grouped"];
                // Defaults to false until IsGrouped or a caller sets it.
                return (grouped == null ? false : (bool)grouped);
            }

            set
            {
                ViewState["grouped"] = value;
            }

        }
		
		public MantisLib.MantisItemQueryFilter QueryFilter
		{
			get	{ return _qf; }
			set	{ _qf = value; }
		}

		public MantisLib.MantisItemExpandedColl MantisItems
		{ 
			get
			{ 
				// The "as" cast makes a missing or wrongly typed entry yield a fresh, unstored
				// empty collection, so callers never get null from this getter.
				MantisLib.MantisItemExpandedColl meic = this.ViewState["listitems"] as MantisLib.MantisItemExpandedColl;
				if (meic == null)
				{
					meic = new MantisLib.MantisItemExpandedColl();
				}

				return meic;
			}
			set
			{
				// Writes both copies. The Session copy under "item_list" plus _ig is the one the
				// BatchEdit and ShowItem redirects refer to through their "ig" parameter.
				this.ViewState["listitems"] = value;
                Session["item_list" + _ig] = value;
			}
		}
		public string Milestone
		{
			get
			{
				// Returns null when never set.
				return this.ViewState["listmilestone"] as String;
			}
			set
			{
				this.ViewState["listmilestone"] = value;
			}
		}

    #endregion

    #region Initialization
        /// <summary>
        /// A new GUID is made each time the control object is constructed, which happens on every
        /// request. Session keys and extender IDs built from it therefore differ from one request
        /// to the next.
        /// </summary>
        public ListItemsControl()
        {
            _ig = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Runs after Init. It registers the client scripts, reads pid, grouped and permissions,
        /// chooses the editable or read-only view, fills the add-current description from the
        /// session filter, and binds only on the first request.
        /// </summary>
        private void Page_Load(object sender, EventArgs e)
        {
            // client side scripts for the popups, the progress display and the download of saved results
            string script =
                "\r\n" +
                "function onUpdating() {\r\n" +
                "  // get the update progress div\r\n" +
                "  var updateProgressDiv = $get('updateProgressDiv');\r\n" +
                "  // make it visible\r\n" +
                "  updateProgressDiv.style.display = '';\r\n" +
                "\r\n" +
                "  var w = 0, h = 0, scroll=0;\r\n" +
                "\r\n" +
                "  // get the bounds of both the window and the progress div\r\n" +
                "  h = f_clientHeight();\r\n" +
                "  w = f_clientWidth();\r\n" +
                "\r\n" +
                "  var updateProgressDivBounds = Sys.UI.DomElement.getBounds(updateProgressDiv);\r\n" +
                "\r\n" +
                "  //  center of gridview\r\n" +
                "  var x = Math.round(w / 2) - Math.round(updateProgressDivBounds.width / 2);\r\n" +
                "  var y = Math.round(h / 2) - Math.round(updateProgressDivBounds.height / 2);\r\n" +
                "\r\n" +
                "  // set the progress element to this position\r\n" +
                "  //Sys.UI.DomElement.setLocation (updateProgressDiv, x, y);\r\n" +
                "  updateProgressDiv.style.top = y;\r\n" +
                "  updateProgressDiv.style.left = x;\r\n" +
                "}\r\n" +
                "\r\n" +
                "function showPopup(parentID, positioningMode, content)\r\n" +
                "{\r\n" +
                "  /*\r\n" +
                "    The parentID is what element on the page my popup\r\n" +
                "      is going to be postioned on...and the position is\r\n" +
                "      determined from positioningMode the in variable passed in.\r\n" +
                "    Positioning Ints\r\n" +
                "      Center: 1\r\n" +
                "      BottomLeft: 2\r\n" +
                "      BottomRight: 3\r\n" +
                "      TopLeft: 4\r\n" +
                "      TopRight: 5\r\n" +
                "  */\r\n" +
                "\r\n" +
                "  // set the parentElementID to the parentID...the popup is positioned on this\r\n" +
                "  $find('popupBhvrPopupBehavior').set_parentElement($get(parentID));\r\n" +
                "\r\n" +
                "  // set the positioningMode of where to position upon on the parentID\r\n" +
                "  $find('popupBhvrPopupBehavior').set_positioningMode(positioningMode);\r\n" +
                "\r\n" +
                "  // fill the popup with what ever content you want...maybe result from json web service call\r\n" +
                "  $get('" + PanelDetails.ClientID + "').innerHTML = content;\r\n" +
                "\r\n" +
                "  $find('popupBhvr').set_dynamicContextKey(content);\r\n" +
                "\r\n" +
                "  // show the popup\r\n" +
                "  $find('popupBhvr').showPopup();\r\n" +
                "}\r\n" +
                "\r\n" +
                "function hidePopup()\r\n" +
                "{\r\n" +
                "  $find('popupBhvrPopupBehavior').hide();\r\n" +
                "}\r\n" +
                "\r\n" +
                "function ensureVisible(obj1, dropdown)\r\n" +
                "{\r\n" +
                "  /*\r\n" +
                "  var obj = document.getElementById(obj1);\r\n" +
                "  var obj2 = document.getElementById(dropdown);\r\n" +
                "  var offset = GetYOffset(obj);\r\n" +
                "\r\n" +
                "  var divBounds = Sys.UI.DomElement.getBounds(obj);\r\n" +
                "  var gvBounds = Sys.UI.DomElement.getBounds(obj2);\r\n" +
                "  var loc = Sys.UI.DomElement.getLocation (obj);\r\n" +
                "\r\n" +
                "  var wHeight = f_clientHeight();\r\n" +
                "\r\n" +
                "  if (loc.y + divBounds.height > wHeight)\r\n" +
                "  {\r\n" +
                "    alert ('h ' + divBounds.height);\r\n" +
                "    alert ('ch ' + wHeight);\r\n" +
                "\r\n" +
                "    var newy = gvBounds.y - divBounds.height;\r\n" +
                "    alert (newy);\r\n" +
                "\r\n" +
                "    Sys.UI.DomElement.setLocation (obj, divBounds.x, newy);\r\n" +
                "  }\r\n" +
                "  */\r\n" +
                "}\r\n" +
                "\r\n" +
                "function GetYOffset(obj)\r\n" +
                "{\r\n" +
                "  var e = obj;\r\n" +
                "  var offset = {x:0,y:0};\r\n" +
                "  // var parentOffset =  {x:0,y:0};\r\n" +
                "  while (e)\r\n" +
                "  {\r\n" +
                "    offset.x += e.offsetLeft;\r\n" +
                "    offset.y += e.offsetTop;\r\n" +
                "    e = e.offsetParent;\r\n" +
                "  }\r\n" +
                "\r\n" +
                "  if (document.documentElement && (document.documentElement.scrollTop || document.documentElement.scrollLeft))\r\n" +
                "  {\r\n" +
                "    offset.x -= document.documentElement.scrollLeft;\r\n" +
                "    offset.y -= document.documentElement.scrollTop;\r\n" +
                "  }\r\n" +
                "  else if (document.body && (document.body.scrollTop || document.body.scrollLeft))\r\n" +
                "  {\r\n" +
                "    offset.x -= document.body.scrollLeft;\r\n" +
                "    offset.y -= document.body.scrollTop;\r\n" +
                "  }\r\n" +
                "  else if (window.pageXOffset || window.pageYOffset)\r\n" +
                "  {\r\n" +
                "    offset.x -= window.pageXOffset;\r\n" +
                "    offset.y -= window.pageYOffset;\r\n" +
                "  }\r\n" +
                "\r\n" +
                "  alert(offset.x + '\\n' + offset.y);\r\n" +
                "  return offset.y;\r\n" +
                "}\r\n" +
                "\r\n" +
                "function onUpdated() {\r\n" +
                "  // get the update progress div\r\n" +
                "  var updateProgressDiv = $get('updateProgressDiv');\r\n" +
                "  // make it invisible\r\n" +
                "  updateProgressDiv.style.display = 'none';\r\n" +
                "}\r\n" +
                "\r\n" +
                "function f_scrollLeft() {\r\n" +
                "  return f_filterResults (window.pageXOffset ? window.pageXOffset : 0,\r\n" +
                "    document.documentElement ? document.documentElement.scrollLeft : 0,\r\n" +
                "    document.body ? document.body.scrollLeft : 0);\r\n" +
                "}\r\n" +
                "\r\n" +
                "function f_scrollTop() {\r\n" +
                "  return f_filterResults (window.pageYOffset ? window.pageYOffset : 0,\r\n" +
                "    document.documentElement ? document.documentElement.scrollTop : 0,\r\n" +
                "    document.body ? document.body.scrollTop : 0);\r\n" +
                "}\r\n" +
                "\r\n" +
                "function f_filterResults(n_win, n_docel, n_body) {\r\n" +
                "  var n_result = n_win ? n_win : 0;\r\n" +
                "  if (n_docel && (!n_result || (n_result > n_docel)))\r\n" +
                "    n_result = n_docel;\r\n" +
                "  return n_body && (!n_result || (n_result > n_body)) ? n_body : n_result;\r\n" +
                "}\r\n" +
                "\r\n" +
                "function f_clientWidth() {\r\n" +
                "  return f_filterResults (window.innerWidth ? window.innerWidth : 0,\r\n" +
                "    document.documentElement ? document.documentElement.clientWidth : 0,\r\n" +
                "    document.body ? document.body.clientWidth : 0);\r\n" +
                "}\r\n" +
                "\r\n" +
                "function f_clientHeight() {\r\n" +
                "  return f_filterResults (window.innerHeight ? window.innerHeight : 0,\r\n" +
                "    document.documentElement ? document.documentElement.clientHeight : 0,\r\n" +
                "    document.body ? document.body.clientHeight : 0);\r\n" +
                "}\r\n" +
                "\r\n" +
                "var Timer;\r\n" +
                "var Timer2;\r\n" +
                "\r\n" +
                "function MouseOutFunction()\r\n" +
                "{\r\n" +
                "  clearTimeout(Timer);\r\n" +
                "}\r\n" +
                "\r\n" +
                "function ShowWithDelay(parentID, positioningMode, content)\r\n" +
                "{\r\n" +
                "  Timer = setTimeout(function(){showPopup(parentID, positioningMode, content);},1000);\r\n" +
                "}\r\n" +
                "\r\n" +
                "function Show(comp1)\r\n" +
                "{\r\n" +
                "  $find(comp1).showPopup();\r\n" +
                "}\r\n" +
                "\r\n" +
                "function HideWithDelay()\r\n" +
                "{\r\n" +
                "  Timer2 = setTimeout(function(){hidePopup();},2000);\r\n" +
                "}\r\n" +
                "\r\n" +
                "function Hide(comp1)\r\n" +
                "{\r\n" +
                "  comp1.style.display = 'none';\r\n" +
                "  clearTimeout(Timer2);\r\n" +
                "}\r\n" +
                "\r\n" +
                "function Show1(comp1)\r\n" +
                "{\r\n" +
                "  comp1.style.display = 'block';\r\n" +
                "}\r\n" +
                "\r\n" +
                "function clearDisposableItems( sender , args ) {\r\n" +
                "  if (Sys.Browser.agent == Sys.Browser.InternetExplorer ) {\r\n" +
                "    $get('<%=" + GridViewWorkItems.ClientID + "%>').tBodies[0].removeNode(true);\r\n" +
                "  } else {\r\n" +
                "    $get('<%=" + GridViewWorkItems.ClientID + "%>').innerHTML='';\r\n" +
                "  }\r\n" +
                "}\r\n" +
                "\r\n" +
                "function checkForHiddenSaveURL()\r\n" +
                "{\r\n" +
                "  var h = 'HiddenSaveURL'.toUpperCase();\r\n" +
                "  var arInputElts = document.getElementsByTagName('input');\r\n" +
                "  for (var i=0; i<arInputElts.length; i++) {\r\n" +
                "    if ((arInputElts[i].id != null) && (arInputElts[i].type != null) && (arInputElts[i].type == 'hidden')) {\r\n" +
                "      var ctrlID = arInputElts[i].id.toUpperCase();\r\n" +
                "      if ((ctrlID.length > 0) && (ctrlID.substring(ctrlID.length - h.length) === h)) {\r\n" +
                "        var hiddenURL = arInputElts[i].value;\r\n" +
                "        if (hiddenURL != '') {\r\n" +
                "          window.location = hiddenURL;\r\n" +
                "          arInputElts[i].value = '';\r\n" +
                "        }\r\n" +
                "      }\r\n" +
                "    }\r\n" +
                "  }\r\n" +
                "}\r\n" +
                "\r\n" +
                "// for document load, check for any hidden save URL.\r\n" +
                "window.onload = checkForHiddenSaveURL();\r\n";

            // ScriptManager registers a script only once per page type and key, so with several
            // instances the script, and the ClientIDs written into it, come from the first
            // instance to register.
            ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "listitemscontrolscripts", script, true);
            // Removes the practical limit on how long this page's request may run.
            this.Page.Server.ScriptTimeout = int.MaxValue;

            _strPID = Request.QueryString["pid"];
            _strGrouped = Request.QueryString["grouped"];

            // Fills _up, which HasModifyAccess calls below and in the selection helpers rely on.
            // It must run before the view is chosen.
            Helpers.ListUserPermissions(this.Page, out _up);

            if (_itemsOnPage > 0)
                GridViewWorkItems.PageSize = _itemsOnPage;

            if (string.IsNullOrEmpty(_strPID))
                _strPID = "0";

            // only IE and Opera show the drop arrows properly
            if (!Request.Browser.IsBrowser("IE") && !Request.Browser.IsBrowser("opera"))
            {
                // These nine extenders get a transparent border and arrow and a blank arrow image
                // in every browser that is neither IE nor Opera.
                DropDownExtender[] extenders = new DropDownExtender[] {
                    DropDownExtenderEdit, DropDownExtenderCategory, DropDownExtenderAdd,
                    DropDownExtenderMilestone, DropDownExtenderPriority, DropDownExtenderStatus,
                    DropDownExtenderUsers, DropDownExtenderSave, DropDownExtenderSaveReadOnly };

                foreach (DropDownExtender extender in extenders)
                {
                    extender.HighlightBorderColor = System.Drawing.Color.Transparent;
                    extender.DropArrowBackColor = System.Drawing.Color.Transparent;
                    extender.DropArrowImageUrl = "Style/Images/blankarrow.png";
                }
            }

            // All-projects mode. Milestone and category lists, adding and saving are disabled
            // because they depend on a single project.
            if (_strPID == "0")
            {
                // all projects: no project specific milestones, categories or additions
                MilestoneValues.Visible = false;
                CategoryValues.Visible = false;
                LabelCat.Enabled = false;
                LabelMilestone.Enabled = false;
                LabelAdd.Enabled = false;
                DropDownExtenderCategory.Enabled = false;
                DropDownExtenderMilestone.Enabled = false;
                DropDownExtenderAdd.Enabled = false;
                DropDownExtenderSave.Enabled = false;
                DropDownExtenderSaveReadOnly.Enabled = false;

                // The editable view is used if at least one listed item belongs to a project the
                // user may modify. An empty list gives the read-only view, so on a first request
                // this depends on MantisItems having been assigned before Load.
                bool bCanModify = false;
                foreach (MantisLib.MantisItemExpanded item in MantisItems)
                {
                    if (_up.HasModifyAccess(item.ProjectID))
                    {
                        bCanModify = true;
                        break;
                    }
                }

                if (bCanModify)
                    MultiView1.SetActiveView(ViewEditable);
                else
                    MultiView1.SetActiveView(ViewReadOnly);
            }
            else if (!_up.HasModifyAccess(int.Parse(_strPID)))
                MultiView1.SetActiveView(ViewReadOnly);
            else
                MultiView1.SetActiveView(ViewEditable);

            // Keeps a trailing space after the caption so GetCaption's count suffix is separated.
            // An empty caption becomes "Items ".
            if (!string.IsNullOrEmpty(_strCaption))
                _strCaption += " ";
            else
                _strCaption = "Items ";

            string qg = Request.QueryString["qg"];
            try
            {
                // A failed cast is swallowed and leaves _qf at its earlier value. A missing
                // session entry sets it to null, which skips the block below.
                _qf = (MantisLib.MantisItemQueryFilter)Session[qg];
            }
            catch
            {
            }

            if (_qf != null)
            {
                string sHtmlMilestone = null;
                int iMilestone = -1;
                // Only when the grouped query value parses as true and items are listed does the
                // description use the first item's milestone. A grouped value that is not "true"
                // or "false" makes bool.Parse throw here.
                if ((!string.IsNullOrEmpty(Request.QueryString["grouped"]))
                    && bool.Parse(Request.QueryString["grouped"])
                    && (MantisItems != null)
                    && (MantisItems.Count > 0))
                {
                    sHtmlMilestone = MantisItems[0].MilestoneHtml;
                    iMilestone = MantisItems[0].MilestoneID;
                }

                string label1 = "Custom1";
                try
                {
                    MantisLib.MantisCustomLabel mc1 = (MantisLib.MantisCustomLabel)Application["custom1"];
                    // A missing Application entry raises an exception that the catch swallows,
                    // leaving the "Custom1" default. A non-empty Label causes LabelHtml to be
                    // shown instead.
                    label1 = (String.IsNullOrEmpty(mc1.Label)) ? "Custom1" : mc1.LabelHtml;
                }
                catch
                {
                }

                string label2 = "Custom2";
                try
                {
                    MantisLib.MantisCustomLabel mc2 = (MantisLib.MantisCustomLabel)Application["custom2"];
                    label2 = (String.IsNullOrEmpty(mc2.Label)) ? "Custom2" : mc2.LabelHtml;
                }
                catch
                {
                }

                // A null description hides the add-current option instead of showing an empty
                // label.
                string desc = _qf.GetQueryDescriptionForAdd(iMilestone, sHtmlMilestone, label1, label2);
                if (desc != null)
                    LabelOptionAddCurrent.Text = desc;
                else
                    LabelOptionAddCurrent.Visible = false;
            }

            // Postbacks do not bind here. The grid restores from its own view state, and event
            // handlers such as Sorting and PageIndexChanging rebind themselves.
            if (!this.Page.IsPostBack)
                BindData("", GridViewWorkItems.SortDirection);

            // Resets the session project to this list's project on every load, so an earlier
            // ShowItem visit for another project does not linger.
            Session["pid"] = int.Parse(_strPID);
            Session["item_list" + _ig] = MantisItems;
            // Cleared on every load so the client-side checkForHiddenSaveURL starts a download
            // only once. The Save handlers run after Load in a postback, so the URL they set
            // survives this reset for that response.
            HiddenSaveURL.Value = string.Empty;
        }

        public string GetItemGUID()
        {
            return _ig;
        }

        /// <summary>
        /// Turns Grouped on when the grouped query value parses as true. It never turns it off, so
        /// the flag stays set in ViewState. The non-empty check uses _strGrouped, but the value
        /// parsed is read again from the query string.
        /// </summary>
        public bool IsGrouped()
        {
            if (!string.IsNullOrEmpty(_strGrouped) && bool.Parse(Request.QueryString["grouped"]))
                Grouped = true;

            return Grouped;
        }

        /// <summary>
        /// Wires the value repeaters, loads the custom labels and builds the columns. Columns added
        /// here exist before view state loads, so the GridView can restore its rows on postback.
        /// </summary>
        private void ListItemsControl_Init(object sender, EventArgs e)
        {


        StatusValues.LinkClick += new System.EventHandler(StatusValues_LinkClick);
        AssigneeValues.LinkClick += new EventHandler(AssigneeValues_LinkClick);
        PriorityValues.LinkClick += new EventHandler(PriorityValues_LinkClick);
        CategoryValues.LinkClick += new EventHandler(CategoryValues_LinkClick);
        MilestoneValues.LinkClick += new System.EventHandler(MilestoneValues_LinkClick);

        int pid = 0;
	    string strPID = Request.QueryString["pid"];
		_strGrouped = Request.QueryString["grouped"];

        // A missing or empty pid leaves 0, meaning all projects. Any other value must be numeric,
        // or int.Parse throws.
        if ((strPID != null) && (strPID.Length > 0))
            pid = int.Parse(strPID);


        // Must come before CreateGridView, because CreateField compares every column name with
        // c1.Label and c2.Label.
        c1 = (MantisLib.MantisCustomLabel)Application["custom1"];
        c2 = (MantisLib.MantisCustomLabel)Application["custom2"];

        // if project is 0, then this is view all projects
        if (pid == 0)
            _gridType = GridType.ItemsAllProjects;

        // create the grid
        CreateGridView();

        // give the animation extender an id unique to this instance
        UpdatePanelGridView_AnimationExtender.BehaviorID = "ex" + _ig;
        // The extender's BehaviorID and ID come from _ig, so each instance gets its own animation
        // behavior on the page.
        UpdatePanelGridView_AnimationExtender.ID = "extender" + _ig;
            }

        /// <summary>
        /// Saves the checkbox state of the page being left into CheckedItems before the rows are
        /// replaced. GridViewWorkItems_RowCreated then re-checks those items if they come back into
        /// view.
        /// </summary>
        private void GridViewWorkItems_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            GetSelectedItems(false);
            GridViewWorkItems.PageIndex = e.NewPageIndex;
            BindData(GridViewWorkItems.SortExpression, GridViewWorkItems.SortDirection);
        }

        /// <summary>
        /// Called from OnInit before base.OnInit raises the Init event, so ListItemsControl_Init is
        /// already attached when Init fires.
        /// </summary>
        private void InitializeComponent()
		{
			this.Load += new System.EventHandler(this.Page_Load);
			this.Init += new System.EventHandler(this.ListItemsControl_Init);
			this.PreRender += new EventHandler(ListItemsControl_PreRender);
		}
    #endregion
        /// <summary>
        /// Gives each row's ImageView1 label a mouseover that shows the detail popup below-left of
        /// it (positioning mode 2 in the script), with the item ID as content. The ID is parsed
        /// from the HyperLinkID text, so that text must be numeric.
        /// </summary>
        void ListItemsControl_PreRender(object sender, EventArgs e)
        {
            foreach (GridViewRow itemrow in GridViewWorkItems.Rows)
            {
                Label image1 = (Label)itemrow.FindControl("ImageView1");
                HyperLink id = (HyperLink)itemrow.FindControl("HyperLinkID");

                int itemID = Int32.Parse(id.Text);
                String sMouseover = String.Format("showPopup('{0}', 2, {1})",image1.ClientID, itemID);

                image1.Attributes["onmouseover"] = sMouseover;
            }
            // HideWithDelay starts a 2000 ms timer before hiding the popup. Hide clears that
            // timer.
            PanelDetails.Attributes["onmouseout"] = "HideWithDelay(this)";
        }

        /// <summary>
        /// Builds the ShowItem.aspx link for one item through Helpers.GenerateProjURL, passing the
        /// item ID as "itemid".
        /// </summary>
        public string GetURL(int id, int pid)
        {
            string page = Helpers.GenerateProjURL("ShowItem.aspx", pid.ToString(), new string[] { "itemid=" + id });
            return page;
        }

        /// <summary>
        /// Rebinds with the grid's current sort and pushes the update panel. It then rebuilds the
        /// add-current description from the session filter. Any exception in that step is swallowed
        /// and leaves the label hidden.
        /// </summary>
        public void Refresh()
        {
            BindData(GridViewWorkItems.SortExpression, GridViewWorkItems.SortDirection);

            UpdatePanelGridView.Update();

            LabelOptionAddCurrent.Visible = false;

            try
            {
                // Reloads the filter from the session, because the Sorting handler or another page
                // may have replaced it since Load.
                string qg = Request.QueryString["qg"];
                _qf = (MantisLib.MantisItemQueryFilter)Session[qg];
                if (_qf != null)
                {
                    string sHtmlMilestone = null;
                    int iMilestone = -1;
                    if ((!string.IsNullOrEmpty(Request.QueryString["grouped"]))
                        && bool.Parse(Request.QueryString["grouped"])
                        && (MantisItems != null)
                        && (MantisItems.Count > 0))
                    {
                        sHtmlMilestone = MantisItems[0].MilestoneHtml;
                        iMilestone = MantisItems[0].MilestoneID;
                    }

                    string label1 = "Custom1";

                    try
                    {
                        MantisLib.MantisCustomLabel mc1 = (MantisLib.MantisCustomLabel)Application["custom1"];
                        label1 = (String.IsNullOrEmpty(mc1.Label)) ? "Custom1" : mc1.LabelHtml;
                    }
                    catch
                    {
                    }
                    string label2 = "Custom2";

                    try
                    {
                        MantisLib.MantisCustomLabel mc2 = (MantisLib.MantisCustomLabel)Application["custom2"];
                        label2 = (String.IsNullOrEmpty(mc2.Label)) ? "Custom2" : mc2.LabelHtml;
                    }
                    catch
                    {
                    }

                    string desc = _qf.GetQueryDescriptionForAdd(iMilestone, sHtmlMilestone, label1, label2);
                    if (desc != null)
                    {
                        LabelOptionAddCurrent.Text = desc;
                        LabelOptionAddCurrent.Visible = true;
                    }
                }

            }
            catch
            {
            }
        }

        /// <summary>
        /// Maps a column header name to a read-only, centered BoundField with its data field and
        /// sort expression. A name matching either custom label, compared case-insensitively, is
        /// mapped to Custom1 or Custom2, so a label "Severity" turns a "severity" column into
        /// Custom1 with header c1.LabelHtml. An unknown name gives a field with no DataField. Both
        /// c1 and c2 must be non-null.
        /// </summary>
        private BoundField CreateField(string name)
        {
            BoundField nf = new BoundField();

            nf.ReadOnly = true;
            nf.HeaderText = name;
            nf.ItemStyle.CssClass = "list";
            nf.ItemStyle.HorizontalAlign = HorizontalAlign.Center;
            nf.Visible = true;

			// Both checks run in turn. If both labels match the name, the second check wins and
			// the column becomes Custom2.
			if (string.Compare(name, c1.Label, true) == 0)
				name = "Custom1";
			if (string.Compare(name, c2.Label, true) == 0)
				name = "Custom2";

			switch (name)
            {
				case "Created":
				case "Date Created":
					nf.DataField    = "Created";
					nf.SortExpression = "Date Created";
					// The format begins with a space, so the formatted date begins with a space.
					nf.DataFormatString = "{0: dd-MMM-yyyy}";
					nf.ItemStyle.Wrap = false;
					break;

                case "Modified":
				case "Date Modified":
                    nf.DataField = "lastmodifiedstring";
					nf.SortExpression = "Date Modified";
                    nf.ItemStyle.Wrap = false;
                    break;

                case "Details":
                    nf.DataField = "Details";
					// An empty sort expression makes the Details column not sortable from its
					// header.
					nf.SortExpression = String.Empty;
                    nf.ItemStyle.HorizontalAlign = HorizontalAlign.Left;
                    break;

                case "Milestone":
                    nf.DataField = "milestone";
                    nf.SortExpression = "Milestone";
                    break;
                case "Platform":
                    nf.DataField = "Platform";
                    nf.SortExpression = "Platform";
                    break;

                case "Category":
                    nf.DataField = "category";
                    nf.SortExpression = "Category";
                    break;

                case "Reporter":
                    nf.DataField = "reporter";
                    nf.SortExpression = "Reporter";
                    break;

                case "Resolver":
                    nf.DataField = "resolver";
                    nf.SortExpression = "Resolver";
                    break;

                case "Commented":
				case "Last Commented":
					nf.DataField    = "lastCommentedstring";
					nf.SortExpression = "Last Commented";
                    nf.ItemStyle.Wrap = false;
					break;

				case "Access Type":
					nf.DataField    = "itemaccesstype";
					nf.SortExpression = "Access Type";
					break;

				case "Type":
					nf.DataField    = "type";
					nf.SortExpression = "Type";
					break;

				case "Assignee":
					nf.DataField    = "assignee";
					nf.SortExpression = "Assignee";
					break;

				case "Status":
					nf.DataField    = "status";
					nf.SortExpression = "Status";
					break;

				case "Priority":
					nf.DataField    = "priority";
					nf.SortExpression = "Priority";
					break;

				case "Description":
					nf.DataField    = "Description";
					nf.ItemStyle.HorizontalAlign = HorizontalAlign.Left;
					nf.SortExpression = "Description";
					nf.ItemStyle.Width = new Unit("40%");
					break;

				case "Project":
					nf.DataField    = "project";
					nf.SortExpression = "Project";
					break;

				case "Modified By":
					nf.DataField    = "lastmodifieduser";
					// The sort expression differs from the header text. Sorting passes it
					// unchanged to MantisItemComparer in BindData.
					nf.SortExpression = "lastmodifieduser";
					break;

				case "Last Commented By":
					nf.DataField    = "LastCommentedUser";
					nf.SortExpression = "Last Commented By";
					break;

				case "Version":
					nf.DataField    = "Version";
					nf.SortExpression = "Version";
					break;

				case "Custom1":
					// The header is replaced by the label's HTML form, so the column shows the
					// custom label instead of the matched name.
					nf.HeaderText = c1.LabelHtml;
					nf.DataField = "custom1";
					nf.SortExpression = "Custom1";
					break;

				case "Custom2":
					nf.HeaderText = c2.LabelHtml;
					nf.DataField = "custom2";
					nf.SortExpression = "Custom2";
					break;

                case "Tags":
                    nf.DataField = "Tags";
                    nf.SortExpression = "Tags";
                    break;
            }
			return nf;
		}

		/// <summary>
		/// Rebuilds _listVisibleColumns. Recent-activity types first add their fixed date and user
		/// columns, ItemsAllProjects adds Project, and then the user's column preferences from
		/// Helpers follow, skipping null or empty names. No de-duplication happens here, so a
		/// preference repeating a fixed column appears twice in the list.
		/// </summary>
		private void CalcVisibleColumnsVar(GridType type)
		{
			// reset the list
			string[] colPrefs = null;
			if (_listVisibleColumns.Count > 0)
				_listVisibleColumns.Clear();

			// Receives the second output of ListRecentPrefs, which is not used.
			int temp;

			switch (type)
			{
				case GridType.Commented:
					_listVisibleColumns.Add("Last Commented");
					_listVisibleColumns.Add("Last Commented By");
					Helpers.ListRecentPrefs(this.Page, out colPrefs, out temp);
					break;

				case GridType.Created:
					_listVisibleColumns.Add("Date Created");
					_listVisibleColumns.Add("Reporter");
					Helpers.ListRecentPrefs(this.Page, out colPrefs, out temp);
					break;

				case GridType.Items:
					Helpers.ListQueryColumnPrefs(this.Page, out colPrefs);
					break;

				case GridType.ItemsAllProjects:
					_listVisibleColumns.Add("Project");
					Helpers.ListQueryColumnPrefs(this.Page, out colPrefs);
					break;

				case GridType.Updated:
					_listVisibleColumns.Add("Date Modified");
					_listVisibleColumns.Add("Modified By");
					Helpers.ListRecentPrefs(this.Page, out colPrefs, out temp);
					break;
			}

			if (colPrefs != null)
			{
				foreach (string s in colPrefs)
				{
					if (!string.IsNullOrEmpty(s))
						_listVisibleColumns.Add(s);
				}
			}
        }

        /// <summary>
        /// Adds only the columns not yet in the grid, matched by header text case-insensitively,
        /// and never removes existing ones. With "Status" present and a list of "Date Modified",
        /// "status", "Modified By", only the two Modified columns are added. It then calls Refresh
        /// to rebind.
        /// </summary>
        public void UpdateDisplay(GridType type)
        {
			CalcVisibleColumnsVar(type);

            // add the columns
            Dictionary<string, int> seen = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);

            for (int i = 0; i < GridViewWorkItems.Columns.Count; ++i)
            {
                seen[GridViewWorkItems.Columns[i].HeaderText] = 0;
            }

            for (int i = 0; i < _listVisibleColumns.Count; ++i)
            {
                string s = _listVisibleColumns[i];
                // The dictionary also gets names from the list itself, so a name repeated in the
                // list is added only once.
                if (!seen.TryGetValue(s, out int indexOfValue))
                    GridViewWorkItems.Columns.Add(CreateField(s));
                seen[s] = 1;
            }

            Refresh();
        }

        /// <summary>
        /// Adds every listed column without checking what the grid already has. It is meant to run
        /// once per request from ListItemsControl_Init, before view state is loaded.
        /// </summary>
        public void CreateGridView()
        {
            CalcVisibleColumnsVar(_gridType);
            // add the columns
            foreach (string s in _listVisibleColumns)
            {
                GridViewWorkItems.Columns.Add(CreateField(s));
            }
        }

		/// <summary>
		/// Sorts MantisItems in place and binds it. An explicit sort expression wins. Otherwise a
		/// saved "expression,direction" pair in ViewState is reused, so "Status,Descending" gives a
		/// comparer on Status with descending true. With neither, the items bind in stored order.
		/// The sorted list is written back through the MantisItems setter, which also refreshes the
		/// Session copy.
		/// </summary>
		public void BindData(string strSortExp, System.Web.UI.WebControls.SortDirection sd)
		{
            MantisLib.MantisItemComparer mic = null;
			MantisLib.MantisItemExpandedColl meic = MantisItems;

			if (!String.IsNullOrEmpty(strSortExp))
			{
				bool b = (sd != SortDirection.Ascending);
				mic = new MantisLib.MantisItemComparer(strSortExp, b);
			}
			else if (this.ViewState["SortExpression"] != null)
			{
				string s = (string)this.ViewState["SortExpression"];
                string[] sargs = s.Split(',');
                strSortExp = sargs[0];
                // Any direction text other than "Ascending" is read as Descending. A saved value
                // without a comma makes sargs[1] throw.
                sd = sargs[1] == (SortDirection.Ascending).ToString() ? SortDirection.Ascending : SortDirection.Descending;
				mic = new MantisLib.MantisItemComparer(sargs[0], (sd!=SortDirection.Ascending));
			}

			if (mic != null)
			{
				meic.Sort(mic);
				// Remembers the sort so later binds with an empty expression, such as on first
				// load, keep the same order.
				this.ViewState["SortExpression"] = strSortExp + "," + sd.ToString();
			}
			
			GridViewWorkItems.DataSource = meic;
			GridViewWorkItems.DataBind();
			MantisItems = meic;

            SaveViewState();
		}

	#region Web Form Designer generated code
		/// <summary>
		/// InitializeComponent must run before base.OnInit so the Init handler is attached when the
		/// event fires.
		/// </summary>
		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);

			LinkButtonAdd.ID = "LinkButtonAdd";

			// Attached during OnInit so the grid's paging postback finds a handler when events are
			// raised after Load.
			GridViewWorkItems.PageIndexChanging += new GridViewPageEventHandler(GridViewWorkItems_PageIndexChanging);
		}

		#endregion

		protected LinkButton LinkButtonView;
		protected LinkButton LinkButtonAdd;
		protected LinkButton LinkButtonAddCurrent;
		protected LinkButton LinkButtonSaveAll;
		protected LinkButton LinkButtonSaveSelected;
		/// <summary>
		/// Carries the GetSavedResults.aspx URL to the browser. The startup script looks for a
		/// hidden input whose ID ends in HiddenSaveURL and navigates to its value.
		/// </summary>
		protected HiddenField HiddenSaveURL;
		/// <summary>
		/// PanelDetails is the popup body. showPopup fills its innerHTML through the ClientID
		/// written into the script.
		/// </summary>
		protected Panel PanelListButtons, PanelDetails;

		string _strGrouped = string.Empty;
        protected GridView GridViewWorkItems = new GridView();

        protected ObjectDataSource MantisItemExtendedDataSource = new ObjectDataSource();
		protected TextBox TextBoxDescription;
		protected TextBox TextBoxCurrentDescription;
		protected UpdatePanel UpdatePanelGridView;
    /// <summary>
    /// Starts as "Items " and is changed by Type, Caption, Page_Load, Sorting and GetCaption.
    /// </summary>
    string _strCaption = "Items ";
    protected Button ButtonAdd;
    protected Button ButtonAddCurrent;

    string _ig = string.Empty;
    MantisLib.MantisItemExpandedColl _selectedItems = new MantisLib.MantisItemExpandedColl();

    /// <summary>
    /// Filled in Page_Load by Helpers.ListUserPermissions. It is null before Load, so the access
    /// checks depend on Load having run.
    /// </summary>
    MantisLib.UserPermissions _up;
    /// <summary>
    /// Set by ModifyItemsInList. MilestoneValues_LinkClick reads it right afterwards to decide
    /// whether to raise RefreshMilestoneNeeded.
    /// </summary>
    bool _lastModifySucceeded = false;

    protected MantisControlsLib.DropDownRepeater StatusValues;
    protected MantisControlsLib.DropDownRepeater PriorityValues;
    protected MantisControlsLib.DropDownRepeater AssigneeValues;
    protected MantisControlsLib.DropDownRepeater MilestoneValues;
    protected MantisControlsLib.DropDownRepeater CategoryValues;
    protected DropDownExtender DropDownExtenderMilestone;
    protected DropDownExtender DropDownExtenderCategory;

    /// <summary>
    /// Sets the chosen milestone on every selected item the user may modify and sends them as one
    /// batch. The value comes from the clicked repeater's Value, which must parse as an integer.
    /// </summary>
    private void MilestoneValues_LinkClick(object sender, EventArgs e)
    {
        MantisControlsLib.ValueRepeater vr = (MantisControlsLib.ValueRepeater)sender;
        int value = Int32.Parse(vr.Value);
        MantisLib.MantisItemColl itemsToUpdate = new MantisLib.MantisItemColl();
        MantisLib.MantisItemExpandedColl itemsToEdit = GetSelectedItems(true);
        foreach (MantisLib.MantisItemExpanded item in itemsToEdit)
        {
            // Changes the selected objects themselves, which are shared with the CheckedItems
            // collection, before converting each to a plain MantisItem for the update.
            item.MilestoneID = value;
            itemsToUpdate.Add(new MantisLib.MantisItem(item));
        }

        ModifyItemsInList(itemsToUpdate, e);

        // If all updated succesfully and the grouped by milestone, fire refresh milestone
        if (_lastModifySucceeded && (itemsToUpdate.Count > 0) && IsGrouped() && (RefreshMilestoneNeeded != null))
        {
            // Reuse MilestoneChangedEventArg, because we do need so much
            RefreshMilestoneNeeded(this, new MilestoneChangedEventArg(itemsToUpdate[0].MilestoneID));
        }
    }

    /// <summary>
    /// Same flow as MilestoneValues_LinkClick but sets CategoryID and raises no milestone event.
    /// </summary>
    private void CategoryValues_LinkClick(object sender, EventArgs e)
    {
        MantisControlsLib.ValueRepeater vr = (MantisControlsLib.ValueRepeater)sender;
        int value = Int32.Parse(vr.Value);
        MantisLib.MantisItemColl itemsToUpdate = new MantisLib.MantisItemColl();
        MantisLib.MantisItemExpandedColl itemsToEdit = GetSelectedItems(true);
        foreach (MantisLib.MantisItemExpanded item in itemsToEdit)
        {
            item.CategoryID = value;
            itemsToUpdate.Add(new MantisLib.MantisItem(item));
        }

        ModifyItemsInList(itemsToUpdate, e);
    }

    /// <summary>
    /// Same flow as the category handler, applied to PriorityID.
    /// </summary>
    private void PriorityValues_LinkClick(object sender, EventArgs e)
    {
        MantisControlsLib.ValueRepeater vr = (MantisControlsLib.ValueRepeater)sender;
        int value = Int32.Parse(vr.Value);
        MantisLib.MantisItemColl itemsToUpdate = new MantisLib.MantisItemColl();
        MantisLib.MantisItemExpandedColl itemsToEdit = GetSelectedItems(true);
        foreach (MantisLib.MantisItemExpanded item in itemsToEdit)
        {
            item.PriorityID = value;
            itemsToUpdate.Add(new MantisLib.MantisItem(item));
        }

        ModifyItemsInList(itemsToUpdate, e);
    }

    /// <summary>
    /// Same flow as the category handler, applied to AssigneeID.
    /// </summary>
    private void AssigneeValues_LinkClick(object sender, EventArgs e)
    {
        MantisControlsLib.ValueRepeater vr = (MantisControlsLib.ValueRepeater)sender;

        int value = Int32.Parse(vr.Value);
        MantisLib.MantisItemColl itemsToUpdate = new MantisLib.MantisItemColl();
        MantisLib.MantisItemExpandedColl itemsToEdit = GetSelectedItems(true);
        foreach (MantisLib.MantisItemExpanded item in itemsToEdit)
        {
            item.AssigneeID = value;
            itemsToUpdate.Add(new MantisLib.MantisItem(item));
        }

        ModifyItemsInList(itemsToUpdate, e);
   }

    /// <summary>
    /// Same flow as the category handler, applied to StatusID.
    /// </summary>
    private void StatusValues_LinkClick(object sender, EventArgs e)
    {
        MantisControlsLib.ValueRepeater vr = (MantisControlsLib.ValueRepeater)sender;
        int value = Int32.Parse(vr.Value);
        MantisLib.MantisItemColl itemsToUpdate = new MantisLib.MantisItemColl();
        MantisLib.MantisItemExpandedColl itemsToEdit = GetSelectedItems(true);
        foreach (MantisLib.MantisItemExpanded item in itemsToEdit)
        {
            item.StatusID = value;
            itemsToUpdate.Add(new MantisLib.MantisItem(item));
        }

        ModifyItemsInList(itemsToUpdate, e);
    }

    /// <summary>
    /// Only touches checkboxes in the rows of the current page. CheckedItems is not changed here,
    /// so selections stored from other pages stay until GetSelectedItems or ModifyItemsInList
    /// updates them.
    /// </summary>
    private void CheckOrUncheckItems(bool isChecked)
    {

        foreach (System.Web.UI.WebControls.GridViewRow u in GridViewWorkItems.Rows)
        {
            if (u.RowType == DataControlRowType.DataRow)
            {
                CheckBox cb = (CheckBox)u.Cells[0].FindControl("CheckBoxSelectItem");
                if (cb != null)
                {
                    cb.Checked = isChecked;
                }
            }
        }
    }

    /// <summary>
    /// The sender must be a CheckBox. Its checked state is copied to every data row on the page.
    /// </summary>
    protected void CheckAllNone(Object sender, EventArgs e)
    {
        CheckOrUncheckItems(((CheckBox)sender).Checked);
    }

	/// <summary>
	/// DataItem is set only while the grid is being data-bound, not when rows are rebuilt from view
	/// state. Re-checking from CheckedItems therefore happens on each bind, which keeps earlier
	/// selections checked after paging or sorting.
	/// </summary>
	protected void GridViewWorkItems_RowCreated(Object sender, GridViewRowEventArgs e)
	{
        MantisLib.MantisItemExpandedColl meic = new MantisLib.MantisItemExpandedColl();
		if (e.Row.RowType == DataControlRowType.DataRow)
		{
            if (e.Row.DataItem != null)
            {
                MantisLib.MantisItemExpanded mi = (MantisLib.MantisItemExpanded)e.Row.DataItem;
                meic.Add(mi);

                MantisLib.MantisItemExpandedColl selectedItems = CheckedItems;
                foreach (MantisLib.MantisItemExpanded gvr in selectedItems)
                {
                    if (gvr.ID == mi.ID)
                    {
                        CheckBox cb = e.Row.FindControl("CheckBoxSelectItem") as CheckBox;
                        if (cb != null)
                            cb.Checked = true;
                    }
                }
                Label il = (Label)e.Row.Cells[1].FindControl("ImageView1");
            }
		}
	}
    /// <summary>Helper function to toggle ascending/descending</summary>
    /// <param name="Column">Sorted column</param>
    /// <returns>Sort direction</returns>
	protected SortDirection GetSortDirection(string Column)
	{
        // By default, set the sort direction to ascending.
        SortDirection sortDir = SortDirection.Ascending;

        // A second click on the same column gives Descending and clears the stored column, so a
        // third click gives Ascending again. Clicking a different column stores it and starts at
        // Ascending.
        if (ViewState["SortDir"] != null && ViewState["SortDir"].ToString() == Column)
        {
            // Toggle the direction.
            sortDir = SortDirection.Descending;
            ViewState["SortDir"] = null;
        }
        else
        {
            // Save new values in ViewState.
            ViewState["SortDir"] = Column;
        }
        return sortDir;
	}

    /// <summary>Stores the items in the session and sets up the URL to download them as a tab delimited file. Used by "Save All" and "Save Selected" links</summary>
    /// <param name="strFilename">File name</param>
    /// <param name="meiItems">Items to save</param>
    protected void SaveWorkItemsToFile(string strFilename, MantisLib.MantisItemExpandedColl meiItems)
    {
        // One GUID ties together the file name, column list, title and items in Session.
        // GetSavedResults.aspx receives it as "ig".
        Guid g = System.Guid.NewGuid();
        string sSessionKey = String.Format("qname_{0}", g);
        Session[sSessionKey] = strFilename;

        // save the column prefs
        if (_listVisibleColumns.Count > 0)
        {
            sSessionKey = String.Format("cols_{0}", g);
            Session[sSessionKey] = _listVisibleColumns;
        }

        // save additional infor
        string strTitle = string.Empty;

        // Uses the plain Label text, not LabelHtml, and falls back to "Custom1" or "Custom2" when
        // a label object is missing or empty.
        string custom1 = (c1 != null && !string.IsNullOrEmpty(c1.Label)) ? c1.Label : "Custom1";
        string custom2 = (c2 != null && !string.IsNullOrEmpty(c2.Label)) ? c2.Label : "Custom2";

        if (_qf != null)
        {
            strTitle = _qf.GetQueryDescription(custom1, custom2);
        }

        if (!string.IsNullOrEmpty(strTitle))
        {
            sSessionKey = String.Format("title_{0}", g);
			// A title entry is stored only when the filter gives a non-empty description. The
			// download page then has no "title_" key for that GUID.
			Session[sSessionKey] = String.Format("Report: {0}", strTitle);
        }

        // save the item colleciton
        sSessionKey = String.Format("item_list_{0}", g);
        Session[sSessionKey] = meiItems;

        // set the download URL
        HiddenSaveURL.Value = Helpers.GenerateURL("GetSavedResults.aspx",
                                                    String.Format("{0}={1}", "ig", g));
    }

	/// <summary>
	/// Works out the new direction, stores it as the only sort on the session filter named by "qg",
	/// and rebinds. BindData then also saves the sort in ViewState.
	/// </summary>
	protected void GridViewWorkItems_Sorting(Object sender, GridViewSortEventArgs e)
	{
		string strSortExpression = e.SortExpression;

		// Retrive the column being sorted.
		SortDirection sexp = GetSortDirection(e.SortExpression);
		MantisLib.MantisItemQuerySort mqs = new MantisLib.MantisItemQuerySort(strSortExpression, (sexp == SortDirection.Ascending));

		// get the query from the session and change the sort element
		string querygenerator = Request.QueryString["qg"];
		if (!string.IsNullOrEmpty(querygenerator))
		{
			MantisLib.MantisItemQueryFilter mqf = (MantisLib.MantisItemQueryFilter)Session[querygenerator];
			if (mqf != null)
			{
                // Replaces any earlier multi-column sort with this single one and writes the
                // filter back under the same key.
                mqf.Sorts = new MantisLib.MantisItemQuerySort[] { mqs };
				Session[querygenerator] = mqf;
			}
		}

        if (!string.IsNullOrEmpty(_strCaption))
            _strCaption += " ";

		BindData(strSortExpression, sexp);
	}

    /// <summary>
    /// Batch modifies the items and updates the display after modifying the current grid results
    /// </summary>
    /// <param name="items">Items to modify</param>
    private void ModifyItemsInList(MantisLib.MantisItemColl items, EventArgs e)
    {
        // Stays null when there is no filter. Assigning null to MantisItems empties the ViewState
        // entry, so the grid then shows no items.
        MantisLib.MantisItemExpandedColl meic = null;

        // A result of 0 counts as success. Any other value skips the re-query and rebind but still
        // clears the selection below.
        int batchResult = Helpers.BatchModifyItems(Session, items, null);
        _lastModifySucceeded = (batchResult == 0);
        if (batchResult == 0)
        {
            if (_qf != null)
            {
                Helpers.QueryItems(_qf, false, out meic);
            }
            MantisItems = meic;

            if (RefreshNeeded != null)
            {
                // The original click event args are passed on to containers, not a specific change
                // type.
                RefreshNeeded(this, e);
            }

            BindData(GridViewWorkItems.SortExpression, GridViewWorkItems.SortDirection);
        }

        //Clear the saved items flags by clearing the viewstate that saves it
        CheckedItems.Clear();
        CheckOrUncheckItems(false);
    }

    /// <summary>
    /// Adds a new item and updates the display
    /// </summary>
    /// <param name="i">Item to add</param>
    private void AddNewItemToList(MantisLib.MantisItem i, EventArgs e)
    {
        MantisLib.MantisItemExpandedColl meic = MantisItems;

        // Passed by ref so the added item comes back with its assigned ID, which the milestone
        // event below uses.
        int batchResult = Helpers.AddItem(Session, ref i); // includes the ID
        if (batchResult == 0)
        {
            if (_qf != null)
            {
                if (IsGrouped())
                {
                    // In grouped mode the filter is narrowed to the new item's milestone before
                    // querying. This also changes _qf for the rest of the request.
                    _qf.Milestones = new int[] { i.MilestoneID };
                    Helpers.QueryItems(_qf, false, out meic);
                }
                else
                    Helpers.QueryItems(_qf, false, out meic);
            }
            // Without a filter, meic is still the current list, so the new item does not appear
            // until something re-queries.
            MantisItems = meic;

            // If all updated succesfully and the grouped by milestone, fire refresh milestone
            if (IsGrouped() && (RefreshMilestoneNeeded != null))
            {
                // Reuse MilestoneChangedEventArg, because we do need so much
                RefreshMilestoneNeeded(this, new MilestoneChangedEventArg(i.MilestoneID));
            }
            this.SaveViewState(); // so that state is reflected

            if (RefreshNeeded != null)
                RefreshNeeded(this, new ItemAddedEventArgs());
            else
                Refresh();
        }
    }

    protected void ButtonAdd_Click(Object sender, EventArgs e)
    {
        MantisLib.MantisItem mi = new MantisLib.MantisItem();
        // In all-projects mode this gives ProjectID 0. The description text fills both Description
        // and Details.
        mi.ProjectID = Int32.Parse(_strPID);
        mi.Description = mi.Details = TextBoxDescription.Text;

        AddNewItemToList(mi, e);
    }

    protected void ButtonAddCurrent_Click(Object sender, EventArgs e)
    {
        MantisLib.MantisItem mi = null;
        if (_qf != null)
        {
            // Starts from the filter's template item, so the current filter's values carry into
            // the new item. In grouped mode its milestone is taken from the first listed item,
            // which needs at least one item in the list.
            mi = _qf.ItemForAdd;
            if (IsGrouped())
            {
                mi.MilestoneID = MantisItems[0].MilestoneID;
            }

        }
        else
            mi = new MantisLib.MantisItem();


        mi.ProjectID = Int32.Parse(_strPID);
        // The project and text are set last, overwriting whatever the template held.
        mi.Description = mi.Details = TextBoxCurrentDescription.Text;

        AddNewItemToList(mi, e);
    }

	/// <summary>
	/// Triggers BatchEditClicked event for this and any outer containers to consume
	/// </summary>
	/// <param name="e">Event arguments</param>
	protected void OnBatchEditClick(EventArgs e)
	{
		if (BatchEditClicked != null)
			{ BatchEditClicked(this, e); }
	}

    /// <summary>
    /// Merges the current page's checkbox state into CheckedItems and stores the result. A checked
    /// row not yet present is added from MantisItems. An unchecked row is removed by ID. Rows on
    /// other pages keep their stored state. If 5 and 9 were stored and on this page 14 is checked
    /// and 15 unchecked, the result is 5, 9, 14.
    /// </summary>
    private MantisLib.MantisItemExpandedColl GetSelectedItems(bool bCheckModifyAccess)
    {
        MantisLib.MantisItemExpandedColl items = CheckedItems;
        foreach (System.Web.UI.WebControls.GridViewRow u in GridViewWorkItems.Rows)
        {
            if (u.RowType == DataControlRowType.DataRow)
            {
                CheckBox cb = u.Cells[0].FindControl("CheckBoxSelectItem") as CheckBox;
                if (cb != null)
                {
                    HyperLink hl = u.FindControl("HyperLinkID") as HyperLink;
                    if ((MantisItems != null) && (hl != null))
                    {
                        int id = Int32.Parse(hl.Text);
                        if (cb.Checked)
                        {
                            if (items.Find(id) == null)
                            {
                                MantisLib.MantisItemExpanded mi = MantisItems.Find(id);
                                // In all-projects mode, modify access is checked per item when
                                // requested. For a single project the view was already chosen by
                                // access in Page_Load.
                                if (_strPID == "0")
                                {
                                    if (!bCheckModifyAccess || _up.HasModifyAccess(mi.ProjectID))
                                        items.Add(mi);
                                }
                                else
                                    items.Add(mi);
                            }
                        }
                        else
                            items.Remove(id, true);
                    }
                }
            }
        }

        CheckedItems = items;
        return items;
    }

    /// <summary>
    /// Gathers the selected items the user may modify, stores them under this instance's session
    /// key and redirects to BatchEdit.aspx with the same key as "ig". An empty selection does
    /// nothing.
    /// </summary>
    protected void LinkButtonBatchEdit_Click(Object sender, EventArgs e)
    {
        MantisLib.MantisItemExpandedColl itemsToEdit = null;
        GetSelectedWorkItemsByProjectID(out itemsToEdit, true);

        if ((itemsToEdit != null) && (itemsToEdit.Count > 0))
        {
            Session["item_list" + _ig] = itemsToEdit;

            Response.Redirect(Helpers.GenerateProjURL("BatchEdit.aspx", _strPID, new string[] { "ig=" + _ig }));
        }
    }

    /// <summary>
    /// Same as LinkButtonBatchEdit_Click but takes every listed item, filtered by modify access in
    /// all-projects mode.
    /// </summary>
    protected void LinkButtonBatchEditAll_Click(Object sender, EventArgs e)
    {
        MantisLib.MantisItemExpandedColl itemsToEdit = null;
        GetWorkItemsByProjectID(out itemsToEdit, true, false);

        if ((itemsToEdit != null) && (itemsToEdit.Count > 0))
        {
            Session["item_list" + _ig] = itemsToEdit;
            Response.Redirect(Helpers.GenerateProjURL("BatchEdit.aspx", _strPID, new string[] { "ig=" + _ig }));
        }
    }

    /// <summary>
    /// Gets the listed or the selected items; when viewing all projects only items of projects with modify access are taken if requested
    /// </summary>
    /// <param name="itemsToEdit">Result</param>
    /// <param name="bSelectedItemsOnly">Get only selected items</param>
    /// <param name="bCheckModifyAccess">Whether just to get items we can modifiy</param>
    /// <returns>A project ID of the items, or -1 if there are none</returns>
    private int GetWorkItemsByProjectID(out MantisLib.MantisItemExpandedColl itemsToEdit, bool bCheckModifyAccess, bool bSelectedItemsOnly)
    {
        MantisLib.MantisItemExpandedColl fromItems = null;

        if (!bSelectedItemsOnly)
            fromItems = MantisItems;
        else
            fromItems = GetSelectedItems(bCheckModifyAccess);

        itemsToEdit = new MantisLib.MantisItemExpandedColl();
        string project = string.Empty;
        int projectid = -1;

        foreach (MantisLib.MantisItemExpanded item in fromItems)
        {

            if (_strPID == "0")
            { // All items.
                if (projectid == -1)
                    projectid = item.ProjectID;

                if (!bCheckModifyAccess || _up.HasModifyAccess(item.ProjectID))
                    itemsToEdit.Add(item);
            }
            else
            {
                projectid = item.ProjectID;
                itemsToEdit.Add(item);
            }
        }

        return projectid;
    }

    /// <summary>
    /// Gets the selected items of the result table
    /// </summary>
    /// <param name="itemsToEdit">Result</param>
    /// <param name="bCheckModifyAccess">Whether just to get items we can modifiy</param>
    /// <returns>A project ID of the items, or -1 if there are none</returns>
    private int GetSelectedWorkItemsByProjectID(out MantisLib.MantisItemExpandedColl itemsToEdit, bool bCheckModifyAccess)
    {
        return GetWorkItemsByProjectID(out itemsToEdit, bCheckModifyAccess, true);
    }

    /// <summary>
    /// Opens the first selected item on ShowItem.aspx. Its project becomes the session project, and
    /// the whole selection is stored under the "ig" key passed in the URL.
    /// </summary>
    protected void LinkButtonEditSelected_Click(Object sender, EventArgs e)
    {
        MantisLib.MantisItemExpandedColl itemsToEdit = GetSelectedItems(true);
        if ((itemsToEdit != null) && (itemsToEdit.Count > 0))
        {
            int projectid = itemsToEdit[0].ProjectID;

            Session["pid"] = projectid;
            Session["item_list" + _ig] = itemsToEdit;

            Response.Redirect(Helpers.GenerateProjURL("ShowItem.aspx", projectid.ToString(), new string[] { "itemid=" + itemsToEdit[0].ID, "ig=" + _ig }));
        }
    }

    /// <summary>
    /// In all-projects mode the link's CommandArgument supplies the project, which must parse as an
    /// integer. The item ID is the link text.
    /// </summary>
    protected void LinkButtonID_Click(Object sender, EventArgs e)
    {
        // Set this session state to the proper PID.
        if (_strPID == "0")
        {
            _strPID = ((LinkButton)sender).CommandArgument;
        }

        Session["pid"] = Int32.Parse(_strPID);
        // Stored under the plain "item_list" key without the instance GUID, unlike the other
        // redirects.
        Session["item_list"] = MantisItems;

        string id = ((LinkButton)sender).Text;

        Response.Redirect(Helpers.GenerateProjURL("ShowItem.aspx", _strPID, new string[] { "itemid=" + id }));
    }


    /// <summary>
    /// Exports the selection without access filtering. The file name uses the pid, so pid 4 gives
    /// "selected_results_4.tab".
    /// </summary>
    protected void LinkButtonSaveSelected_Click(Object sender, EventArgs e)
    {
        MantisLib.MantisItemExpandedColl mic = GetSelectedItems(false);
        string filename = String.Format("selected_results_{0}.{1}", _strPID, "tab");

        SaveWorkItemsToFile(filename, mic);
    }

    /// <summary>
    /// Copies every listed item, since both flags are false, and exports them as
    /// "all_results_&lt;pid&gt;.tab".
    /// </summary>
    protected void LinkButtonSaveAll_Click(Object sender, EventArgs e)
    {
        MantisLib.MantisItemExpandedColl mic = null;
        GetWorkItemsByProjectID(out mic, false, false);
        string filename = String.Format("all_results_{0}.{1}", _strPID, "tab");

        SaveWorkItemsToFile(filename, mic);
    }

    /// <summary>
    /// Shows every item on one page for printing or similar use. PageSize is at least 1 so an empty
    /// list still gives a valid value. The items bind in their stored order, and MantisItems and
    /// the saved sort are left unchanged.
    /// </summary>
    internal void ShowAll()
    {
        this.GridViewWorkItems.AllowPaging = false;
        this.GridViewWorkItems.PageSize = Math.Max(1, (this.MantisItems).Count);
        this.GridViewWorkItems.DataSource = this.MantisItems;
        this.GridViewWorkItems.DataBind();
    }
  }
}
