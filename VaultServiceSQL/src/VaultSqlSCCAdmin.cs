using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using VaultLib;

namespace VaultServiceSQL
{
	/// <summary>
	/// Queries of the source control database that administer it: repositories, check-outs,
	/// labels, integrations, folder export, and its backup.
	/// </summary>
	public sealed partial class VaultSqlSCC
	{
		#region Repositories
		/// <summary>
		/// Renames a repository and sets its folder security: ObjectNotFound, DuplicateName or Success.
		/// </summary>
		public static int EditRepository(VaultSqlConn conn, int nRepID, string strName, bool bSecurityEnabled)
		{
			if (conn.ExecuteScalar("SELECT repid FROM repositories WHERE NOT deleted AND lower(name) = lower(@p0) AND repid <> @p1", strName, nRepID) != null)
				return VaultClientException.DuplicateName;
			return conn.ExecuteNonQuery("UPDATE repositories SET name = @p1, securityenabled = @p2 WHERE repid = @p0 AND NOT deleted", nRepID, strName, bSecurityEnabled) > 0
				? VaultClientException.Success : VaultClientException.ObjectNotFound;
		}

		public static bool SetRepositorySecurity(VaultSqlConn conn, int nRepID, bool bSecurityEnabled)
		{
			return conn.ExecuteNonQuery("UPDATE repositories SET securityenabled = @p1 WHERE repid = @p0 AND NOT deleted", nRepID, bSecurityEnabled) > 0;
		}

		/// <summary>
		/// Deletes a repository with all its files and history; false when there is none.
		/// </summary>
		public static bool DeleteRepository(VaultSqlConn conn, int nRepID)
		{
			return conn.ExecuteNonQuery("DELETE FROM repositories WHERE repid = @p0", nRepID) > 0;
		}

		/// <summary>
		/// Ends every check-out of an object of a repository; false when it had none.
		/// </summary>
		public static bool DeleteCheckOuts(VaultSqlConn conn, int nRepID, long nObjID)
		{
			return ReleaseCheckOuts(conn, nRepID, nObjID, 0, null) != -1;
		}
		#endregion

		#region Integrations
		public static int AddIntegration(VaultSqlConn conn, int nTypeID, int nRepID, string strConnectString, bool bActive, bool bReadOnly)
		{
			return Convert.ToInt32(conn.ExecuteScalar("INSERT INTO integrations (typeid, repid, connectstring, active, readonly) VALUES (@p0, @p1, @p2, @p3, @p4) RETURNING integrationid",
				nTypeID, nRepID, strConnectString ?? string.Empty, bActive, bReadOnly));
		}

		public static bool EditIntegration(VaultSqlConn conn, int nIntegrationID, string strConnectString, bool bActive, bool bReadOnly)
		{
			return conn.ExecuteNonQuery("UPDATE integrations SET connectstring = @p1, active = @p2, readonly = @p3 WHERE integrationid = @p0",
				nIntegrationID, strConnectString ?? string.Empty, bActive, bReadOnly) > 0;
		}

		public static bool DeleteIntegration(VaultSqlConn conn, int nIntegrationID)
		{
			return conn.ExecuteNonQuery("DELETE FROM integrations WHERE integrationid = @p0", nIntegrationID) > 0;
		}

		/// <summary>
		/// Adds a source (ID 0) and sets its ID, or renames it; false when there is no source of that ID.
		/// </summary>
		public static bool AddOrEditExternalSource(VaultSqlConn conn, VaultExternalSource source)
		{
			if (source.ID == 0)
			{
				source.ID = Convert.ToInt32(conn.ExecuteScalar("INSERT INTO externalsources (name) VALUES (@p0) RETURNING sourceid", source.Name ?? string.Empty));
				return true;
			}
			return conn.ExecuteNonQuery("UPDATE externalsources SET name = @p1 WHERE sourceid = @p0", source.ID, source.Name ?? string.Empty) > 0;
		}
		#endregion

		#region Labels
		public static bool LabelExists(VaultSqlConn conn, int nRepID, long nLabelID)
		{
			return conn.ExecuteScalar("SELECT labelid FROM labels WHERE repid = @p0 AND labelid = @p1", nRepID, nLabelID) != null;
		}

		public static List<VaultLabelPromotion> GetLabelPromotions(VaultSqlConn conn, long nLabelID)
		{
			List<VaultLabelPromotion> list = new List<VaultLabelPromotion>();
			using (DbDataReader r = conn.ExecuteReader("SELECT labelid, objid, fromobjverid, toobjverid, userlogin, promotiondate FROM labelpromotions WHERE labelid = @p0 ORDER BY promotiondate", nLabelID))
			{
				while (r.Read())
				{
					VaultLabelPromotion p = new VaultLabelPromotion();
					p.LabelID = r.GetInt64(0);
					p.ObjID = r.GetInt64(1);
					p.FromObjVerID = r.GetInt64(2);
					p.ToObjVerID = r.GetInt64(3);
					p.UserLogin = r.GetString(4);
					p.PromotionDate = new VaultDateTime(r.GetDateTime(5), VaultDateTime.LocalKind);
					list.Add(p);
				}
			}
			return list;
		}

