/*
 * Models a tracked item and its comments in memory, and turns an item's attributed properties into
 * column lists through reflection. ItemPost holds the ID, message ID, HTML flag, subject and body
 * that items and comments share; its setters trim text, it offers HTML-encoded views, and
 * GetNotifyDetails flattens an HTML body into plain text for email. MantisItemComment adds the
 * poster, the post time and attachment changes. MantisItemBase adds the item's classification
 * fields, field-by-field equality and ordering by item ID, plus static helpers that read the
 * attributes on MantisItem's properties to build sort, summary and query-tree column lists.
 * MantisItem adds pending changes, such as a change comment and added or deleted attachments and
 * time-log entries, and HasItemChanged decides whether an edited copy differs from this one.
 */
using System;
using System.Collections;
using System.Web;
using System.Collections.Specialized;
using System.Reflection;
using System.Text;
using VaultLib;

namespace MantisLib {
	/// <summary>
	/// Shared base for comments and items. Subclasses write these protected fields directly in
	/// their own constructors, so the Trim calls in this class's constructor and setters do not run
	/// on that path.
	/// </summary>
	[Serializable]
	public class ItemPost {

		protected int _nItemID = 0;
		protected int _nMsgID=0;
		protected bool _bHtml = false;
		protected string _strSubject = string.Empty;
		protected string _strContent = string.Empty;

		// Constructors
		public ItemPost() {}

		/// <summary>
		/// Subject and content are trimmed here, so a null for either throws NullReferenceException
		/// when Trim is called.
		/// </summary>
		public ItemPost(int nItemID, int nMsgID, bool bHtml, string strSubject, string strContent) {
			_nItemID = nItemID;
			_nMsgID = nMsgID;
			_bHtml = bHtml;
			_strSubject = strSubject.Trim();
			_strContent = strContent.Trim();
		}

		/// <summary>
		/// MantisItem inherits this property, so the reflection helpers in MantisItemBase list it
		/// under the display name "Item ID" with the column "iid".
		/// </summary>
		[ItemSortColumn("iid","Item ID")]
		public int ID
		{
			get {
				return _nItemID;
			}
			set {
				_nItemID = value;
			}
		}
		public int MsgID
		{
			get {
				return _nMsgID;
			}
			set {
				_nMsgID = value;
			}
		}
		public bool Html {
			get {
				return _bHtml;
			}
			set {
				_bHtml = value;
			}
		}
		public string Subject
		{
			get {
				return _strSubject;
			}
			set {
				// The stored value is always trimmed, and a null value throws when Trim is called.
				// Description writes to the same field with the same rule.
				_strSubject = value.Trim();
			}
		}
		/// <summary>
		/// Encodes on each read. The stored subject stays raw, so callers that write it into HTML
		/// should use this property and not Subject.
		/// </summary>
		public string SubjectHtml
		{
			get {
				return HttpUtility.HtmlEncode(_strSubject);
			}
		}
		public string Content
		{
			get {
				return _strContent;
			}
			set {
				_strContent = value.Trim();
			}
		}
		/// <summary>
		/// Details and DetailsHtml in MantisItemBase read the same content field, so these four
		/// properties are two views of a single stored value.
		/// </summary>
		public string ContentHtml
		{
			get {
				return HttpUtility.HtmlEncode(_strContent);
			}
		}

		//
		// Returns the comment body to be displayed in the notification email
		// forHtmlEmail -> true if the email is formatted as HTML
		public string GetNotifyDetails( bool bForHtmlEmail ) {
			
			// The body is returned unchanged when the email is HTML, when the stored content is
			// not flagged as HTML, or when it contains no '<'. Only a plain-text email for HTML
			// content takes the tag-stripping path below. In that case t already holds the first
			// '<' index, and the loop starts from it.
			bool bReturnBody = false;
			int t = -1;
			int z=-1;
			if ( !bForHtmlEmail && _bHtml ) {
				t = _strContent.IndexOf('<');
				if ( t == -1 ) {
					// No tag chars: just text, no newlines
					bReturnBody = true;
				}
			} else {
				bReturnBody = true;
			}

			if ( bReturnBody ) {
				return _strContent;
			}

			// Text between tags is copied as is. A tag that is exactly "<br>" becomes one newline
			// and one that is exactly "<p>" becomes two, and every other tag is dropped. The match
			// is case-sensitive and the length must agree, so "<BR>", "<br/>" and "<p class=x>"
			// add no newline. Trace: "a<br>b<p>c<b>d</b>" gives "a", a newline, "b", two newlines,
			// "cd". HTML entities are decoded only after this step, so an encoded "&lt;br&gt;"
			// comes out as literal text and never as a newline.
			StringBuilder sb = new StringBuilder();
			int start=0;
			int end=_strContent.Length;
			string nl =
				Environment.NewLine+
				Environment.NewLine;
			string brTag = "<br>";
			string pTag = "<p>";
			int brLen = brTag.Length;
			int pLen = pTag.Length;

			while ( t >= 0 ) {
				if ( start < t ) {
					sb.Append (
						_strContent.Substring(start, t-start) 
						);
				}

				// The search for '>' starts at the '<' itself, so the tag length len = z - t + 1
				// counts both brackets, for example 4 for "<br>".
				z = _strContent.IndexOf('>',t);  //look for end of tag in body
				if ( z < 0 ) {
					break;
				}
				int len = z-t+1;
				if ( len == brLen && 
					string.Compare(brTag, _strContent.Substring(t,brLen),false) == 0 ) 
				{
					// break tag
					sb.Append( Environment.NewLine );
				} else if ( len == pLen &&
					string.Compare(pTag, _strContent.Substring(t,pLen),false) == 0 ) 
				{
					// paragraph tag
					sb.Append( nl );
				}

				// The next scan starts just past this tag's '>', so text inside a dropped tag
				// never reaches the output.
				start = t+len;
				t = _strContent.IndexOf('<',start);
			}
			// Tack on extra text *or* entire text if there are no tags in it
			sb.Append( _strContent.Substring(start) );

			// Unescape as a last step below
			return System.Web.HttpUtility.HtmlDecode ( sb.ToString() );
		}
	}

