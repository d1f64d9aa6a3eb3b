/*
 * Shows one tracked item's fields as labels, each paired with an inline-edit extender and an
 * editing control, and lets users save field changes, add and edit comments, upload and delete
 * attachments, and record time log entries. Init wires every extender to its label and editor,
 * takes the item id from the query string, loads permissions and, on the first request only, loads
 * and draws the item through LoadStuff and Display. Load then caches the item in view state, and
 * on postbacks restores it from there, so the event handlers that run after Load work on that
 * restored copy in _mItem. Most change handlers call a Helpers method and then re-fetch and redraw
 * through LoadStuff or GetItemDetails. GetProjectID also moves the session's current project to
 * the item's project and rewrites _strPID, so many reads of the project id change session state.
 */
namespace Mantis
{
	using System;
	using System.Collections;
	using System.Text;
	using System.Web;
	using System.Web.UI.HtmlControls;
	using System.Web.UI.WebControls;
	using System.Web.UI;
	using MantisControlsLib;
	using MantisLib;
	using MantisServiceLib;
	using VaultWebLib;
	using Helpers = MantisServiceLib.Helpers;

	/// <summary>
	///		Displays and edits the details of an item.
	/// </summary>
	public class ItemDetailsControl : System.Web.UI.UserControl, INamingContainer
	{
		#region Private Data
		// Add all of the variables so that we can access them
		private MantisProject _mp = null;
		/// <summary>
		/// The item being shown. It is filled by Helpers.ListItemDetails on loads and is restored
		/// from view state key "Item_Details" on postbacks, and most handlers read it without a
		/// null check.
		/// </summary>
		private MantisItemFullDetail	_mItem = null;
		/// <summary>
		/// Project id as text. It starts as the query value "pid" in Init and is overwritten with
		/// the item's ProjectID by GetProjectID. Display passes it to int.Parse, so it must hold a
		/// number by the time Display runs.
		/// </summary>
		private string	_strPID = string.Empty;
		/// <summary>
		/// Item id. It is set through ItemID, or parsed from the query value "itemid" in Init, but
		/// only while it is still 0.
		/// </summary>
		private int _nID;
		/// <summary>
		/// Permissions loaded in Init by Helpers.ListUserPermissions, and asked per project for
		/// admin, modify and public-only access.
		/// </summary>
		private UserPermissions _up;
		/// <summary>
		/// Set from Printable or from the query value "printable". On the first request it hides
		/// the comment form, and it makes IsEditVisible and IsEditVisibleAttachment return false.
		/// </summary>
		private bool _bPrintable;
		/// <summary>
		/// Read from session "CurrentProject" in LoadStuff only to copy AllowPublicItems into
		/// _bDisplayPublic.
		/// </summary>
		private MantisProject _mProject;
		/// <summary>
		/// Drives the visibility of the access-type row in Display. It stays false when the session
		/// holds no current project.
		/// </summary>
		private bool _bDisplayPublic;
		#endregion

		#region Controls
		protected Label LabelDescription;
		protected Label LabelDescTitle;
		protected Label LabelTypeTitle;
		protected Label LabelType;
		protected Label LabelStatusTitle;
		protected Label LabelStatus;
		protected Label LabelAssigneeTitle;
		protected Label LabelAssignee;
		protected DataList DataList1;
		protected Label LabelCategoryTitle;
		protected Label LabelMilestoneTitle;
		protected Label LabelPriorityTitle;
		protected Label LabelProjectTitle;
		protected Label LabelPlatformTitle;
		protected Label LabelTimeEstimateTitle;
		protected Label LabelActualTimeTitle;
		protected Label LabelRemainingEstimateTitle;
		protected Label LabelDueDateTitle;
		protected Label LabelReporterTitle;
		protected Label LabelCreatedTitle;
		protected Label LabelModifiedTitle;
		protected Label LabelVersionTitle;
		protected Label labelCustom1Title;
		protected Label LabelCustom2Title;
		protected Label LabelDetailsTitle;
		protected Label LabelAttachmentsTitle;
		protected Label LabelCategory;
		protected Label LabelMilestone;
		protected Label LabelPriority;
		protected Label LabelProject;
		protected Label LabelPlatform;
		protected Label LabelTimeEstimate;
		protected Label LabelActualTime;
		protected Label LabelRemainingEstimate;
		protected Label LabelTimeUnit;
		protected Label LabelDueDate;
		protected Label LabelReporter;
		protected Label LabelCreated;
		protected Label LabelModified;
		protected Label LabelVersion;
		protected Label LabelCustom1;
		protected Label LabelCustom2;
		protected Label LabelTimeLogEntryError;
		protected Label LabelTimeLogDurationError;
		protected Label LabelAddEditTimeLogEntry;
		/// <summary>
		/// Holds "0" while the time log form adds a new entry, or the id of the entry being edited.
		/// ButtonAddTimeLogEntry_Click reads it to choose between add and edit, and every reset
		/// path writes "0" back.
		/// </summary>
		protected Label LabelTimeLogEntryEdited;
		/// <summary>
		/// Each extender is bound in Init to a display label and an editing control. Display then
		/// sets its OriginalValue to the item's current value for that field.
		/// </summary>
		protected InlineEditExtender.InlineEditExtenderForModifyExtender ieeDesc;
		protected InlineEditExtender.InlineEditExtenderForModifyExtender ieePublic;
		protected InlineEditExtender.InlineEditExtenderForModifyExtender ieeStatus;
		protected InlineEditExtender.InlineEditExtenderForModifyExtender ieePriority;
		protected InlineEditExtender.InlineEditExtenderForModifyExtender ieeProject;
		protected InlineEditExtender.InlineEditExtenderForModifyExtender ieeDetails;
		protected InlineEditExtender.InlineEditExtenderForModifyExtender ieeC1;
		protected InlineEditExtender.InlineEditExtenderForModifyExtender ieeC2;
		protected InlineEditExtender.InlineEditExtenderForModifyExtender ieeVersion;
		protected InlineEditExtender.InlineEditExtenderForModifyExtender ieeTimeEstimate;
		protected InlineEditExtender.InlineEditExtenderForModifyExtender ieeTimeUnit;
		protected InlineEditExtender.InlineEditExtenderForModifyExtender ieeDueDate;
		protected InlineEditExtender.InlineEditExtenderForModifyExtender ieeCategory;
		protected InlineEditExtender.InlineEditExtenderForModifyExtender ieeMilestone;
		protected InlineEditExtender.InlineEditExtenderForModifyExtender ieeType;
		protected InlineEditExtender.InlineEditExtenderForModifyExtender ieePlatform;
		protected InlineEditExtender.InlineEditExtenderForModifyExtender ieeAssignee;
		protected InlineEditExtender.InlineEditExtenderForModifyExtender ieeResolver;
		protected InlineEditExtender.InlineEditExtenderForModifyExtender ieeTags;
		protected HtmlGenericControl editButton;
		protected HtmlGenericControl deleteButton;
		protected HtmlTableRow trPublic;
		protected Label LabelDetails;
		protected DataGrid DataGridAttachments;
		protected DataGrid DataGridTimeLogEntries;
		protected AddEditCommentControl AddEditCommentControl1;
		protected Label LabelError;
		protected Label LabelTags;
		protected HtmlTableRow trAccessType;
		protected Label LabelPublic;
		protected Label LabelResolverTitle;
		protected Label LabelResolver;
		protected TextBox TextBoxDetails;
		protected AjaxControlToolkit.TabContainer TabContainer2;
		protected AjaxControlToolkit.TabPanel tabCommentList;
		protected AjaxControlToolkit.TabPanel tabAddComment;
		protected AjaxControlToolkit.TabPanel tabAttachments;
		protected AjaxControlToolkit.TabPanel tabTimeTracking;
		protected Panel PanelCommentList;
		protected Button ButtonAddAttachment;
		protected Button ButtonAddEditTimeLogEntry;
		protected Button ButtonCancelTimeLogEntry;
		protected FileUpload FileUpload1;
		protected TextBox TextBoxAttDetails;
		protected Panel Panel1;
		protected Panel panelDetails;
		protected PlaceHolder PlaceHolderDetails;
		protected Label LabelMoreInfo;
		/// <summary>
		/// Renders the item's Details text. ButtonSave_Click reads its TextBoxText as the edited
		/// details.
		/// </summary>
		protected LinkNotationViewer LinkNotationViewerDetails;
		protected LinkNotationViewer LinkNotationViewerPopup;
		protected UpdatePanel UpdatePanel1;
		protected HyperLink LinkAudit;
		protected HyperLink LinkButtonModify;
		protected LinkButton LinkButtonDelete;
		protected TextBox TextBoxDescription;
		protected TextBox TextBoxVersion;
		protected TextBox TextBoxC1;
		protected TextBox TextBoxC2;
		protected TextBox TextBoxTags;
		/// <summary>
		/// These lists hold ids, and Display selects the item's current id in each. Several ids are
		/// later read back with int.Parse in ButtonSave_Click, where -1 means no valid choice.
		/// </summary>
		protected StatusListBox StatusListBox1;
		protected CategoriesListBox Categories;
		protected MilestonesListBox Milestones;
		protected PriorityListBox Priorities;
		protected TextBox TextBoxTimeEstimate;
		protected TextBox TextBoxDueDate;
		protected TextBox TimeLogEntryDate;
		protected TextBox TimeLogEntryDuration;
		protected TextBox TimeLogEntryComment;
		protected TimeUnitListBox TimeUnits;
		protected TimeUnitListBox TimeLogEntryUnitListBox;
		protected ImageButton ImageButtonDueDateCal;
		protected TypeListBox Types;
		protected ProjectDropDownList Projects;
		protected PlatformListBox Platforms;
		protected UserDropDownList Assignees;
		protected UserDropDownList Resolvers;
		protected UserDropDownList TimeLogEntryUserDropDownList;
		protected TimeLogEntryTypeListBox TimeLogEntryTypeDropDownList;
		protected DropDownList DropDownListAType;
		protected Label Labeltagholder;
		protected TextBox TextBoxChangeComment;
		protected Calendar TimeLogEntryCal;
		protected HtmlTableRow trCalRow;
		protected TagCloudFloaty CloudTags;
		protected CheckBox chkHTMLComment;
		protected CheckBox chkHTMLDetails;
		protected Button ButtonSave;
		protected HtmlInputButton ButtonCancel;
		protected ConfirmDelete cdItem;
		protected CustomCaption CustomCaption1;
		/// <summary>
		/// These are constructed in field initializers, so they are non-null when Init reads their
		/// ClientID values and when LoadStuff sets the visibility of liDelete.
		/// </summary>
		protected HtmlGenericControl divDetails = new HtmlGenericControl("div");
		protected HtmlGenericControl divTags = new HtmlGenericControl("div");
		protected HtmlGenericControl divTagsButton = new HtmlGenericControl("div");
		/// <summary>
		/// Its ClientID is given to every extender and to LinkNotationViewerDetails as CommentDiv.
		/// </summary>
		protected HtmlTable changecomment = new HtmlTable();
		protected HtmlGenericControl diveditbutton = new HtmlGenericControl("div");
		protected HtmlGenericControl liDelete = new HtmlGenericControl("li");
		#endregion

