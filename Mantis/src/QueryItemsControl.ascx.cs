/*
 * Drives a user control for building an item search, which can be a new query or a saved query
 * being edited. Page_Load reads the project id and an optional saved-query id from the query
 * string, registers the show/hide client script, sets default sorts and loads a saved query on
 * first request, then fills the tag cloud with the open tags. SetQuery copies a saved filter into
 * the form, and buttonSubmit_Click reads the form back into the filter held by QueryTree1. The
 * filter is then either saved back to the server, for an existing query, or stashed in Session
 * under a fresh GUID for the item list page. _nQID and _bIsAllProjects decide which branch runs
 * and which project-scoped or all-projects URL is built.
 */
using System;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.ComponentModel.Design.Serialization;
using System.Web.Services.Protocols;
using MantisControlsLib;

namespace Mantis
{
    public class QueryItemsControl : System.Web.UI.UserControl
    {
        protected System.Web.UI.WebControls.Label LabelKeyword;
        protected System.Web.UI.WebControls.TextBox textBoxKeyword;
        protected System.Web.UI.WebControls.Label labelSearch;
        protected System.Web.UI.WebControls.CheckBox CheckBoxDesc;
        protected System.Web.UI.WebControls.CheckBox CheckBoxDetails;
        protected System.Web.UI.WebControls.CheckBox CheckBoxComment;
        protected System.Web.UI.WebControls.Label labelType;
        protected System.Web.UI.WebControls.Label labelStaus;
        protected System.Web.UI.WebControls.Label labelPriority;
        protected System.Web.UI.WebControls.Label labelAssignee;
        protected System.Web.UI.WebControls.Label labelCategory;
        protected System.Web.UI.WebControls.Label LabelMilestone;
        protected System.Web.UI.WebControls.Label labelReporter;
        protected System.Web.UI.WebControls.Label labelTimeEst;
        protected System.Web.UI.WebControls.Label labelProject;
        protected System.Web.UI.WebControls.Label labelPlatform;
        protected System.Web.UI.WebControls.Label labelVersion;
        protected System.Web.UI.WebControls.Label labelCustom1;
        protected System.Web.UI.WebControls.TextBox textBoxCust1;
        protected System.Web.UI.WebControls.Label labelCustom2;
        protected System.Web.UI.WebControls.TextBox textBoxCust2;
        protected System.Web.UI.WebControls.Label labelPrimary;
        protected System.Web.UI.WebControls.Label labelSecondary;
        protected System.Web.UI.WebControls.Button buttonSubmit;
        protected System.Web.UI.WebControls.Button buttonCancel;
        protected System.Web.UI.WebControls.Label labelListItems;
        protected System.Web.UI.WebControls.Label labelFrom;
        protected System.Web.UI.WebControls.Label labelTo;
        protected MantisControlsLib.TypeListBox TypeListBox1;
        protected MantisControlsLib.StatusListBox StatusListBox1;
        protected MantisControlsLib.PriorityListBox PriorityListBox1;
        protected MantisControlsLib.UserDropDownList lbAssignees;
        protected MantisControlsLib.CategoriesListBox lbCategories;
        protected MantisControlsLib.MilestonesListBox lbMilestones;
        protected MantisControlsLib.ProjectDropDownList lbProjects;
        protected MantisControlsLib.PlatformListBox lbPlatforms;
        protected MantisControlsLib.SortList sortListPrimary;
        protected MantisControlsLib.SortList sortListSecondary;
        protected MantisControlsLib.TypeListBox lbType;
        protected MantisControlsLib.StatusListBox lbStatus;
        protected MantisControlsLib.PriorityListBox lbPriority;
        protected System.Web.UI.WebControls.Calendar CalendarFrom;
        protected System.Web.UI.WebControls.Calendar CalendarTo;
        protected System.Web.UI.WebControls.TextBox textBoxFrom;
        protected System.Web.UI.WebControls.TextBox textBoxTo;
        protected System.Web.UI.WebControls.CheckBox CheckBoxAdded;
        protected System.Web.UI.WebControls.CheckBox CheckBoxUpdated;
        protected System.Web.UI.WebControls.CheckBox CheckBoxCommented;
        protected MantisControlsLib.UserDropDownList lbReporters;
        protected System.Web.UI.WebControls.TextBox Textbox1;
        protected System.Web.UI.WebControls.ImageButton ImageButtonCalFrom;
        protected System.Web.UI.WebControls.ImageButton ImageButtonCalTo;
        protected System.Web.UI.WebControls.Label LabelFromInvalid;
        protected System.Web.UI.WebControls.Label LabelToInvalid;
        protected System.Web.UI.WebControls.DropDownList DropDownListAccess;
        protected System.Web.UI.WebControls.Label labelAccess;
        protected System.Web.UI.WebControls.Label Label1;
        protected MantisControlsLib.UserDropDownList UserdropdownlistResolver;
        protected QueryCheckBoxes QueryTree1;
        protected System.Web.UI.WebControls.DropDownList DropDownListTagFilterType;
        protected MantisControlsLib.TagCloudFloaty CloudTags;
        protected System.Web.UI.WebControls.TextBox TextBoxTags;
        protected System.Web.UI.HtmlControls.HtmlGenericControl divTagsButton;

