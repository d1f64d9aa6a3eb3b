/*
 * Reads items and everything attached to them, runs filtered item searches, keeps each user's
 * saved searches and builds per-milestone summaries. ItemColumns and ReadItem are the shared path
 * from a SQL row to an item object: the SELECT's column order is the index order ReadItem reads,
 * and user IDs become logins through a map passed in. QueryItems turns a filter into a
 * parameterized WHERE and ORDER BY over ItemColumns and groups the results into clouds.
 * GetOpenItemTags and ItemsByMilestone reuse it, and the summary methods group ItemsByMilestone's
 * output in memory.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using MantisLib;
using VaultServiceSQL;

namespace MantisServiceAPI
{
	/// <summary>
	/// Items, their comments, attachments, time log and audit trail; queries, summaries and tags.
	/// </summary>
	public static partial class MantisServiceAPI
	{
		#region Reading items
		// The sort columns of MantisItem's ItemSortColumn attributes are the aliases here.
		private const string ItemColumns = "SELECT i.itemid AS iid, i.projectid, i.typeid AS itypeid, i.statusid AS istatusid, i.priorityid AS ipriority, " +
			"i.platformid AS iplatform, i.categoryid, i.milestoneid, i.assigneeuid AS iassignee, i.resolveruid AS iresolver, i.reporteruid AS ireporter, " +
			"i.subject AS msubject, i.details, i.html, i.version AS iversion, i.custom1 AS icustom1, i.custom2 AS icustom2, i.duedate, " +
			"i.timeestimatevalue, i.timeestimateunitid, i.accesstype AS iaccesstype, i.tags AS rawitemtags, i.created AS icreated, " +
			"i.lastmodified AS ilastmodified, i.lastmodifieduid, i.lastcommented, i.lastcommenteduid, p.name AS iprojectname, t.label, s.label, " +
			"pr.label, pl.label, c.label AS icategory, m.name, m.goaldate AS imilestonegoaldate, tu.label, i.msgid " +
			"FROM items i JOIN projects p ON p.projectid = i.projectid LEFT JOIN itemtypes t ON t.id = i.typeid " +
			"LEFT JOIN statuses s ON s.id = i.statusid LEFT JOIN priorities pr ON pr.id = i.priorityid LEFT JOIN platforms pl ON pl.id = i.platformid " +
			"LEFT JOIN categories c ON c.categoryid = i.categoryid LEFT JOIN milestones m ON m.milestoneid = i.milestoneid " +
			"LEFT JOIN timeunits tu ON tu.id = i.timeestimateunitid ";

		/// <summary>
		/// A NULL column, as the LEFT JOINs on lookup tables can give, reads as an empty string.
		/// </summary>
		private static string GetStr(DbDataReader r, int i)
		{
			return r.IsDBNull(i) ? string.Empty : r.GetString(i);
		}

		/// <summary>
		/// A user ID missing from the map, such as 0 for an unassigned item, gives an empty name.
		/// </summary>
		private static string Login(Dictionary<int, string> logins, int nUID)
		{
			string s;
			return logins.TryGetValue(nUID, out s) ? s : string.Empty;
		}

		/// <summary>
		/// Reads one row of ItemColumns by position, so each index here must match the SELECT's
		/// order, with 35 the time unit label and 36 the msgid. Lookup labels can be NULL and go
		/// through GetStr; user names come from the logins map rather than the row. The unit label
		/// is set only when T is MantisItemFullDetail, the type ListItemDetails asks for.
		/// </summary>
		private static T ReadItem<T>(DbDataReader r, Dictionary<int, string> logins) where T : MantisItemExpanded, new()
		{
			T m = new T();
			m.ID = r.GetInt32(0);
			m.ProjectID = r.GetInt32(1);
			m.TypeID = r.GetInt32(2);
			m.StatusID = r.GetInt32(3);
			m.PriorityID = r.GetInt32(4);
			m.PlatformID = r.GetInt32(5);
			m.CategoryID = r.GetInt32(6);
			m.MilestoneID = r.GetInt32(7);
			m.AssigneeID = r.GetInt32(8);
			m.ResolverID = r.GetInt32(9);
			m.ReporterID = r.GetInt32(10);
			m.Description = r.GetString(11);
			m.Details = r.GetString(12);
			m.Html = r.GetBoolean(13);
			m.Version = r.GetString(14);
			m.Custom1 = r.GetString(15);
			m.Custom2 = r.GetString(16);
			m.DueDate = GetDate(r, 17);
			m.TimeEstimateValue = r.GetInt32(18);
			m.TimeEstimateUnitID = r.GetInt32(19);
			m.ItemAccessType = (AccessType)r.GetInt32(20);
			m.Tags = r.GetString(21);
			m.Created = r.GetDateTime(22);
			m.LastModified = r.GetDateTime(23);
			m.LastModifiedUID = r.GetInt32(24);
			m.LastCommented = GetDate(r, 25);
			m.LastCommentedUID = r.GetInt32(26);
			m.Project = r.GetString(27);
			m.Type = GetStr(r, 28);
			m.Status = GetStr(r, 29);
			m.Priority = GetStr(r, 30);
			m.Platform = GetStr(r, 31);
			m.Category = GetStr(r, 32);
			// An item without a milestone (ID 0) is in the pages' group "(None)", with the empty goal date.
			m.Milestone = m.MilestoneID == 0 ? "(None)" : GetStr(r, 33);
			m.MilestoneDate = GetDate(r, 34);
			m.Assignee = Login(logins, m.AssigneeID);
			m.Resolver = Login(logins, m.ResolverID);
			m.Reporter = Login(logins, m.ReporterID);
			m.LastModifiedUser = Login(logins, m.LastModifiedUID);
			m.LastCommentedUser = Login(logins, m.LastCommentedUID);
			m.MsgID = r.GetInt32(36);
			MantisItemFullDetail fd = m as MantisItemFullDetail;
			if (fd != null)
				fd.TimeEstimateUnitLabel = GetStr(r, 35);
			return m;
		}

		/// <summary>
		/// True when at least one item row has this ID.
		/// </summary>
		public static bool ValidateItemID(int nItemID)
		{
			return Convert.ToInt32(Scalar("SELECT count(*) FROM items WHERE itemid = @p0", nItemID)) > 0;
		}

		/// <summary>
		/// An item with its comments, attachments and time log.
		/// </summary>
		public static int ListItemDetails(int nItemID, out MantisItemFullDetail item)
		{
			item = null;
			// Logins are read once up front, and all four queries share one connection.
			Dictionary<int, string> logins = GetUserLogins();
			using (VaultSqlConn conn = Dragnet())
			{
				List<MantisItemFullDetail> l = ReadList(conn, ItemColumns + "WHERE i.itemid = @p0", r => ReadItem<MantisItemFullDetail>(r, logins), nItemID);
				if (l.Count == 0)
					return MantisStatusCode.FailItemIDNotFound;
				item = l[0];
				// Comments come in msgid order, and each gets its poster's login from the same
				// map.
				foreach (MantisItemComment c in ReadList(conn, "SELECT itemid, msgid, userid, posted, subject, html, content FROM comments WHERE itemid = @p0 ORDER BY msgid",
					r => new MantisItemComment(r.GetInt32(0), r.GetInt32(1), r.GetInt32(2), Login(logins, r.GetInt32(2)), r.GetDateTime(3), r.GetString(4), r.GetBoolean(5), r.GetString(6)), nItemID))
					item.Comments.Add(c);
				// Each of the item's attachments goes into AllAttachments. It also goes into the
				// item's own list when its msgid is the item's, or else into the comment with that
				// msgid, whose list is created on first use. An attachment whose msgid matches
				// neither stays only in AllAttachments.
				foreach (MantisItemAttachmentFullDetail a in ReadList(conn, AttachmentColumns + "WHERE itemid = @p0 ORDER BY attid", ReadAttachment, nItemID))
				{
					item.AllAttachments.Add(a);
					if (a.MsgID == item.MsgID)
						item.Attachments.Add(a);
					else
					{
						foreach (MantisItemComment c in item.Comments)
						{
							if (c.MsgID == a.MsgID)
								(c.Attachments = c.Attachments ?? new MantisItemAttachmentColl()).Add(a);
						}
					}
				}
				// Total minutes are the duration times the unit's minutes, with an unknown unit
				// counting as 1. For example, 3 of a unit worth 60 minutes gives 180, and 3 of a
				// missing unit gives 3. Entries come in date order, with entry ID breaking ties.
				item.TimeLogEntries.AddRange(ReadList(conn, "SELECT e.entryid, e.userid, e.logdate, e.durationvalue, e.durationunitid, e.typeid, e.comment, e.durationvalue * COALESCE(u.minutes, 1) " +
					"FROM timelogentries e LEFT JOIN timeunits u ON u.id = e.durationunitid WHERE e.itemid = @p0 ORDER BY e.logdate, e.entryid",
					r => new MantisItemTimeLogEntryFullDetail { TimeLogEntryID = r.GetInt32(0), TimeLogUID = r.GetInt32(1), TimeLogDate = r.GetDateTime(2),
						TimeLogDurationValue = r.GetInt32(3), TimeLogDurationUnitID = r.GetInt32(4), TimeLogTypeID = r.GetInt32(5), TimeLogComment = r.GetString(6),
						TimeLogDurationTotalMinutes = r.GetInt32(7) }, nItemID));
			}
			return MantisStatusCode.Success;
		}
		#endregion

		#region Queries
		private static void AddIn(List<string> where, List<object> values, int[] ids, string strColumn)
		{
			if (ids == null || ids.Length == 0)
				return;
			values.Add(ids);
			where.Add(strColumn + " = ANY(@p" + (values.Count - 1) + ")");
		}

		/// <summary>
		/// Appends a value and returns its placeholder, numbered by its position in values, so the
		/// conditions and values stay in step however many conditions are skipped.
		/// </summary>
		private static string Param(List<object> values, object o)
		{
			values.Add(o);
			return "@p" + (values.Count - 1);
		}

		/// <summary>
		/// The items the filter finds, in its order, and clouds of their field values.
		/// </summary>
		public static int QueryItems(MantisItemQueryFilter qf, bool bSendDetails, out MantisItemExpandedColl items, out CloudColl clouds)
		{
			List<string> where = new List<string>();
			List<object> values = new List<object>();
			// The Projects list wins when it has any IDs; otherwise a positive
			// ProjectLevelFilterID is used alone, and otherwise no project filter is added.
			AddIn(where, values, qf.Projects != null && qf.Projects.Length > 0 ? qf.Projects : qf.ProjectLevelFilterID > 0 ? new int[] { qf.ProjectLevelFilterID } : null, "i.projectid");
			AddIn(where, values, qf.Types, "i.typeid");
			AddIn(where, values, qf.Statuses, "i.statusid");
			AddIn(where, values, qf.Priorities, "i.priorityid");
			AddIn(where, values, qf.Assignees, "i.assigneeuid");
			AddIn(where, values, qf.Resolvers, "i.resolveruid");
			AddIn(where, values, qf.Reporters, "i.reporteruid");
			AddIn(where, values, qf.Platforms, "i.platformid");
			AddIn(where, values, qf.Categories, "i.categoryid");
			AddIn(where, values, qf.Milestones, "i.milestoneid");
			// Version and the two custom fields match whole values, case-insensitively, through
			// lower on both sides.
			if (!string.IsNullOrEmpty(qf.Version))
				where.Add("lower(i.version) = lower(" + Param(values, qf.Version) + ")");
			if (!string.IsNullOrEmpty(qf.CustomLabel1))
				where.Add("lower(i.custom1) = lower(" + Param(values, qf.CustomLabel1) + ")");
			if (!string.IsNullOrEmpty(qf.CustomLabel2))
				where.Add("lower(i.custom2) = lower(" + Param(values, qf.CustomLabel2) + ")");
			// Bounds are in minutes: the estimate times the unit's minutes, with an unknown unit
			// counting as 0. A negative bound leaves that side open.
			if (qf.TimeEstimateMinFrom >= 0)
				where.Add("i.timeestimatevalue * COALESCE(tu.minutes, 0) >= " + Param(values, qf.TimeEstimateMinFrom));
			if (qf.TimeEstimateMinTo >= 0)
				where.Add("i.timeestimatevalue * COALESCE(tu.minutes, 0) <= " + Param(values, qf.TimeEstimateMinTo));
			if (qf.ItemAccessType != AccessType.Undefined)
				where.Add("i.accesstype = " + Param(values, (int)qf.ItemAccessType));
			if (!string.IsNullOrWhiteSpace(qf.Keywords))
			{
				string like = qf.CaseSensitiveKeywords ? " LIKE " : " ILIKE ";
				List<string> words = new List<string>();
				// Keywords are split on spaces and tabs. Each word becomes one condition that is
				// true when the word occurs in any chosen area; the words are then joined with AND
				// when AllInclusiveKeywords is set, or with OR otherwise.
				foreach (string w in qf.Keywords.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries))
				{
					// Backslash is escaped first, then % and _, so the word matches literally
					// inside the surrounding % wildcards; for example 50%_off becomes %50\%\_off%.
					string p = Param(values, "%" + w.Replace("\\", "\\\\").Replace("%", "\\%").Replace("_", "\\_") + "%");
					List<string> areas = new List<string>();
					if ((qf.KeywordAreas & MantisItemQueryFilterKeywordAreas.Description) != 0)
						areas.Add("i.subject" + like + p);
					if ((qf.KeywordAreas & MantisItemQueryFilterKeywordAreas.Detail) != 0)
						areas.Add("i.details" + like + p);
					if ((qf.KeywordAreas & MantisItemQueryFilterKeywordAreas.CommentSubject) != 0)
						areas.Add("EXISTS (SELECT 1 FROM comments k WHERE k.itemid = i.itemid AND k.subject" + like + p + ")");
					if ((qf.KeywordAreas & MantisItemQueryFilterKeywordAreas.CommentContent) != 0)
						areas.Add("EXISTS (SELECT 1 FROM comments k WHERE k.itemid = i.itemid AND k.content" + like + p + ")");
					// A word with no area flag set adds no condition, and when no word adds one,
					// the keyword filter is dropped.
					if (areas.Count > 0)
						words.Add("(" + string.Join(" OR ", areas) + ")");
				}
				if (words.Count > 0)
					where.Add("(" + string.Join(qf.AllInclusiveKeywords ? " AND " : " OR ", words) + ")");
			}
			List<string> dates = new List<string>();
			foreach (KeyValuePair<byte, string> area in new Dictionary<byte, string> { { MantisItemQueryFilterDateItemAreas.Added, "i.created" },
				{ MantisItemQueryFilterDateItemAreas.Updated, "i.lastmodified" }, { MantisItemQueryFilterDateItemAreas.Commented, "i.lastcommented" } })
			{
				// An area counts only when its flag is set and at least one bound is given. The
				// areas that count are joined with OR, so an item matches if any of its chosen
				// dates falls in range.
				if ((qf.DateItemAreas & area.Key) == 0 || (MantisDate.IsEmptyDate(qf.DateFrom) && MantisDate.IsEmptyDate(qf.DateTo)))
					continue;
				List<string> range = new List<string>();
				if (!MantisDate.IsEmptyDate(qf.DateFrom))
					range.Add(area.Value + " >= " + Param(values, qf.DateFrom));
				if (!MantisDate.IsEmptyDate(qf.DateTo))
					range.Add(area.Value + " < " + Param(values, qf.DateTo.Date.AddDays(1)));
				dates.Add("(" + string.Join(" AND ", range) + ")");
			}
			if (dates.Count > 0)
				where.Add("(" + string.Join(" OR ", dates) + ")");
			List<string> tags = new List<string>();
			if (qf.AnyTags != null && qf.AnyTags.Length > 0)
				tags.Add("string_to_array(i.tags, ' ') && " + Param(values, NormalizeTags(qf.AnyTags)));
			if (qf.AllTags != null && qf.AllTags.Length > 0)
				tags.Add("string_to_array(i.tags, ' ') @> " + Param(values, NormalizeTags(qf.AllTags)));
			if (qf.SearchItemsWithNoTags)
				tags.Add("i.tags = ''");
			if (tags.Count > 0)
				where.Add("(" + string.Join(" OR ", tags) + ")");

			List<string> order = new List<string>();
			Hashtable sortColumns = MantisItem.GetSortColumnHash();
			if (qf.Sorts != null)
			{
				foreach (MantisItemQuerySort sort in qf.Sorts)
				{
					// Sort names are looked up in lower case in MantisItem's sort-column table; a
					// null sort or an unknown name is skipped rather than put into the SQL.
					string col = sort == null || sort.Column == null ? null : (string)sortColumns[sort.Column.ToLower()];
					if (col != null)
						order.Add(col + (sort.Ascending ? " ASC" : " DESC"));
				}
			}
			// The item ID is always the last key, so items equal on every chosen column still come
			// in a fixed order.
			order.Add("iid");
			// LIMIT is added only for a positive RowLimit.
			string sql = ItemColumns + (where.Count > 0 ? "WHERE " + string.Join(" AND ", where) : string.Empty) +
				" ORDER BY " + string.Join(", ", order) + (qf.RowLimit > 0 ? " LIMIT " + qf.RowLimit : string.Empty);

			Dictionary<int, string> logins = GetUserLogins();
			items = new MantisItemExpandedColl(Query(sql, r => ReadItem<MantisItemExpanded>(r, logins), values.ToArray()).ToArray());
			// Clouds are built before details are blanked; they do not read Details.
			clouds = MakeClouds(items);
			// Without bSendDetails, the details text is blanked on each returned item.
			if (!bSendDetails)
			{
				foreach (MantisItemExpanded m in items)
					m.Details = string.Empty;
			}
			return MantisStatusCode.Success;
		}

		/// <summary>
		/// Joins the filter's tags into one string and runs it through the same parser as stored
		/// tags, so search terms are compared in the stored form.
		/// </summary>
		private static string[] NormalizeTags(string[] tags)
		{
			return MantisTagParser.ParseAndNormalize(string.Join(" ", tags));
		}

		/// <summary>
		/// A cloud a field: each value the items have, with the number of items that have it.
		/// </summary>
		private static CloudColl MakeClouds(MantisItemExpandedColl items)
		{
			CloudColl clouds = new CloudColl();
			// Each call gets a new random GUID as its QueryGuid.
			clouds.QueryGuid = Guid.NewGuid().ToString();
			// Each field maps an item to (name, ID) pairs: one pair for a plain field, and one
			// pair per tag with the tag as both name and ID.
			var fields = new Dictionary<string, Func<MantisItemExpanded, IEnumerable<KeyValuePair<string, string>>>>
			{
				{ "assignee", m => One(m.AssigneeID, m.Assignee) }, { "category", m => One(m.CategoryID, m.Category) },
				{ "milestone", m => One(m.MilestoneID, m.Milestone) }, { "platform", m => One(m.PlatformID, m.Platform) },
				{ "priority", m => One(m.PriorityID, m.Priority) }, { "project", m => One(m.ProjectID, m.Project) },
				{ "reporter", m => One(m.ReporterID, m.Reporter) }, { "resolver", m => One(m.ResolverID, m.Resolver) },
				{ "status", m => One(m.StatusID, m.Status) }, { "type", m => One(m.TypeID, m.Type) },
				{ "tag", m => MantisTagParser.ParseAndNormalize(m.Tags).Select(t => new KeyValuePair<string, string>(t, t)) }
			};
			foreach (var field in fields)
			{
				Cloud cloud = new Cloud();
				// Pairs with an empty name are dropped, so an unset user or a missing label adds
				// nothing, while milestone 0 still counts under (None). Pairs are grouped by ID;
				// each group's first name is its label and its size its count, and groups are
				// sorted by label ignoring case.
				foreach (var g in items.Cast<MantisItemExpanded>().SelectMany(field.Value).Where(v => v.Key.Length > 0)
					.GroupBy(v => v.Value).OrderBy(g => g.First().Key, StringComparer.OrdinalIgnoreCase))
					cloud.Add(new CloudItem(g.First().Key, g.Key, g.Count()));
				clouds[field.Key] = cloud;
			}
			return clouds;
		}

		private static IEnumerable<KeyValuePair<string, string>> One(int nID, string strName)
		{
			yield return new KeyValuePair<string, string>(strName, nID.ToString());
		}

		/// <summary>
		/// The tags of the open items of a project (0: all projects), with how many items have each.
		/// </summary>
		public static int GetOpenItemTags(int nUID, int nPID, bool bOrderFlatAlpha, out Cloud cloud)
		{
			// Filters on the project (all projects for 0) and the statuses GetOpenStatusIDs gives,
			// and returns only the tag cloud of the result.
			MantisItemQueryFilter qf = new MantisItemQueryFilter();
			if (nPID != 0)
				qf.Projects = new int[] { nPID };
			qf.Statuses = GetOpenStatusIDs();
			MantisItemExpandedColl items;
			CloudColl clouds;
			int nRet = QueryItems(qf, false, out items, out clouds);
			cloud = clouds != null ? clouds["tag"] : null;
			return nRet;
		}

		/// <summary>
		/// One serializer, built once, both writes filters into savedqueries.filter and reads them
		/// back.
		/// </summary>
		private static XmlSerializer _filterXml = new XmlSerializer(typeof(MantisItemQueryFilter));

		private static string FilterToXml(MantisItemQueryFilter qf)
		{
			StringWriter w = new StringWriter();
			_filterXml.Serialize(w, qf);
			return w.ToString();
		}

		private static SavedQuery ReadSavedQuery(DbDataReader r)
		{
			// The stored XML is deserialized into the filter, so the filter column must hold XML
			// in the form FilterToXml writes.
			return new SavedQuery(r.GetInt32(0), r.GetString(1), (MantisItemQueryFilter)_filterXml.Deserialize(new StringReader(r.GetString(2))));
		}

		public static int AddQuery(int nUID, int nPID, string strName, MantisItemQueryFilter qf, out SavedQuery sq)
		{
			// The filter is stored as XML, and the new queryid goes into the returned SavedQuery.
			int nQID = Convert.ToInt32(Scalar("INSERT INTO savedqueries (userid, projectid, name, filter) VALUES (@p0, @p1, @p2, @p3) RETURNING queryid",
				nUID, nPID, strName, FilterToXml(qf)));
			sq = new SavedQuery(nQID, strName, qf);
			return MantisStatusCode.Success;
		}

		/// <summary>
		/// One of the user's saved queries.
		/// </summary>
		public static int GetSavedQuery(int nUID, int nQID, out SavedQuery sq)
		{
			// Only the user's own query is found; a wrong ID or another user's query both give
			// FailIDNotFound.
			List<SavedQuery> l = Query("SELECT queryid, name, filter FROM savedqueries WHERE queryid = @p0 AND userid = @p1", ReadSavedQuery, nQID, nUID);
			sq = l.Count > 0 ? l[0] : null;
			return sq != null ? MantisStatusCode.Success : MantisStatusCode.FailIDNotFound;
		}

		/// <summary>
		/// The user's saved queries of a project; of all projects for 0.
		/// </summary>
		public static int ListSavedQueries(int nUID, int nPID, out SavedQueryColl coll)
		{
			coll = new SavedQueryColl();
			// @p1 = 0 turns off the project condition; results are sorted by name, with queryid
			// breaking ties.
			foreach (SavedQuery sq in Query("SELECT queryid, name, filter FROM savedqueries WHERE userid = @p0 AND (@p1 = 0 OR projectid = @p1) ORDER BY name, queryid",
				ReadSavedQuery, nUID, nPID))
				coll.Add(sq);
			return MantisStatusCode.Success;
		}

		public static int ModifyQuery(int nUID, SavedQuery sq)
		{
			// Both the query ID and the user must match, as in GetSavedQuery.
			return Changed(Execute("UPDATE savedqueries SET name = @p2, filter = @p3 WHERE queryid = @p0 AND userid = @p1",
				sq.QueryID, nUID, sq.Name, FilterToXml(sq.QueryFilter)), MantisStatusCode.FailIDNotFound);
		}

		public static int DeleteQuery(int nUID, int nQID)
		{
			return Changed(Execute("DELETE FROM savedqueries WHERE queryid = @p0 AND userid = @p1", nQID, nUID), MantisStatusCode.FailIDNotFound);
		}
		#endregion

		#region Summaries
		/// <summary>
		/// Maps a lower-case summary column name to the (ID, label) pair an item is grouped by;
		/// ListSummary lowercases the caller's name before the lookup.
		/// </summary>
		private static readonly Dictionary<string, Func<MantisItemExpanded, KeyValuePair<int, string>>> _summaryFields =
			new Dictionary<string, Func<MantisItemExpanded, KeyValuePair<int, string>>>
		{
			{ "platform", m => new KeyValuePair<int, string>(m.PlatformID, m.Platform) },
			{ "status", m => new KeyValuePair<int, string>(m.StatusID, m.Status) },
			{ "assignee", m => new KeyValuePair<int, string>(m.AssigneeID, m.Assignee) },
			{ "resolver", m => new KeyValuePair<int, string>(m.ResolverID, m.Resolver) },
			{ "category", m => new KeyValuePair<int, string>(m.CategoryID, m.Category) },
			{ "priority", m => new KeyValuePair<int, string>(m.PriorityID, m.Priority) },
			{ "reporter", m => new KeyValuePair<int, string>(m.ReporterID, m.Reporter) },
		};

		/// <summary>
		/// Runs QueryItems for the project sorted by milestone, then groups by milestone ID.
		/// GroupBy keeps groups in order of first appearance, so milestones come out in the query's
		/// sort order.
		/// </summary>
		private static List<IGrouping<int, MantisItemExpanded>> ItemsByMilestone(int nPID)
		{
			MantisItemQueryFilter qf = new MantisItemQueryFilter();
			qf.Projects = new int[] { nPID };
			qf.Sorts = new MantisItemQuerySort[] { new MantisItemQuerySort("Milestone", true) };
			MantisItemExpandedColl items;
			CloudColl clouds;
			QueryItems(qf, false, out items, out clouds);
			return items.Cast<MantisItemExpanded>().GroupBy(m => m.MilestoneID).ToList();
		}

		/// <summary>
		/// For each milestone of the project, how many of its items have each value of a field
		/// (one of MantisItem.GetSummaryColumns()): the resolvers of the resolved items, the time
		/// estimates by their minutes.
		/// </summary>
		public static int ListSummary(int nPID, string strSummaryColumn, out MilestoneSummaryColl summaries)
		{
			summaries = new MilestoneSummaryColl();
			Func<MantisItemExpanded, KeyValuePair<int, string>> field;
			// time-estimate, in any letter case, is built here: the grouping key is the estimate
			// in minutes, and the label is the value and the unit name. For example, 2 of a unit
			// worth 60 minutes groups under 120 with label 2 and the unit's name; an unknown unit
			// gives key 0 and just the number. A null or unknown column name returns
			// FailInvalidSummaryColumn before any query.
			if (string.Compare(strSummaryColumn, "time-estimate", true) == 0)
			{
				Dictionary<int, KeyValuePair<string, int>> units = GetTimeUnits();
				KeyValuePair<string, int> none = new KeyValuePair<string, int>(string.Empty, 0);
				field = m => { KeyValuePair<string, int> u = units.ContainsKey(m.TimeEstimateUnitID) ? units[m.TimeEstimateUnitID] : none;
					return new KeyValuePair<int, string>(m.TimeEstimateValue * u.Value, (m.TimeEstimateValue + " " + u.Key).Trim()); };
			}
			else if (strSummaryColumn == null || !_summaryFields.TryGetValue(strSummaryColumn.ToLower(), out field))
				return MantisStatusCode.FailInvalidSummaryColumn;
			// For resolver, only items whose status is Resolved are counted; every other column
			// counts all items.
			bool bResolved = string.Compare(strSummaryColumn, "resolver", true) == 0;
			foreach (IGrouping<int, MantisItemExpanded> milestone in ItemsByMilestone(nPID))
			{
				// Name and goal date come from the milestone's first item; all items in a group
				// share the milestone ID.
				MilestoneSummary ms = new MilestoneSummary { MilestoneID = milestone.Key, MilestoneName = milestone.First().Milestone, GoalDate = milestone.First().MilestoneDate };
				// Groups by the whole (ID, label) pair and orders the groups by ID.
				foreach (var g in milestone.Where(m => !bResolved || m.StatusID == (int)StatusVal.Resolved).GroupBy(field).OrderBy(g => g.Key.Key))
					ms.SummaryItems.Add(new SummaryItem { ID = g.Key.Key, Label = g.Key.Value, Count = g.Count() });
				summaries.Add(ms);
			}
			return MantisStatusCode.Success;
		}

		/// <summary>
		/// For each milestone of the project, how many of its items are open, resolved (to be
		/// verified), the user's, urgent or unassigned (see MilestoneAaG).
		/// </summary>
		public static int ListAtAGlance(int nPID, int nUID, out MilestoneAaGColl coll)
		{
			coll = new MilestoneAaGColl();
			MantisStatusColl statuses;
			ListItemStatusValues(out statuses);
			// Each status ID is mapped to its meaning from the status list; an ID not in the list
			// counts as Undefined, so it is neither open nor resolved.
			Func<MantisItemExpanded, ItemStatusType> meaning = m => statuses.Find(m.StatusID) != null ? statuses.Find(m.StatusID).StatusMeaning : ItemStatusType.Undefined;
			foreach (IGrouping<int, MantisItemExpanded> milestone in ItemsByMilestone(nPID))
			{
				List<MantisItemExpanded> open = milestone.Where(m => meaning(m) == ItemStatusType.Open).ToList();
				List<MantisItemExpanded> resolved = milestone.Where(m => meaning(m) == ItemStatusType.Completed).ToList();
				// Unresolved counts items whose status means Completed. MyOpen counts open items
				// assigned to the user, MyUnresolved counts completed items the user resolved,
				// Urgent counts open items of Urgent priority, and Unassigned counts open items
				// with assignee 0.
				coll.Add(new MilestoneAaG { MilestoneID = milestone.Key, Milestone = milestone.First().Milestone, GoalDate = milestone.First().MilestoneDate,
					Open = open.Count, Unresolved = resolved.Count, MyOpen = open.Count(m => m.AssigneeID == nUID), MyUnresolved = resolved.Count(m => m.ResolverID == nUID),
					Urgent = open.Count(m => m.PriorityID == (int)PriorityVal.Urgent), Unassigned = open.Count(m => m.AssigneeID == 0) });
			}
			return MantisStatusCode.Success;
		}
		#endregion
	}
}