		/// <summary>
		/// Maps a change-set item id to the RepID of its change set. BindComments fills it and
		/// GetRepID reads it, so GetRepID only finds ids for comments that have been bound in the
		/// current request.
		/// </summary>
		private Hashtable vcsHash = new Hashtable();

		/// <summary>
		/// Init subscribes ItemDetailsControl_RefreshComments to this event, which rebinds the
		/// comment list. ButtonSubmitComment_Click raises it after a comment is stored.
		/// </summary>
		public event EventHandler	RefreshComments;

		/// <summary>
		/// Copy of the item's Details that Display gives to the details viewer.
		/// </summary>
		private string details = string.Empty;

		/// <summary>
		/// Raised by ButtonSave_Click after a save, but only when the project did not change and
		/// the query value "edit" is non-empty.
		/// </summary>
		public event EventHandler SaveButtonClicked;

		#region Properties
		/// <summary>
		/// Write-only. Init overrides it when the query value "printable" is non-empty.
		/// </summary>
		public bool Printable
		{
			set 
			{
				_bPrintable = value ; 
			}
		}

		/// <summary>
		/// Reads _mItem directly, so it is valid only after the item has been loaded.
		/// </summary>
		public string ItemDescription
		{
			get
			{
				return _mItem.Description;
			}
		}

		/// <summary>
		/// Reading this calls GetProjectID, which loads the item if needed, updates the session's
		/// current project and rewrites _strPID. It yields "0" when the item cannot be found. The
		/// setter only stores _strPID, and the next GetProjectID call replaces that value.
		/// </summary>
		public string ProjID
		{
			get
			{
				return this.GetProjectID(out _mp).ToString() ;
			}
			set
			{
				_strPID = value ; 
			}
		}
        
		/// <summary>
		/// Returns a fixed relative path that does not depend on the item or the request.
		/// </summary>
		public string GetVaultURL()
		{
			return "../VaultService/VaultWeb/";
		}

		/// <summary>
		/// A value set before Init takes precedence over the query string, because Init parses
		/// "itemid" only while _nID is 0. Init also copies this id to AddEditCommentControl1.
		/// </summary>
		public int ItemID
		{
			get
			{
				return _nID;
			}
			set
			{
				_nID = value ; 
			}
		}

		/// <summary>
		/// Returns, as text, the RepID that BindComments stored for a change-set item id. The
		/// argument is unboxed as long and the stored value as int, so id must be a boxed long that
		/// BindComments has recorded. The default of 1 comes back only when vcsHash is null.
		/// </summary>
		public string GetRepID(object id)
		{
			int repID = 1;

			if(this.vcsHash != null)
			{
				repID = (int)this.vcsHash[(long)id];

				if(repID != 0)
				{
					return repID.ToString() ; 
				}
			}

			return repID.ToString() ; 
		}

		/// <summary>
		/// Builds the caption from four values. For item 42, {0} becomes 42, {1} the reporter, {2}
		/// the created date as two-digit day, short month name and four-digit year, and {3} either
		/// "| Modified: " plus LastModifiedString or an empty string.
		/// </summary>
		public string ItemTitle
		{
			get
			{
				// The item is loaded lazily here, so the title works even when called before
				// LoadStuff.
				if (_mItem == null)
					Helpers.ListItemDetails(this.Page, _nID, out _mItem); 
 
				string title = "Item {0} | Reporter: {1} | Created: {2} {3}";
				object[] values=new object[4];

				values[0] = _mItem.ID;
				values[1] = _mItem.Reporter;
				values[2] = _mItem.Created.ToString("dd-MMM-yyyy");
				// An item that was never modified has LastModified equal to
				// MantisDate.EmptyDate(). In that case {3} is empty and the caption ends with the
				// created date and a trailing space.
				values[3] = (_mItem.LastModified != MantisDate.EmptyDate()) ? "| Modified: " + _mItem.LastModifiedString : "";
				return string.Format(title, values);
			}
		}

		/// <summary>
		/// Re-fetches the item and applies the user's permissions to the editing controls. It takes
		/// the public-items setting from the session project, redraws through Display and, when
		/// tabindex is 0 or more, makes that tab active and binds its grid. Callers pass -1 to
		/// leave the tab alone and bind nothing. An unknown item stores an error in the session and
		/// redirects to Error.aspx.
		/// </summary>
		private void LoadStuff(int tabindex)
		{
			Helpers.ListItemDetails(this.Page, _nID, out _mItem);
			if (_mItem != null)
			{
				// The delete list entry is visible only to users with admin access on the item's
				// own project.
				liDelete.Visible = _up.HasAdminAccess(_mItem.ProjectID); 
				// GetProjectID runs Helpers.UpdateSessionWithCurrentProject for the item's project
				// here, before Session["CurrentProject"] is read further down, so the public-items
				// setting belongs to the item's project.
				if (!_up.HasModifyAccess(this.GetProjectID(out _mp)))
				{
					// Without modify access, the comment form is hidden, every inline extender is
					// disabled, and details modify mode and the edit controls are turned off.
					AddEditCommentControl1.Visible = false;
					ieeDesc.Enabled = false; 
					ieePublic.Enabled = false; 
					ieeStatus.Enabled = false; 
					ieeResolver.Enabled = false; 
					ieeAssignee.Enabled = false; 
					ieeType.Enabled = false; 
					ieePriority.Enabled = false; 
					ieePlatform.Enabled = false;
					ieeCategory.Enabled = false;
					ieeMilestone.Enabled = false; 
					ieeProject.Enabled = false;
					ieeTimeEstimate.Enabled = false; 
					ieeTimeUnit.Enabled = false;
					ieeDueDate.Enabled = false; 
					ieeVersion.Enabled = false;
					ieeC1.Enabled = false;
					ieeC2.Enabled = false;
					ieeTags.Enabled = false;

					// disable edit/delete
					LinkNotationViewerDetails.ModifyMode = false;
					diveditbutton.Visible = false;
					LinkButtonModify.Enabled = false;
					
				}
				// The trash-can link follows the same admin check as liDelete.
				if (_up.HasAdminAccess(this.GetProjectID(out _mp)))
				{
					// trash can
					LinkButtonDelete.Visible = true;
				}
				else
				{
					LinkButtonDelete.Visible = false;
				}

				_mProject = (MantisLib.MantisProject) Session["CurrentProject"];
				if (_mProject != null)
				{
					// With no current project in the session, _bDisplayPublic keeps its earlier
					// value, which is false for a new control.
					_bDisplayPublic = _mProject.AllowPublicItems;
				}

				// Display draws from the _mItem just fetched.
				this.Display();
			}
			else
			{
				// Just display an error or something
				Session["error"] = new Exception(string.Format("Item: {0} either does not exist or you do not have permission to view the item", Server.HtmlEncode(_nID.ToString()))) ; 
				// Response.Redirect with one argument ends the response, so the tab handling below
				// does not run for a missing item.
				Response.Redirect("Error.aspx") ; 
			}

			// Tabs are identified by comparing ActiveTabIndex with each panel's TabIndex property,
			// so those values must equal the panels' positions in TabContainer2 for a grid to be
			// bound.
			if (tabindex >= 0)
			{
				TabContainer2.ActiveTabIndex = tabindex;  
				if (TabContainer2.ActiveTabIndex == tabAttachments.TabIndex)
				{
					// Only the grid of the active tab is bound. The other grids are bound later by
					// TabContainer2_ActiveTabChanged.
					DataGridAttachments.DataSource = _mItem.AllAttachments; 
					DataGridAttachments.DataBind();
				}
				if (TabContainer2.ActiveTabIndex == tabCommentList.TabIndex)
				{
					this.BindComments(true); 
				}
				if (TabContainer2.ActiveTabIndex == tabTimeTracking.TabIndex)
				{
					DataGridTimeLogEntries.DataSource = _mItem.TimeLogEntries; 
					DataGridTimeLogEntries.DataBind();
				}
			}

			// Built after the item branch, so _strPID already holds the item's project id set by
			// GetProjectID.
			LinkAudit.NavigateUrl = Helpers.GenerateProjURL("Audit.aspx", _strPID, new string[] { "itemid=" + _nID.ToString() }); 
		}
		#endregion

		#region Data Member Views