	/// <summary>
	/// One comment posted on an item. It carries the poster's UID and login, the post time,
	/// attachment changes and a Vault change set. Its constructors assign subject and content
	/// without trimming, unlike ItemPost's constructor, although the inherited setters still trim.
	/// </summary>
	[Serializable]
	public sealed class MantisItemComment : ItemPost {

		private int _nUID = 0;
		/// <summary>
		/// The empty-date marker stands for "not yet posted" until a caller assigns Posted.
		/// </summary>
		private DateTime _dtPosted = MantisDate.EmptyDate();
		private string _strUserLogin = string.Empty;
		/// <summary>
		/// All three attachment collections and the change set start null and stay null unless a
		/// caller sets them. Readers must check for null before iterating.
		/// </summary>
		private MantisItemAttachmentColl _mAttachments;
		private MantisItemAttachmentFullDetailColl _mAddedAttachments;
		private MantisItemAttachmentColl _mDeletedAttachments;
		private VaultChangeSet _mVaultChangeSet;

		public MantisItemComment() {
		}

		/// <summary>
		/// Only the item, poster UID and login are filled in. Subject and content stay empty, and
		/// Posted keeps the empty-date marker.
		/// </summary>
		public MantisItemComment(int nItemID, int nUID, string strUserLogin) {
			_nItemID = nItemID;
			_nUID = nUID;
			_strUserLogin = strUserLogin;
		}

		public MantisItemComment(int nItemID, int nUID, string strUserLogin, string strSubject, string strContent) {
			_nItemID = nItemID;
			_nUID = nUID;
			_strUserLogin = strUserLogin;
			_strSubject = strSubject;
			_strContent = strContent;
		}

		public MantisItemComment(
			int nItemID,
			int nMsgID,
			int nUID,
			string strUserLogin,
			DateTime dtPosted,
			string strSubject,
			bool bHtml,
			string strContent) {

				_nItemID = nItemID;
				_nMsgID = nMsgID;
				_nUID = nUID;
				_strUserLogin = strUserLogin;
				_dtPosted = dtPosted;
				_strSubject = strSubject;
				_bHtml = bHtml;
				_strContent = strContent;
		}

		/// <summary>
		/// UID - Posting employee UID (added by the middle layer)
		/// </summary>
		public int UID {
			get {
				return _nUID;
			}
			set {
				_nUID = value;
			}
		}
		/// <summary>
		/// UserLogin - Posting employee login (added by the middle layer)
		/// </summary>
		public string UserLogin {
			get {
				return _strUserLogin;
			}
			set {
				_strUserLogin = value;
			}
		}

        /// <summary>
        /// UserLoginHtml - Posting employee login (html-encoded for display, should we need it)
        /// </summary>
        public string UserLoginHtml {
            // Encodes on each read. A null login passes through HtmlEncode.
            get {
                return HttpUtility.HtmlEncode ( _strUserLogin );
            }
        }
		/// <summary>
		/// Posted - Date and time of posting (added by the middle layer)
		/// </summary>
		public DateTime Posted {
			get {
				return _dtPosted;
			}
			set {
				_dtPosted = value;
			}
		}

		/// <summary>
		/// Collection of attachments for the comments
		/// </summary>
		public MantisItemAttachmentColl Attachments {
			get {
				return _mAttachments;
			}
			set {
				_mAttachments = value;
			}
		}

		/// <summary>
		/// Collection of added attachments for the comments
		/// </summary>
		public MantisItemAttachmentFullDetailColl AddedAttachments {
			get {
				return _mAddedAttachments;
			}
			set {
				_mAddedAttachments = value;
			}
		}