        /// <summary>
        /// Raw "pid" query-string value, read on every load and passed to the project URL builders;
        /// it stays null when no pid is given.
        /// </summary>
        private string _pid = string.Empty;
        /// <summary>
        /// IsAllProjects decides whether Page is called from ProjectAll.aspx 
        /// to handle pid issue in hyperlink, It remains false.
        /// </summary>
        private bool _bIsAllProjects;
        protected MantisControlsLib.SavedQueryList SavedQueryList1;
        protected System.DateTime _dtTo = MantisLib.MantisDate.EmptyDate();
        protected System.DateTime _dtFrom = MantisLib.MantisDate.EmptyDate();
        protected System.Web.UI.HtmlControls.HtmlGenericControl savequerydropdown = new HtmlGenericControl("<div>");
        protected System.Web.UI.WebControls.Panel Panel1;
        protected System.Web.UI.HtmlControls.HtmlImage kewordimg = new HtmlImage();

        /// <summary>
        /// Set from outside the control; within this class it only switches redirects between the
        /// all-projects pages and the project-scoped ones.
        /// </summary>
        public bool IsAllProjects
        {
            get { return _bIsAllProjects; }
            set { _bIsAllProjects = value; }
        }

        private void Page_Load(object sender, System.EventArgs e)
        {
            // Read on every request, postbacks included, because the redirect handlers need it and
            // the field is not kept between requests.
            _pid = Request.QueryString["pid"];

            string qq = Request.QueryString["qid"];

            // _nQID keeps its initial -1, which means "new query", unless a non-empty qid is
            // present.
            if (null != qq && qq.Length > 0)
            {
                _nQID = Int32.Parse(qq);
            }
            // Called on postbacks as well, since client script registrations last only for the
            // request that made them.
            initializeScript();
            if (!Page.IsPostBack)
            {
                // Default sorts are set before SetQuery, so a saved query's sorts can overwrite
                // them.
                sortListPrimary.SelectedValue = "Priority";
                sortListSecondary.SelectedValue = "Item ID";
                if (_nQID != -1)
                {
                    // Editing an existing query: its filter fills the form, the saved-query list
                    // shows it, and the submit button becomes Save because buttonSubmit_Click then
                    // modifies that query instead of running a new search.
                    SetQuery(_nQID);
                    SavedQueryList1.SelectedValue = _nQID.ToString();
                    buttonSubmit.Text = "Save";
                }
                else
                {
                    // -1 selects the list entry that stands for no saved query.
                    SavedQueryList1.SelectedValue = (-1).ToString();
                }
            }

            // lastly get and populate the list of open tags
            MantisLib.Cloud cloud;
            int result;
            // A missing or empty pid asks for tags across projects by passing 0; otherwise the pid
            // is parsed and passed as the project id.
            if (Request.QueryString["pid"] == null || Request.QueryString["pid"] == string.Empty)
            {
                result = MantisServiceAPI.MantisServiceAPI.GetOpenItemTags(MantisServiceLib.Helpers.GetCurrUIDAndUpdateSession(Session), 0, false, out cloud);
            }
            else
            {
                result = MantisServiceAPI.MantisServiceAPI.GetOpenItemTags(MantisServiceLib.Helpers.GetCurrUIDAndUpdateSession(Session), int.Parse(Request.QueryString["pid"]), false, out cloud);
            }
            // The cloud is shown only when the call returns 0, the cloud is not null and it holds
            // at least one item; every other outcome hides the tags button.
            if (result == 0 && cloud != null && cloud.NumCloudItems > 0)
            {
                // Builds the button's onclick script. It toggles the cloud element, pins its left
                // margin to 0 and top margin to 24px, and sets gClickedWindow so that
                // ScriptToHideTagCloud skips hiding the cloud for this same click.
                StringBuilder builder = new StringBuilder();
                builder.Append("fToggle('");
                builder.Append(CloudTags.ClientID);
                builder.Append("'); document.getElementById('");
                builder.Append(CloudTags.ClientID);
                builder.Append("').style.marginLeft='0'; document.getElementById('");
                builder.Append(CloudTags.ClientID);
                builder.Append("').style.marginTop='24px'; gClickedWindow = true;");
                this.divTagsButton.Attributes["onclick"] = builder.ToString();

                // populate the tag cloud
                CloudTags.Populate(cloud, null, OnTagClick);
                // make sure clicking on the split tag control doesn't kill it
                TextBoxTags.Attributes["onclick"] = "gClickedWindow = true;";
            }
            else
            {
                // no tags - no cloud
                this.divTagsButton.Visible = false;
            }
        }