		/// <summary>
		/// Runs inside base.OnInit, because InitializeComponent attaches it first. It wires the
		/// extenders, reads the query string and permissions, and on the first request loads the
		/// item and builds the tag cloud.
		/// </summary>
		private void ItemDetailsControl_Init(object sender, System.EventArgs e)
		{
			// ItemCreated is attached in code, so DataList1_ItemCreated runs for every row that
			// DataBind creates.
			this.DataList1.ItemCreated += new DataListItemEventHandler(DataList1_ItemCreated);
			string strid = Request.QueryString["itemid"] ; 

			// Each extender block sets the same five values. Label and cancel ids are client ids,
			// while the target editor is given by UniqueID, and all of them share the
			// change-comment block and the modify and cancel controls.
			this.ieeDesc.LabelControlID = this.LabelDescription.ClientID;
			this.ieeDesc.TargetControlID = this.TextBoxDescription.UniqueID;
			this.ieeDesc.CommentDiv = this.changecomment.ClientID;
			this.ieeDesc.ModifyControlIdValue = this.LinkButtonModify.ClientID;
			this.ieeDesc.CancelControlIdValue = this.ButtonCancel.ClientID;

			this.ieePublic.LabelControlID = this.LabelPublic.ClientID;
			this.ieePublic.TargetControlID = this.DropDownListAType.UniqueID;
			this.ieePublic.CommentDiv = this.changecomment.ClientID;
			this.ieePublic.ModifyControlIdValue = this.LinkButtonModify.ClientID;
			this.ieePublic.CancelControlIdValue = this.ButtonCancel.ClientID;

			this.ieeStatus.TargetControlID = this.StatusListBox1.UniqueID;
			this.ieeStatus.LabelControlID = this.LabelStatus.ClientID;
			this.ieeStatus.CommentDiv = this.changecomment.ClientID;
			this.ieeStatus.ModifyControlIdValue = this.LinkButtonModify.ClientID;
			this.ieeStatus.CancelControlIdValue = this.ButtonCancel.ClientID;

			this.ieeResolver.TargetControlID = this.Resolvers.UniqueID;
			this.ieeResolver.LabelControlID = this.LabelResolver.ClientID; 
			this.ieeResolver.CommentDiv = this.changecomment.ClientID;
			this.ieeResolver.ModifyControlIdValue = this.LinkButtonModify.ClientID;
			this.ieeResolver.CancelControlIdValue = this.ButtonCancel.ClientID;

			this.ieeAssignee.TargetControlID = this.Assignees.UniqueID;
			this.ieeAssignee.LabelControlID = this.LabelAssignee.ClientID; 
			this.ieeAssignee.CommentDiv = this.changecomment.ClientID;
			this.ieeAssignee.ModifyControlIdValue = this.LinkButtonModify.ClientID;
			this.ieeAssignee.CancelControlIdValue = this.ButtonCancel.ClientID;

			this.ieeType.TargetControlID = this.Types.UniqueID;
			this.ieeType.LabelControlID = this.LabelType.ClientID; 
			this.ieeType.CommentDiv = this.changecomment.ClientID;
			this.ieeType.ModifyControlIdValue = this.LinkButtonModify.ClientID;
			this.ieeType.CancelControlIdValue = this.ButtonCancel.ClientID;

			this.ieePriority.TargetControlID = this.Priorities.UniqueID;
			this.ieePriority.LabelControlID = this.LabelPriority.ClientID; 
			this.ieePriority.CommentDiv = this.changecomment.ClientID;
			this.ieePriority.ModifyControlIdValue = this.LinkButtonModify.ClientID;
			this.ieePriority.CancelControlIdValue = this.ButtonCancel.ClientID;

			this.ieePlatform.TargetControlID = this.Platforms.UniqueID;
			this.ieePlatform.LabelControlID = this.LabelPlatform.ClientID; 
			this.ieePlatform.CommentDiv = this.changecomment.ClientID;
			this.ieePlatform.ModifyControlIdValue = this.LinkButtonModify.ClientID;
			this.ieePlatform.CancelControlIdValue = this.ButtonCancel.ClientID;

			this.ieeCategory.TargetControlID = this.Categories.UniqueID;
			this.ieeCategory.LabelControlID = this.LabelCategory.ClientID; 
			this.ieeCategory.CommentDiv = this.changecomment.ClientID;
			this.ieeCategory.ModifyControlIdValue = this.LinkButtonModify.ClientID;
			this.ieeCategory.CancelControlIdValue = this.ButtonCancel.ClientID;

			this.ieeMilestone.TargetControlID = this.Milestones.UniqueID;
			this.ieeMilestone.LabelControlID = this.LabelMilestone.ClientID; 
			this.ieeMilestone.CommentDiv = this.changecomment.ClientID;
			this.ieeMilestone.ModifyControlIdValue = this.LinkButtonModify.ClientID;
			this.ieeMilestone.CancelControlIdValue = this.ButtonCancel.ClientID;


			this.ieeProject.TargetControlID = this.Projects.UniqueID;
			this.ieeProject.LabelControlID = this.LabelProject.ClientID;
			this.ieeProject.CommentDiv = this.changecomment.ClientID;
			this.ieeProject.ModifyControlIdValue = this.LinkButtonModify.ClientID;
			this.ieeProject.CancelControlIdValue = this.ButtonCancel.ClientID;

			this.ieeTimeEstimate.LabelControlID = this.LabelTimeEstimate.ClientID; 
			this.ieeTimeEstimate.TargetControlID = this.TextBoxTimeEstimate.UniqueID;
			this.ieeTimeEstimate.CommentDiv = this.changecomment.ClientID;
			this.ieeTimeEstimate.ModifyControlIdValue = this.LinkButtonModify.ClientID;
			this.ieeTimeEstimate.CancelControlIdValue = this.ButtonCancel.ClientID;

			this.ieeTimeUnit.LabelControlID = this.LabelTimeUnit.ClientID; 
			this.ieeTimeUnit.TargetControlID =  this.TimeUnits.UniqueID;
			this.ieeTimeUnit.CommentDiv = this.changecomment.ClientID;
			this.ieeTimeUnit.ModifyControlIdValue = this.LinkButtonModify.ClientID;
			this.ieeTimeUnit.CancelControlIdValue = this.ButtonCancel.ClientID;

			this.ieeDueDate.LabelControlID = this.LabelDueDate.ClientID; 
			this.ieeDueDate.TargetControlID = this.TextBoxDueDate.UniqueID;
			this.ieeDueDate.CommentDiv = this.changecomment.ClientID;
			this.ieeDueDate.ModifyControlIdValue = this.LinkButtonModify.ClientID;
			this.ieeDueDate.CancelControlIdValue = this.ButtonCancel.ClientID;

			this.ieeVersion.LabelControlID = this.LabelVersion.ClientID; 
			this.ieeVersion.TargetControlID = this.TextBoxVersion.UniqueID;
			this.ieeVersion.CommentDiv = this.changecomment.ClientID;
			this.ieeVersion.ModifyControlIdValue = this.LinkButtonModify.ClientID;
			this.ieeVersion.CancelControlIdValue = this.ButtonCancel.ClientID;

			this.ieeC1.TargetControlID =  this.TextBoxC1.UniqueID;
			this.ieeC1.LabelControlID = this.LabelCustom1.ClientID;
			this.ieeC1.CommentDiv = this.changecomment.ClientID;
			this.ieeC1.ModifyControlIdValue = this.LinkButtonModify.ClientID;
			this.ieeC1.CancelControlIdValue = this.ButtonCancel.ClientID;

			this.ieeC2.TargetControlID = this.TextBoxC2.UniqueID;
			this.ieeC2.LabelControlID = this.LabelCustom2.ClientID;
			this.ieeC2.CommentDiv = this.changecomment.ClientID;
			this.ieeC2.ModifyControlIdValue = this.LinkButtonModify.ClientID;
			this.ieeC2.CancelControlIdValue = this.ButtonCancel.ClientID;

			this.ieeTags.TargetControlID = this.TextBoxTags.UniqueID;
			this.ieeTags.LabelControlID = this.Labeltagholder.ClientID;
			// The tags extender also controls the tag-cloud button through ExtraTargets.
			this.ieeTags.ExtraTargets = this.divTagsButton.ClientID;
			this.ieeTags.CommentDiv = this.changecomment.ClientID;
			this.ieeTags.ModifyControlIdValue = this.LinkButtonModify.ClientID;
			this.ieeTags.CancelControlIdValue = this.ButtonCancel.ClientID;

			this.LinkNotationViewerDetails.CommentDiv = this.changecomment.ClientID;
			// ExtraTargets is a comma-separated list of client ids, here the details div and the
			// HTML checkbox for the details.
			this.LinkNotationViewerDetails.ExtraTargets = this.divDetails.ClientID + "," + this.chkHTMLDetails.ClientID;
			this.LinkNotationViewerDetails.ModifyControlIdValue = this.LinkButtonModify.ClientID;
			this.LinkNotationViewerDetails.CancelControlIdValue = this.ButtonCancel.ClientID;

			// Keep track of the Url so that we can redirect to it later on
			_strPID = Request.QueryString["pid"] ;

			// The query id is used only when no host has set ItemID. A value that is not an
			// integer stores an error in the session and rethrows the parse exception, so the
			// request fails with that exception.
			if (_nID == 0 && strid != null)
			{
				try
				{
					_nID = int.Parse(strid);
				}
				catch (Exception)
				{
					Session["error"] = new Exception(string.Format("{0} is not a valid item id", Server.HtmlEncode(strid))) ;		
					throw;
				}

			}

			string printable = Request.QueryString["printable"] ; 
			// The checks exclude null and empty. bool.Parse accepts only "true" or "false",
			// ignoring case and surrounding white space, and throws FormatException for anything
			// else.
			if (printable != null && printable != string.Empty && printable != "")
			{
				_bPrintable = bool.Parse(printable);
			}

			// Assign the itemid to the add/editcomment control
			this.AddEditCommentControl1.ItemID = _nID;
			// Assign the event handler
			RefreshComments += new EventHandler(ItemDetailsControl_RefreshComments);
					
			// Load the user permissions
			Helpers.ListUserPermissions(this.Page, out _up);

			// On postbacks nothing is loaded here. Load restores _mItem from view state instead.
			if (!this.Page.IsPostBack)
			{

				// Do first time load 
				LoadStuff(-1);

				// Test printable mode
				if (_bPrintable)
				{
					// Disable controls that we don't want
					this.AddEditCommentControl1.Visible = false;
				}

				// Loads the open-item tag cloud for the project named by the query value "pid",
				// not the item's project. int.Parse requires that value to be a number at this
				// point.
				MantisLib.Cloud cloud;
				int ret = MantisServiceAPI.MantisServiceAPI.GetOpenItemTags(Helpers.GetCurrUIDAndUpdateSession(Session), int.Parse(Request.QueryString["pid"]), true, out cloud);
				// A return value of 0 with a non-empty cloud counts as success. The cloud is then
				// cached in the session under the item's project id followed by "-alltags".
				if(ret == 0 && cloud != null && cloud.NumCloudItems > 0)
				{
					this.Session[_mItem.ProjectID + "-alltags"] = cloud;

					// Builds the button's onclick script: it toggles the cloud, sets its left
					// margin to 0 and its top margin to 24px, and sets gClickedWindow.
					StringBuilder sb = new StringBuilder();
					sb.Append("fToggle('");
					sb.Append(this.CloudTags.ClientID);
					sb.Append("'); document.getElementById('");
					sb.Append(this.CloudTags.ClientID);
					sb.Append("').style.marginLeft='0'; document.getElementById('");
					sb.Append(this.CloudTags.ClientID);
					sb.Append("').style.marginTop='24px'; gClickedWindow = true;");
					this.divTagsButton.Attributes["onclick"] = sb.ToString();
					// The cloud shows 50 tags per page, and OnTagClick supplies the click script
					// for each tag.
					this.CloudTags.TagsPerPage = 50;
					this.CloudTags.Populate_Flat(cloud,null, new TagCloudFloaty.TagToStringFunction(this.OnTagClick));

					// Clicking the tag box also sets gClickedWindow, in the same way as the button
					// script.
					this.TextBoxTags.Attributes["onclick"] = "gClickedWindow = true;";
				}
				else
				{
					// With no tags, or when the call fails, the cloud button is hidden.
					this.divTagsButton.Visible = false;
				}

			}

		}

