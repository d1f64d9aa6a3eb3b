using System;
using System.Collections.Generic;
using System.Data.Common;
using VaultLib;
using VaultServiceBase;

namespace VaultServiceSQL
{
	/// <summary>
	/// Queries of the source control database: repositories, their transactions and trees.
	/// A repository's revision counts its transactions; an object version belongs to the tree
	/// from the revision that made it until the revision that replaced or removed it.
	/// </summary>
	public sealed partial class VaultSqlSCC
	{
		private VaultSqlSCC() {}

		private const string RepositoryColumns = "repid, name, securityenabled, revision FROM repositories WHERE NOT deleted";

		private static VaultRepositoryInfo ReadRepository(DbDataReader r)
		{
			VaultRepositoryInfo ri = new VaultRepositoryInfo();
			ri.RepID = r.GetInt32(0);
			ri.RepName = r.GetString(1);
			ri.SecurityEnabled = r.GetBoolean(2);
			ri.RevID = r.GetInt64(3);
			return ri;
		}

		public static List<VaultRepositoryInfo> GetRepositories(VaultSqlConn conn)
		{
			List<VaultRepositoryInfo> reps = new List<VaultRepositoryInfo>();
			using (DbDataReader r = conn.ExecuteReader("SELECT " + RepositoryColumns + " ORDER BY name"))
			{
				while (r.Read())
					reps.Add(ReadRepository(r));
			}
			return reps;
		}

		/// <summary>
		/// The repository with that ID, or null.
		/// </summary>
		public static VaultRepositoryInfo GetRepository(VaultSqlConn conn, int nRepID)
		{
			using (DbDataReader r = conn.ExecuteReader("SELECT " + RepositoryColumns + " AND repid = @p0", nRepID))
			{
				return r.Read() ? ReadRepository(r) : null;
			}
		}

		/// <summary>
		/// Creates a repository holding its root folder "$", made by revision 1. Returns its ID,
		/// or 0 when a repository of that name (ignoring case) exists.
		/// </summary>
		public static int AddRepository(VaultSqlConn conn, string strName, bool bSecurityEnabled, int nUserID, string strUserLogin)
		{
			conn.BeginTransaction();
			if (conn.ExecuteScalar("SELECT repid FROM repositories WHERE NOT deleted AND lower(name) = lower(@p0)", strName) != null)
			{
				conn.RollbackTransaction();
				return 0;
			}
			int nRepID = Convert.ToInt32(conn.ExecuteScalar("INSERT INTO repositories (name, securityenabled, revision) VALUES (@p0, @p1, 1) RETURNING repid", strName, bSecurityEnabled));
			long nTxID = Convert.ToInt64(conn.ExecuteScalar("INSERT INTO transactions (repid, revision, userid, userlogin, comment) VALUES (@p0, 1, @p1, @p2, @p3) RETURNING txid",
				nRepID, nUserID, strUserLogin, "Created repository"));
			long nRootID = Convert.ToInt64(conn.ExecuteScalar("INSERT INTO fsobjects (repid, isfolder) VALUES (@p0, true) RETURNING objid", nRepID));
			conn.ExecuteNonQuery("INSERT INTO fsobjectversions (objid, version, parentobjid, name, txid, fromrevision) VALUES (@p0, 1, NULL, '$', @p1, 1)", nRootID, nTxID);
			conn.CommitTransaction();
			return nRepID;
		}

		private const string TreeObjectColumns = "SELECT o.objid, v.objverid, v.version, COALESCE(v.parentobjid, 0), v.name, o.isfolder, v.filelength, v.md5, v.moddate " +
			"FROM fsobjectversions v JOIN fsobjects o ON o.objid = v.objid ";

		private static List<VaultFSObject> ReadTreeObjects(DbDataReader r)
		{
			List<VaultFSObject> objects = new List<VaultFSObject>();
			using (r)
			{
				while (r.Read())
				{
					VaultFSObject o = r.GetBoolean(5) ? new VaultFolder() : new VaultFSObject();
					o.ID = r.GetInt64(0);
					o.ObjVerID = r.GetInt64(1);
					o.Version = r.GetInt64(2);
					o.ParentID = r.GetInt64(3);
					o.Name = r.GetString(4);
					o.IsFolder = r.GetBoolean(5);
					o.FileLength = r.GetInt64(6);
					o.MD5 = r.GetString(7);
					o.ModDate = r.GetDateTime(8);
					objects.Add(o);
				}
			}
			return objects;
		}

		/// <summary>
		/// The files and folders of a repository's tree at a revision; an object pinned then
		/// stands as its pinned version, where it stands.
		/// </summary>
		public static List<VaultFSObject> GetTreeObjects(VaultSqlConn conn, int nRepID, long nRevision)
		{
			List<VaultFSObject> objects = ReadTreeObjects(conn.ExecuteReader(TreeObjectColumns +
				"WHERE o.repid = @p0 AND v.fromrevision <= @p1 AND (v.torevision IS NULL OR v.torevision > @p1)", nRepID, nRevision));
			foreach (VaultFSObject pinned in ReadTreeObjects(conn.ExecuteReader(TreeObjectColumns + "JOIN pins p ON p.objid = v.objid AND p.version = v.version " +
				"WHERE o.repid = @p0 AND p.fromrevision <= @p1 AND (p.torevision IS NULL OR p.torevision > @p1)", nRepID, nRevision)))
			{
				VaultFSObject o = objects.Find(x => x.ID == pinned.ID);
				if (o != null)
					o.StandAs(pinned);
			}
			return objects;
		}