        /// <summary>
        /// Returns the client script for one tag, which adds the tag's name to TextBoxTags through
        /// fAddTag. The name is JavaScript-string-encoded so that quotes or backslashes in a tag
        /// cannot end the quoted literal early.
        /// </summary>
        private String OnTagClick(MantisLib.CloudItem tag)
        {
            return "fAddTag('"+HttpUtility.JavaScriptStringEncode(tag.Name)+"','"+this.TextBoxTags.ClientID+"');";
        }

        #region Web Form Designer generated code
        /// <summary>
        /// Event wiring in InitializeComponent must happen during Init, before Load and the
        /// postback events fire, or the handlers below would never run.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            // The base call comes after the handlers are attached, so the Init event itself is
            // raised only once the wiring is done.
            base.OnInit(e);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.buttonSubmit.Click += new System.EventHandler(this.buttonSubmit_Click);
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            this.ImageButtonCalFrom.Click += new System.Web.UI.ImageClickEventHandler(this.ImageButtonCalFrom_Click);
            this.CalendarFrom.SelectionChanged += new System.EventHandler(this.CalendarFrom_SelectionChanged);
            this.ImageButtonCalTo.Click += new System.Web.UI.ImageClickEventHandler(this.ImageButtonCalTo_Click);
            this.CalendarTo.SelectionChanged += new System.EventHandler(this.CalendarTo_SelectionChanged);
            this.Load += new System.EventHandler(this.Page_Load);

        }
        #endregion

        /// <summary>
        /// Packs the keyword checkboxes into a bit mask: Desc is 1, Details is 2, and Comment sets
        /// both 4 and 8. For example, Desc and Comment checked gives 1|8|4 = 13.
        /// </summary>
        private byte GetKeywordSearchAreas()
        {
            int temp;
            byte b;

            temp = ((CheckBoxDesc.Checked) ? 1 : 0)
                | ((CheckBoxDetails.Checked) ? 2 : 0)
                | ((CheckBoxComment.Checked) ? 8 : 0)
                | ((CheckBoxComment.Checked) ? 4 : 0);

            b = (byte)temp;
            return b;
        }

        /// <summary>
        /// Reverse of GetKeywordSearchAreas. Comment is checked if either bit 4 or bit 8 is set, so
        /// 13 restores Desc and Comment, and a mask of 4 alone also checks Comment.
        /// </summary>
        private void SetKeywordSearchAreas(byte search)
        {
            CheckBoxDesc.Checked = ((search & 1) == 1);
            CheckBoxDetails.Checked = ((search & 2) == 2);
            CheckBoxComment.Checked = ((search & 8) == 8)
                || ((search & 4) == 4);
        }

        ///<summary>
        ///Returns the search item areas associated with the to/from dates
        ///</summary>
        private byte GetDateSearchAreas()
        {
            int temp = 0;
            byte b = 0;

            if ((textBoxFrom.Text != string.Empty) || (textBoxTo.Text != string.Empty))
            {
                temp = ((CheckBoxAdded.Checked) ? 1 : 0)
                    | ((CheckBoxUpdated.Checked) ? 2 : 0)
                    | ((CheckBoxCommented.Checked) ? 4 : 0);

                b = (byte)temp;
            }

            return b;
        }