		/// <summary>
		/// Runs for each comment row. It returns on the first request, and also when DataItem is
		/// null, which leaves only rows created during a DataBind. Each such row's viewer is made
		/// read-only, escapes the content unless the comment is HTML, and receives the comment
		/// content.
		/// </summary>
		protected void DataList1_ItemCreated(object sender, DataListItemEventArgs e)
		{
			if (this.Page.IsPostBack == false)
				return;

			object obj = e.Item.DataItem;
			if (obj == null)
				return;

			MantisItemComment com = (MantisItemComment) obj;

			System.Web.UI.Control viewdetails = e.Item.FindControl("LinkNotationViewerCommentDetails");
			// Update the render text
			if (viewdetails != null)
			{
				LinkNotationViewer viewer = (LinkNotationViewer) viewdetails;
				viewer.ModifyMode = false;
				viewer.Escape = !com.Html;
				viewer.UpdateText(com.Content, !com.Html);
				// Blank values keep comment viewers apart from the item-level change-comment block
				// and the extra targets.
				viewer.CommentDiv = "";
				viewer.ExtraTargets = "";

			}

		}
		

		private void ItemDetailsControl_SaveButtonClicked(object sender, EventArgs e)
		{

		}

		#region Comment Tags

		/// <summary>
		/// Returns the click script for one tag. The name goes through JavaScriptStringEncode, so
		/// quotes or backslashes in a tag cannot end the script's string literal.
		/// </summary>
		private string OnTagClick(CloudItem tag)
		{
			return "fAddTag('" + HttpUtility.JavaScriptStringEncode(tag.Name) + "','" + this.TextBoxTags.ClientID + "');";
		}

		#endregion

		// Our methods
		#region RefreshComments event handler

		private void ItemDetailsControl_RefreshComments(object sender, EventArgs e)
		{
			// Rebinds from the current _mItem. After a comment is submitted, GetItemDetails has
			// already re-fetched that item.
			this.BindComments(true); 
		}

		#endregion
      
		#region GetItemDetails and DisplayItemDetails

		/// <summary>
		/// Returns the item's ProjectID, loading the item first if it is not loaded. On success it
		/// updates the session's current project, rewrites _strPID and hands back
		/// Session["CurrentProject"] through mp. If the item cannot be found it returns 0 and mp is
		/// null.
		/// </summary>
		private int GetProjectID(out MantisProject mp)
		{
			int ret = 0 ;
			mp = null ; 

			// The item is fetched only when none is loaded. A loaded _mItem is never refreshed
			// here.
			if (_mItem == null)
				Helpers.ListItemDetails(this.Page, _nID, out _mItem); 

			// The side effects run on every call, and that includes each call that IsEditVisible
			// and IsEditVisibleAttachment make per bound row.
			if (_mItem != null)
			{
				// reset the current project per item
				ret = _mItem.ProjectID ; 
				Helpers.UpdateSessionWithCurrentProject(this.Page, ret);
				_strPID = ret.ToString();
				
				mp = (MantisProject)Session["CurrentProject"];
			}
			return ret ; 
		}
			
		/// <summary>
		/// Gets the details of the currently selected item
		/// </summary>
		private void GetItemDetails()
		{
			// We need to first get the id of the selected item and find the correct item in the datatable
			Helpers.ListItemDetails(this.Page, _nID, out _mItem);

			// Only the literal "0" is replaced. A null _strPID, from a query without "pid", is
			// left unchanged, and the replaced value is also stored in session "pid".
			if (_strPID == "0" && _mItem != null)
			{
				_strPID = _mItem.ProjectID.ToString() ; 
				Session["pid"] = _mItem.ProjectID; 
			}

			if (_mItem != null)
			{
				// Unlike LoadStuff, this path changes no permissions and does not redirect when
				// the item is missing. It stores the fresh item in view state, so later postbacks
				// see it.
				Display(); 

				// Make sure the view state is updated
				this.ViewState["Item_Details"] = _mItem;
			}
		}

		#endregion

		#region Display

		/// <summary>
		/// Displays the item details
		/// </summary>
		private void Display()
		{
			// ItemTitle uses the _mItem that is already loaded here.
			this.CustomCaption1.Text = this.ItemTitle ; 

			// Check if project allows public items
			this.trAccessType.Visible = _bDisplayPublic;

			// The label shows the enum name, while the drop-down and the extender get the enum's
			// numeric value as text.
			this.LabelPublic.Text = _mItem.ItemAccessType.ToString();
			this.DropDownListAType.SelectedValue = ((int)_mItem.ItemAccessType).ToString();
			this.ieePublic.OriginalValue = ((int)_mItem.ItemAccessType).ToString();

			// Each field block below follows the same pattern: the label gets the display text,
			// the list or box gets the id or raw value, and the extender's OriginalValue gets the
			// same id or value.
			this.LabelAssignee.Text = _mItem.AssigneeHtml;
			this.Assignees.SelectedValue = _mItem.AssigneeID.ToString();
			this.ieeAssignee.OriginalValue = _mItem.AssigneeID.ToString();

			this.LabelCategory.Text = _mItem.CategoryHtml ; 
			this.Categories.SelectedValue = _mItem.CategoryID.ToString();
			// int.Parse(_strPID) needs a numeric project id. On the LoadStuff path GetProjectID
			// has already set one.
			this.Categories.ProjectID = int.Parse(_strPID);
			this.ieeCategory.OriginalValue = _mItem.CategoryID.ToString();

			this.LabelDescription.Text = _mItem.DescriptionDisplay ; 
			this.TextBoxDescription.Text = _mItem.Description; 
			this.ieeDesc.OriginalValue = _mItem.Description;

			this.details = _mItem.Details;
			// The details viewer uses panelDetails both as its pop-up and as its dynamic control.
			// Escape is on unless the item's details are HTML.
			LinkNotationViewerDetails.PopUpControlID = this.panelDetails.ID ; 
			LinkNotationViewerDetails.DyanamicControlID = this.panelDetails.ID ; 
			LinkNotationViewerDetails.Escape =  !_mItem.Html;
			LinkNotationViewerDetails.Text = details;

			// Update the render text
			if (this.Page.IsPostBack)
			{
				// On postbacks the rendered text is rebuilt explicitly with UpdateText. The first
				// request relies on the Text assignment above.
				LinkNotationViewerDetails.UpdateText(this.details, !_mItem.Html);
			}

			this.LabelMilestone.Text = _mItem.MilestoneHtml;
			this.Milestones.SelectedValue = _mItem.MilestoneID.ToString() ;
			this.Milestones.ProjectID = int.Parse(_strPID);
			this.ieeMilestone.OriginalValue = _mItem.MilestoneID.ToString();

			this.LabelPlatform.Text = _mItem.PlatformHtml;
			this.Platforms.SelectedValue = _mItem.PlatformID.ToString();
			this.ieePlatform.OriginalValue = _mItem.PlatformID.ToString();

			this.LabelPriority.Text = _mItem.PriorityHtml;
			this.Priorities.SelectedValue = _mItem.PriorityID.ToString();
			this.ieePriority.OriginalValue = _mItem.PriorityID.ToString();

			this.LabelProject.Text = _mItem.ProjectHtml;
			this.Projects.SelectedValue = _mItem.ProjectID.ToString();
			this.ieeProject.OriginalValue = _mItem.ProjectID.ToString();

			this.LabelResolver.Text = _mItem.Resolver;
			this.Resolvers.SelectedValue = _mItem.ResolverID.ToString(); 
			this.ieeResolver.OriginalValue = _mItem.ResolverID.ToString();

			this.LabelStatus.Text = _mItem.StatusHtml;
			this.StatusListBox1.SelectedValue = _mItem.StatusID.ToString();
			this.ieeStatus.OriginalValue = _mItem.StatusID.ToString();

			this.LabelType.Text = _mItem.TypeHtml;
			this.Types.SelectedValue = _mItem.TypeID.ToString();
			this.ieeType.OriginalValue = _mItem.TypeID.ToString();

			this.chkHTMLDetails.Checked = _mItem.Html;

			this.LabelCustom1.Text = _mItem.Custom1Html;
			this.TextBoxC1.Text = _mItem.Custom1;
			this.ieeC1.OriginalValue = _mItem.Custom1;

			this.LabelCustom2.Text = _mItem.Custom2Html;
			this.TextBoxC2.Text = _mItem.Custom2;
			this.ieeC2.OriginalValue = _mItem.Custom2;

			this.LabelVersion.Text = _mItem.VersionHtml;
			this.TextBoxVersion.Text = _mItem.Version;
			this.ieeVersion.OriginalValue = _mItem.Version;

			
			// Any due date in year 1999 or earlier, for example an unset date in year 1, counts as
			// no due date and blanks all three values.
			if (_mItem.DueDate.Year > 1999)
			{
				this.LabelDueDate.Text = HttpUtility.HtmlEncode(_mItem.DueDate.ToString("dd-MMM-yyyy"));
				this.TextBoxDueDate.Text = _mItem.DueDate.ToString("dd-MMM-yyyy");
				this.ieeDueDate.OriginalValue = _mItem.DueDate.ToString("dd-MMM-yyyy");
			}
			else
			{
				this.LabelDueDate.Text = string.Empty;
				this.TextBoxDueDate.Text = string.Empty;
				this.ieeDueDate.OriginalValue = string.Empty;
			}

			
			// An estimate of 0 or less is shown as empty.
			if (_mItem.TimeEstimateValue > 0)
			{				
				this.LabelTimeEstimate.Text = HttpUtility.HtmlEncode(_mItem.TimeEstimateValue.ToString());
				this.TextBoxTimeEstimate.Text = _mItem.TimeEstimateValue.ToString();
				this.ieeTimeEstimate.OriginalValue = _mItem.TimeEstimateValue.ToString();
			}
			else
			{
				this.LabelTimeEstimate.Text = string.Empty;
				this.TextBoxTimeEstimate.Text = string.Empty;
				this.ieeTimeEstimate.OriginalValue = string.Empty;
			}

			// With no unit id, the unit label, list and extender keep their earlier values.
			if (_mItem.TimeEstimateUnitID > 0)
			{
				this.LabelTimeUnit.Text = _mItem.TimeEstimateUnitLabelHtml;
				this.TimeUnits.SelectedValue = _mItem.TimeEstimateUnitID.ToString();
				this.ieeTimeUnit.OriginalValue = _mItem.TimeEstimateUnitID.ToString();
			}

			// Actual time is the sum of TimeLogDurationTotalMinutes over all entries, converted
			// into the estimate's unit when one is set. Without an estimate unit, the other
			// ConvertMinutesToTimeUnits overload picks the unit, and both return its label.
			if (_mItem.TimeLogEntries != null && _mItem.TimeLogEntries.Count > 0)
			{
				// Gat total hours
				long tolminutes = 0 ; 
				foreach(MantisItemTimeLogEntryFullDetail tl in _mItem.TimeLogEntries)
				{
					tolminutes += tl.TimeLogDurationTotalMinutes;
				}

				double actualhours ;
				string hourlabel ; 
				if (_mItem.TimeEstimateUnitID > 0)
				{
					actualhours = MantisServiceAPI.MantisServiceAPI.ConvertMinutesToTimeUnits(tolminutes, _mItem.TimeEstimateUnitID, true, out hourlabel); 
				}
				else
				{
					actualhours = MantisServiceAPI.MantisServiceAPI.ConvertMinutesToTimeUnits(tolminutes, true, out hourlabel); 
				}
				
				// Shown with two decimals. A conversion result of 2.5 is displayed as "2.50"
				// followed by the unit label.
				this.LabelActualTime.Text = HttpUtility.HtmlEncode(string.Format("{0:0.00} {1}" , actualhours, hourlabel ));
				
				if (_mItem.TimeEstimateUnitID > 0)
				{
					// The remaining value is the estimate minus the actual time, both in the
					// estimate's unit. For an estimate of 10 and an actual of 12.25 the result is
					// -2.25, which the else branch shows as "(2.25 unit)" in red.
					double remainhours = _mItem.TimeEstimateValue - actualhours ;
				
					if (remainhours >= 0)
					{
						this.LabelRemainingEstimate.Text = HttpUtility.HtmlEncode(string.Format("{0:0.00} {1}" , remainhours , hourlabel)); 
					}
					else
					{
						string strRemain = HttpUtility.HtmlEncode(string.Format("{0:0.00} {1}", Math.Abs(remainhours) , hourlabel)); 
						// The number and label are HTML-encoded first, and the surrounding font
						// tag is added afterwards as raw markup.
						this.LabelRemainingEstimate.Text = "<font color=\"red\">("+ strRemain + ")</font>"; 
						
					}
				}
				else
				{
					this.LabelRemainingEstimate.Text = string.Empty; 
				}
			}
			else
			{
				// With no time log entries, the actual time is blank and the remaining time equals
				// the whole estimate, provided a unit is set.
				this.LabelActualTime.Text = string.Empty;
				if (_mItem.TimeEstimateUnitID > 0)
				{
					this.LabelRemainingEstimate.Text = HttpUtility.HtmlEncode(string.Format("{0:0.00} {1}" ,_mItem.TimeEstimateValue , _mItem.TimeEstimateUnitLabel)); 
				}
				else
				{
					this.LabelRemainingEstimate.Text = string.Empty; 
				}
			}

			// Tags
			string tagLabel = this.GetTagsLabel(this._mItem.Tags);
			// When the item has no tags, the tag label, text box and extender keep their earlier
			// values.
			if (tagLabel != null && tagLabel.Length > 0)
			{
				this.LabelTags.Text = GetTagsLabel(this._mItem.Tags);
				this.TextBoxTags.Text = _mItem.Tags;			
				this.ieeTags.OriginalValue = _mItem.Tags;
			}

			// Both custom field entries must exist in application state, because their LabelHtml
			// is read without a null check.
			MantisCustomLabel custom1 = (MantisCustomLabel) Application["custom1"];
			MantisCustomLabel custom2 = (MantisCustomLabel) Application["custom2"];
			this.labelCustom1Title.Text = custom1.LabelHtml + ":";
			this.LabelCustom2Title.Text = custom2.LabelHtml + ":";

			// The tab headers carry counts. Three attachments give "Attachments (3)", and a null
			// or empty collection gives the bare title.
			tabAttachments.HeaderText = "Attachments" + (_mItem.AllAttachments != null && _mItem.AllAttachments.Count > 0 ? string.Format(" ({0})" , _mItem.AllAttachments.Count.ToString()) : "") ; 
			tabCommentList.HeaderText = "Comments" + (_mItem.Comments != null && _mItem.Comments.Count > 0 ? string.Format(" ({0})", _mItem.Comments.Count.ToString()) : "" ); 
			tabTimeTracking.HeaderText = "Time Tracking" + (_mItem.TimeLogEntries != null && _mItem.TimeLogEntries.Count > 0 ? string.Format(" ({0})", _mItem.TimeLogEntries.Count.ToString()) : "" ); 

			if (!(this.Page.IsPostBack))
			{
				this.TextBoxDescription.Text = _mItem.Description;
			}

			// To reset the number of comments
			if (this.TabContainer2.ActiveTab == this.tabCommentList && !this.Page.IsPostBack)
			{
				this.BindComments(true);
			}

			// Time tracking stuff
			this.TimeLogEntryDate.Text = DateTime.Today.ToString("dd-MMM-yyyy"); 
			this.TimeLogEntryUserDropDownList.SelectedValue = this.GetUserID().ToString();

		}
       