		/// <summary>
		/// Points a label's item at another version of its object and records the promotion;
		/// false when the label holds no such object or that version is not one of it.
		/// </summary>
		public static bool PromoteLabelItem(VaultSqlConn conn, long nLabelID, long nObjID, long nObjVerID, string strUserLogin)
		{
			object from = conn.ExecuteScalar("SELECT i.objverid FROM labelitems i JOIN fsobjectversions v ON v.objid = i.objid AND v.objverid = @p2 WHERE i.labelid = @p0 AND i.objid = @p1",
				nLabelID, nObjID, nObjVerID);
			if (from == null)
				return false;
			conn.ExecuteNonQuery("UPDATE labelitems SET objverid = @p2 WHERE labelid = @p0 AND objid = @p1", nLabelID, nObjID, nObjVerID);
			conn.ExecuteNonQuery("INSERT INTO labelpromotions (labelid, objid, fromobjverid, toobjverid, userlogin) VALUES (@p0, @p1, @p2, @p3, @p4)",
				nLabelID, nObjID, Convert.ToInt64(from), nObjVerID, strUserLogin);
			return true;
		}

		/// <summary>
		/// The labels put on any of the objects, and (bHolding) also those that hold one of them.
		/// </summary>
		public static List<long> GetLabelIDs(VaultSqlConn conn, long[] objIDs, bool bHolding)
		{
			List<long> ids = new List<long>();
			using (DbDataReader r = conn.ExecuteReader("SELECT labelid FROM labels WHERE objid = ANY(@p0) UNION " +
				"SELECT labelid FROM labelitems WHERE @p1 AND objid = ANY(@p0) ORDER BY 1", objIDs, bHolding))
			{
				while (r.Read())
					ids.Add(r.GetInt64(0));
			}
			return ids;
		}
		#endregion

		#region Folder export
		/// <summary>
		/// The revision a transaction of a repository made, or 0.
		/// </summary>
		public static long GetTxRevision(VaultSqlConn conn, int nRepID, long nTxID)
		{
			object o = conn.ExecuteScalar("SELECT revision FROM transactions WHERE repid = @p0 AND txid = @p1", nRepID, nTxID);
			return o == null ? 0 : Convert.ToInt64(o);
		}

		/// <summary>
		/// A folder and the objects under it at a revision; with bDeleted also those that were
		/// under it before and left.
		/// </summary>
		public static List<long> GetFolderObjIDs(VaultSqlConn conn, long nFolderObjID, long nRevision, bool bDeleted)
		{
			List<long> ids = new List<long>();
			using (DbDataReader r = conn.ExecuteReader(
				"WITH RECURSIVE sub(objid) AS (SELECT @p0::bigint UNION SELECT v.objid FROM fsobjectversions v JOIN sub ON v.parentobjid = sub.objid " +
				"WHERE v.fromrevision <= @p1 AND (@p2 OR v.torevision IS NULL OR v.torevision > @p1)) SELECT objid FROM sub ORDER BY objid", nFolderObjID, nRevision, bDeleted))
			{
				while (r.Read())
					ids.Add(r.GetInt64(0));
			}
			return ids;
		}

		/// <summary>
		/// The transactions up to a revision that made versions of any of the objects.
		/// </summary>
		public static List<T> GetObjectTransactions<T>(VaultSqlConn conn, long[] objIDs, long nRevision) where T : VaultFolderExportTxInfo, new()
		{
			List<T> txs = new List<T>();
			using (DbDataReader r = conn.ExecuteReader(
				"SELECT DISTINCT t.txid, t.revision, t.txdate, t.userlogin, t.comment FROM transactions t JOIN fsobjectversions v ON v.txid = t.txid " +
				"WHERE v.objid = ANY(@p0) AND t.revision <= @p1 ORDER BY t.revision", objIDs, nRevision))
			{
				while (r.Read())
				{
					T t = new T();
					t.TxID = r.GetInt64(0);
					t.Revision = r.GetInt64(1);
					t.TxDate = new VaultDateTime(r.GetDateTime(2), VaultDateTime.LocalKind);
					t.UserLogin = r.GetString(3);
					t.Comment = r.GetString(4);
					txs.Add(t);
				}
			}
			return txs;
		}

		/// <summary>
		/// The branch points of any of the objects made by a transaction up to nTxID, as pairs
		/// { objid, txid }.
		/// </summary>
		public static List<string[]> GetObjectBranchPoints(VaultSqlConn conn, long[] objIDs, long nTxID)
		{
			List<string[]> points = new List<string[]>();
			using (DbDataReader r = conn.ExecuteReader("SELECT objid, txid FROM branchpoints WHERE objid = ANY(@p0) AND txid <= @p1 ORDER BY txid", objIDs, nTxID))
			{
				while (r.Read())
					points.Add(new string[] { r.GetInt64(0).ToString(), r.GetInt64(1).ToString() });
			}
			return points;
		}