        ///<summary>
        ///Sets check box associated with the to/from dates
        ///</summary>
        private void SetDateSearchAreas(byte search)
        {
            CheckBoxAdded.Checked = ((search & 1) == 1);
            CheckBoxUpdated.Checked = ((search & 2) == 2);
            CheckBoxCommented.Checked = ((search & 4) == 4);
        }

        /// <summary>
        /// Fills every form section from the saved query's filter. Dates, sorts and tags are only
        /// touched when the filter holds values for them, so on the first request any section left
        /// empty keeps its default.
        /// </summary>
        protected void SetQuery(int qid)
        {
            MantisLib.SavedQuery sq = null;

            // GetSavedQuery fills sq through the ref argument; the lines below then read sq
            // directly.
            MantisServiceLib.Helpers.GetSavedQuery(Session, qid, ref sq);

            textBoxKeyword.Text = sq.QueryFilter.Keywords;
            SetKeywordSearchAreas(sq.QueryFilter.KeywordAreas);
            if (MantisLib.MantisDate.IsEmptyDate(sq.QueryFilter.DateFrom) == false)
            {
                CalendarFrom.SelectedDate = ((System.DateTime)sq.QueryFilter.DateFrom);
                // Uses the dd-MMM-yyyy text format, the same one the calendar handlers write.
                textBoxFrom.Text = ((System.DateTime)sq.QueryFilter.DateFrom).ToString("dd-MMM-yyyy");
            }
            if (MantisLib.MantisDate.IsEmptyDate(sq.QueryFilter.DateTo) == false)
            {
                CalendarTo.SelectedDate = ((System.DateTime)sq.QueryFilter.DateTo);
                textBoxTo.Text = ((System.DateTime)sq.QueryFilter.DateTo).ToString("dd-MMM-yyyy");
            }

            // set the query filter on the tree
            QueryTree1.QueryFilter = sq.QueryFilter;

            // Sort, primary, secondary.
            if (sq.QueryFilter.Sorts != null)
            {
                if ((sq.QueryFilter.Sorts.Length > 0) && (sq.QueryFilter.Sorts[0] != null))
                {
                    sortListPrimary.SelectedValue = sq.QueryFilter.Sorts[0].Column;
                }
                else
                {
                    sortListPrimary.SelectedValue = "Priority";
                }
                if ((sq.QueryFilter.Sorts.Length > 1) && (sq.QueryFilter.Sorts[1] != null))
                {
                    sortListSecondary.SelectedValue = sq.QueryFilter.Sorts[1].Column;
                }
                else
                {
                    sortListSecondary.SelectedValue = "Item ID";
                }
            }

            // Dropdown index 0 means any tag and 1 means all tags, the same mapping that
            // buttonSubmit_Click's switch uses.
            if( sq.QueryFilter.AllTags == null && sq.QueryFilter.AnyTags == null )
            {
                TextBoxTags.Text = string.Empty;
            }
            else
            {
                // tags are set - check to see which ones are set
                if (sq.QueryFilter.AnyTags != null && sq.QueryFilter.AnyTags.Length > 0)
                {
                    DropDownListTagFilterType.SelectedIndex = 0;
                    TextBoxTags.Text = MantisLib.MantisTagParser.ConvertToString(sq.QueryFilter.AnyTags);
                }
                else if (sq.QueryFilter.AllTags != null && sq.QueryFilter.AllTags.Length > 0)
                {
                    DropDownListTagFilterType.SelectedIndex = 1;
                    TextBoxTags.Text = MantisLib.MantisTagParser.ConvertToString(sq.QueryFilter.AllTags);
                }
            }

            // Checked last, so the no-tags mode (index 2) overrides any dropdown choice made
            // above, while the tag text stays filled in.
            if (sq.QueryFilter.SearchItemsWithNoTags)
            {
                DropDownListTagFilterType.SelectedIndex = 2;
            }
        }