		/// <summary>
		/// Turns a tag string into HTML. Each parsed entry with a normalized form becomes a link to
		/// NarrowQuery.aspx, filtered to open items with that tag, whose text is the escaped
		/// original. Entries without one become escaped plain text, and every entry is followed by
		/// a space.
		/// </summary>
		private string GetTagsLabel(string s)
		{
			StringBuilder sb = new StringBuilder();

			UserTagEntry[] t = MantisTagParser.ParseKeepingOriginals(s);

			// When parsing yields nothing, the input is returned as given, so null stays null and
			// Display's length check skips it.
			if (t == null || t.Length == 0)
				return s;

			foreach(UserTagEntry e in t)
			{
				if (e.Normalized != null)
				{
					sb.Append("<a href=\"NarrowQuery.aspx?pid=");
					// The query value "pid" is URL-encoded, and the separators are written as
					// &amp; because the string goes into HTML.
					sb.Append(HttpUtility.UrlEncode(Request.QueryString["pid"]));
					sb.Append("&amp;qg=OpenItems&amp;tag=");
					sb.Append(HttpUtility.UrlEncode(e.Normalized));
					sb.Append("\">");
					sb.Append(Helpers.HtmlEscape(e.Original));
					sb.Append("</a>");
				}
				else
				{
					sb.Append(Helpers.HtmlEscape(e.Original));
				}

				sb.Append(' ');
			}
			return sb.ToString();
		}
		#endregion
		
		#region Web Form Designer generated code
		/// <summary>
		/// InitializeComponent must attach the Init and Load handlers before base.OnInit runs,
		/// because base.OnInit raises Init.
		/// </summary>
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			// Submitting the child comment form runs ButtonSubmitComment_Click.
			AddEditCommentControl1.SubmitButtonClicked += new EventHandler(ButtonSubmitComment_Click);

			base.OnInit(e);

		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.Load += new System.EventHandler(this.ItemDetailsControl_Load);
			this.Init += new System.EventHandler(this.ItemDetailsControl_Init);
			this.ButtonAddAttachment.Click += new EventHandler(this.ButtonAddAttachment_Click);
			this.ButtonAddEditTimeLogEntry.Click += new EventHandler(ButtonAddTimeLogEntry_Click);
			this.ButtonCancelTimeLogEntry.Click += new EventHandler(ButtonCancelTimeLogEntry_Click);
		}
		#endregion

		#region AddAttachments and execute the SaveButtonClicked event
		/// <summary>
		/// Does nothing when no file was posted. Otherwise it builds a single attachment from the
		/// upload's stream, content type, length and description, with FileCRC set to 0.
		/// </summary>
		private void ButtonAddAttachment_Click(object sender, EventArgs e)
		{
			if(this.FileUpload1.HasFile == true)
			{
				MantisItemAttachmentFullDetail att = new MantisItemAttachmentFullDetail() ; 

				att.AttStream = this.FileUpload1.FileContent;
				att.ContentType = this.FileUpload1.PostedFile.ContentType;
				att.FileCRC = 0;
				att.FileLength = this.FileUpload1.PostedFile.ContentLength;
				att.Description = this.TextBoxAttDetails.Text ; 
				string s = this.FileUpload1.FileName;
				// Keeps only the last path segment. A posted name "C:\docs\a.txt" splits into
				// "C:", "docs" and "a.txt", and "a.txt" is stored.
				s = s.Trim('\\','/');
				string[] split = s.Split('\\','/');
				att.FileName = split[split.Length - 1] ; 
					
				MantisItemAttachmentFullDetailColl coll = new MantisItemAttachmentFullDetailColl();
				coll.Add(att) ;
					
				// The attachment is added under the item's MsgID. The reload then re-fetches the
				// item, activates the attachments tab and rebinds its grid, so the new file and
				// count appear.
				Helpers.AddAttachment(this.Page.Session, _mItem.MsgID, coll);
				this.TextBoxAttDetails.Text = string.Empty; 
					
				this.LoadStuff(this.tabAttachments.TabIndex);
			}
		}

		#region Time Tracking
		/// <summary>
		/// Puts the time log form back into add mode: today's date, empty duration and comment, the
		/// first unit and type, the current user, and the "0" marker.
		/// </summary>
		private void ButtonCancelTimeLogEntry_Click(object sender, EventArgs e)
		{
			this.TimeLogEntryDate.Text = DateTime.Today.ToString("dd-MMM-yyyy"); 
			this.TimeLogEntryDuration.Text = string.Empty;
			this.TimeLogEntryComment.Text = string.Empty;
			this.TimeLogEntryUnitListBox.SelectedIndex =0;
			this.TimeLogEntryTypeDropDownList.SelectedIndex = 0;
			this.TimeLogEntryUserDropDownList.SelectedValue = this.GetUserID().ToString();
			this.LabelAddEditTimeLogEntry.Text = "Add Time Log Entry";
			this.LabelTimeLogEntryEdited.Text = "0";
		}

