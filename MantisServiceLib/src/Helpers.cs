/*
 * Wraps the tracker's service calls for the pages and web services, and finds the caller from the
 * session where an operation needs a user. Most user-bound methods go through
 * GetCurrUIDAndUpdateSession. It reads "curr_uid" and, when that is missing, fills "curr_uid",
 * "Login" and "SGM_AUTHTICKET" from the "login_cookie" cookie, so that later calls and
 * GetCurrLogin see them. Most other methods pass their arguments to the API and return its status
 * code, which callers compare with Errors.ET_OK. ParseNotation turns "#N" item references in a
 * text into HTML links, and ListProjects leaves a by-ID table of projects in the session.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.SessionState;
using MantisLib;
using API = MantisServiceAPI.MantisServiceAPI;

namespace MantisServiceLib
{
	/// <summary>
	/// The tracker's operations for the pages and web services, as the session's user: the
	/// session holds "curr_uid" and "Login".
	/// </summary>
	public static partial class Helpers
	{
		#region Session
		/// <summary>
		/// The session's user; a session without one takes the user of the version control
		/// server's session in the "login_cookie" cookie, if that is open.
		/// </summary>
		public static int GetCurrUIDAndUpdateSession(HttpSessionState session)
		{
			// A boxed int under "curr_uid" is the cached user; anything else, null included, falls
			// through to the cookie check.
			object o = session["curr_uid"];
			if (o is int)
				return (int)o;
			// Outside a request HttpContext.Current is null, so there is no cookie and the result
			// is 0.
			HttpCookie cookie = HttpContext.Current != null ? HttpContext.Current.Request.Cookies["login_cookie"] : null;
			string strLogin = null;
			// CheckAuth gives the user ID and login for the cookie's token; a missing cookie skips
			// the call and gives 0, which DragnetPage takes as not logged in and sends to the
			// login page.
			int nUID = cookie != null ? API.CheckAuth(cookie.Value, out strLogin) : 0;
			// Only a found user is cached, so a session without one checks the cookie again on
			// every call instead of storing 0.
			if (nUID != 0)
			{
				// Once "curr_uid" holds the ID, later calls return from the first check and the
				// cookie is not read again, even if it changes.
				session["Login"] = strLogin;
				session["SGM_AUTHTICKET"] = cookie.Value;
				session["curr_uid"] = nUID;
			}
			return nUID;
		}

		public static string GetCurrLogin(HttpSessionState session)
		{
			// A missing or non-string "Login" gives an empty string, never null.
			return session["Login"] as string ?? string.Empty;
		}

		/// <summary>
		/// Logs in through the version control server; strAuthTicket is the new session's token.
		/// </summary>
		public static int Login(HttpSessionState session, string strLogin, string strPassword, string strSessionID, string strHostName,
			out string strAuthTicket, out int nUID)
		{
			// A given host name is used; without one the session's "SessionHostName" is passed,
			// which may itself be null.
			return API.Login(strLogin, strPassword, strHostName ?? session["SessionHostName"] as string, out strAuthTicket, out nUID);
		}

		public static void DeleteSession(HttpSessionState session)
		{
			// Clearing also removes "curr_uid", so the next GetCurrUIDAndUpdateSession call goes
			// back to the cookie, and a cookie that CheckAuth still accepts logs the user in
			// again.
			session.Clear();
		}
		#endregion

		#region Messages and links
		public static string GetErrorString(int nStatusCode)
		{
			// The code's decimal text is the resource key, e.g. 1404 looks up "1404".
			return GetErrorString(nStatusCode.ToString());
		}

		public static string GetErrorString(string strCode)
		{
			// A code with no resource string gets the "Unknown" text instead.
			return MantisLib.Resources.DragnetErrorStrings.GetString(strCode) ?? MantisLib.Resources.DragnetErrorStrings.GetString("Unknown");
		}

		public static void LogMessage(DNLogEntryType type, string strMessage)
		{
			API.LogMessage(type, strMessage);
		}

		public static void LogException(string strWhere, Exception e, int nLevel)
		{
			// The exception's string form, with its type, message and stack trace, follows the
			// place name and a colon.
			API.LogMessage(DNLogEntryType.Error, strWhere + ": " + e);
		}

		/// <summary>
		/// A page's URL in a project: page?pid=N&amp;arg&amp;...
		/// </summary>
		public static string GenerateProjURL(string strPage, string strPID, params string[] args)
		{
			// Only the project ID is URL-encoded, and each extra argument is appended as given, so
			// callers pass ready "name=value" pairs; e.g. ("ShowItem.aspx", "7", "itemid=42")
			// gives ShowItem.aspx?pid=7&itemid=42.
			string url = strPage + "?pid=" + HttpUtility.UrlEncode(strPID);
			if (args != null)
			{
				foreach (string a in args)
					url += "&" + a;
			}
			return url;
		}

		/// <summary>
		/// An item reference ("#123") found in a text.
		/// </summary>
		public class NotationMatches
		{
			/// <summary>
			/// Index and Length are offsets in the text as encoded, before any link was put in.
			/// </summary>
			public int Index;
			public int Length;
			public int ItemID;
		}

		/// <summary>
		/// The text as HTML (encoded unless bHtml), each item reference "#N" found in matches and,
		/// with bCreateLinks, made a link to the item.
		/// </summary>
		public static string ParseNotation(string strText, out List<NotationMatches> matches, bool bCreateLinks, bool bHtml)
		{
			List<NotationMatches> found = new List<NotationMatches>();
			// Unless bHtml, the text is HTML-encoded and each newline becomes <br>; a null text is
			// treated as empty either way.
			string html = bHtml ? strText ?? string.Empty : HttpUtility.HtmlEncode(strText ?? string.Empty).Replace("\n", "<br>");
			// The pattern takes "#" plus digits ending at a word boundary, and only when the "#"
			// follows no letter, digit, underscore or "&", so encoded entities such as "&#39;" are
			// not taken as references; in "see #12." it matches "#12", while "a#12" and "#12abc"
			// give no match.
			html = Regex.Replace(html, @"(?<![&\w])#(\d+)\b", m =>
			{
				// Group 1 holds the digits alone; the whole match keeps the "#" and becomes the
				// link text.
				found.Add(new NotationMatches { Index = m.Index, Length = m.Length, ItemID = int.Parse(m.Groups[1].Value) });
				// With bCreateLinks, "#42" becomes <a href='ShowItem.aspx?itemid=42'>#42</a>;
				// otherwise the match is put back unchanged.
				return bCreateLinks ? string.Format("<a href='ShowItem.aspx?itemid={0}'>{1}</a>", m.Groups[1].Value, m.Value) : m.Value;
			});
			// matches is always set, as an empty list when nothing matched.
			matches = found;
			return html;
		}
		#endregion

		#region Projects, users, milestones and categories
		/// <summary>
		/// The projects; the session keeps them by ID (as text) in "Proj_ID_Hash".
		/// </summary>
		public static int ListProjects(HttpSessionState session, out MantisProjectColl projects)
		{
			// The user comes from the session, so this call also fills the session's user keys on
			// first use.
			int nRet = API.ListProjects(GetCurrUIDAndUpdateSession(session), out projects);
			System.Collections.Hashtable ht = new System.Collections.Hashtable();
			foreach (MantisProject p in projects)
				ht[p.ID.ToString()] = p;
			session["Proj_ID_Hash"] = ht;
			return nRet;
		}

		public static int ListProject(HttpSessionState session, int nPID, out MantisProject project)
		{
			return API.ListProject(GetCurrUIDAndUpdateSession(session), nPID, out project);
		}

		public static int AddProject(MantisProject project)
		{
			return API.AddProject(project);
		}

		public static int ModifyProject(MantisProject project)
		{
			return API.ModifyProject(project);
		}

		public static int DeleteProject(int nPID)
		{
			return API.DeleteProject(nPID);
		}

		public static int ListUsers(HttpSessionState session, int nPID, out MantisUserColl users)
		{
			return API.ListUsers(nPID, out users);
		}

		public static int ListGroups(HttpSessionState session, int nPID, out MantisGroupColl groups)
		{
			return API.ListGroups(nPID, out groups);
		}

		public static int ListMilestones(HttpSessionState session, int nPID, out MantisMilestoneColl milestones)
		{
			return API.ListMilestones(nPID, out milestones);
		}

		public static int GetMilestone(int nPID, int nMID, out MantisMilestone milestone)
		{
			return API.GetMilestone(nPID, nMID, out milestone);
		}

		public static int AddMilestone(MantisMilestone milestone)
		{
			return API.AddMilestone(milestone);
		}

		public static int ModifyMilestone(MantisMilestone milestone)
		{
			return API.ModifyMilestone(milestone);
		}

		public static int DeleteMilestone(int nPID, int nMID)
		{
			return API.DeleteMilestone(nPID, nMID);
		}

		public static int ListCategories(HttpSessionState session, int nPID, out MantisCategoryColl categories)
		{
			return API.ListCategories(nPID, out categories);
		}

		public static int GetCategory(int nPID, int nCID, out MantisCategory category)
		{
			return API.GetCategory(nPID, nCID, out category);
		}

		public static int AddCategory(MantisCategory category)
		{
			return API.AddCategory(category);
		}

		public static int ModifyCategory(MantisCategory category)
		{
			return API.ModifyCategory(category);
		}

		public static int DeleteCategory(int nPID, int nCID)
		{
			return API.DeleteCategory(nPID, nCID);
		}
		#endregion

		#region Field values
		public static int ListItemPriorities(HttpSessionState session, out MantisPriorityColl coll)
		{
			return API.ListItemPriorities(out coll);
		}

		public static int ListItemStatusValues(HttpSessionState session, out MantisStatusColl coll)
		{
			return API.ListItemStatusValues(out coll);
		}

		public static int ListPlatforms(HttpSessionState session, out MantisPlatformColl coll)
		{
			return API.ListPlatforms(out coll);
		}

		public static int ListTypes(HttpSessionState session, out MantisItemTypeColl coll)
		{
			return API.ListItemTypes(out coll);
		}

		public static int[] GetOpenStatusIDs()
		{
			return API.GetOpenStatusIDs();
		}

		public static int ListTimeUnits(bool bForDisplay, out MantisTimeUnit[] units)
		{
			return API.ListTimeUnits(out units);
		}

		public static int ListTimeLogTypes(bool bForDisplay, out MantisTimeLogType[] types)
		{
			return API.ListTimeLogTypes(out types);
		}
		#endregion

		#region Items
		public static bool ValidateItemID(HttpSessionState session, int nItemID)
		{
			return API.ValidateItemID(nItemID);
		}

		public static int ListItemEdit(HttpSessionState session, int nItemID, out MantisItem item)
		{
			return API.ListItemEdit(nItemID, out item);
		}

		public static int ListItemDetails(HttpSessionState session, int nItemID, out MantisItemFullDetail item)
		{
			return API.ListItemDetails(nItemID, out item);
		}

		public static int AddItem(HttpSessionState session, ref MantisItem item)
		{
			// item is passed by ref, so whatever the API sets on it reaches the caller; the page
			// overload of AddItem reads its ID and project afterwards.
			return API.AddItem(GetCurrUIDAndUpdateSession(session), ref item);
		}

		/// <summary>
		/// An item sent by someone who is not logged in: it has no reporter.
		/// </summary>
		public static int AddItemExternal(MantisItem item)
		{
			// Unlike AddItem, no session is read, so this works without a logged-in user.
			return API.AddItem(0, ref item);
		}

		public static int ModifyItem(HttpSessionState session, MantisItem item)
		{
			return API.ModifyItem(GetCurrUIDAndUpdateSession(session), item);
		}

		/// <summary>
		/// Modifies each item, each with the comment; the first failure is returned.
		/// </summary>
		public static int BatchModifyItems(HttpSessionState session, MantisItemColl items, MantisItemComment comment)
		{
			// Every item is modified even after a failure, and only the first non-OK code is kept;
			// e.g. results OK, 5, 7 return 5.
			int nRet = Errors.ET_OK;
			foreach (MantisItem m in items)
			{
				// Each item gets its own copy of the comment, addressed to that item's ID and
				// signed with the session's login; a null comment leaves ChangeComment as it was.
				if (comment != null)
					m.ChangeComment = new MantisItemComment(m.ID, 0, GetCurrLogin(session), comment.Subject, comment.Content) { Html = comment.Html };
				int n = ModifyItem(session, m);
				if (nRet == Errors.ET_OK)
					nRet = n;
			}
			return nRet;
		}

		public static int AddItemComment(HttpSessionState session, MantisItemComment comment)
		{
			// The author is set from the session and replaces any UID the caller put in the
			// comment.
			comment.UID = GetCurrUIDAndUpdateSession(session);
			return API.AddItemComment(comment);
		}

		public static int ModifyItemComment(HttpSessionState session, MantisItemComment comment)
		{
			return API.ModifyItemComment(comment);
		}

		public static int DeleteItemComment(HttpSessionState session, int nItemID, int nMsgID)
		{
			return API.DeleteItemComment(nItemID, nMsgID);
		}

		public static int ListAttachmentInfo(HttpSessionState session, int nMsgID, int nAttID, out MantisItemAttachmentFullDetail att)
		{
			return API.ListAttachmentInfo(nMsgID, nAttID, out att);
		}

		public static int ListItemAudit(HttpSessionState session, int nItemID, out AuditTrailColl coll)
		{
			return API.ListItemAudit(nItemID, out coll);
		}
		#endregion

		#region Queries and summaries
		public static int QueryItems(MantisItemQueryFilter qf, bool bSendDetails, out MantisItemExpandedColl items, out CloudColl clouds)
		{
			return API.QueryItems(qf, bSendDetails, out items, out clouds);
		}

		public static int QueryItems(MantisItemQueryFilter qf, bool bSendDetails, out MantisItemExpandedColl items)
		{
			CloudColl clouds;
			// The clouds are fetched and dropped.
			return QueryItems(qf, bSendDetails, out items, out clouds);
		}

		public static int AddQuery(HttpSessionState session, string strName, MantisItemQueryFilter qf, ref SavedQuery sq)
		{
			// The query's project is the project-level filter when positive, else the single entry
			// of a one-project list, else 0; e.g. no level filter with Projects {4} gives 4, and
			// Projects {4, 9} gives 0.
			int nPID = qf.ProjectLevelFilterID > 0 ? qf.ProjectLevelFilterID : qf.Projects != null && qf.Projects.Length == 1 ? qf.Projects[0] : 0;
			return API.AddQuery(GetCurrUIDAndUpdateSession(session), nPID, strName, qf, out sq);
		}

		public static int GetSavedQuery(HttpSessionState session, int nQID, ref SavedQuery sq)
		{
			return API.GetSavedQuery(GetCurrUIDAndUpdateSession(session), nQID, out sq);
		}

		public static int ListSavedQueries(HttpSessionState session, int nPID, ref SavedQueryColl coll)
		{
			return API.ListSavedQueries(GetCurrUIDAndUpdateSession(session), nPID, out coll);
		}

		public static int ModifyQuery(HttpSessionState session, SavedQuery sq)
		{
			return API.ModifyQuery(GetCurrUIDAndUpdateSession(session), sq);
		}

		public static int DeleteQuery(HttpSessionState session, int nQID)
		{
			return API.DeleteQuery(GetCurrUIDAndUpdateSession(session), nQID);
		}

		/// <summary>
		/// Runs one of the user's saved queries; sq is then the query.
		/// </summary>
		public static int RunSavedQuery(HttpSessionState session, int nQID, bool bSendDetails, ref SavedQuery sq,
			out MantisItemExpandedColl items, out CloudColl clouds)
		{
			// The outs are set first because they must be assigned even when the saved query can't
			// be read.
			items = null;
			clouds = null;
			int nRet = GetSavedQuery(session, nQID, ref sq);
			// Only a successful read runs the query, with the filter stored in it; a failure
			// returns that code, with items and clouds left null.
			return nRet == Errors.ET_OK ? QueryItems(sq.QueryFilter, bSendDetails, out items, out clouds) : nRet;
		}

		public static int ListSummary(HttpSessionState session, int nPID, string strSummaryColumn, out MilestoneSummaryColl summaries)
		{
			return API.ListSummary(nPID, strSummaryColumn, out summaries);
		}

		public static int ListAtAGlance(HttpSessionState session, int nPID, out MilestoneAaGColl coll)
		{
			return API.ListAtAGlance(nPID, GetCurrUIDAndUpdateSession(session), out coll);
		}

		public static int GetOpenItemTags(HttpSessionState session, int nPID, bool bOrderFlatAlpha, out Cloud cloud)
		{
			return API.GetOpenItemTags(GetCurrUIDAndUpdateSession(session), nPID, bOrderFlatAlpha, out cloud);
		}
		#endregion
	}
}
