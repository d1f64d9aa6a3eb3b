/*
 * Adds the pages' side of Helpers: overloads that take a Page and pass its session to the
 * session-based methods, user preferences kept as name/value strings through the API, filters for
 * open and resolved item lists, saved-query helpers and administration pass-throughs. Failures
 * mostly come back as status codes; HandleReturnCode instead turns a non-OK code into a
 * DragnetException, as AddItem and ModifyPassword do. Wherever a user is needed it comes from
 * GetCurrUIDAndUpdateSession, so any of these calls may first fill the session from the login
 * cookie. Preferences that hold lists, such as columns or e-mail notifications, are parsed here,
 * with fixed defaults when unset.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using MantisLib;
using API = MantisServiceAPI.MantisServiceAPI;

namespace MantisServiceLib
{
	/// <summary>
	/// The operations of the tracker's pages, as the page's user.
	/// </summary>
	public static partial class Helpers
	{
		#region Session, user and links
		public static void GetCurrUserInfo(HttpSessionState session, out int nUID, out string strLogin)
		{
			// The UID is read first so that a session just filled from the cookie already has
			// "Login" when it is read.
			nUID = GetCurrUIDAndUpdateSession(session);
			strLogin = GetCurrLogin(session);
		}

		public static int CurrentUserId
		{
			// Reads the current request's session directly, so this only works inside a request.
			get { return GetCurrUIDAndUpdateSession(HttpContext.Current.Session); }
		}

		/// <summary>
		/// Ends the tracker's session and goes to the login page.
		/// </summary>
		public static void DeleteSession(HttpSessionState session, HttpResponse response)
		{
			// The session is cleared before the redirect; Redirect ends the response, so nothing
			// after this call in the page runs.
			DeleteSession(session);
			response.Redirect("Login.aspx");
		}

		public static void UpdateSessionWithCurrentProject(Page page, int nPID)
		{
			// Stored as a boxed int, which PagePID reads back when the request has no "pid".
			page.Session["pid"] = nPID;
		}

		/// <summary>
		/// Reads a cached list again: "User_List" keeps the users by login in the cache's "uhash";
		/// another (e.g. "Project_List") is forgotten, to be read when next needed.
		/// </summary>
		public static void UpdateAdminCache(Page page, string strName)
		{
			// The name is removed from both the application cache and the session before anything
			// is read again.
			page.Cache.Remove(strName);
			page.Session.Remove(strName);
			if (strName == "User_List")
			{
				MantisUserColl users;
				// The users are read with project ID 0 and keyed by each user's Label; a later
				// user with an equal label replaces the earlier one.
				ListUsers(page.Session, 0, out users);
				System.Collections.Hashtable ht = new System.Collections.Hashtable();
				foreach (MantisUser u in users)
					ht[u.Label] = u;
				// The table goes to the application cache, which all sessions share, not to the
				// session.
				page.Cache["uhash"] = ht;
			}
		}

		public static void UpdateSessionCache(Page page, int nPID, string strName)
		{
			// Per-project session entries are keyed "pid-name", e.g. 7 and "Milestones" give
			// "7-Milestones".
			page.Session.Remove(nPID + "-" + strName);
		}

		/// <summary>
		/// Shows a failed code's text on the error page.
		/// </summary>
		public static void HandleReturnCode(int nRet)
		{
			// ET_OK passes; any other code n throws DragnetException(n) with the resource text for
			// "n".
			if (nRet != Errors.ET_OK)
				throw new DragnetException(nRet, GetErrorString(nRet));
		}

		public static string GenerateURL(string strPage, params string[] args)
		{
			// Null arguments are dropped and the rest joined with "&", unencoded; e.g.
			// ("Edit.aspx", "a=1", null, "b=2") gives Edit.aspx?a=1&b=2, while only null arguments
			// give "Edit.aspx?".
			return args == null || args.Length == 0 ? strPage : strPage + "?" + string.Join("&", args.Where(a => a != null));
		}

		/// <summary>
		/// The site's URL: scheme, host, port and application path.
		/// </summary>
		public static string GetServerBaseUrl(HttpRequest request)
		{
			return request.Url.GetLeftPart(UriPartial.Authority) + request.ApplicationPath.TrimEnd('/');
		}

		public static string HtmlEscape(string strText)
		{
			return HttpUtility.HtmlEncode(strText);
		}

		/// <summary>
		/// Enter in the text box clicks the button.
		/// </summary>
		public static void TieButton(TextBox textBox, Button button)
		{
			// Key code 13 is Enter; the handler clicks the button by its client ID and returns
			// false so the browser does not also act on the key itself.
			textBox.Attributes["onkeydown"] = "if (event.keyCode == 13) { document.getElementById('" + button.ClientID + "').click(); return false; }";
		}

		public static void ListUserPermissions(Page page, out UserPermissions up)
		{
			int nUID = GetCurrUIDAndUpdateSession(page.Session);
			// The admin flag compares the user ID with MantisDefines.ADMIN_USER_ID; the
			// public-access projects come from the API for that same user.
			up = new UserPermissions(nUID == MantisDefines.ADMIN_USER_ID, API.ListPublicAccessProjects(nUID).ToArray());
		}
		#endregion

		#region Preferences
		public static string GetUserPref(Page page, string strName)
		{
			return API.GetUserPref(GetCurrUIDAndUpdateSession(page.Session), strName);
		}

		public static void ModifyUserPref(Page page, string strName, string strValue)
		{
			API.SetUserPref(GetCurrUIDAndUpdateSession(page.Session), strName, strValue);
		}

		/// <summary>
		/// Keeps each preference given (start_page, recent_rows, open_view, query_cols, recent_cols).
		/// </summary>
		public static void AddEditUserPrefs(Page page, NameValueCollection prefs)
		{
			// Iterating a NameValueCollection yields its keys; a key with several values is stored
			// as their comma-joined text.
			foreach (string strName in prefs)
				ModifyUserPref(page, strName, prefs[strName]);
		}

		/// <summary>
		/// The page the tracker opens on (a page of the site, DefaultPrefs.START_PAGE by default).
		/// </summary>
		public static string ListTrackingStartPage(Page page)
		{
			// Only a missing (null) preference gives the default; an empty string is returned as
			// the page.
			return GetUserPref(page, "start_page") ?? DefaultPrefs.START_PAGE;
		}

		public static void ListTrackingStartPage(Page page, out string strPage)
		{
			strPage = ListTrackingStartPage(page);
		}

		public static int ListRecentRows(Page page)
		{
			int n;
			// Missing, non-numeric, zero or negative values give 10; e.g. "25" gives 25 and "0"
			// gives 10.
			return int.TryParse(GetUserPref(page, "recent_rows"), out n) && n > 0 ? n : 10;
		}

		public static void ListOpenInitView(Page page, out string strView)
		{
			// Without the preference the view is "1".
			strView = GetUserPref(page, "open_view") ?? "1";
		}

		private static string[] Columns(string strValue, params string[] defaults)
		{
			// Null or empty takes the defaults; otherwise the text is split on commas without
			// trimming, so "Status, Priority" yields " Priority" with its space.
			return string.IsNullOrEmpty(strValue) ? defaults : strValue.Split(',');
		}

		public static void ListQueryColumnPrefs(Page page, out string[] columns)
		{
			columns = Columns(GetUserPref(page, "query_cols"), "Description", "Status", "Priority", "Assignee", "Milestone");
		}

		public static void ListRecentPrefs(Page page, out string[] columns, out int nRows)
		{
			columns = Columns(GetUserPref(page, "recent_cols"), "Description", "Status", "Assignee");
			nRows = ListRecentRows(page);
		}

		/// <summary>
		/// The user's e-mail settings: HTML mail, and whom he is told of in the project and in all
		/// projects (no list: not told).
		/// </summary>
		public static void ListEmailPrefs(Page page, int nPID, out bool bHtml, out EmailNotificationColl projectEN, out EmailNotificationColl globalEN)
		{
			// Only the exact text "True", as bool.ToString writes it in UpdateEmailPrefs, turns
			// HTML mail on.
			bHtml = GetUserPref(page, "email_html") == "True";
			// Project settings are kept under "email_project_" plus the ID, e.g.
			// "email_project_7"; the settings for all projects use "email_global" and project 0.
			projectEN = ReadNotifications(GetUserPref(page, "email_project_" + nPID), nPID);
			globalEN = ReadNotifications(GetUserPref(page, "email_global"), 0);
		}

		private static EmailNotificationColl ReadNotifications(string strValue, int nPID)
		{
			// A missing preference gives null, meaning no notifications; an empty string gives an
			// empty collection instead.
			if (strValue == null)
				return null;
			EmailNotificationColl coll = new EmailNotificationColl(nPID);
			foreach (string s in strValue.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
			{
				// Each entry is "action:type" with integer parts, e.g. "2:5" gives EmailAction 2
				// for item type 5; an entry without ":" or with a non-numeric part throws.
				string[] pair = s.Split(':');
				coll.Add(new EmailNotification { EmailAction = (EmailAction)int.Parse(pair[0]), ItemTypeID = int.Parse(pair[1]) });
			}
			return coll;
		}

		private static string WriteNotifications(EmailNotificationColl coll)
		{
			// The inverse of ReadNotifications: "action:type" entries joined by commas; an empty
			// collection gives an empty string, which reads back as an empty collection, not null.
			return string.Join(",", coll.Cast<EmailNotification>().Select(n => (int)n.EmailAction + ":" + n.ItemTypeID));
		}

		public static void UpdateEmailPrefs(Page page, bool bHtml, int nPID, EmailNotificationColl projectEN, EmailNotificationColl globalEN)
		{
			ModifyUserPref(page, "email_html", bHtml.ToString());
			// A null collection passes null to SetUserPref; a non-null one is written as text.
			ModifyUserPref(page, "email_project_" + nPID, projectEN != null ? WriteNotifications(projectEN) : null);
			ModifyUserPref(page, "email_global", globalEN != null ? WriteNotifications(globalEN) : null);
		}

		/// <summary>
		/// Changes the user's password; a wrong old password throws.
		/// </summary>
		public static void ModifyPassword(Page page, string strOld, string strNew)
		{
			// Returns nothing, so callers learn of a failure only by catching DragnetException.
			HandleReturnCode(API.ModifyPassword(GetCurrUIDAndUpdateSession(page.Session), strOld, strNew));
		}
		#endregion

		#region Lists for pages
		public static int ListProjects(Page page, out MantisProjectColl projects) { return ListProjects(page.Session, out projects); }
		public static int ListProject(Page page, int nPID, out MantisProject project) { return ListProject(page.Session, nPID, out project); }
		public static int ListUsers(Page page, int nPID, out MantisUserColl users) { return ListUsers(page.Session, nPID, out users); }
		/// <summary>
		/// Without a project ID the list is read with project 0, as AdminListUsers also does.
		/// </summary>
		public static int ListUsers(Page page, out MantisUserColl users) { return ListUsers(page.Session, 0, out users); }
		public static int AdminListUsers(Page page, out MantisUserColl users) { return ListUsers(page.Session, 0, out users); }
		public static int ListGroups(Page page, int nPID, out MantisGroupColl groups) { return ListGroups(page.Session, nPID, out groups); }
		public static int ListMilestones(Page page, int nPID, out MantisMilestoneColl m) { return ListMilestones(page.Session, nPID, out m); }
		public static int ListCategories(Page page, int nPID, out MantisCategoryColl c) { return ListCategories(page.Session, nPID, out c); }
		/// <summary>
		/// The page's project: "pid" of the request, else the session's.
		/// </summary>
		private static int PagePID(Page page)
		{
			int nPID;
			// A query-string "pid" that parses wins, even 0 or a negative number; otherwise the
			// session's boxed int, else 0; e.g. "?pid=abc" with session pid 7 gives 7.
			return int.TryParse(page.Request.QueryString["pid"], out nPID) ? nPID : page.Session["pid"] as int? ?? 0;
		}

		public static int ListMilestones(Page page, out MantisMilestoneColl m) { return ListMilestones(page.Session, PagePID(page), out m); }
		public static int ListCategories(Page page, out MantisCategoryColl c) { return ListCategories(page.Session, PagePID(page), out c); }
		public static int ListItemPriorities(Page page, out MantisPriorityColl coll) { return ListItemPriorities(page.Session, out coll); }
		public static int ListItemStatusValues(Page page, out MantisStatusColl coll) { return ListItemStatusValues(page.Session, out coll); }
		public static int ListPlatforms(Page page, out MantisPlatformColl coll) { return ListPlatforms(page.Session, out coll); }
		public static int ListTypes(Page page, out MantisItemTypeColl coll) { return ListTypes(page.Session, out coll); }
		public static int ListSummary(Page page, int nPID, string strColumn, out MilestoneSummaryColl s) { return ListSummary(page.Session, nPID, strColumn, out s); }
		public static int ListAtAGlance(Page page, int nPID, out MilestoneAaGColl coll) { return ListAtAGlance(page.Session, nPID, out coll); }

		/// <summary>
		/// The open statuses, and their labels.
		/// </summary>
		public static int[] GetOpenStatusIDs(ref string[] labels)
		{
			return StatusIDs(ItemStatusType.Open, ref labels);
		}

		public static int[] GetCompletedStatusIDs(ref string[] labels)
		{
			return StatusIDs(ItemStatusType.Completed, ref labels);
		}

		private static int[] StatusIDs(ItemStatusType meaning, ref string[] labels)
		{
			MantisStatusColl coll;
			API.ListItemStatusValues(out coll);
			// Statuses are picked by meaning, not by ID, and labels and IDs come out in the same
			// order, so labels[i] names the i-th ID.
			MantisStatus[] statuses = coll.Cast<MantisStatus>().Where(x => x.StatusMeaning == meaning).ToArray();
			labels = statuses.Select(x => x.Label).ToArray();
			return statuses.Select(x => x.ID).ToArray();
		}

		/// <summary>
		/// A time-estimate summary row's minutes (its ID is the estimate in minutes).
		/// </summary>
		public static void ConvertTimeEstimateSummaryIDToMinutes(int nID, out int nMin, out int nMax)
		{
			// Both bounds are the ID itself, e.g. 90 gives 90 and 90.
			nMin = nID;
			nMax = nID;
		}
		#endregion

		#region Items for pages
		public static int ListItemDetails(Page page, int nItemID, out MantisItemFullDetail item) { return ListItemDetails(page.Session, nItemID, out item); }
		public static int ListItemAudit(Page page, int nItemID, out AuditTrailColl coll) { return ListItemAudit(page.Session, nItemID, out coll); }
		public static int ModifyItem(Page page, MantisItem item) { return ModifyItem(page.Session, item); }
		public static int AddItemComment(Page page, MantisItemComment comment) { return AddItemComment(page.Session, comment); }
		public static int ModifyItemComment(Page page, MantisItemComment comment) { return ModifyItemComment(page.Session, comment); }
		public static int DeleteItemComment(Page page, int nItemID, int nMsgID) { return DeleteItemComment(page.Session, nItemID, nMsgID); }
		public static int ListAttachmentInfo(Page page, int nMsgID, int nAttID, out MantisItemAttachmentFullDetail att) { return ListAttachmentInfo(page.Session, nMsgID, nAttID, out att); }

		public static int ListAttachmentInfo(int nUID, int nMsgID, int nAttID, out MantisItemAttachmentFullDetail att)
		{
			return API.ListAttachmentInfo(nMsgID, nAttID, out att);
		}

		/// <summary>
		/// Adds the item and shows it; a failure goes to the error page.
		/// </summary>
		public static int AddItem(Page page, MantisItem item)
		{
			// item is passed by ref, so the ID and project read for the redirect are whatever the
			// add left in it.
			int nRet = AddItem(page.Session, ref item);
			// A failed add throws here, so the redirect only follows a success.
			HandleReturnCode(nRet);
			// E.g. project 7 and item 42 go to ShowItem.aspx?pid=7&itemid=42.
			page.Response.Redirect(GenerateProjURL("ShowItem.aspx", item.ProjectID.ToString(), "itemid=" + item.ID));
			return nRet;
		}

		public static int AddItemExternal(Page page, MantisItem item)
		{
			return AddItemExternal(item);
		}

		public static int DeleteItem(Page page, int nItemID)
		{
			return API.DeleteItem(nItemID);
		}

		public static int AddAttachment(HttpSessionState session, int nMsgID, MantisItemAttachmentFullDetailColl atts)
		{
			return API.AddAttachments(nMsgID, atts);
		}

		public static int AddAttachment(HttpSessionState session, int nMsgID, int nUID, MantisItemAttachmentFullDetailColl atts)
		{
			return API.AddAttachments(nMsgID, atts);
		}

		public static int DeleteAttachment(HttpSessionState session, int nMsgID, int nAttID, int nItemID)
		{
			return API.DeleteAttachment(nMsgID, nAttID);
		}

		public static int DeleteItemAttachment(Page page, int nMsgID, int nAttID, int nItemID)
		{
			return API.DeleteAttachment(nMsgID, nAttID);
		}

		/// <summary>
		/// Writes an attachment's content to the stream, nChunk bytes at a time.
		/// </summary>
		public static int GetAttachment(Page page, int nMsgID, int nAttID, int nChunk, ref Stream stream)
		{
			return GetAttachment(GetCurrUIDAndUpdateSession(page.Session), nMsgID, nAttID, nChunk, ref stream);
		}

		public static int GetAttachment(int nUID, int nMsgID, int nAttID, int nChunk, ref Stream stream)
		{
			MantisItemAttachmentFullDetail att;
			int nRet = API.GetAttachment(nMsgID, nAttID, out att);
			if (nRet == Errors.ET_OK)
				att.AttStream.CopyTo(stream, nChunk);
			return nRet;
		}

		public static int AddTimeLogEntries(HttpSessionState session, int nItemID, ref MantisItemTimeLogEntryFullDetailColl coll)
		{
			// ChangeTimeLog takes added, edited and deleted entries in that order; each of these
			// three methods fills one slot and passes null for the other two.
			return API.ChangeTimeLog(GetCurrUIDAndUpdateSession(session), nItemID, coll, null, null);
		}

		public static int EditTimeLogEntries(HttpSessionState session, int nItemID, ref MantisItemTimeLogEntryFullDetailColl coll)
		{
			return API.ChangeTimeLog(GetCurrUIDAndUpdateSession(session), nItemID, null, coll, null);
		}

		public static int DeleteTimeLogEntries(HttpSessionState session, int nItemID, ref MantisItemTimeLogEntryFullDetailColl coll)
		{
			return API.ChangeTimeLog(GetCurrUIDAndUpdateSession(session), nItemID, null, null, coll);
		}

		public static int ListItemAuditField(HttpSessionState session, int nItemID, int nUID, DateTime dtWhen, string strField, out string[] pair)
		{
			return API.ListItemAuditField(nItemID, nUID, dtWhen, strField, out pair);
		}

		public static int ListAuditTrailDiffItem(HttpSessionState session, int nItemID, long nDiffID, out ItemDetailsDiffList diffs)
		{
			return API.ListAuditTrailDiffItem(nItemID, nDiffID, out diffs);
		}
		#endregion

		#region Item lists
		private static MantisItemQueryFilter ProjectFilter(int nPID, int nAssignee, int[] statuses)
		{
			MantisItemQueryFilter qf = new MantisItemQueryFilter();
			// The level filter is always set, even to 0; Projects and Assignees are set only for
			// non-zero IDs and stay null for 0.
			qf.ProjectLevelFilterID = nPID;
			if (nPID != 0)
				qf.Projects = new int[] { nPID };
			if (nAssignee != 0)
				qf.Assignees = new int[] { nAssignee };
			qf.Statuses = statuses;
			// Results sort by project, then milestone, then item ID, with the flag given for each.
			qf.Sorts = new MantisItemQuerySort[] { new MantisItemQuerySort("Project", true), new MantisItemQuerySort("Milestone", true), new MantisItemQuerySort("Item ID", false) };
			return qf;
		}

		/// <summary>
		/// The project's open items (0: of all projects), or those assigned to a user.
		/// </summary>
		public static MantisItemQueryFilter OpenItemsQuery(int nPID, int nAssignee)
		{
			return ProjectFilter(nPID, nAssignee, GetOpenStatusIDs());
		}

		/// <summary>
		/// The project's resolved items waiting to be verified, or those a user resolved.
		/// </summary>
		public static MantisItemQueryFilter UnresolvedItemsQuery(int nPID, int nResolver)
		{
			string[] labels = null;
			// The filter takes every status whose meaning is Completed; a non-zero resolver adds a
			// Resolvers filter.
			MantisItemQueryFilter qf = ProjectFilter(nPID, 0, GetCompletedStatusIDs(ref labels));
			if (nResolver != 0)
				qf.Resolvers = new int[] { nResolver };
			return qf;
		}

		public static int ListOpenItems(int nPID, out MantisItemExpandedColl items, int nAssignee, bool bSendDetails, out CloudColl clouds)
		{
			return QueryItems(OpenItemsQuery(nPID, nAssignee), bSendDetails, out items, out clouds);
		}

		public static int ListOpenItemsAllProjects(out MantisItemExpandedColl items, int nAssignee, bool bSendDetails, out CloudColl clouds)
		{
			// Project 0 sets no project list and a level filter of 0.
			return ListOpenItems(0, out items, nAssignee, bSendDetails, out clouds);
		}

		public static int ListResolvedItems(int nPID, out MantisItemExpandedColl items, int nResolver, bool bSendDetails, out CloudColl clouds)
		{
			return QueryItems(UnresolvedItemsQuery(nPID, nResolver), bSendDetails, out items, out clouds);
		}

		public static int ListResolvedItemsAllProjects(out MantisItemExpandedColl items, int nResolver, bool bSendDetails, out CloudColl clouds)
		{
			return ListResolvedItems(0, out items, nResolver, bSendDetails, out clouds);
		}

		public static MantisItemExpandedColl ListRecentAddedItems(Page page, int nPID, int nCount, int nUID, bool bSendDetails)
		{
			// The recent lists differ only in the pair of field names passed: created/reporteruid,
			// lastmodified/lastmodifieduid and lastcommented/lastcommenteduid.
			return API.ListRecentItems(nPID, "created", "reporteruid", nUID, nCount);
		}

		public static MantisItemExpandedColl ListRecentUpdatedItems(Page page, int nPID, int nCount, int nUID, bool bSendDetails)
		{
			return API.ListRecentItems(nPID, "lastmodified", "lastmodifieduid", nUID, nCount);
		}

		public static MantisItemExpandedColl ListRecentCommentedItems(Page page, int nPID, int nCount, int nUID, bool bSendDetails)
		{
			return API.ListRecentItems(nPID, "lastcommented", "lastcommenteduid", nUID, nCount);
		}

		public static MantisItemExpandedColl ListMyRecentAddedItems(Page page, int nPID, int nCount)
		{
			// The "My" lists pass the session's user as the UID and false for details.
			return ListRecentAddedItems(page, nPID, nCount, GetCurrUIDAndUpdateSession(page.Session), false);
		}

		public static MantisItemExpandedColl ListMyRecentUpdatedItems(Page page, int nPID, int nCount)
		{
			return ListRecentUpdatedItems(page, nPID, nCount, GetCurrUIDAndUpdateSession(page.Session), false);
		}

		public static MantisItemExpandedColl ListMyRecentCommentedItems(Page page, int nPID, int nCount)
		{
			return ListRecentCommentedItems(page, nPID, nCount, GetCurrUIDAndUpdateSession(page.Session), false);
		}
		#endregion

		#region Saved queries for pages
		public static int ListSavedQueriesWithDetails(HttpSessionState session, int nPID, ref SavedQueryColl coll)
		{
			return ListSavedQueries(session, nPID, ref coll);
		}

		public static int RenameQuery(HttpSessionState session, int nQID, string strName)
		{
			SavedQuery sq = null;
			// The query is read, renamed and written back whole, so its other fields stay as
			// stored.
			int nRet = GetSavedQuery(session, nQID, ref sq);
			if (nRet != Errors.ET_OK)
				return nRet;
			sq.Name = strName;
			return ModifyQuery(session, sq);
		}

		/// <summary>
		/// Runs the user's saved query of that name in the project.
		/// </summary>
		public static int RunSavedQuery(HttpSessionState session, int nPID, string strName, bool bSendDetails, ref SavedQuery sq,
			out MantisItemExpandedColl items, out CloudColl clouds)
		{
			items = null;
			clouds = null;
			SavedQueryColl coll = null;
			ListSavedQueries(session, nPID, ref coll);
			// The first saved query whose name matches exactly, case included, is used; if none
			// matches, FailIDNotFound is returned with items and clouds null.
			sq = coll.Cast<SavedQuery>().FirstOrDefault(q => q.Name == strName);
			return sq == null ? MantisStatusCode.FailIDNotFound : QueryItems(sq.QueryFilter, bSendDetails, out items, out clouds);
		}
		#endregion

		#region Administration
		public static int ListGroup(Page page, int nGID, out MantisGroup group) { return API.GetGroup(nGID, out group); }
		public static int AddGroup(Page page, MantisGroup group) { return API.AddGroup(group); }
		public static int ModifyGroup(Page page, MantisGroup group) { return API.ModifyGroup(group); }
		public static int DeleteGroup(Page page, int nGID) { return API.DeleteGroup(nGID); }
		public static int ListPublicGroups(Page page, int nPID, out MantisGroupColl groups) { return API.ListPublicGroups(nPID, out groups); }
		public static int ModifyPublicGroups(Page page, int nPID, MantisGroupColl groups) { return API.ModifyPublicGroups(nPID, groups); }
		/// <summary>
		/// Types, priorities, platforms and statuses share the generic field-value calls; deletion
		/// names the value's type, e.g. typeof(MantisPriority) with its ID.
		/// </summary>
		public static int AddType(Page page, MantisItemType t) { return API.AddFieldValue(t); }
		public static int ModifyType(Page page, MantisItemType t) { return API.ModifyFieldValue(t); }
		public static int DeleteType(Page page, int nID) { return API.DeleteFieldValue(typeof(MantisItemType), nID); }
		public static int AddItemPriority(Page page, MantisPriority p) { return API.AddFieldValue(p); }
		public static int ModifyItemPriority(Page page, MantisPriority p) { return API.ModifyFieldValue(p); }
		public static int DeleteItemPriority(Page page, int nID) { return API.DeleteFieldValue(typeof(MantisPriority), nID); }
		public static int AddPlatform(Page page, MantisPlatform p) { return API.AddFieldValue(p); }
		public static int ModifyPlatform(Page page, MantisPlatform p) { return API.ModifyFieldValue(p); }
		public static int DeletePlatform(Page page, int nID) { return API.DeleteFieldValue(typeof(MantisPlatform), nID); }
		public static int AddItemStatus(Page page, MantisStatus s) { return API.AddFieldValue(s); }
		public static int ModifyItemStatus(Page page, MantisStatus s) { return API.ModifyFieldValue(s); }
		public static int DeleteItemStatus(Page page, int nID) { return API.DeleteFieldValue(typeof(MantisStatus), nID); }
		#endregion
	}
}