		/// <summary>
		/// The marker "0" creates a new entry. Any other marker value selects the entry with that
		/// id from _mItem.TimeLogEntries, which comes from view state, and changes it in place.
		/// </summary>
		private void ButtonAddTimeLogEntry_Click(object sender, EventArgs e)
		{
			MantisItemTimeLogEntryFullDetail timelogentry = null;
			if (LabelTimeLogEntryEdited.Text.Equals("0"))
			{
				timelogentry = new MantisItemTimeLogEntryFullDetail();
			}
			else
			{
				int editId = int.Parse(LabelTimeLogEntryEdited.Text);
				foreach(MantisItemTimeLogEntryFullDetail m in _mItem.TimeLogEntries)
				{
					if (m.TimeLogEntryID == editId)
					{
						timelogentry = m;
						break;
					}
				}
			}
			// User, type and comment are copied before the date and duration are validated.
			timelogentry.TimeLogUID = int.Parse(this.TimeLogEntryUserDropDownList.SelectedValue) ; 
			timelogentry.TimeLogTypeID = int.Parse(this.TimeLogEntryTypeDropDownList.SelectedValue); 
			timelogentry.TimeLogComment = this.TimeLogEntryComment.Text; 

			// A date is required and must be accepted by MantisLibUtils.ParseDate. Otherwise the
			// date error label is shown and nothing is sent. That label is hidden again only by
			// TimeLogEntryCal_SelectionChanged.
			if (this.TimeLogEntryDate.Text.Length > 0)
			{
				DateTime tdate; 
				if (!MantisLibUtils.ParseDate(this.TimeLogEntryDate.Text, out tdate))
				{
					this.LabelTimeLogEntryError.Visible = true; 
					return ; 
				}
						
				timelogentry.TimeLogDate = tdate; 
			}
			else
			{
				this.LabelTimeLogEntryError.Visible = true; 
				return ; 
			}
					
			// The duration must be a whole number from 1 to 95000 in the chosen unit. Values such
			// as "0", "95001" or "1.5" leave the flag false, and parse exceptions are caught so
			// they reach the same error path.
			bool BTimeLogDurationIsValid = false;

			if (this.TimeLogEntryDuration.Text.Length > 0)
			{
				try
				{
					int duration = int.Parse(this.TimeLogEntryDuration.Text);
					if (duration >= 1 && duration <= 95000)
					{
						timelogentry.TimeLogDurationValue = duration;
						BTimeLogDurationIsValid = true;
					}
				}
				catch(Exception)
				{
				}
			}
		
			if (!BTimeLogDurationIsValid)
			{
				this.LabelTimeLogDurationError.Visible = true; 
				return ; 
			}
			else
			{
				// The unit is read only after the duration has passed validation.
				timelogentry.TimeLogDurationUnitID = int.Parse(this.TimeLogEntryUnitListBox.SelectedValue); 
			}
		
			// The entry is sent alone in a collection, to the add helper or the edit helper
			// depending on the marker.
			MantisItemTimeLogEntryFullDetailColl timelogcoll = new MantisItemTimeLogEntryFullDetailColl();
			timelogcoll.Add(timelogentry); 
			if (LabelTimeLogEntryEdited.Text.Equals("0"))
			{
				Helpers.AddTimeLogEntries(this.Page.Session, _mItem.ID, ref timelogcoll); 
			}
			else
			{
				Helpers.EditTimeLogEntries(this.Page.Session, _mItem.ID, ref timelogcoll); 
			}

			// The form is reset as in ButtonCancelTimeLogEntry_Click, and the reload rebinds the
			// time grid and recomputes the totals.
			this.TimeLogEntryDate.Text = DateTime.Today.ToString("dd-MMM-yyyy"); 
			this.TimeLogEntryDuration.Text = string.Empty;
			this.TimeLogEntryComment.Text = string.Empty;
			this.TimeLogEntryUnitListBox.SelectedIndex =0;
			this.TimeLogEntryTypeDropDownList.SelectedIndex = 0;
			this.TimeLogEntryUserDropDownList.SelectedValue = this.GetUserID().ToString();
			this.LabelAddEditTimeLogEntry.Text = "Add Time Log Entry";
			this.LabelTimeLogEntryEdited.Text = "0";

			this.LoadStuff(this.tabTimeTracking.TabIndex);
		}

		/// <summary>
		/// Returns the current user's id from Helpers.GetCurrUIDAndUpdateSession.
		/// </summary>
		public int GetUserID()
		{
			return Helpers.GetCurrUIDAndUpdateSession(Session);
		}
		#endregion

		/// <summary>
		/// Returns "commentlabel" only when o is a boxed true and the browser name is "ie" in any
		/// case. Otherwise it returns an empty string, and o must always be a boxed bool.
		/// </summary>
		public string GetCommentClass(object o)
		{            
			string strBrowser = Request.Browser.Browser;

			if ((bool)o && strBrowser.ToLower() == "ie")
			{
				return "commentlabel";
			}
			return "";
		}

		
		/// <summary>
		/// Set to true by HasComment on the first non-empty value. Nothing in this class resets it.
		/// </summary>
		protected bool _bHasComments = false;


		/// <summary>
		/// o must be a string or null. Null and empty give false.
		/// </summary>
		public bool HasComment(object o)
		{
			string s = (string) o;
			if (s == null || s == string.Empty)
			{
				return false;
			}

			_bHasComments = true;
			return true;
		}

		#endregion

		#region Bind comments to list

		/// <summary>
		/// Wraps each of the item's comments in a new MantisItemComment with the same ids, author,
		/// date, subject, HTML flag and content. It copies the change set, records every change-set
		/// item's RepID in vcsHash for GetRepID, and binds the array to DataList1 in the item's
		/// comment order. Null comments bind null, which empties the list.
		/// </summary>
		protected void BindComments(bool bIsDisplay)
		{
			if (_mItem == null)
				return ; 

			if (_mItem.Comments != null)
			{
				// Make the MantisItemComments from the ItemCommentDetailsColl
				MantisItemComment[] cs =new MantisItemComment[_mItem.Comments.Count];
				for (int i=0; i <_mItem.Comments.Count;i++)
				{
					MantisItemComment c = new MantisItemComment(_mItem.ID, _mItem.Comments[i].MsgID, _mItem.Comments[i].UID, _mItem.Comments[i].UserLogin, _mItem.Comments[i].Posted , _mItem.Comments[i].Subject , _mItem.Comments[i].Html, _mItem.Comments[i].Content) ; 

					string s = c.Content;

					c.Content = s;
					c.VaultChangeSet = _mItem.Comments[i].VaultChangeSet;
		
					// A comment may have no change set. When several comments name the same
					// change-set item id, the comment bound later decides its RepID.
					if(c.VaultChangeSet != null)
					{
						foreach(MantisLib.VaultChangeSetItem item in c.VaultChangeSet.VaultChangeSetItems)
						{                           
							this.vcsHash[item.ID] = c.VaultChangeSet.RepID;
						}
					}

					cs[i] = c;
				}

				// DataBind creates the rows with DataItem set, which is when DataList1_ItemCreated
				// configures each comment viewer on postbacks.
				DataList1.DataSource = cs;
				DataList1.DataBind();
			}
			else
			{
				DataList1.DataSource = null ; 
				DataList1.DataBind(); 
			}
		}
		#endregion

		#region Item Edit
		protected void DataList1_ItemCommand(object source, DataListCommandEventArgs e)
		{
		}

		#endregion 

		#region Edit Comment

		/// <summary>
		/// Builds a collection holding one attachment from the comment's file input, or returns
		/// null when its Value is empty. The file name is reduced to its last path segment, and the
		/// caller adds any description.
		/// </summary>
		private MantisItemAttachmentFullDetailColl  GetAttachment(HtmlInputFile fileUpload)
		{
			if (fileUpload.Value != string.Empty)
			{
				MantisItemAttachmentFullDetail att = new MantisItemAttachmentFullDetail() ; 
                                                
				att.AttStream = fileUpload.PostedFile.InputStream;
				att.ContentType = fileUpload.PostedFile.ContentType;
				att.FileCRC = 0;
				att.FileLength = fileUpload.PostedFile.ContentLength;
				string s = fileUpload.PostedFile.FileName;
				s = s.Trim('\\','/');
				string[] split = s.Split('\\','/');
				att.FileName = split[split.Length - 1] ; 
					
				MantisItemAttachmentFullDetailColl coll = new MantisItemAttachmentFullDetailColl();
				coll.Add(att) ;

				return coll;
			}
			else
			{
				return null ; 
			}
		}

		/// <summary>
		/// Null gives false. Any other value must be a VaultChangeSetItem array, and the result is
		/// true when it has at least one element.
		/// </summary>
		public bool HasSCCFiles(object o)
		{
			if (o == null)
			{
				return false ; 
			}

			VaultChangeSetItem[] sets = (VaultChangeSetItem[]) o;
			if (sets.Length > 0)
			{
				return true ; 
			}
			else
			{
				return false ; 
			}
		}
		#endregion
		
		#endregion

		#region Change Detection
		/// <summary>
		/// base.OnPreRender is not called, so handlers attached to this control's PreRender event
		/// are not raised.
		/// </summary>
		protected override void OnPreRender(EventArgs e)
		{
			// we don't do anything but here for the dev doc
		}
		#endregion

		#region Submitting new comments

		/// <summary>
		/// Rejects the comment only when both subject and body are empty, because either one is
		/// enough.
		/// </summary>
		private void ButtonSubmitComment_Click(object sender, EventArgs e)
		{
			// Validate the input
			if (AddEditCommentControl1.Subject == string.Empty && AddEditCommentControl1.Content == string.Empty)
			{
				AddEditCommentControl1.ShowError = "The Subject or Body field is required.";
				return;
			}

			string _strName = string.Empty;
			int _nUID = -1;

			// The current user's id and name become the comment's author.
			Helpers.GetCurrUserInfo(Session, out _nUID, out _strName);

			// If no errors then proceed
			MantisItemComment comment = new MantisItemComment(   _mItem.ID,  _nUID,  _strName);
			comment.Subject = AddEditCommentControl1.Subject;
			comment.Html = AddEditCommentControl1.UseHTML;
			comment.Content = AddEditCommentControl1.Content;
	
			// Do the mantis stuff
			Helpers.AddItemComment(this.Page, comment);

			// Get the item details
			this.GetItemDetails();
	
			// Clear the textbox
			AddEditCommentControl1.Subject = string.Empty;
			// After storing and re-fetching, the form is cleared, the first tab of TabContainer2
			// is activated, and RefreshComments rebinds the list from the fresh item.
			AddEditCommentControl1.UseHTML = false;
			AddEditCommentControl1.Content = string.Empty;
			AddEditCommentControl1.ClearError();

			TabContainer2.ActiveTabIndex = 0;
	
			if (this.RefreshComments != null)
				this.RefreshComments(this, e);


		}