		/// <summary>
		/// Collection of deleted attachments 
		/// </summary>
		public MantisItemAttachmentColl DeletedAttachments {
			get {
				return _mDeletedAttachments;
			}
			set {
				_mDeletedAttachments = value;
			}
		}
		/// <summary>
		/// VaultChangeSet will hold the Vault changeset id for any added attachments
		/// </summary>
		public VaultChangeSet VaultChangeSet {
			get {
				return _mVaultChangeSet;
			}
			set {
				_mVaultChangeSet = value;
			}
		}
	}

	/// <summary>
	/// Adds an item's classification, ownership and tracking fields on top of ItemPost. The
	/// attributes on its properties are what the static reflection helpers at the end of the class
	/// read. Subject and Content appear again here as Description and Details.
	/// </summary>
	[Serializable]
	public class MantisItemBase : ItemPost, IComparable {

		/// <summary>
		/// Numeric IDs default to 0 and dates to MantisDate.EmptyDate(). LastModifiedString and
		/// LastCommentedString treat that marker as "no date".
		/// </summary>
		protected int _nTypeID = 0;
		protected int _nStatusID = 0;
		protected int _nAssigneeUID = 0;
		protected int _nResolverUID = 0;
		protected int _nProjectID = 0;
		protected int _nCategoryID = 0;
		protected int _nMilestoneID = 0;
		protected int _nPriorityID = 0;
		protected int _nPlatformID = 0;
		protected int _nTimeEstimateID = 0;
		protected DateTime _dtCreated = MantisDate.EmptyDate();
		protected int _nReporterUID = 0;
		protected string _strVersion = string.Empty;
		protected string _strCustom1 = string.Empty;
		protected string _strCustom2 = string.Empty;
		protected DateTime _dtDueDate = MantisDate.EmptyDate();
		protected int _nTimeEstimateValue = 0;
		protected int _nTimeEstimateUnitID = 0;
		protected DateTime _dtLastModified = MantisDate.EmptyDate();
		protected int _nLastModifiedUID = 0;
		protected string _strLastModifiedUser = string.Empty;
		protected DateTime _dtLastCommented = MantisDate.EmptyDate();
		protected int _nLastCommentedUID = 0;
		protected string _strLastCommentedUser = string.Empty;
		/// <summary>
		/// New items are private unless a caller sets another access type.
		/// </summary>
		protected AccessType _itemAccessType =AccessType.Private; // default is private
		protected string _tags = string.Empty;

		// Constructors
		public MantisItemBase() {}

		/// <summary>
		/// Copies through mib's properties and trims the text fields Description, Details, Version,
		/// Custom1 and Custom2. A null in any of those throws, as does a null mib. Tags and the
		/// last-modified and last-commented user names are copied untrimmed.
		/// </summary>
		public MantisItemBase(MantisItemBase mib)
		{
			_nItemID = mib.ID;
			_nMsgID = mib.MsgID;
			_nTypeID = mib.TypeID;
			_strSubject = mib.Description.Trim();
			_nStatusID = mib.StatusID;
			_nAssigneeUID = mib.AssigneeID;
			_nResolverUID = mib.ResolverID;
			_nProjectID = mib.ProjectID;
			_nCategoryID = mib.CategoryID;
			_nMilestoneID = mib.MilestoneID;
			_nPriorityID = mib.PriorityID;
			_nPlatformID = mib.PlatformID;
			_dtCreated = mib.Created;
			_nReporterUID = mib.ReporterID;
			_strContent = mib.Details.Trim();
			_strVersion = mib.Version.Trim();
			_bHtml = mib.Html;
			_strCustom1 = mib.Custom1.Trim();
			_strCustom2 = mib.Custom2.Trim();
			_dtDueDate = mib.DueDate;
			_itemAccessType = mib.ItemAccessType;
			_tags = mib.Tags;
			_nTimeEstimateValue = mib.TimeEstimateValue;
			_nTimeEstimateUnitID = mib.TimeEstimateUnitID;
			_dtLastModified = mib.LastModified;
			_nLastModifiedUID = mib.LastModifiedUID;
			_strLastModifiedUser = mib.LastModifiedUser;
			_dtLastCommented = mib.LastCommented;
			_nLastCommentedUID = mib.LastCommentedUID;
			_strLastCommentedUser = mib.LastCommentedUser;
		}

		/// <summary>
		/// ItemSortColumn feeds GetSortColumnHash and GetSortColumns, QueryTreeP1 feeds
		/// GetQueryTreeP1Values, and InQueryTree feeds GetQueryTreeValues. Those helpers reflect
		/// over MantisItem, so they see these attributes through inheritance.
		/// </summary>
		[ItemSortColumn("itypeid","Type")]
		[QueryTreeP1("itypeid", "Type",1)]
		[InQueryTree("itypeid", "Type", 1 )]
		public int TypeID
		{
			get {
				return _nTypeID;
			}
			set {
				_nTypeID = value;
			}
		}