		/// <summary>
		/// The versions of the objects from nStartVersion on, oldest first, each with the
		/// transaction that made it.
		/// </summary>
		public static List<T> GetObjectVersions<T>(VaultSqlConn conn, long[] objIDs, long nStartVersion) where T : VaultObjectVersionInfo, new()
		{
			List<T> versions = new List<T>();
			using (DbDataReader r = conn.ExecuteReader(
				"SELECT v.objid, v.objverid, v.version, v.name, t.txid, t.txdate, t.userlogin, t.comment " +
				"FROM fsobjectversions v JOIN transactions t ON t.txid = v.txid " +
				"WHERE v.objid = ANY(@p0) AND v.version >= @p1 ORDER BY v.objverid", objIDs, nStartVersion))
			{
				while (r.Read())
				{
					T vi = new T();
					vi.ObjID = r.GetInt64(0);
					vi.ObjVerID = r.GetInt64(1);
					vi.Version = r.GetInt64(2);
					vi.Name = r.GetString(3);
					vi.TxID = r.GetInt64(4);
					vi.TxDate = new VaultDateTime(r.GetDateTime(5), VaultDateTime.LocalKind);
					vi.UserLogin = r.GetString(6);
					vi.Comment = r.GetString(7);
					versions.Add(vi);
				}
			}
			return versions;
		}

		/// <summary>
		/// The objects deleted from any of the folders: their last version, which a transaction
		/// ended with no other after it, and that transaction; FullPath is the object's name, and
		/// parentIDs the folder of each.
		/// </summary>
		public static List<VaultDeletedObject> GetDeletedObjects(VaultSqlConn conn, long[] folderIDs, out List<long> parentIDs)
		{
			List<VaultDeletedObject> deleted = new List<VaultDeletedObject>();
			parentIDs = new List<long>();
			using (DbDataReader r = conn.ExecuteReader(
				"SELECT v.objid, v.parentobjid, v.name, o.isfolder, t.txid, t.txdate, t.userlogin FROM fsobjectversions v " +
				"JOIN fsobjects o ON o.objid = v.objid JOIN transactions t ON t.repid = o.repid AND t.revision = v.torevision " +
				"WHERE v.parentobjid = ANY(@p0) AND NOT EXISTS (SELECT 1 FROM fsobjectversions n WHERE n.objid = v.objid AND n.version > v.version) ORDER BY v.objid", folderIDs))
			{
				while (r.Read())
				{
					VaultDeletedObject d = new VaultDeletedObject();
					d.ObjID = r.GetInt64(0);
					parentIDs.Add(r.GetInt64(1));
					d.FullPath = r.GetString(2);
					d.IsFolder = r.GetBoolean(3);
					d.TxID = r.GetInt64(4);
					d.DeletedDate = new VaultDateTime(r.GetDateTime(5), VaultDateTime.LocalKind);
					d.UserLogin = r.GetString(6);
					deleted.Add(d);
				}
			}
			return deleted;
		}

		/// <summary>
		/// The repository an object belongs to, or 0 when there is no such object.
		/// </summary>
		public static int GetObjectRepository(VaultSqlConn conn, long nObjID)
		{
			object o = conn.ExecuteScalar("SELECT repid FROM fsobjects WHERE objid = @p0", nObjID);
			return o == null ? 0 : Convert.ToInt32(o);
		}

		public static List<VaultBranchPointInfo> GetBranchPoints(VaultSqlConn conn, int nRepID)
		{
			List<VaultBranchPointInfo> points = new List<VaultBranchPointInfo>();
			using (DbDataReader r = conn.ExecuteReader(
				"SELECT b.objid, b.fromobjid, b.fromobjversion, b.txid FROM branchpoints b JOIN fsobjects o ON o.objid = b.objid " +
				"WHERE o.repid = @p0 ORDER BY b.txid", nRepID))
			{
				while (r.Read())
				{
					VaultBranchPointInfo bp = new VaultBranchPointInfo();
					bp.ObjID = r.GetInt64(0);
					bp.FromObjID = r.GetInt64(1);
					bp.FromObjVersion = r.GetInt64(2);
					bp.TxID = r.GetInt64(3);
					points.Add(bp);
				}
			}
			return points;
		}

		/// <summary>
		/// Has the user watch the object, unless the user already does.
		/// </summary>
		public static void AddWatcher(VaultSqlConn conn, long nObjID, int nUserID, VaultWatcherType type)
		{
			conn.ExecuteNonQuery("INSERT INTO watchers (objid, userid, watchertype) VALUES (@p0, @p1, @p2) ON CONFLICT DO NOTHING", nObjID, nUserID, (int)type);
		}

		/// <summary>
		/// Whether the user watched the object, which the user then no longer does.
		/// </summary>
		public static bool DeleteWatcher(VaultSqlConn conn, long nObjID, int nUserID, VaultWatcherType type)
		{
			return conn.ExecuteNonQuery("DELETE FROM watchers WHERE objid = @p0 AND userid = @p1 AND watchertype = @p2", nObjID, nUserID, (int)type) > 0;
		}

		/// <summary>
		/// The objects of the repository that the user watches, without their paths.
		/// </summary>
		public static List<VaultWatcher> GetWatchers(VaultSqlConn conn, int nRepID, int nUserID)
		{
			List<VaultWatcher> watchers = new List<VaultWatcher>();
			using (DbDataReader r = conn.ExecuteReader(
				"SELECT w.objid, w.watchertype FROM watchers w JOIN fsobjects o ON o.objid = w.objid WHERE o.repid = @p0 AND w.userid = @p1 ORDER BY w.objid, w.watchertype", nRepID, nUserID))
			{
				while (r.Read())
					watchers.Add(new VaultWatcher { ObjID = r.GetInt64(0), Type = (VaultWatcherType)r.GetInt32(1) });
			}
			return watchers;
		}
	}
}