		#endregion

		/// <summary>
		/// content must be a string or null, and null becomes an empty string.
		/// </summary>
		public string GetCommentContent(object content)
		{
			if (content != null)
			{
				string str = (string) content ;
				return str;
			}
			return string.Empty ; 
		}

		#region TimeLog Edit
		/// <summary>
		/// Puts the clicked row into edit mode and rebinds, so that row renders with its edit
		/// template.
		/// </summary>
		protected void DataList1_EditCommand(object source, DataListCommandEventArgs e)
		{
			DataList1.EditItemIndex = e.Item.ItemIndex ;
			this.BindComments(false);  
		}

		/// <summary>
		/// Always returns true.
		/// </summary>
		public bool IsVaultLinkVisible()
		{
			return true;
		}

		/// <summary>
		/// Always returns false.
		/// </summary>
		public bool IsSosVisible()
		{
			return false;
		}

		/// <summary>
		/// Takes the comment at the row's index in _mItem.Comments, which matches because
		/// BindComments binds rows in that same order. It then reads the direct child controls of
		/// the row by ID.
		/// </summary>
		protected void DataList1_UpdateCommand(object source, DataListCommandEventArgs e)
		{
			MantisItemComment c = _mItem.Comments[e.Item.ItemIndex] ; 

			foreach(Control ctrl in e.Item.Controls)
			{
				if (ctrl.ID == "TextBoxEditSubject")
				{
					c.Subject = ((TextBox) ctrl).Text; 
				}
				else if (ctrl.ID == "TextBoxEditContent")
				{
					c.Content = ((TextBox) ctrl).Text; 
				}
				else if (ctrl.ID == "CheckBoxUseHTML")
				{
					c.Html =((CheckBox)ctrl).Checked;
				}
				else if (ctrl.ID =="fileUpload")
				{
					c.AddedAttachments = this.GetAttachment((HtmlInputFile) ctrl); 
				}
				else if (ctrl.ID =="TextBoxEditAttDesc")
				{
					// The description is applied only when the file control comes before the
					// description box in the row's Controls, so that AddedAttachments is already
					// set.
					if (c.AddedAttachments != null && c.AddedAttachments[0] != null)
					{
						c.AddedAttachments[0].Description = ((TextBox)ctrl).Text;
					}
				}

			}
					 
			// After the change is stored, the item is re-fetched, the row leaves edit mode, and
			// the list is rebound.
			Helpers.ModifyItemComment(this.Page, c); 
			this.GetItemDetails();

			this.DataList1.EditItemIndex = -1 ; 
			this.BindComments(true);

		}

		/// <summary>
		/// Determines whether we can edit the comment by checking the userid
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
		protected bool IsEditVisible(object id)
		{
			string username = string.Empty;
			int userid = 0 ; 

			// id is the comment author's user id as a boxed int. Printable mode gives false. An
			// author with modify access gets true, and anyone else gets true only with admin
			// access, so a non-author without admin access gets false.
			int id1 = (int) id ; 
			int projid = this.GetProjectID(out _mp);

			bool bDeleteAccess = this._up.HasAdminAccess(projid) ; 

			Helpers.GetCurrUserInfo(Session, out userid, out username);
			bool bhasaccess =  (id1 == userid) ;  

			if(_bPrintable)
				return false;
			else if (!bhasaccess || !_up.HasModifyAccess(projid))
				return bDeleteAccess;
			else
				return true;
		}

		protected bool IsEditVisibleAttachment(object id1, object id2)
		{
			string username = string.Empty;
			int userid = 0 ; 

			// Uses the same rule as IsEditVisible, except that either of the two ids matching the
			// current user counts as ownership.
			int CID =(int)id1;
			int AID =(int)id2;

			int projid = this.GetProjectID(out _mp);

			bool bDeleteAccess = this._up.HasAdminAccess(projid) ; 

			Helpers.GetCurrUserInfo(Session, out userid, out username);
			bool bhasaccess =  (CID == userid || AID == userid) ;  

			if( _bPrintable )
				return false;
			else if (!bhasaccess || !_up.HasModifyAccess(projid))
				return bDeleteAccess;
			else
				return true;
		}


		#endregion

		#region TimeLog Delete
		/// <summary>
		/// Does not delete anything. It dims the comment panel and every other row with the
		/// modalBackground class, shows the row's ConfirmDelete with the comment object, and hides
		/// that row's edit and delete buttons.
		/// </summary>
		protected void DataList1_DeleteCommand(object source, DataListCommandEventArgs e)
		{
			this.PanelCommentList.CssClass = "modalBackground";
			foreach(DataListItem dvli in this.DataList1.Items)
			{
				if (e.Item != dvli)
				{
					dvli.CssClass = "modalBackground";
				}
			}

			// The comment is located by row index, as in DataList1_UpdateCommand.
			MantisItemComment c = _mItem.Comments[e.Item.ItemIndex] ; 

			foreach(Control ctrl in e.Item.Controls)
			{
				if (ctrl.ID == "confirmDeleteComment")
				{
					ConfirmDelete	ctrlDelete = (ConfirmDelete) ctrl;
					ctrlDelete.Visible = true;
					ctrlDelete.DeleteName = "comment";   
					ctrlDelete.DeleteObject = c; 
					ctrlDelete.UpdateMessage();
				}
				if (ctrl.ID =="ButtonDelete")
				{
					ImageButton btnDelete = (ImageButton)ctrl;
					btnDelete.Visible = false;
				}
				if (ctrl.ID == "ButtonEdit")
				{
					ImageButton btnEdit = (ImageButton) ctrl;
					btnEdit.Visible = false;
				}
			}
		}

		protected void DataList1_ItemDataBound(object sender, DataListItemEventArgs e)
		{
		}

		#endregion

		private void ItemDetailsControl_Load(object sender, EventArgs e)
		{
			// These buttons cause full postbacks. File content is not carried by asynchronous
			// postbacks, which matters for ButtonAddAttachment.
			ScriptManager.GetCurrent(Page).RegisterPostBackControl(this.ButtonAddAttachment);
			ScriptManager.GetCurrent(Page).RegisterPostBackControl(this.ButtonAddEditTimeLogEntry);
			ScriptManager.GetCurrent(Page).RegisterPostBackControl(this.ButtonCancelTimeLogEntry);

			// Init runs before Load, so on the first request _mItem has already been fetched by
			// LoadStuff and is cached here. On postbacks it is restored before any event handler
			// runs.
			if (!(this.Page.IsPostBack))
			{
				// save the view state
				if (this._mItem != null)
				{
					this.ViewState["Item_Details"] = this._mItem;
					this.SaveViewState();
				}
			}
			else
			{
				this._mItem = (MantisItemFullDetail) this.ViewState["Item_Details"];
			}
			// The first request opens the comment list when the item has comments, and the
			// add-comment tab otherwise. _mItem is non-null here because LoadStuff redirects when
			// the item is missing.
			if (!Page.IsPostBack)
			{
				if (this._mItem.Comments != null && this._mItem.Comments.Count > 0)
				{
					this.TabContainer2.ActiveTabIndex = this.tabCommentList.TabIndex;
				}
				else
				{
					this.TabContainer2.ActiveTabIndex = this.tabAddComment.TabIndex;
				}
			}
		}

		/// <summary>
		/// Binds only the newly active tab's grid, from the _mItem restored from view state,
		/// without re-fetching.
		/// </summary>
		protected void TabContainer2_ActiveTabChanged(object sender, EventArgs e)
		{
			if (TabContainer2.ActiveTabIndex == tabAttachments.TabIndex)
			{
				DataGridAttachments.DataSource = _mItem.AllAttachments; 
				DataGridAttachments.DataBind();
			}
			else if (TabContainer2.ActiveTabIndex == tabCommentList.TabIndex)
			{
				this.BindComments(true); 
			}
			else if (TabContainer2.ActiveTabIndex == tabTimeTracking.TabIndex)
			{ 
				DataGridTimeLogEntries.DataSource = _mItem.TimeLogEntries; 
				DataGridTimeLogEntries.DataBind();

			}

		}

