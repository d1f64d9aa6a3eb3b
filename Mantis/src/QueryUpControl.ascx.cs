/*
 * Shows each criterion of an item query filter as one repeater row that can be edited inline, and
 * writes the edits back into that filter. Reload takes the filter, has it describe itself as a
 * list of QueryUpItem rows, and binds them. Binding fires Repeater1_ItemCreated once per row,
 * which gives each row's controls unique IDs and connects them to the client-side inline editor
 * through a hidden field named after the row's RepeaterType. On refresh, LinkButtonRefresh_Click
 * reads those hidden fields back, turns them into IDs, display strings or dates on the filter,
 * saves the filter in Session under the "qg" query-string key, raises RefreshButtonClicked and
 * rebinds.
 */
using System;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Collections;
using MantisServiceLib;
using MantisLib;
using MantisControlsLib;

namespace Mantis
{
    [ToolboxData("<{0}:QueryUpControl runat=server></{0}:QueryUpControl>")]
    public partial class QueryUpControl : System.Web.UI.UserControl
    {
        protected Repeater Repeater1;
        protected LinkButton LinkButton1;
        protected CheckBoxList CheckBoxList1;

        /// <summary>
        /// The rows bound to Repeater1. Reload passes this field by ref to the filter's description
        /// method, which fills it. The refresh handler walks it again, so it must match the rows
        /// currently shown.
        /// </summary>
        private ArrayList items;
        /// <summary>
        /// Raised after the edited filter has been saved to Session and before the repeater is
        /// rebound, so handlers read the updated filter.
        /// </summary>
        public event EventHandler RefreshButtonClicked;

        // local variable to hold one queryUpitem record. 
        private QueryUpItem currentItem;

        // local variable to hold current query filter 
        private MantisItemQueryFilter _qf;

        [
        Bindable(true),
        Category("Appearance"),
        DefaultValue("false"),
        Localizable(true),
        Browsable(true)
        ]
        public ArrayList Items
        {
            get { return items; }
            set { items = value; }
        }

        protected void Page_Load(object sender, System.EventArgs e)
        {
        }

        /// <summary>
        /// Shows the filter's criteria, one row each, to be changed part by part.
        /// </summary>
        public void Reload(MantisItemQueryFilter qf)
        {
            // Kept so the refresh handler writes into the same filter object that the rows
            // describe.
            _qf = qf;
            // Both custom field labels come from application state and are passed to the filter so
            // that the custom criteria rows can be captioned.
            MantisCustomLabel custom1 = (MantisCustomLabel)Application["custom1"], custom2 = (MantisCustomLabel)Application["custom2"];
            qf.GetQueryDescriptionHtml(custom1.Label, custom2.Label, ref items);
            // DataBind creates one repeater item per row, and each item raises
            // Repeater1_ItemCreated.
            Repeater1.DataSource = items;
            Repeater1.DataBind();
        }

        protected void CheckList1_ItemDatabound(object sender, System.EventArgs e)
        {
        }

        /// <summary>
        /// Finds the hidden field with the given ID in whichever repeater item holds it. It returns
        /// null for an empty ID, an empty repeater or no match. For example, "hiddenStatus" finds
        /// the field that ItemCreated renamed for the Status row.
        /// </summary>
        protected HiddenField GetRepeater1HiddenFieldForUpdate(string strID)
        {
            HiddenField hField = null;

            // ok, I know this is tedious, but it works and doesn't crash :(
            if (!string.IsNullOrEmpty(strID))
            {
                if ((Repeater1 != null) && (Repeater1.Items != null) && (Repeater1.Items.Count > 0))
                {
                    foreach (RepeaterItem item in Repeater1.Items)
                    {
                        // FindControl searches inside this item's naming container only, which is
                        // why every item has to be searched.
                        Control retval = item.FindControl(strID);
                        if (retval != null)
                        {
                            // The first match wins. The renamed IDs hold one row per RepeaterType,
                            // so there is at most one match.
                            hField = (HiddenField)retval;
                            break;
                        }
                    }
                }
            }
            return hField;
        }