		/// <summary>
		/// ItemSummaryColumn makes GetSummaryColumnHash store three column names under the key
		/// "platform", and puts "Platform" in GetSummaryColumns.
		/// </summary>
		[ItemSortColumn("iplatform","Platform")]
		[QueryTreeP2("iplatform", "Platform", 3)]
		[InQueryTree("iplatform","Platform", 10)]
		[ItemSummaryColumn("Platform", "platformid", "platformlabel", "platformid")]
		public int PlatformID
		{
			get {
				return _nPlatformID;
			}
			set {
				_nPlatformID = value;
			}
		}

		[ItemSortColumn("msubject","Description")]
		public string Description
		{
			get {
				return _strSubject;
			}
			set {
				_strSubject = value.Trim();
			}
		}

		/// <summary>
		/// DescriptionDisplay and DescriptionHtml both return the HTML-encoded subject.
		/// </summary>
		public string DescriptionDisplay
		{
			get {
				return HttpUtility.HtmlEncode(_strSubject);
			}
		}

		public string DescriptionHtml
		{
			get {
				return this.SubjectHtml;
			}
		}
		
		[ItemSortColumn("istatusid","Status")]
		[ItemSummaryColumn("Status", "statusid", "statuslabel", "statusid")]
		[QueryTreeP1("istatusid", "Status", 2)]
		[InQueryTree("istatusid", "Status", 2)]
		public int StatusID
		{
			get {
				return _nStatusID;
			}
			set {
				_nStatusID = value;
			}
		}

		[ItemSortColumn("iassignee","Assignee")]
		[ItemSummaryColumn("Assignee", "assigneeuid", "assigneelogin", "assigneelogin")]
		[QueryTreeP1("iassignee", "Assignee", 3)]
		[InQueryTree("iassignee", "Assignee", 4)]
		public int AssigneeID
		{
			get {
				return _nAssigneeUID;
			}
			set {
				_nAssigneeUID = value;
			}
		}

		[ItemSortColumn("iresolver","Resolver")]
		[ItemSummaryColumn("Resolver", "resolveruid", "resolverlogin", "resolverlogin")]
		[QueryTreeP1("iresolver","Resolver",4)]
		[InQueryTree("iresolver","Resolver",8)]
		public int ResolverID
		{
			get {
				return _nResolverUID;
			}
			set {
				_nResolverUID = value;
			}
		}

		/// <summary>
		/// This property carries no InQueryTree attribute, so GetQueryTreeValues never lists
		/// Project, but GetQueryTreeP1Values does.
		/// </summary>
		[ItemSortColumn("iprojectname","Project")]
		[QueryTreeP1("iprojectname","Project",0)]
		public int ProjectID
		{
			get {
				return _nProjectID;
			}
			set {
				_nProjectID = value;
			}
		}
		[ItemSortColumn("icategory", "Category")]
		[ItemSummaryColumn("Category", "categoryid", "categorylabel", "categorylabel")]
		[QueryTreeP2("icategory", "Category", 2)]
		[InQueryTree("icategory", "Category", 6)]
		public int CategoryID {
			get {
				return _nCategoryID;
			}
			set {
				_nCategoryID = value;
			}
		}
		[ItemSortColumn("imilestonegoaldate", "Milestone")]
		[QueryTreeP2("imilestonegoaldate","Milestone",0)]
		[InQueryTree("imilestonegoaldate", "Milestone", 5)]
		public int MilestoneID {
			get {
				return _nMilestoneID;
			}
			set {
				_nMilestoneID = value;
			}
		}

		[ItemSortColumn("ipriority","Priority")]
		[ItemSummaryColumn("Priority", "priorityid", "prioritylabel", "priorityid")]
		[QueryTreeP2("ipriority", "Priority", 1)]
		[InQueryTree("ipriority", "Priority", 3)]
		public int PriorityID {
			get {
				return _nPriorityID;
			}
			set {
				_nPriorityID = value;
			}
		}
		/// <summary>
		/// Carries no attributes, so none of the reflection helpers lists it. It is also left out
		/// of both Equals overloads and HasItemChanged.
		/// </summary>
		public int TimeEstimateID {
			get {
				return _nTimeEstimateID;
			}
			set {
				_nTimeEstimateID = value;
			}
		}
		/// <summary>
		/// This is the only time-estimate property with a summary column, under the key
		/// "time-estimate".
		/// </summary>
		[ItemSummaryColumn("Time-Estimate","timeestimateid","timeestimatelabel","timeestimatehours" )]
		public int TimeEstimateValue {
			get {
				return _nTimeEstimateValue;
			}
			set {
				_nTimeEstimateValue = value;
			}
		}
		public int TimeEstimateUnitID {
			get {
				return _nTimeEstimateUnitID;
			}
			set {
				_nTimeEstimateUnitID = value;
			}
		}
		[ItemSortColumn("icreated","Date Created")]
		public DateTime Created {
			get {
				return _dtCreated;
			}
			set {
				_dtCreated = value;
			}
		}