        /// <summary>
        /// A value of 0 is ignored, so the form stays as it is; any other value reloads the form
        /// from that saved query.
        /// </summary>
        protected void SavedQueryList1_SelectedIndexChanged(object sender, EventArgs e)
        {

            int selectedQuery = int.Parse(SavedQueryList1.SelectedValue);

            if (selectedQuery != 0)
            {
                SetQuery(selectedQuery);
            }

        }

        protected void buttonSubmit_Click(object sender, System.EventArgs e)
        {
            // Expanded tree nodes and the hide-inactive preference are saved before the filter is
            // read, so they persist even if date validation stops the submit below.
            QueryTree1.SaveExpandedNodes();
            // Clears whatever query object an earlier request left in Session.
            Session["query_object"] = null;
            MantisServiceLib.Helpers.ModifyUserPref(this.Page, "queryhideinactive", QueryTree1.HideInactive.ToString());

            // Starts from the filter built by the tree and adds the dates, keywords, sorts and
            // tags from this form.
            MantisLib.MantisItemQueryFilter queryFilter = QueryTree1.QueryFilter;

            System.DateTime date = MantisLib.MantisDate.EmptyDate();
            // The filter's dates are changed only when parsing succeeds; the parse results also
            // decide further down whether the submit goes ahead.
            bool isFromValid = MantisLib.MantisLibUtils.ParseDate(textBoxFrom.Text, out date);
            if (isFromValid == true)
            {
                queryFilter.DateFrom = date;
            }

            System.DateTime date1 = MantisLib.MantisDate.EmptyDate();
            bool isToValid = MantisLib.MantisLibUtils.ParseDate(textBoxTo.Text, out date1);
            if (isToValid == true)
            {
                queryFilter.DateTo = date1;
            }

            queryFilter.DateItemAreas = GetDateSearchAreas();

            queryFilter.Keywords = textBoxKeyword.Text;
            queryFilter.KeywordAreas = GetKeywordSearchAreas();

            MantisLib.MantisItemQuerySort sortPrimary = null, sortSecondary = null;
            // start goes to MantisItemQuerySort as its second argument; only the Priority entry
            // switches it to false.
            bool start = true;
            string tempSort = string.Empty;
            // The sort lists show the custom fields' display labels, which come from application
            // state. A selected label that matches one is sent as the column name custom1 or
            // custom2, and other entries pass through as their text.
            MantisLib.MantisCustomLabel custom1 = (MantisLib.MantisCustomLabel)Page.Application["custom1"];
            MantisLib.MantisCustomLabel custom2 = (MantisLib.MantisCustomLabel)Page.Application["custom2"];

            ListItem li = sortListPrimary.SelectedItem;
            if (li != null)
            {
                tempSort = li.Text;
                if (tempSort == "Priority")
                {
                    start = false;
                }
                else if ((custom1 != null) && (tempSort == custom1.Label))
                {
                    tempSort = "custom1";
                }
                else if ((custom2 != null) && (tempSort == custom2.Label))
                {
                    tempSort = "custom2";
                }
                sortPrimary = new MantisLib.MantisItemQuerySort(tempSort, start);
            }

            li = sortListSecondary.SelectedItem;
            if (li != null)
            {
                tempSort = li.Text;
                if (tempSort == "Priority")
                {
                    start = false;
                }
                else if ((custom1 != null) && (tempSort == custom1.Label))
                {
                    tempSort = "custom1";
                }
                else if ((custom2 != null) && (tempSort == custom2.Label))
                {
                    tempSort = "custom2";
                }
                sortSecondary = new MantisLib.MantisItemQuerySort(tempSort, start);
            }
            // Always a two-element array; either entry is null when its list has no selection,
            // which SetQuery handles when the query is loaded again.
            queryFilter.Sorts = new MantisLib.MantisItemQuerySort[] { sortPrimary, sortSecondary };
            // Writes only the field that matches the chosen mode and leaves the other tag field as
            // the tree's filter had it.
            switch (DropDownListTagFilterType.SelectedIndex)
            {
                case 0:
                    queryFilter.AnyTags = MantisLib.MantisTagParser.ParseAndNormalize(this.TextBoxTags.Text);
                    break;
                case 1:
                    queryFilter.AllTags = MantisLib.MantisTagParser.ParseAndNormalize(this.TextBoxTags.Text);
                    break;
                case 2:
                    queryFilter.SearchItemsWithNoTags = true;
                    break;
            }
            // Redirects only when both date texts parsed; otherwise it falls through to show the
            // invalid-date labels and the page re-renders with the form intact.
            if ((isFromValid == true) && (isToValid != false))
            {
                // Existing query: it is saved under its current list name. On a 0 return the user
                // goes to ManageQueries; on any other return no redirect happens and the page
                // re-renders.
                if (_nQID != -1)
                {
                    MantisLib.SavedQuery sq = new MantisLib.SavedQuery(_nQID, SavedQueryList1.SelectedItem.Text, queryFilter);
                    int rc = MantisServiceLib.Helpers.ModifyQuery(Session, sq);
                    if (rc == 0)
                    {
                        if (_bIsAllProjects)
                            Response.Redirect(MantisServiceLib.Helpers.GenerateURL("ManageQueries.aspx", null));
                        else
                            Response.Redirect(MantisServiceLib.Helpers.GenerateProjURL("ManageQueries.aspx", _pid, null));
                    }
                }
                else
                {
                    // New search: the filter is passed through Session under a new GUID key, and
                    // the list page gets that key through the qg query-string parameter.
                    Guid guid = Guid.NewGuid();
                    Session[guid.ToString()] = queryFilter;

                    if (_bIsAllProjects)
                        Response.Redirect(MantisServiceLib.Helpers.GenerateURL("ListItemsAllProjects.aspx", new String[] { "qg=" + guid.ToString() }));
                    else
                        Response.Redirect(MantisServiceLib.Helpers.GenerateProjURL("ListItems.aspx", _pid, new String[] { "qg=" + guid.ToString() }));
                }
            }
            else
            {
                // Each label shows only for the date that failed to parse.
                LabelFromInvalid.Visible = !isFromValid;
                LabelToInvalid.Visible = !isToValid;
            }
        }

