using System;
using System.Collections.Generic;
using System.Data.Common;
using VaultLib;

namespace VaultServiceSQL
{
	/// <summary>
	/// Queries of the source control database about single objects and versions: cloaks, merge
	/// markers, transaction comments, shelved files, the find-in-files index state, and the
	/// connections of a repository.
	/// </summary>
	public sealed partial class VaultSqlSCC
	{
		#region Versions
		/// <summary>
		/// The object of a version of the repository and the revision the version came in with,
		/// or -1 when the repository has no such version.
		/// </summary>
		public static long GetObjVerRevision(VaultSqlConn conn, int nRepID, long nObjVerID, out long nObjID)
		{
			nObjID = 0;
			using (DbDataReader r = conn.ExecuteReader("SELECT v.objid, v.fromrevision FROM fsobjectversions v JOIN fsobjects o ON o.objid = v.objid " +
				"WHERE v.objverid = @p0 AND o.repid = @p1", nObjVerID, nRepID))
			{
				if (!r.Read())
					return -1;
				nObjID = r.GetInt64(0);
				return r.GetInt64(1);
			}
		}

		public static bool UpdateTxComment(VaultSqlConn conn, int nRepID, long nTxID, string strComment)
		{
			return conn.ExecuteNonQuery("UPDATE transactions SET comment = @p2 WHERE repid = @p0 AND txid = @p1", nRepID, nTxID, strComment ?? string.Empty) > 0;
		}

		/// <summary>
		/// The file uploaded for the item at a repository path of a shelveset, or null.
		/// </summary>
		public static byte[] GetShelvedContent(VaultSqlConn conn, int nRepID, long ssid, string strRepositoryPath)
		{
			return conn.ExecuteScalar("SELECT i.content FROM shelvesetitems i JOIN shelvesets s ON s.shelvesetid = i.shelvesetid " +
				"WHERE s.repid = @p0 AND s.shelvesetid = @p1 AND i.repositorypath = @p2 AND i.content IS NOT NULL", nRepID, ssid, strRepositoryPath) as byte[];
		}
		#endregion

		#region Cloaks
		/// <summary>
		/// Cloaks an object for a user; false when it already was.
		/// </summary>
		public static bool AddCloak(VaultSqlConn conn, int nRepID, int nUserID, long nObjID)
		{
			return conn.ExecuteNonQuery("INSERT INTO cloakedobjects (repid, userid, objid) VALUES (@p0, @p1, @p2) ON CONFLICT DO NOTHING", nRepID, nUserID, nObjID) > 0;
		}

		public static bool DeleteCloak(VaultSqlConn conn, int nRepID, int nUserID, long nObjID)
		{
			return conn.ExecuteNonQuery("DELETE FROM cloakedobjects WHERE repid = @p0 AND userid = @p1 AND objid = @p2", nRepID, nUserID, nObjID) > 0;
		}

		public static List<long> GetCloakedObjIDs(VaultSqlConn conn, int nRepID, int nUserID)
		{
			List<long> ids = new List<long>();
			using (DbDataReader r = conn.ExecuteReader("SELECT objid FROM cloakedobjects WHERE repid = @p0 AND userid = @p1 ORDER BY objid", nRepID, nUserID))
			{
				while (r.Read())
					ids.Add(r.GetInt64(0));
			}
			return ids;
		}
		#endregion

		#region Find-in-files index
		/// <summary>
		/// The index state of a repository; off, with no message, when none was ever set.
		/// </summary>
		public static RepositoryIndexInfo GetRepositoryIndexInfo(VaultSqlConn conn, int nRepID)
		{
			RepositoryIndexInfo info = new RepositoryIndexInfo { IndexStatus = RepositoryIndexInfo.RepositoryIndexStatus.Disabled, LastStatusMessage = string.Empty };
			using (DbDataReader r = conn.ExecuteReader("SELECT status, laststatusmessage FROM repositoryindexinfo WHERE repid = @p0", nRepID))
			{
				if (r.Read())
				{
					info.IndexStatus = (RepositoryIndexInfo.RepositoryIndexStatus)r.GetInt32(0);
					info.LastStatusMessage = r.GetString(1);
				}
			}
			return info;
		}

		public static void SetRepositoryIndexInfo(VaultSqlConn conn, int nRepID, RepositoryIndexInfo info)
		{
			conn.ExecuteNonQuery("INSERT INTO repositoryindexinfo (repid, status, laststatusmessage) VALUES (@p0, @p1, @p2) " +
				"ON CONFLICT (repid) DO UPDATE SET status = @p1, laststatusmessage = @p2", nRepID, (int)info.IndexStatus, info.LastStatusMessage ?? string.Empty);
		}
		#endregion

		public static int AddMergeMarker(VaultSqlConn conn, int nRepID, long nSrcObjID, string strSrcItemPath, long nTgtObjID, string strTgtItemPath,
			int nUserID, long nStartVersion, long nEndVersion)
		{
			return Convert.ToInt32(conn.ExecuteScalar("INSERT INTO mergemarkers (repid, srcobjid, srcitempath, tgtobjid, tgtitempath, userid, startversion, endversion) " +
				"VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7) RETURNING mergemarkerid",
				nRepID, nSrcObjID, strSrcItemPath, nTgtObjID, strTgtItemPath, nUserID, nStartVersion, nEndVersion));
		}

		/// <summary>
		/// The connect strings of a repository's integrations (bActiveOnly: of the active ones).
		/// </summary>
		public static List<string> GetIntegrationConnections(VaultSqlConn conn, int nRepID, bool bActiveOnly)
		{
			List<string> list = new List<string>();
			using (DbDataReader r = conn.ExecuteReader("SELECT connectstring FROM integrations WHERE repid = @p0 AND (active OR NOT @p1) ORDER BY integrationid", nRepID, bActiveOnly))
			{
				while (r.Read())
					list.Add(r.GetString(0));
			}
			return list;
		}
	}
}