		[ItemSortColumn("ilastmodified", "Date Modified")]
		public DateTime LastModified
		{
			get 
			{
				return _dtLastModified;
			}
			set 
			{
				_dtLastModified = value;
			}
		}

		/// <summary>
		/// Returns an empty string while the field still holds the empty-date marker. Otherwise it
		/// gives a two-digit day, an abbreviated month name from the current culture and a
		/// four-digit year, joined by hyphens.
		/// </summary>
		public string LastModifiedString 
		{
			get 
			{
				if(_dtLastModified==MantisDate.EmptyDate())
					return (String.Empty);
				else
					return ((DateTime) _dtLastModified).ToString("dd-MMM-yyyy");
			}
		}

		public string LastCommentedString 
		{
			get 
			{
				// No Comment since there is no date yet
				if(_dtLastCommented==MantisDate.EmptyDate())	
					return (String.Empty);
				else
					// Return Value if there is some
					return ((DateTime) _dtLastCommented).ToString("dd-MMM-yyyy");
			}
		}		
		
		[ItemSortColumn("ireporter", "Reporter")]
		[ItemSummaryColumn("Reporter", "creatoruid", "creatorlogin", "creatorlogin")]
		[QueryTreeP2("ireporter", "Reporter", 3)]
		[InQueryTree("ireporter", "Reporter", 7)]
		public int ReporterID {
			get {
				return _nReporterUID;
			}
			set {
				_nReporterUID = value;
			}
		}

		
		/// <summary>
		/// Same storage as Content, so setting Details also changes Content and ContentHtml.
		/// </summary>
		public string Details {
			get {
				return _strContent;
			}
			set {
				_strContent = value.Trim();
			}
		}

		public string DetailsHtml
		{
			get {
				return this.ContentHtml;
			}
		}

		[ItemSortColumn("iversion", "Version")]
		[InQueryTree("iversion", "Version", 11)]
		public string Version {
			get {
				return _strVersion;
			}
			set {
				_strVersion = value.Trim();
			}
		}

		public string VersionHtml {
			get {
				return HttpUtility.HtmlEncode(_strVersion);
			}
		}
		[ItemSortColumn("icustom1", "Custom1")]
		[InQueryTree("icustom1", "Custom1", 12)]
		public string Custom1 {
			get {
				return _strCustom1;
			}
			set {
				_strCustom1 = value.Trim();
			}
		}

		public string Custom1Html {
			get {
				return HttpUtility.HtmlEncode(_strCustom1);
			}
		}
		[ItemSortColumn("icustom2", "Custom2")]
		[InQueryTree("icustom2", "Custom2", 13)]
		public string Custom2 {
			get {
				return _strCustom2;
			}
			set {
				_strCustom2 = value.Trim();
			}
		}

		public string Custom2Html {
			get {
				return HttpUtility.HtmlEncode(_strCustom2);
			}
		}
		/// <summary>
		/// Has no attributes, so due date is neither sortable nor listed through the reflection
		/// helpers, but both Equals overloads and HasItemChanged compare it.
		/// </summary>
		public DateTime DueDate {
			get {
				return _dtDueDate;
			}
			set {
				_dtDueDate = value;
			}
		}

		public int LastModifiedUID	{
			get {
				return _nLastModifiedUID;
			}
			set {
				_nLastModifiedUID = value;
			}
		}

		/// <summary>
		/// Stored as given, without trimming, unlike most text fields here.
		/// </summary>
		public string LastModifiedUser	{
			get {
				return _strLastModifiedUser;
			}
			set	{
				_strLastModifiedUser = value;
			}
		}

		public string LastModifiedUserHtml {
			get	{
				return HttpUtility.HtmlEncode( _strLastModifiedUser );
			}
		}

		[ItemSortColumn("lastcommented", "Last Commented")]
		public DateTime LastCommented {
			get {
				return _dtLastCommented;
			}
			set	{
				_dtLastCommented = value;
			}
		}

		public int LastCommentedUID	{
			get {
				return _nLastCommentedUID;
			}
			set	{
				_nLastCommentedUID = value;
			}
		}

		public string LastCommentedUser	{
			get {
				return _strLastCommentedUser;
			}
			set	{
				_strLastCommentedUser = value;
			}
		}

		public string LastCommentedUserHtml	{
			get {
				return HttpUtility.HtmlEncode( _strLastCommentedUser );
			}
		}

		/// <summary>
		/// Appears in the sort list and the P2 query tree, but not in GetQueryTreeValues.
		/// </summary>
		[ItemSortColumn("iaccesstype", "Access Type")]
		[QueryTreeP2("iaccesstype", "Access Type", 6)]
		public AccessType ItemAccessType
		{
			get 
			{
				return _itemAccessType;
			}
			set 
			{
				_itemAccessType = value;
			}
		}