        /// <summary>
        /// Rebuilds the date from year, month and day, which drops any time part, and writes it as
        /// dd-MMM-yyyy into the To box, the text that buttonSubmit_Click later parses.
        /// </summary>
        private void CalendarTo_SelectionChanged(object sender, System.EventArgs e)
        {
            System.DateTime date = CalendarTo.SelectedDate;
            date.GetDateTimeFormats('d');
            System.DateTime dt = new DateTime(CalendarTo.SelectedDate.Year, CalendarTo.SelectedDate.Month, CalendarTo.SelectedDate.Day);
            string dateString = dt.ToString("dd-MMM-yyyy");
            textBoxTo.Text = dateString;
        }

        /// <summary>
        /// Same as the To handler, but for the From calendar and text box.
        /// </summary>
        private void CalendarFrom_SelectionChanged(object sender, System.EventArgs e)
        {
            System.DateTime date = CalendarFrom.SelectedDate;
            date.GetDateTimeFormats('d');
            System.DateTime dt = new DateTime(CalendarFrom.SelectedDate.Year, CalendarFrom.SelectedDate.Month, CalendarFrom.SelectedDate.Day);
            string dateString = dt.ToString("dd-MMM-yyyy");
            textBoxFrom.Text = dateString;
        }

        /// <summary>
        /// Reveals the From calendar so a date can be picked; its SelectionChanged handler then
        /// fills textBoxFrom.
        /// </summary>
        private void ImageButtonCalFrom_Click(object sender, System.Web.UI.ImageClickEventArgs e)
        {
            CalendarFrom.Visible = true;
        }

        private void ImageButtonCalTo_Click(object sender, System.Web.UI.ImageClickEventArgs e)
        {
            CalendarTo.Visible = true;
        }