        /// <summary>
        /// Wires one repeater row. Controls are renamed before their ClientID is read, because
        /// ClientID is built from ID. An ID read first would point the client-side extender at the
        /// wrong element.
        /// </summary>
        protected void Repeater1_ItemCreated(object sender, RepeaterItemEventArgs e)
        {
            // first, get the Mantis query filter out of the Session
            string strQueryGuid = Request.QueryString["qg"];
            try
            {
                // Reloads the filter saved under the "qg" key. If the lookup throws, _qf keeps
                // whatever Reload last gave it.
                _qf = (MantisItemQueryFilter)Session[strQueryGuid];
            }
            catch
            {
                // any exception?  well, whatever happens, the QF is not
                // usable.
            }

            InlineEditExtender.InlineEditExtenderExtender inlineEditExtender1 =
                (InlineEditExtender.InlineEditExtenderExtender)e.Item.FindControl("InlineEditExtender1");

            // Items that have no bound data item stop here, once the filter has been read.
            QueryUpItem qup = (QueryUpItem)e.Item.DataItem;
            if (qup == null)
                return;

            // keep around this local copy of qup for later use
            currentItem = qup;

            ((AjaxControlToolkit.ExtenderControlBase)inlineEditExtender1).BehaviorID = "iee" + qup.Label;

            // The hidden field is where the client-side editor keeps the row's current value. Both
            // sides read and write it.
            HiddenField hField = (HiddenField)e.Item.FindControl("HiddenFieldCheckedValues");

            // Naming the field after the row's RepeaterType, such as "hiddenKeyword", lets the
            // refresh handler find it again with GetRepeater1HiddenFieldForUpdate.
            hField.ID = "hidden" + qup.RepeaterType.ToString();

            inlineEditExtender1.HiddenControlIDValue = hField.ClientID;

            // Only text, date and select_multi rows get a target control here. Rows of any other
            // display type only have their label wired below.
            switch (qup.DisplayType)
            {
                // text
                case QueryUpDisplayType.text:
                // Date rows use the same text box as text rows. The date is parsed only on
                // refresh.
                case QueryUpDisplayType.date:
                    TextBox textBox1 =
                        (TextBox)e.Item.FindControl("TextBox1");
                    textBox1.ID = "textBox" + qup.Label.ToString();
                    // Seeds the hidden field with the text box's current text, so a row with no
                    // edit sends back its existing value.
                    hField.Value = textBox1.Text;
                    inlineEditExtender1.TargetControlID = textBox1.ClientID;
                    break;

                // checkbox
                case QueryUpDisplayType.select_multi:

                    // make the OK and Close link IDs unique for each item
                    Panel CheckBoxPanel =
                        (Panel)e.Item.FindControl("CheckBoxPanel");
                    HyperLink LinkButtonOK =
                        (HyperLink)e.Item.FindControl("LinkButtonOK");
                    LinkButtonOK.ID = LinkButtonOK.ID + qup.Label;

                    HyperLink LinkButtonClose =
                        (HyperLink)e.Item.FindControl("LinkButtonClose");
                    LinkButtonClose.ID = LinkButtonClose.ID + qup.Label;

                    // Unique per row, because its ClientID becomes both the editor's target and
                    // its check-box container.
                    CheckBoxPanel.ID = "panel" + qup.Label;

                    // save the comma delimited string of object IDs
                    hField.Value = qup.SelectedIDString;

                    // The nested check-box repeater lists the choices for this criterion, with the
                    // row's current IDs already ticked.
                    CheckBoxRepeater cbr = (CheckBoxRepeater)e.Item.FindControl(@"valRepeater");
                    cbr.Type = qup.RepeaterType;
                    cbr.ID = @"checkboxes" + qup.Label.ToString();
                    cbr.SelectedValues = qup.SelectedIDs;

                    inlineEditExtender1.TargetControlID = CheckBoxPanel.ClientID;
                    inlineEditExtender1.CheckBoxListControlIDValue = CheckBoxPanel.ClientID;
                    inlineEditExtender1.OKControlIDValue = LinkButtonOK.ClientID;
                    inlineEditExtender1.CancelControlIDValue = LinkButtonClose.ClientID;
                    break;
            }

            // The label shows the value in read mode. Its unique ID lets the extender swap it with
            // the editor.
            Label LabelValues =
                (Label)e.Item.FindControl("LabelValues");
            LabelValues.ID = "label" + qup.Label.ToString();
            inlineEditExtender1.LabelControlID = LabelValues.ClientID;
        }