		/// <summary>
		/// Stored untrimmed and compared exactly by Equals and HasItemChanged. It sorts by the
		/// column "rawitemtags".
		/// </summary>
		[ItemSortColumn("rawitemtags", "Tags")]
		public string Tags
		{
			get 
			{
				return _tags;
			}
			set 
			{
				_tags = value;
			}
		}


		/// <summary>
		/// Returns true if everything is the same
		/// </summary>
		public bool Equals( MantisItem mi ) {
			// These are overloads and do not override Equals(object), so collections and hashing
			// still use reference equality. Strings are compared exactly, so a difference only in
			// line endings counts as unequal here, unlike HasItemChanged. MsgID, Html, Created,
			// TimeEstimateID and the last-modified and last-commented fields are not compared. A
			// null mi throws.
			return (
				mi.ID == _nItemID &&
				mi.MilestoneID == _nMilestoneID &&
				mi.PlatformID == _nPlatformID &&
				mi.PriorityID == _nPriorityID &&
				mi.ProjectID == _nProjectID &&
				mi.ReporterID == _nReporterUID &&
				mi.StatusID == _nStatusID &&
				mi.TimeEstimateValue == _nTimeEstimateValue &&
				mi.TimeEstimateUnitID == _nTimeEstimateUnitID &&
				mi.Description == _strSubject &&
				mi.Details == _strContent &&
				mi.Version == _strVersion &&
				mi.Custom1 == _strCustom1 &&
				mi.Custom2 == _strCustom2 &&
				mi.DueDate == _dtDueDate && 
				mi.TypeID == _nTypeID && 
				mi.AssigneeID == _nAssigneeUID &&
				mi.CategoryID == _nCategoryID && 			
				mi._itemAccessType == _itemAccessType &&
                mi.ResolverID == _nResolverUID &&
				mi._tags == _tags
				);
		}

		public bool Equals( MantisItemExpanded mi ) {
			// Field for field the same test as the MantisItem overload. It reads mi's protected
			// fields, which the language only allows because MantisItemExpanded derives from this
			// class.
			return (
				mi.ID == _nItemID &&
				mi.MilestoneID == _nMilestoneID &&
				mi.PlatformID == _nPlatformID &&
				mi.PriorityID == _nPriorityID &&
				mi.ProjectID == _nProjectID &&
				mi.ReporterID == _nReporterUID &&
				mi.StatusID == _nStatusID &&
				mi.TimeEstimateValue == _nTimeEstimateValue &&
				mi.TimeEstimateUnitID == _nTimeEstimateUnitID &&
				mi.Description == _strSubject &&
				mi.Details == _strContent &&
				mi.Version == _strVersion &&
				mi.Custom1 == _strCustom1 &&
				mi.Custom2 == _strCustom2 &&
				mi.DueDate == _dtDueDate && 
				mi.TypeID == _nTypeID && 
				mi.AssigneeID == _nAssigneeUID &&
				mi.CategoryID == _nCategoryID && 
				mi._itemAccessType == _itemAccessType &&
                mi.ResolverID == _nResolverUID &&
				mi._tags == _tags
				);
		}

		//
		// IComparable Members
		public int CompareTo(object o)
		{
			// Orders by item ID alone, for example 7 against 12 gives a negative result. Any other
			// object is cast to MantisItem, so an unrelated type throws InvalidCastException and
			// null throws NullReferenceException.
			if ( o is MantisItemExpanded ) {
				return _nItemID.CompareTo(((MantisItemExpanded)o).ID);
			} else if ( o is MantisItemFullDetail ) {
				return _nItemID.CompareTo(((MantisItemFullDetail)o).ID);
			} else {
				return _nItemID.CompareTo(((MantisItem)o).ID);
			}
		}

		/// <summary>
		/// Reflects over MantisItem's public properties, inherited ones included. Each property
		/// with exactly one ItemSortColumnAttribute adds its lowercased display name mapped to its
		/// database column, for example "date created" to "icreated". The types are looked up by
		/// name string, so renaming either class makes GetType return null and the following call
		/// throw. Entries go into the caller's table and overwrite keys that already exist.
		/// </summary>
		public static void GetSortColumnHash(ref Hashtable ht) {
			ItemSortColumnAttribute item;
			Assembly asm = Assembly.GetExecutingAssembly();
			Type t = asm.GetType("MantisLib.MantisItem");
			Type searchType = asm.GetType("MantisLib.ItemSortColumnAttribute");
			PropertyInfo[] info = t.GetProperties();
			foreach( PropertyInfo pi in info ) {
				object[] atts = pi.GetCustomAttributes(searchType,true);
				if ( atts != null && atts.Length == 1 ) {
					item = (ItemSortColumnAttribute)atts[0];
					ht[item.DisplayName.ToLower()] = item.DbColumn;
				}
			}
		}