		protected void ButtonSave_Click(object sender, EventArgs e)
		{
			bool reloadProject = false;
			// Starts from a copy of the loaded item and overlays the edited values, so fields the
			// form does not touch keep their stored values.
			MantisItem mi = new MantisItem(_mItem);
			mi.ID = this._mItem.ID;
			mi.AssigneeID = int.Parse(this.Assignees.SelectedValue);
			mi.ResolverID = int.Parse(this.Resolvers.SelectedValue);

			// A value of -1 from the category list keeps the item's category. Milestones follow
			// the same rule further down.
			int catid = int.Parse(this.Categories.SelectedValue);
			if (catid != -1)
			{
				mi.CategoryID = catid ; 
			}

			mi.TypeID = int.Parse(this.Types.SelectedValue);


			mi.Custom1 = this.TextBoxC1.Text;
			mi.Custom2 = this.TextBoxC2.Text;
			
			mi.Description = TextBoxDescription.Text;

			// the details as edited in the popup; the item's own when its box was not posted
			string s = LinkNotationViewerDetails.TextBoxText;
			// A null TextBoxText means the details box was not posted, so the item's current
			// details are kept.
			if (s == null)
			{
				mi.Details = this._mItem.Details ; 
			}
			else
			{
				mi.Details = s;
			}

			mi.Html = chkHTMLDetails.Checked;

			// Check if project allows public items
			if (_mp == null)
				this.GetProjectID(out _mp);

			// A project that does not allow public items forces Private. Otherwise users with
			// public-only access are forced to Public, and other users get the drop-down choice.
			if (!(_mp.AllowPublicItems))
			{
				// private
				mi.ItemAccessType = AccessType.Private;
			}
			else if (_mp.AllowPublicItems) 
			{
				// mi.ProjectID is still the original project here, because a project change is
				// applied only further down.
				bool bPublicOnly = this._up.HasPublicAccessOnly(mi.ProjectID) ; 

				if (!bPublicOnly)
					mi.ItemAccessType = (AccessType)int.Parse(this.DropDownListAType.SelectedValue);
				else
					mi.ItemAccessType = AccessType.Public ; 
			}


			int mileID = int.Parse(this.Milestones.SelectedValue);
			if (mileID != -1)
			{
				mi.MilestoneID = mileID;
			}
			
			mi.PlatformID = int.Parse(this.Platforms.SelectedValue);
			mi.PriorityID = int.Parse(this.Priorities.SelectedValue);
			// A project change resets the milestone and category to 0 and triggers a full page
			// reload after the save.
			if (mi.ProjectID.ToString() != this.Projects.SelectedValue.ToString())
			{
				mi.ProjectID = int.Parse(this.Projects.SelectedValue);
				mi.MilestoneID = 0;
				mi.CategoryID = 0;
				// Category and milestone are defaulted of the project is changed
				reloadProject = true;
			}
		
			mi.StatusID = int.Parse(this.StatusListBox1.SelectedValue);

			// An empty estimate box leaves the item's estimate and unit unchanged. Non-numeric
			// text makes int.Parse throw.
			if (this.TextBoxTimeEstimate.Text.Length > 0)
			{
				mi.TimeEstimateValue = int.Parse(this.TextBoxTimeEstimate.Text);
				mi.TimeEstimateUnitID = int.Parse(this.TimeUnits.SelectedValue);
			}
			
			DateTime ddate; 
			// An empty due-date box keeps the stored date. An unparsable one stops the save with a
			// message.
			if (this.TextBoxDueDate.Text.Length > 0)
			{
				if (!MantisLibUtils.ParseDate(this.TextBoxDueDate.Text, out ddate))
				{
					this.LabelError.Text = "Please enter a valid Due Date.";
					return;
				}
				mi.DueDate = ddate;
			}
		
			mi.Version = this.TextBoxVersion.Text;

			mi.Tags = this.TextBoxTags.Text;

			// A non-empty change comment is attached to the item as a comment by the current user,
			// with its own HTML flag.
			if( this.TextBoxChangeComment.Text != string.Empty)
			{
				string _strName = string.Empty;
				int _nUID = -1;
						
				Helpers.GetCurrUserInfo(Session, out _nUID, out _strName);
						
				// If no errors then proceed
				MantisItemComment comment = new MantisItemComment(   mi.ID,  _nUID,  _strName, null, this.TextBoxChangeComment.Text);
						
				comment.Html = this.chkHTMLComment.Checked;

				mi.ChangeComment = comment;

			}

			
			// Need to check non default categories and milestones
			if (mi.StatusID == 2)
			{
				// When the status id is 2, the chosen milestone is looked up in
				// Helpers.ListMilestones, and the save stops if that milestone is inactive.
				MantisMilestoneColl mc = null;
				Helpers.ListMilestones(this.Page, out mc);

				foreach(MantisMilestone mileIDi in mc)
				{
					if (mileIDi.ID == mi.MilestoneID && mileIDi.Active == false)
					{
						this.LabelError.Text = "The item you are opening is associated with an inactive milestone.  Please choose an active milestone."; 
						return ; 
					}
					
				}

			}



			MantisItem itemcheck = (MantisItem)this.ViewState["mantisitem"] ; 
			bool isvalid = true ;

			if (isvalid)
			{
				// Status, type, priority and platform must not be -1. The first failing check
				// writes LabelError and stops before anything is saved.
				if (mi.StatusID == -1)
				{
					this.LabelError.Text = "Please select a valid Status.";
				    return; 
				}
				
				if (mi.TypeID == -1)
				{
					this.LabelError.Text = "Please select a valid Type."; 
					return ; 
				}
			
				if (mi.PriorityID == -1)
				{						
					this.LabelError.Text = "Please select a valid Priority." ; 
					return ; 
				}

				if (mi.PlatformID == -1)
				{						
					this.LabelError.Text = "Please select a valid Platform." ; 
					return ; 
				}

				// Save it by calling the data layer manager
				Helpers.ModifyItem(this.Page, mi);

				// After a project change the same URL is requested again, so every list is rebuilt
				// for the new project. The redirect ends the response, so the change comment box
				// is not cleared on that path.
				if (reloadProject)
				{
					Response.Redirect(this.Request.Url.ToString());
				}
				else
				{
					// Listeners are told only when the query has a non-empty "edit" value.
					if (Request.QueryString["edit"] != null &&
						!string.IsNullOrEmpty(Request.QueryString["edit"]) &&
						this.SaveButtonClicked != null)
					{
						this.SaveButtonClicked(this, e);					
					}

					// The current tab is kept unless a change comment was added, which opens the
					// comment list. LoadStuff then re-fetches, so the labels show the stored
					// values.
					int newTab = TabContainer2.ActiveTabIndex;
					if (mi.ChangeComment != null)
					{
						newTab = this.tabCommentList.TabIndex;
					}
					this.LoadStuff(newTab);
				}

				this.TextBoxChangeComment.Text = string.Empty;
			}
		}
		#region Delete Attachment
		/// <summary>
		/// The command argument is the attachment id as text. The item is re-fetched first, and an
		/// id that does not appear in _mItem.Attachments returns without any change.
		/// </summary>
		protected void DataGridAttachmentsCommand(object sender, DataGridCommandEventArgs e)
		{
			string strid = (string) e.CommandArgument;
			int id = int.Parse(strid) ; 

			this.GetItemDetails() ; 

			MantisItemAttachment att = null; 
			// First get the key 
			if (this._mItem.Attachments != null && this._mItem.Attachments.Count > 0)
			{
				foreach(MantisItemAttachment dvri in _mItem.Attachments)
				{
					if (dvri.AttID == id)
					{
						att = dvri;  
						break;
					}	
				}
			}	

			if (att == null)
				return ; 

			// Deletes by message id, attachment id and item id, then reloads with the attachments
			// tab active.
			Helpers.DeleteAttachment(this.Page.Session, att.MsgID, att.AttID, _mItem.ID);		
			this.LoadStuff(this.tabAttachments.TabIndex);
		}

		#endregion

		#region Delete Timelog Entry - Parallel structure
		/// <summary>
		/// The command argument is the entry id. The command name "Edit" loads the entry into the
		/// form, and any other name deletes it.
		/// </summary>
		protected void DataGridTimeLogEntriesCommand(object sender, DataGridCommandEventArgs e)
		{
			string action = e.CommandName;
			string strid = (string) e.CommandArgument;
			int id = int.Parse(strid) ; 

			this.GetItemDetails() ; 

			MantisItemTimeLogEntryFullDetail att = null; 
			// First get the key 
			if (this._mItem.TimeLogEntries != null && this._mItem.TimeLogEntries.Count > 0)
			{
				foreach(MantisItemTimeLogEntryFullDetail dvri in _mItem.TimeLogEntries)
				{
					if (dvri.TimeLogEntryID == id)
					{
						att = dvri;  
						break;
					}	
				}
			}	

			if (att == null)
				return ; 

			if (action.Equals("Edit"))
			{
				this.TimeLogEntryDate.Text = att.TimeLogDateDisplay;
				this.TimeLogEntryDuration.Text = att.TimeLogDurationValue.ToString();
				this.TimeLogEntryComment.Text = att.TimeLogComment;
				this.TimeLogEntryUnitListBox.SelectedValue = att.TimeLogDurationUnitID.ToString() ;
				this.TimeLogEntryTypeDropDownList.SelectedValue = att.TimeLogTypeID.ToString();
				this.TimeLogEntryUserDropDownList.SelectedValue = att.TimeLogUID.ToString();
				this.LabelAddEditTimeLogEntry.Text =  "Edit Time Log Entry";
				// Writing the entry id to the marker switches the next add click to edit mode. For
				// entry 17 the marker becomes "17" and the heading becomes "Edit Time Log Entry".
				this.LabelTimeLogEntryEdited.Text = att.TimeLogEntryID.ToString();
			}
			else {
				// The entry is deleted alone in a collection, then the page reloads with the time
				// tab active to refresh the grid and totals.
				MantisItemTimeLogEntryFullDetailColl coll = new MantisItemTimeLogEntryFullDetailColl() ;
				coll.Add(att) ; 
				 
				Helpers.DeleteTimeLogEntries(this.Page.Session, this._mItem.ID, ref coll); 
				
				this.LoadStuff(this.tabTimeTracking.TabIndex);
			}
		}
		#endregion 


		#region cancel changes
		protected void DataList1_CancelCommand(object source, DataListCommandEventArgs e)
		{
			// Leaves edit mode without saving and rebinds the list.
			this.DataList1.EditItemIndex = -1;
			this.BindComments(true);  
		}
		#endregion

		#region Mark Item Deleted
		/// <summary>
		/// Does not delete the item. It fills the confirm control with the item id, description and
		/// the "deleteItem" type, and makes it visible.
		/// </summary>
		protected void LinkButtonDelete_Click(object sender, EventArgs e)
		{
			this.cdItem.DeleteObject = _nID;
			this.cdItem.DeleteName = this._mItem.Description;  
			this.cdItem.DelType = "deleteItem" ; 
			this.cdItem.UpdateMessage();
			this.cdItem.Visible = true;
		}

		#endregion

		#region Timetracking Calendar
		protected void TimeLogEntryCal_SelectionChanged(object sender, System.EventArgs e)
		{
			// Keeps only the year, month and day of the selection, which is then written in the
			// same day, short month and four-digit year format as the rest of the form.
			DateTime selectedDay= new DateTime(TimeLogEntryCal.SelectedDate.Year, 
				TimeLogEntryCal.SelectedDate.Month, 
				TimeLogEntryCal.SelectedDate.Day);

			string strDay = selectedDay.ToString("dd-MMM-yyyy"); 
			TimeLogEntryDate.Text = strDay; 

			// A calendar choice is always a valid date, so the date error is hidden.
			LabelTimeLogEntryError.Visible = false;
		}

		#endregion

		protected void ImageButtonCalendar_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{
			// Shows the calendar row. A date in the box that parses is shown and selected, one
			// that does not parse selects the current date and time, and an empty box leaves the
			// calendar as it was.
			trCalRow.Visible = true;
			this.TimeLogEntryCal.Visible = true;
			if (TimeLogEntryDate.Text != string.Empty)
			{
				DateTime dt = new DateTime() ; 
				if (MantisLibUtils.ParseDate(this.TimeLogEntryDate.Text, out dt) )
				{
					this.TimeLogEntryCal.VisibleDate = dt ;
					this.TimeLogEntryCal.SelectedDate = dt ;
				}
				else
				{
					TimeLogEntryCal.SelectedDate = System.DateTime.Now;
				}
			}
		}
	}
}
