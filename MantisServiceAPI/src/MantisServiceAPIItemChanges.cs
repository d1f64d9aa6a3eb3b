/*
 * Writes items and their parts to the database, and reads back the single rows that edits and the
 * audit trail need. AddItem and ModifyItem each open one connection from Dragnet and start a
 * transaction. They write the item row through ItemFields and ItemParams, then hand the same
 * connection to WriteItemParts, which writes the change comment, the item's own attachments and
 * the time log before the single commit. ModifyItem first loads the stored item through
 * ListItemEdit, so it can skip unchanged items and write an audittrail row for each changed field.
 * The comment, attachment and time log methods reuse the same private writers on a connection of
 * their own.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using MantisLib;
using VaultServiceSQL;

namespace MantisServiceAPI
{
	/// <summary>
	/// Adding and changing items, with their comments, attachments, time log and audit trail.
	/// </summary>
	public static partial class MantisServiceAPI
	{
		#region Items
		// Set from ItemParams: @p1 to @p22.
		private static readonly string[] ItemFields = { "projectid", "typeid", "statusid", "priorityid", "platformid", "categoryid", "milestoneid",
			"assigneeuid", "resolveruid", "reporteruid", "subject", "details", "html", "version", "custom1", "custom2", "duedate", "timeestimatevalue",
			"timeestimateunitid", "accesstype", "tags", "lastmodifieduid" };

		/// <summary>
		/// Builds the parameter array for both the INSERT and the UPDATE. Index 0 is the item's ID,
		/// named only by the UPDATE's WHERE; indexes 1 to 22 follow ItemFields in order, so a new
		/// column must go in the same place in both. Tags are parsed, normalized and joined back
		/// into one string before storage, and nUID goes in as lastmodifieduid.
		/// </summary>
		private static object[] ItemParams(MantisItemBase m, int nUID)
		{
			return new object[] { m.ID, m.ProjectID, m.TypeID, m.StatusID, m.PriorityID, m.PlatformID, m.CategoryID, m.MilestoneID, m.AssigneeID,
				m.ResolverID, m.ReporterID, m.Description, m.Details, m.Html, m.Version, m.Custom1, m.Custom2, DbDate(m.DueDate), m.TimeEstimateValue,
				m.TimeEstimateUnitID, (int)m.ItemAccessType, MantisTagParser.ConvertToString(MantisTagParser.ParseAndNormalize(m.Tags)), nUID };
		}

		/// <summary>
		/// Adds the item, reported by the user unless it names a reporter, with its comment,
		/// attachments and time log; item.ID is then its ID. A blank description is refused.
		/// </summary>
		public static int AddItem(int nUID, ref MantisItem item)
		{
			// A null item, or a description that is empty or only white space, is refused before
			// any connection opens.
			if (item == null || string.IsNullOrWhiteSpace(item.Description))
				return MantisStatusCode.InvalidData;
			// A reporter ID of 0 means none was named, so the caller becomes the reporter; a
			// status of 0 likewise becomes Open. Both changes land on the caller's object, which
			// is passed by ref.
			if (item.ReporterID == 0)
				item.ReporterID = nUID;
			if (item.StatusID == 0)
				item.StatusID = (int)StatusVal.Open;
			using (VaultSqlConn conn = Dragnet())
			{
				conn.BeginTransaction();
				// The column list and placeholders come from ItemFields, giving @p1 to @p22. @p0,
				// the item's current ID, is passed but never named. The new ID comes back through
				// RETURNING and is stored on item before WriteItemParts needs it.
				item.ID = Convert.ToInt32(conn.ExecuteScalar("INSERT INTO items (" + string.Join(", ", ItemFields) + ") VALUES (" +
					string.Join(", ", Enumerable.Range(1, ItemFields.Length).Select(i => "@p" + i)) + ") RETURNING itemid", ItemParams(item, nUID)));
				// Runs inside the same transaction, so the comment, attachments and time log are
				// committed together with the item row.
				WriteItemParts(conn, nUID, item);
				// A failed commit returns FailDBTransaction and skips the log message.
				if (!conn.CommitTransaction())
					return MantisStatusCode.FailDBTransaction;
			}
			LogMessage(DNLogEntryType.Information, "Item " + item.ID + " added by user " + nUID);
			return MantisStatusCode.Success;
		}

		/// <summary>
		/// Writes the changed fields, each kept in the audit trail, and the item's added comment,
		/// attachments and time log changes.
		/// </summary>
		public static int ModifyItem(int nUID, MantisItem item)
		{
			MantisItem old;
			// Loads the stored item to compare against; an unknown ID returns ListItemEdit's
			// status and writes nothing.
			int nRet = ListItemEdit(item.ID, out old);
			if (nRet != MantisStatusCode.Success)
				return nRet;
			if (string.IsNullOrWhiteSpace(item.Description))
				return MantisStatusCode.InvalidData;
			// When HasItemChanged finds no difference, and the three time log lists and the
			// deleted attachments are all null, nothing is written and Success is returned.
			if (!old.HasItemChanged(item) && item.AddedTimeLogEntries == null && item.ModifiedTimeLogEntries == null &&
				item.DeletedTimeLogEntries == null && item.DeletedAttachments == null)
				return MantisStatusCode.Success;
			using (VaultSqlConn conn = Dragnet())
			{
				conn.BeginTransaction();
				// The SET list pairs each field with @p(i+1), the same numbering ItemParams uses,
				// while @p0 selects the row; lastmodified is taken from the database clock.
				conn.ExecuteNonQuery("UPDATE items SET lastmodified = now(), " + string.Join(", ", ItemFields.Select((f, i) => f + " = @p" + (i + 1))) +
					" WHERE itemid = @p0", ItemParams(item, nUID));
				// Each entry pairs a field's audit name with its stored and new values. Tags are
				// normalized here as in ItemParams, so the comparison is made against the form
				// that is stored.
				foreach (KeyValuePair<string, object[]> f in new Dictionary<string, object[]>
				{
					{ "PROJECT", new object[] { old.ProjectID, item.ProjectID } }, { "TYPE", new object[] { old.TypeID, item.TypeID } },
					{ "STATUS", new object[] { old.StatusID, item.StatusID } }, { "PRIORITY", new object[] { old.PriorityID, item.PriorityID } },
					{ "PLATFORM", new object[] { old.PlatformID, item.PlatformID } }, { "CATEGORY", new object[] { old.CategoryID, item.CategoryID } },
					{ "MILESTONE", new object[] { old.MilestoneID, item.MilestoneID } }, { "ASSIGNEE", new object[] { old.AssigneeID, item.AssigneeID } },
					{ "RESOLVER", new object[] { old.ResolverID, item.ResolverID } }, { "DESCRIPTION", new object[] { old.Description, item.Description } },
					{ MantisDefines.AUDIT_DETAILS, new object[] { old.Details, item.Details } }, { "VERSION", new object[] { old.Version, item.Version } },
					{ "CUSTOM1", new object[] { old.Custom1, item.Custom1 } }, { "CUSTOM2", new object[] { old.Custom2, item.Custom2 } },
					{ "DUE DATE", new object[] { old.DueDate, item.DueDate } }, { "TIME ESTIMATE", new object[] { old.TimeEstimateValue, item.TimeEstimateValue } },
					{ MantisDefines.AUDIT_ACCESS_TYPE, new object[] { (int)old.ItemAccessType, (int)item.ItemAccessType } },
					{ "TAGS", new object[] { old.Tags, MantisTagParser.ConvertToString(MantisTagParser.ParseAndNormalize(item.Tags)) } }
				})
				{
					// object.Equals compares boxed values by value, so a stored ID of 5 against a
					// new 5 is skipped and only real changes get an audit row.
					if (object.Equals(f.Value[0], f.Value[1]))
						continue;
					// Both values are written as text through ToString; the returned auditid is
					// kept for the DETAILS case below.
					object auditID = conn.ExecuteScalar("INSERT INTO audittrail (itemid, userid, fieldname, oldvalue, newvalue) VALUES (@p0, @p1, @p2, @p3, @p4) RETURNING auditid",
						item.ID, nUID, f.Key, f.Value[0].ToString(), f.Value[1].ToString());
					// The details' change is shown as a diff, found by the DETAILS row's ID.
					if (f.Key == MantisDefines.AUDIT_DETAILS)
						conn.ExecuteNonQuery("INSERT INTO audittrail (itemid, userid, fieldname, newvalue) VALUES (@p0, @p1, @p2, @p3)",
							item.ID, nUID, MantisDefines.AUDIT_DETAIL_DIFFERENCES, auditID.ToString());
				}
				// Runs after the audit rows and in the same transaction: the change comment, new
				// and deleted attachments, and time log edits.
				WriteItemParts(conn, nUID, item);
				if (!conn.CommitTransaction())
					return MantisStatusCode.FailDBTransaction;
			}
			return MantisStatusCode.Success;
		}

		/// <summary>
		/// Writes an item's parts in a fixed order on the caller's connection. The change comment
		/// is first given the item ID and the caller's UID, which WriteComment uses to insert the
		/// comment and to stamp lastcommented. The item's own attachments belong to the message ID
		/// held in the item row's msgid, which is read back here; they are kept apart from the
		/// comment's attachments, which WriteComment writes.
		/// </summary>
		private static void WriteItemParts(VaultSqlConn conn, int nUID, MantisItem item)
		{
			if (item.ChangeComment != null)
			{
				item.ChangeComment.ID = item.ID;
				item.ChangeComment.UID = nUID;
				WriteComment(conn, item.ChangeComment);
			}
			WriteAttachments(conn, item.ID, Convert.ToInt32(conn.ExecuteScalar("SELECT msgid FROM items WHERE itemid = @p0", item.ID)),
				item.AddedAttachments, item.DeletedAttachments);
			WriteTimeLog(conn, nUID, item.ID, item.AddedTimeLogEntries, item.ModifiedTimeLogEntries, item.DeletedTimeLogEntries);
		}

		/// <summary>
		/// Applies the three lists in turn: added, then modified, then deleted; a null list counts
		/// as empty. Modified and deleted rows match on both entryid and itemid, so an entry ID of
		/// another item changes nothing.
		/// </summary>
		private static void WriteTimeLog(VaultSqlConn conn, int nUID, int nItemID, IEnumerable<MantisItemTimeLogEntryFullDetail> added,
			IEnumerable<MantisItemTimeLogEntryFullDetail> modified, IEnumerable<MantisItemTimeLogEntryFullDetail> deleted)
		{
			// Each new entry gets its database ID back. A TimeLogUID of 0 falls back to the acting
			// user, an empty date falls back to DateTime.Now, and a null comment is stored as an
			// empty string.
			foreach (MantisItemTimeLogEntryFullDetail e in added ?? Enumerable.Empty<MantisItemTimeLogEntryFullDetail>())
				e.TimeLogEntryID = Convert.ToInt32(conn.ExecuteScalar("INSERT INTO timelogentries (itemid, userid, logdate, durationvalue, durationunitid, typeid, comment) " +
					"VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6) RETURNING entryid", nItemID, e.TimeLogUID != 0 ? e.TimeLogUID : nUID,
					MantisDate.IsEmptyDate(e.TimeLogDate) ? DateTime.Now : e.TimeLogDate, e.TimeLogDurationValue, e.TimeLogDurationUnitID, e.TimeLogTypeID, e.TimeLogComment ?? string.Empty));
			foreach (MantisItemTimeLogEntryFullDetail e in modified ?? Enumerable.Empty<MantisItemTimeLogEntryFullDetail>())
				conn.ExecuteNonQuery("UPDATE timelogentries SET logdate = @p2, durationvalue = @p3, durationunitid = @p4, typeid = @p5, comment = @p6 WHERE entryid = @p0 AND itemid = @p1",
					e.TimeLogEntryID, nItemID, e.TimeLogDate, e.TimeLogDurationValue, e.TimeLogDurationUnitID, e.TimeLogTypeID, e.TimeLogComment ?? string.Empty);
			foreach (MantisItemTimeLogEntryFullDetail e in deleted ?? Enumerable.Empty<MantisItemTimeLogEntryFullDetail>())
				conn.ExecuteNonQuery("DELETE FROM timelogentries WHERE entryid = @p0 AND itemid = @p1", e.TimeLogEntryID, nItemID);
		}

		/// <summary>
		/// Adds, changes or deletes (the one given non-null) an item's time log entries.
		/// </summary>
		public static int ChangeTimeLog(int nUID, int nItemID, MantisItemTimeLogEntryFullDetailColl added,
			MantisItemTimeLogEntryFullDetailColl modified, MantisItemTimeLogEntryFullDetailColl deleted)
		{
			// The item must exist; any of the three lists that is not null is then applied by
			// WriteTimeLog.
			if (!ValidateItemID(nItemID))
				return MantisStatusCode.FailItemIDNotFound;
			using (VaultSqlConn conn = Dragnet())
				WriteTimeLog(conn, nUID, nItemID, added, modified, deleted);
			return MantisStatusCode.Success;
		}

		public static int DeleteItem(int nItemID)
		{
			return Changed(Execute("DELETE FROM items WHERE itemid = @p0", nItemID), MantisStatusCode.FailItemIDNotFound);
		}

		/// <summary>
		/// The item as it is edited: its fields without comments.
		/// </summary>
		public static int ListItemEdit(int nItemID, out MantisItem item)
		{
			// The logins map is left empty, so Login gives empty names for assignee, resolver,
			// reporter and the last users; only the IDs are filled.
			item = null;
			Dictionary<int, string> logins = new Dictionary<int, string>();
			List<MantisItemExpanded> l = Query(ItemColumns + "WHERE i.itemid = @p0", r => ReadItem<MantisItemExpanded>(r, logins), nItemID);
			if (l.Count == 0)
				return MantisStatusCode.FailItemIDNotFound;
			// The expanded row is turned into a MantisItem through its constructor.
			item = new MantisItem(l[0]);
			return MantisStatusCode.Success;
		}
		#endregion

		#region Comments and attachments
		/// <summary>
		/// Inserts the comment for item c.ID by user c.UID and stores the new msgid on c. It then
		/// marks the item as last commented by that user now, and writes the comment's attachments
		/// under that msgid, which must be set first because the new attachment rows are keyed by
		/// it. A null subject or content is stored as an empty string.
		/// </summary>
		private static void WriteComment(VaultSqlConn conn, MantisItemComment c)
		{
			c.MsgID = Convert.ToInt32(conn.ExecuteScalar("INSERT INTO comments (itemid, userid, subject, html, content) VALUES (@p0, @p1, @p2, @p3, @p4) RETURNING msgid",
				c.ID, c.UID, c.Subject ?? string.Empty, c.Html, c.Content ?? string.Empty));
			conn.ExecuteNonQuery("UPDATE items SET lastcommented = now(), lastcommenteduid = @p1 WHERE itemid = @p0", c.ID, c.UID);
			WriteAttachments(conn, c.ID, c.MsgID, c.AddedAttachments, c.DeletedAttachments);
		}

		/// <summary>
		/// Copies each added attachment's stream from its current position to the end into memory.
		/// filelength is therefore the number of bytes actually stored, and a null stream stores
		/// empty content of length 0. The new attid is written back onto each attachment. Deletions
		/// match attid and nItemID together, so an attachment of another item is left alone; either
		/// list may be null.
		/// </summary>
		private static void WriteAttachments(VaultSqlConn conn, int nItemID, int nMsgID, MantisItemAttachmentFullDetailColl added, MantisItemAttachmentColl deleted)
		{
			if (added != null)
			{
				foreach (MantisItemAttachmentFullDetail a in added)
				{
					MemoryStream content = new MemoryStream();
					if (a.AttStream != null)
						a.AttStream.CopyTo(content);
					a.AttID = Convert.ToInt32(conn.ExecuteScalar("INSERT INTO attachments (itemid, msgid, filename, description, contenttype, filelength, filecrc, content) " +
						"VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7) RETURNING attid", nItemID, nMsgID, a.FileName ?? string.Empty, a.Description ?? string.Empty,
						a.ContentType ?? string.Empty, content.Length, a.FileCRC, content.ToArray()));
				}
			}
			if (deleted != null)
			{
				foreach (MantisItemAttachment a in deleted)
					conn.ExecuteNonQuery("DELETE FROM attachments WHERE attid = @p0 AND itemid = @p1", a.AttID, nItemID);
			}
		}

		/// <summary>
		/// Adds a comment (comment.ID: the item) by comment.UID; comment.MsgID is then its ID.
		/// </summary>
		public static int AddItemComment(MantisItemComment comment)
		{
			// An unknown item ID is refused before the insert.
			if (!ValidateItemID(comment.ID))
				return MantisStatusCode.FailItemIDNotFound;
			using (VaultSqlConn conn = Dragnet())
				WriteComment(conn, comment);
			return MantisStatusCode.Success;
		}

		public static int ModifyItemComment(MantisItemComment comment)
		{
			using (VaultSqlConn conn = Dragnet())
			{
				// The row must match both msgid and item ID. Zero rows affected means there is no
				// such comment on that item, and the attachments are then not touched.
				int nRows = conn.ExecuteNonQuery("UPDATE comments SET subject = @p2, html = @p3, content = @p4 WHERE msgid = @p0 AND itemid = @p1",
					comment.MsgID, comment.ID, comment.Subject ?? string.Empty, comment.Html, comment.Content ?? string.Empty);
				if (nRows == 0)
					return MantisStatusCode.FailMsgIDNotFound;
				// New and deleted attachments are written under the comment's msgid.
				WriteAttachments(conn, comment.ID, comment.MsgID, comment.AddedAttachments, comment.DeletedAttachments);
			}
			return MantisStatusCode.Success;
		}

		public static int DeleteItemComment(int nItemID, int nMsgID)
		{
			return Changed(Execute("DELETE FROM comments WHERE itemid = @p0 AND msgid = @p1", nItemID, nMsgID), MantisStatusCode.FailMsgIDNotFound);
		}

		/// <summary>
		/// The column order here is the index order ReadAttachment reads; the content column is
		/// left out and read separately only when needed.
		/// </summary>
		private const string AttachmentColumns = "SELECT attid, msgid, filename, description, contenttype, filelength, filecrc FROM attachments ";

		private static MantisItemAttachmentFullDetail ReadAttachment(DbDataReader r)
		{
			return new MantisItemAttachmentFullDetail { AttID = r.GetInt32(0), MsgID = r.GetInt32(1), FileName = r.GetString(2), Description = r.GetString(3),
				ContentType = r.GetString(4), FileLength = r.GetInt64(5), FileCRC = r.GetInt64(6) };
		}

		/// <summary>
		/// Adds attachments to a message: an item's or a comment's.
		/// </summary>
		public static int AddAttachments(int nMsgID, MantisItemAttachmentFullDetailColl atts)
		{
			using (VaultSqlConn conn = Dragnet())
			{
				// The message ID may be an item's own msgid or a comment's, so the UNION looks in
				// both to find the item the attachments must carry. A null result is taken as no
				// such message.
				object o = conn.ExecuteScalar("SELECT itemid FROM items WHERE msgid = @p0 UNION SELECT itemid FROM comments WHERE msgid = @p0", nMsgID);
				if (o == null)
					return MantisStatusCode.FailMsgIDNotFound;
				// Only additions are written here; the deleted list is null.
				WriteAttachments(conn, Convert.ToInt32(o), nMsgID, atts, null);
			}
			return MantisStatusCode.Success;
		}

		public static int DeleteAttachment(int nMsgID, int nAttID)
		{
			return Changed(Execute("DELETE FROM attachments WHERE msgid = @p0 AND attid = @p1", nMsgID, nAttID), MantisStatusCode.FailAttIDNotFound);
		}

		/// <summary>
		/// An attachment of a message (an item's or a comment's) with its content.
		/// </summary>
		public static int GetAttachment(int nMsgID, int nAttID, out MantisItemAttachmentFullDetail att)
		{
			att = null;
			using (VaultSqlConn conn = Dragnet())
			{
				// Matches attid and msgid together, so an attachment ID under a different message
				// is reported as not found.
				List<MantisItemAttachmentFullDetail> l = ReadList(conn, AttachmentColumns + "WHERE attid = @p0 AND msgid = @p1", ReadAttachment, nAttID, nMsgID);
				if (l.Count == 0)
					return MantisStatusCode.FailAttIDNotFound;
				att = l[0];
				// The content is fetched in a second query on the same connection and wrapped in a
				// new MemoryStream that starts at position 0.
				att.AttStream = new MemoryStream((byte[])conn.ExecuteScalar("SELECT content FROM attachments WHERE attid = @p0", nAttID));
			}
			return MantisStatusCode.Success;
		}

		/// <summary>
		/// An attachment of a comment (msgID) or of the item (its msgid), without its content.
		/// </summary>
		public static int ListAttachmentInfo(int nMsgID, int nAttID, out MantisItemAttachmentFullDetail att)
		{
			// The same metadata lookup as GetAttachment without the second query, so AttStream
			// stays as ReadAttachment leaves it.
			List<MantisItemAttachmentFullDetail> l = Query(AttachmentColumns + "WHERE attid = @p0 AND msgid = @p1", ReadAttachment, nAttID, nMsgID);
			att = l.Count > 0 ? l[0] : null;
			return att != null ? MantisStatusCode.Success : MantisStatusCode.FailAttIDNotFound;
		}
		#endregion

		#region Audit trail
		/// <summary>
		/// The old and new values of a field's change by a user at a time.
		/// </summary>
		public static int ListItemAuditField(int nItemID, int nUID, DateTime dtWhen, string strField, out string[] pair)
		{
			// All four keys must match, including whenchanged to the exact stored time. The first
			// matching row is returned, and no row gives FailIDNotFound.
			List<string[]> l = Query("SELECT oldvalue, newvalue FROM audittrail WHERE itemid = @p0 AND userid = @p1 AND whenchanged = @p2 AND fieldname = @p3",
				r => new string[] { r.GetString(0), r.GetString(1) }, nItemID, nUID, dtWhen, strField);
			pair = l.Count > 0 ? l[0] : null;
			return pair != null ? MantisStatusCode.Success : MantisStatusCode.FailIDNotFound;
		}

		/// <summary>
		/// The lines that a change of the item's details (its DETAILS row's ID) changed.
		/// </summary>
		public static int ListAuditTrailDiffItem(int nItemID, long nAuditID, out ItemDetailsDiffList diffs)
		{
			string[] pair;
			// Finds the DETAILS row by the ID that the AUDIT_DETAIL_DIFFERENCES row holds,
			// narrowing the long ID to int for the query. The diff list is then built from that
			// row's old and new details text.
			List<string[]> l = Query("SELECT oldvalue, newvalue FROM audittrail WHERE itemid = @p0 AND auditid = @p1 AND fieldname = @p2",
				r => new string[] { r.GetString(0), r.GetString(1) }, nItemID, (int)nAuditID, MantisDefines.AUDIT_DETAILS);
			pair = l.Count > 0 ? l[0] : null;
			diffs = pair != null ? new ItemDetailsDiffList(pair[0], pair[1]) : null;
			return pair != null ? MantisStatusCode.Success : MantisStatusCode.FailIDNotFound;
		}

		public static int ListItemAudit(int nItemID, out AuditTrailColl coll)
		{
			coll = new AuditTrailColl();
			// User IDs become logins through one map read up front; an ID missing from it gives an
			// empty login.
			Dictionary<int, string> logins = GetUserLogins();
			// Ordered by time, with auditid breaking ties among rows of the same time.
			foreach (AuditTrail a in Query("SELECT itemid, userid, whenchanged, fieldname, oldvalue, newvalue FROM audittrail WHERE itemid = @p0 ORDER BY whenchanged, auditid",
				r => new AuditTrail { ItemID = r.GetInt32(0), UserID = r.GetInt32(1), UserLogin = Login(logins, r.GetInt32(1)), WhenChanged = r.GetDateTime(2),
					FieldName = r.GetString(3), OldValue = r.GetString(4), NewValue = r.GetString(5) }, nItemID))
				coll.Add(a);
			return MantisStatusCode.Success;
		}
		#endregion
	}
}