        /// <summary>
        /// Copies each row's hidden-field value onto the filter according to the row's display type
        /// and RepeaterType. It then stores the filter and rebinds. Nothing happens when Items is
        /// null.
        /// </summary>
        protected void LinkButtonRefresh_Click(object sender, EventArgs e)
        {
            if (this.Items != null)
            {
                HiddenField hField = null;

                foreach (QueryUpItem qup in Items)
                {
                    // figure out which of the tasty expandos is expanded, and then read the clientside
                    // collpased item flag thingy
                    hField = GetRepeater1HiddenFieldForUpdate("hidden" + qup.RepeaterType.ToString());
                    // Rows whose hidden field can't be found are skipped, so their criteria on the
                    // filter stay as they were.
                    if (hField != null)
                    {
                        string strNcSelectedIDs = hField.Value;

                        // Text rows copy the raw string. Tag rows are first parsed by
                        // MantisTagParser.
                        if (qup.DisplayType == QueryUpDisplayType.text)
                        {
                            switch (qup.RepeaterType)
                            {
                                case RepeaterType.Keyword:
                                    _qf.Keywords = strNcSelectedIDs;
                                    break;
                                case RepeaterType.Version:
                                    _qf.Version = strNcSelectedIDs;
                                    break;
                                case RepeaterType.Custom1:
                                    _qf.CustomLabel1 = strNcSelectedIDs;
                                    break;
                                case RepeaterType.Custom2:
                                    _qf.CustomLabel2 = strNcSelectedIDs;
                                    break;
                                case RepeaterType.AllTags:
                                    _qf.AllTags = MantisTagParser.ParseAndNormalize(strNcSelectedIDs);
                                    break;
                                case RepeaterType.AnyTags:
                                    _qf.AnyTags = MantisTagParser.ParseAndNormalize(strNcSelectedIDs);
                                    break;
                            }
                        }
                        else if (qup.DisplayType == QueryUpDisplayType.date)
                        {
                            // A date that fails to parse leaves the filter's previous DateFrom or
                            // DateTo in place.
                            if (qup.RepeaterType == RepeaterType.DateFrom)
                            {
                                DateTime dateFrom = MantisDate.EmptyDate();
                                bool success = MantisLibUtils.ParseDate(strNcSelectedIDs, out dateFrom);
                                if (success)
                                {
                                    _qf.DateFrom = dateFrom;
                                }
                            }
                            else if (qup.RepeaterType == RepeaterType.DateTo)
                            {
                                DateTime dateTo = MantisDate.EmptyDate();
                                bool success = MantisLibUtils.ParseDate(strNcSelectedIDs, out dateTo);
                                if (success)
                                {
                                    _qf.DateTo = dateTo;
                                }
                            }
                        }
                        else
                        {
                            // The hidden field holds comma-separated integer IDs, e.g. "3,7" gives
                            // {3, 7}. Empty entries are dropped, so an empty selection gives no
                            // IDs; int.Parse still throws on a stray space.
                            string[] idsStr = strNcSelectedIDs.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                            // For example, "3,7" gives ids {3, 7}, and "" gives an empty array,
                            // which clears that criterion on the filter.
                            int[] ids = new int[idsStr.Length];

                            // convert string Ids to integers.
                            // should work!  we built integers as vals and then made them strings
                            for (int i = 0; i < idsStr.Length; i++)
                                ids[i] = int.Parse(idsStr[i]);

                                // Every case below builds a display-string array that runs
                                // parallel to ids, so strings[i] names ids[i].
                                switch (qup.RepeaterType)
                                {
                                    // The three user criteria share one lookup and one parallel
                                    // array. The branch at the end picks which pair of filter
                                    // properties receives them.
                                    case RepeaterType.Assignee:
                                    case RepeaterType.Resolver:
                                    case RepeaterType.Reporter:
                                        string[] usernamesStr = new string[ids.Length];
                                        MantisUserColl userList = null;
                                        MantisServiceLib.Helpers.ListUsers(Page, out userList);
                                        int idx = 0;
                                        foreach (int id in ids)
                                        {
                                            // IDs 0 and 1 get fixed strings without a lookup. For
                                            // any other ID the user list is searched.
                                            if (id == 0)
                                            {
                                                usernamesStr[idx] = "(None)";
                                            }
                                            else if (id == 1)
                                            {
                                                usernamesStr[idx] = "admin";
                                            }
                                            else
                                            {
                                                MantisUser user = userList.Find(id);
                                                if (user != null) 
                                                    usernamesStr[idx] = user.NameHtml;
                                            }

                                            // Advances even when no name was found, so the array
                                            // stays aligned with ids and leaves null where a
                                            // lookup failed.
                                            idx++;
                                        }

                                        if (qup.RepeaterType == RepeaterType.Assignee)
                                        {
                                            _qf.Assignees = ids;
                                            _qf.AssigneeStrings = usernamesStr;
                                        }
                                        else if (qup.RepeaterType == RepeaterType.Reporter)
                                        {
                                            _qf.Reporters = ids;
                                            _qf.ReporterStrings = usernamesStr;
                                        }
                                        else if (qup.RepeaterType == RepeaterType.Resolver)
                                        {
                                            _qf.Resolvers = ids;
                                            _qf.ResolverStrings = usernamesStr;
                                        }

                                        break;
                                    // Status, platform, priority, project and type have no special
                                    // case for ID 0. Each ID is looked up, and an unknown one
                                    // leaves a null string.
                                    case RepeaterType.Status:
                                        _qf.Statuses = ids;

                                        string[] statusesStr = new string[ids.Length];
                                        MantisStatusColl statuses = null;
                                        idx = 0;

                                        MantisServiceLib.Helpers.ListItemStatusValues(Page, out statuses);

                                        foreach (int id in ids)
                                        {
                                            MantisStatus itemStatus = statuses.Find(id);

                                            if (itemStatus != null)
                                                statusesStr[idx] = itemStatus.LabelHtml;

                                            idx++;
                                        }

                                        _qf.StatusStrings = statusesStr;
                                        break;
                                    // Category and milestone show ID 0 as "(None)" without a
                                    // lookup.
                                    case RepeaterType.Category:
                                        _qf.Categories = ids;

                                        string[] cateogriesStr = new string[ids.Length];
                                        MantisCategoryColl categories = null; ;
                                        idx = 0;
                                        MantisServiceLib.Helpers.ListCategories(Page, out categories);

                                        foreach (int id in ids)
                                        {
                                            if (id == 0)
                                            {
                                                cateogriesStr[idx] = "(None)";
                                            }
                                            else
                                            {
                                                MantisCategory cat = categories.Find(id);
                                                if (cat != null)
                                                    cateogriesStr[idx] = cat.LabelHtml;
                                            }

                                            idx++;
                                        }

                                        _qf.CategoryStrings = cateogriesStr;
                                        break;
                                    case RepeaterType.Milestone:
                                        _qf.Milestones = ids;

                                        string[] milestonesStr = new string[ids.Length];
                                        MantisMilestoneColl milestones = null;
                                        idx = 0;

                                        MantisServiceLib.Helpers.ListMilestones(Page, out milestones);

                                        foreach (int id in ids)
                                        {
                                            if (id == 0)
                                            {
                                                milestonesStr[idx] = "(None)";
                                            }
                                            else
                                            {
                                                MantisMilestone m = milestones.Find(id);
                                                if (m != null)
                                                    milestonesStr[idx] = m.NameHtml;                                                
                                            }

                                            idx++;
                                        }

                                        _qf.MilestoneStrings = milestonesStr;
                                        break;
                                    case RepeaterType.Platform:
                                        _qf.Platforms = ids;

                                        string[] platformsStr = new string[ids.Length];
                                        MantisPlatformColl platforms = null;
                                        idx = 0;
                                        MantisServiceLib.Helpers.ListPlatforms(Page, out platforms);

                                        foreach (int id in ids)
                                        {
                                            MantisPlatform platform = platforms.Find(id);

                                            if (platform != null)
                                                platformsStr[idx] = platform.LabelHtml;

                                            idx++;
                                        }

                                        _qf.PlatformStrings = platformsStr;
                                        break;
                                    case RepeaterType.Priority:
                                        _qf.Priorities = ids;

                                        string[] prioritiesStr = new string[ids.Length];
                                        MantisPriorityColl priorities = null;
                                        idx = 0;
                                        MantisServiceLib.Helpers.ListItemPriorities(Page, out priorities);

                                        foreach (int id in ids)
                                        {
                                            MantisPriority priority = priorities.Find(id);

                                            if (priority != null)
                                                prioritiesStr[idx] = priority.LabelHtml;

                                            idx++;
                                        }

                                        _qf.PriorityStrings = prioritiesStr;
                                        break;
                                    case RepeaterType.Project:
                                        _qf.Projects = ids;

                                        string[] projectsStr = new string[ids.Length];
                                        MantisProjectColl projects = null;
                                        idx = 0;
                                        MantisServiceLib.Helpers.ListProjects(Page, out projects);

                                        foreach (int id in ids)
                                        {
                                            MantisProject project = projects.Find(id);

                                            if (project != null)
                                                projectsStr[idx] = project.LabelHtml;

                                            idx++;
                                        }

                                        _qf.ProjectStrings = projectsStr;
                                        break;
                                    case RepeaterType.Type:
                                        _qf.Types = ids;

                                        string[] typesStr = new string[ids.Length];
                                        MantisItemTypeColl types = null;
                                        idx = 0;
                                        MantisServiceLib.Helpers.ListTypes(Page, out types);

                                        foreach (int id in ids)
                                        {
                                            MantisItemType type = types.Find(id);
                                            if (type != null)
                                                typesStr[idx] = type.LabelHtml;

                                            idx++;
                                        }

                                        _qf.TypeStrings = typesStr;
                                        break;
                                    // Any other RepeaterType changes nothing on the filter.
                                    default:
                                        break;
                                }
                        }
                    }
                }

                // NOW...I have to reset the query filter in the Session
                {
                    // Uses the same "qg" key that Repeater1_ItemCreated reads, so the next request
                    // sees the edited filter.
                    string strQueryGuid = Request.QueryString["qg"];
                    Session[strQueryGuid] = _qf;

                    // alert a parent control that the refresh button is clicked.  The
                    // parent control's job will be to figure out which of the repeated
                    // items is selected and preform the update.
                    if (RefreshButtonClicked != null)
                        RefreshButtonClicked(this, e);

                    // Rebinding rebuilds the rows from the updated filter, so the labels show the
                    // new criteria.
                    this.Reload(this._qf);
                }                
            }
        }
    }
}