		/// <summary>
		/// The object and parent of an object version of a repository, or false.
		/// </summary>
		public static bool GetObjectVersion(VaultSqlConn conn, int nRepID, long nObjVerID, out long nObjID, out long nParentObjID)
		{
			nObjID = nParentObjID = 0;
			using (DbDataReader r = conn.ExecuteReader("SELECT v.objid, COALESCE(v.parentobjid, 0) FROM fsobjectversions v JOIN fsobjects o ON o.objid = v.objid WHERE o.repid = @p0 AND v.objverid = @p1", nRepID, nObjVerID))
			{
				if (!r.Read())
					return false;
				nObjID = r.GetInt64(0);
				nParentObjID = r.GetInt64(1);
				return true;
			}
		}

		/// <summary>
		/// A transaction of a repository (null when there is none), its user's ID, and the object
		/// versions it made.
		/// </summary>
		public static VaultFolderExportTxInfo GetTransaction(VaultSqlConn conn, int nRepID, long nTxID, out int nUserID, List<VaultTxDetailHistoryItem> items)
		{
			VaultFolderExportTxInfo t = new VaultFolderExportTxInfo();
			nUserID = 0;
			using (DbDataReader r = conn.ExecuteReader("SELECT txid, revision, txdate, userlogin, comment, userid FROM transactions WHERE repid = @p0 AND txid = @p1", nRepID, nTxID))
			{
				if (!r.Read())
					return null;
				t.TxID = r.GetInt64(0);
				t.Revision = r.GetInt64(1);
				t.TxDate = new VaultDateTime(r.GetDateTime(2), VaultDateTime.LocalKind);
				t.UserLogin = r.GetString(3);
				t.Comment = r.GetString(4);
				nUserID = r.GetInt32(5);
			}
			using (DbDataReader r = conn.ExecuteReader("SELECT v.objid, v.objverid, v.version, v.name, o.isfolder FROM fsobjectversions v JOIN fsobjects o ON o.objid = v.objid WHERE v.txid = @p0 ORDER BY v.objverid", nTxID))
			{
				while (r.Read())
				{
					VaultTxDetailHistoryItem i = new VaultTxDetailHistoryItem();
					i.ObjID = r.GetInt64(0);
					i.ObjVerID = r.GetInt64(1);
					i.Version = r.GetInt64(2);
					i.ItemPath = r.GetString(3);
					i.IsFolder = r.GetBoolean(4);
					items.Add(i);
				}
			}
			return t;
		}
		#endregion

		#region Backup
		/// <summary>
		/// The tables of the database, those that others refer to first.
		/// </summary>
		private static List<string> GetTables(VaultSqlConn conn)
		{
			List<string> tables = new List<string>();
			using (DbDataReader r = conn.ExecuteReader("SELECT relname FROM pg_class WHERE relkind = 'r' AND relnamespace = 'public'::regnamespace ORDER BY oid"))
			{
				while (r.Read())
					tables.Add(r.GetString(0));
			}
			return tables;
		}

		/// <summary>
		/// Writes every table of the database: a line "\table name", its rows, and a line "\.".
		/// </summary>
		public static void Backup(VaultSqlConn conn, TextWriter w)
		{
			foreach (string strTable in GetTables(conn))
			{
				w.WriteLine("\\table " + strTable);
				conn.CopyOut(strTable, w);
				w.WriteLine("\\.");
			}
		}

		/// <summary>
		/// Replaces every table of the database with the rows of a backup, in one transaction, and
		/// moves the sequences past the IDs brought back.
		/// </summary>
		public static void Restore(VaultSqlConn conn, TextReader reader)
		{
			List<string> tables = GetTables(conn);
			conn.BeginTransaction();
			conn.ExecuteNonQuery("TRUNCATE " + string.Join(", ", tables));
			string line;
			while ((line = reader.ReadLine()) != null)
			{
				if (!line.StartsWith("\\table "))
					continue;
				string strTable = line.Substring(7);
				if (!tables.Contains(strTable))
					throw new VaultDbException(VaultClientException.DatabaseError, "The backup holds an unknown table " + strTable);
				List<string> rows = new List<string>();
				while ((line = reader.ReadLine()) != null && line != "\\.")
					rows.Add(line);
				conn.CopyIn(strTable, rows);
			}
			List<string[]> serials = new List<string[]>();
			using (DbDataReader r = conn.ExecuteReader("SELECT table_name, column_name FROM information_schema.columns WHERE table_schema = 'public' AND column_default LIKE 'nextval%'"))
			{
				while (r.Read())
					serials.Add(new string[] { r.GetString(0), r.GetString(1) });
			}
			foreach (string[] s in serials)
				conn.ExecuteScalar("SELECT setval(pg_get_serial_sequence(@p0, @p1), COALESCE((SELECT max(" + s[1] + ") FROM " + s[0] + "), 0) + 1, false)", s[0], s[1]);
			conn.CommitTransaction();
		}
		#endregion
	}
}