		/// <summary>
		/// Convenience overload that fills a new table.
		/// </summary>
		public static Hashtable GetSortColumnHash() {
			Hashtable ht = new Hashtable();
			GetSortColumnHash(ref ht);
			return ht;
		}

		/// <summary>
		/// Returns display names in their original case, in the order reflection returns the
		/// properties. Unlike the hash, they are not lowercased.
		/// </summary>
		public static StringCollection GetSortColumns() {
			StringCollection sc = new StringCollection();
			Assembly asm = Assembly.GetExecutingAssembly();
			Type t = asm.GetType("MantisLib.MantisItem");
			Type searchType = asm.GetType("MantisLib.ItemSortColumnAttribute");
			PropertyInfo[] info = t.GetProperties();
			foreach( PropertyInfo pi in info ) {
				object[] atts = pi.GetCustomAttributes(searchType,true);
				if ( atts != null && atts.Length == 1 ) {
					sc.Add( ((ItemSortColumnAttribute)atts[0]).DisplayName );
				}
			}
			return sc;
		}

		/// <summary>
		/// Collects the InQueryTree attribute instances themselves. ArrayList.Sort orders them by
		/// the attribute type's own comparison, so that type must implement IComparable or Sort
		/// throws.
		/// </summary>
		public static ArrayList GetQueryTreeValues() {
			ArrayList al = new ArrayList();
			Assembly asm = Assembly.GetExecutingAssembly();
			Type t = asm.GetType("MantisLib.MantisItem");
			Type searchType = asm.GetType("MantisLib.InQueryTreeAttribute");
			PropertyInfo[] info = t.GetProperties();

			foreach( PropertyInfo pi in info ) {
				object[] atts = pi.GetCustomAttributes(searchType,true);
				if ( atts != null && atts.Length == 1 ) {
					al.Add( (InQueryTreeAttribute)atts[0] );
				}
			}
			al.Sort();
			return al;
		}

		/// <summary>
		/// The attribute type is looked up as "MantisLib.QueryTreeP1", without an Attribute suffix,
		/// so the string must match the class name exactly.
		/// </summary>
		public static ArrayList GetQueryTreeP1Values() {
			ArrayList al = new ArrayList();
			Assembly asm = Assembly.GetExecutingAssembly();
			Type t = asm.GetType("MantisLib.MantisItem");
			Type searchType = asm.GetType("MantisLib.QueryTreeP1");
			PropertyInfo[] info = t.GetProperties();

			foreach( PropertyInfo pi in info ) {
				object[] atts = pi.GetCustomAttributes(searchType,true);
				if ( atts != null && atts.Length == 1 ) {
					al.Add( (QueryTreeP1)atts[0] );
				}
			}
			al.Sort();
			return al;
		}

		public static ArrayList GetQueryTreeP2Values() {
			ArrayList al = new ArrayList();
			Assembly asm = Assembly.GetExecutingAssembly();
			Type t = asm.GetType("MantisLib.MantisItem");
			Type searchType = asm.GetType("MantisLib.QueryTreeP2");
			PropertyInfo[] info = t.GetProperties();

			foreach( PropertyInfo pi in info ) {
				object[] atts = pi.GetCustomAttributes(searchType,true);
				if ( atts != null && atts.Length == 1 ) {
					al.Add( (QueryTreeP2)atts[0] );
				}
			}

			al.Sort();
			return al;
		}

		/// <summary>
		/// Maps each lowercased summary display name to a three-element array in the fixed order
		/// DbColumn, DbDescriptionColumn, DbSortColumn. Callers index into that array by position.
		/// </summary>
		public static void GetSummaryColumnHash(ref Hashtable ht) {
			ItemSummaryColumnAttribute item;
			Assembly asm = Assembly.GetExecutingAssembly();
			Type t = asm.GetType("MantisLib.MantisItem");
			Type searchType = asm.GetType("MantisLib.ItemSummaryColumnAttribute");
			PropertyInfo[] info = t.GetProperties();
			foreach( PropertyInfo pi in info ) {
				object[] atts = pi.GetCustomAttributes(searchType,true);
				if ( atts != null && atts.Length == 1 ) {
					item = (ItemSummaryColumnAttribute)atts[0];
					ht[item.DisplayName.ToLower()] = new string[] { item.DbColumn, item.DbDescriptionColumn, item.DbSortColumn };
				}
			}
		}

		public static Hashtable GetSummaryColumnHash() {
			Hashtable ht = new Hashtable();
			GetSummaryColumnHash(ref ht);
			return ht;
		}

		/// <summary>
		/// Returns summary display names in their original case, in reflection order.
		/// </summary>
		public static StringCollection GetSummaryColumns() {
			StringCollection sc = new StringCollection();
			Assembly asm = Assembly.GetExecutingAssembly();
			Type t = asm.GetType("MantisLib.MantisItem");
			Type searchType = asm.GetType("MantisLib.ItemSummaryColumnAttribute");
			PropertyInfo[] info = t.GetProperties();
			foreach( PropertyInfo pi in info ) {
				object[] atts = pi.GetCustomAttributes(searchType,true);
				if ( atts != null && atts.Length == 1 ) {
					sc.Add( ((ItemSummaryColumnAttribute)atts[0]).DisplayName );
				}
			}
			return sc;
		}
	}