        /// <summary>
        /// The all-projects variant goes to Default.aspx; the project variant goes to the project's
        /// Recent page for _pid.
        /// </summary>
        private void buttonCancel_Click(object sender, System.EventArgs e)
        {
            if (_bIsAllProjects)
                Response.Redirect("Default.aspx");
            else
                Response.Redirect(MantisServiceLib.Helpers.GenerateProjURL("Recent.aspx", _pid, null));
        }
        /// <summary>
        /// -1 means a new query; a positive value set from qid in Page_Load means a saved query is
        /// being edited.
        /// </summary>
        private int _nQID = -1;
        #region Javascript functions
        /// <summary>
        /// Client script for an outside click handler. It hides the cloud unless gClickedWindow was
        /// just set by the tags button or the tag text box, and in that case only resets the flag,
        /// so the click that opened the cloud does not close it again.
        /// </summary>
        public string ScriptToHideTagCloud
        {
            get
            {
                return "if( !gClickedWindow ){ fHide('" + this.CloudTags.ClientID + "'); } else{ gClickedWindow = false; }";
            }
        }
        private void initializeScript()
        {
            // The script swaps section arrow images and toggles section display, saving each
            // section's state in a cookie named after its element id that lasts about 360 days. It
            // also skips writing a cookie once the total would reach 4096 characters.
            // onLoadQueryDiv restores each section from its cookie and expects an image whose id
            // is the section id followed by "img".
            string theScript = @"
                            var cookieName = 'queryshowhide';
                            
                            var src1 = 'Style/Images/arrowRwhite.png';
                            var src2 = 'Style/Images/arrowDwhite.png';
                            function toggle(imagename)
                            {      
                                if(document.images && document.images[imagename])
                                {
                                     image1=new Image;
                                     image1.src=src1;
                                     if(document.images[imagename].src != image1.src)
                                     {
                                         document.images[imagename].src = image1.src;
                                
                                     }
                                     else
                                     {
                                        document.images[imagename].src=src2;
                                     }
                                }
                            }

                            function showhide(id, evt, imagename)
                            { 
                                src = window.event != window.undefined ? window.event.srcElement : evt.target;
                                toggle(imagename);

                                if (document.getElementById)
                                { 
                                    obj = document.getElementById(id); 
                                 
                                    if (obj.style.display == 'none')
                                    { 
                                        obj.style.display = ''; 
                                        setCookie(id, '');
                                      
                                    } 
                                    else 
                                    { 
                                        obj.style.display = 'none'; 
                                        setCookie(id, 'none');                                     
                                    } 
                                 
                                } 
                            } 

                            function setCookie ( name, value, exp_y, exp_m, exp_d, path, domain, secure )
                            {
                              var cookie_string = name + '=' + escape ( value );
                                
                            var date = new Date();
                            date.setTime(date.getTime()+(360*24*60*60*1000)); 
                            var expires = '; expires='+date.toGMTString();

                             cookie_string += expires;

                              if ( path )
                                    cookie_string += '; path=' + escape ( path );

                              if ( domain )
                                    cookie_string += '; domain=' + escape ( domain );
                              
                              if ( secure )
                                    cookie_string += '; secure';
                            
                              if (document.cookie.length + cookie_string.length < 4096)
                               {                              
                                    document.cookie = cookie_string;
                               }
                            }

                            function getCookie ( cookie_name )
                            {
                              var results = document.cookie.match ( cookie_name + '=(.*?)(;|$)' );

                              if ( results )
                                return ( unescape ( results[1] ) );
                              else
                                return null;
                            }
                 
                           
                            function onLoadQueryDiv(controlArray)
                            {              
           
                                if (document.getElementById)
                                { 
                                    for (id in controlArray)
                                    {
                                        obj = document.getElementById(controlArray[id]); 
                                        var mycookie = getCookie(controlArray[id]);
                                        var srcimg = src1;
                                        
                                      
                                        if (mycookie != null)
                                        {
                                            obj.style.display = mycookie;                                             
                                            srcimg=src1;             
                                        }
                                        else
                                        {
                                            obj.style.display = '';
                                            srcimg=src2; 
                                            
                                        }
                                        var imgID = controlArray[id].concat('img');
                                        foo = document.getElementById(imgID);
                                        foo.src = srcimg;
                                       
                                    }
                                }
                               // accessKeys();
                            }
                            
                            ";


            // Register the initialization script.
            string scriptKey = "ShowHideDiv";

            // Type and key together identify the block, so the same script is emitted only once
            // per page, even if several of these controls are present.
            Type scriptType = this.GetType();
            ClientScriptManager scriptManager = this.Page.ClientScript;

            if (scriptManager.IsClientScriptBlockRegistered(scriptType, scriptKey) == false)
            {
                // The last argument true makes ASP.NET wrap the text in script tags.
                scriptManager.RegisterClientScriptBlock(scriptType, scriptKey, theScript, true);
            }

        }
        #endregion


    }
}