	/// <summary>
	/// An item together with the changes pending on it. Every pending collection and the change
	/// comment start null. Its attachment collections are separate fields from the ones on a change
	/// comment.
	/// </summary>
	[Serializable]
	public class MantisItem : MantisItemBase {

		protected MantisItemComment _micChangeComment;
		protected MantisItemAttachmentFullDetailColl _mAddedAttachments;
		protected MantisItemAttachmentColl _mDeletedAttachments;
		protected MantisItemTimeLogEntryFullDetailColl _mAddedTimeLogEntries;
		protected MantisItemTimeLogEntryFullDetailColl _mModifiedTimeLogEntries;
		protected MantisItemTimeLogEntryFullDetailColl _mDeletedTimeLogEntries;

		// Constructors
		public MantisItem() {}

		/// <summary>
		/// Both constructors copy through MantisItemBase's copy constructor, so the pending-change
		/// fields stay null.
		/// </summary>
		public MantisItem(MantisItemFullDetail mifd) : base(mifd) {}

		public MantisItem(MantisItemExpanded mie) : base(mie) {}

		// Treats all line break styles as a single newline
		private static string NormalizeWhiteSpace( string s ) {
			// "\r\n" must be replaced first. Replacing lone "\r" first would turn each CRLF into
			// two newlines. Trace: "a\r\nb\rc" becomes "a\nb\nc". A null argument throws.
			s = s.Replace("\r\n", "\n");
			s = s.Replace("\r", "\n");
			return s;
		}

		/// <summary>
		/// Returns true if the given item differs from this one
		/// </summary>
		public bool HasItemChanged( MantisItem mi ) {
			// Only mi's change comment and added attachments force a change. Deleted attachments
			// and time-log entries on either item are not checked.
			if ( mi.ChangeComment != null || mi.AddedAttachments != null ) {
				return true;
			}

			// Line breaks are normalized only for Content, Description and Details, so "x\r\ny"
			// and "x\ny" count as equal there. Every other string is compared exactly. Unlike
			// Equals, this compares Html. Content and Details are the same stored field, so that
			// body is checked twice. The method returns true when any compared value differs.
			bool bSame = (
				mi.ID == ID &&
				mi.Html == Html &&
				mi.AssigneeID == AssigneeID &&
				mi.CategoryID == CategoryID &&
				string.Compare(NormalizeWhiteSpace(mi.Content), NormalizeWhiteSpace(Content)) == 0 &&
				mi.Custom1 == Custom1 &&
				mi.Custom2 == Custom2 &&
				mi.DueDate == DueDate &&
				string.Compare(NormalizeWhiteSpace(mi.Description), NormalizeWhiteSpace(Description)) == 0 &&
				string.Compare(NormalizeWhiteSpace(mi.Details), NormalizeWhiteSpace(Details)) == 0 &&
				mi.MilestoneID == MilestoneID &&
				mi.PlatformID == PlatformID &&
				mi.PriorityID == PriorityID &&
				mi.ProjectID == ProjectID &&
				mi.StatusID == StatusID &&
				mi.TimeEstimateValue == TimeEstimateValue &&
				mi.TimeEstimateUnitID == TimeEstimateUnitID &&
				mi.TypeID == TypeID &&
				mi.Version == Version &&
				mi.ItemAccessType == ItemAccessType &&
				mi.ResolverID == ResolverID &&
				mi.Tags == Tags
				);

			return !bSame;
		}

		public MantisItemComment ChangeComment {
			get {
				return _micChangeComment;
			}
			set {
				_micChangeComment = value;
			}
		}

		public MantisItemAttachmentFullDetailColl AddedAttachments {
			get {
				return _mAddedAttachments;
			}
			set {
				_mAddedAttachments = value;
			}
		}

		public MantisItemAttachmentColl DeletedAttachments {
			get {
				return _mDeletedAttachments;
			}
			set {
				_mDeletedAttachments = value;
			}
		}

		public MantisItemTimeLogEntryFullDetailColl AddedTimeLogEntries {
			get {
				return _mAddedTimeLogEntries;
			}
			set {
				_mAddedTimeLogEntries = value;
			}
		}

		public MantisItemTimeLogEntryFullDetailColl ModifiedTimeLogEntries {
			get {
				return _mModifiedTimeLogEntries;
			}
			set {
				_mModifiedTimeLogEntries = value;
			}
		}

		public MantisItemTimeLogEntryFullDetailColl DeletedTimeLogEntries {
			get {
				return _mDeletedTimeLogEntries;
			}
			set {
				_mDeletedTimeLogEntries = value;
			}
		}
	}
}
