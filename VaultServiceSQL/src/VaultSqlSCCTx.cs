using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data.Common;
using System.Xml;
using VaultLib;
using VaultServiceBase;

namespace VaultServiceSQL
{
	/// <summary>
	/// The status codes of the data layer.
	/// </summary>
	public sealed class VaultResponseCode
	{
		public const int S_OK = VaultClientException.Success;
		public const int DBL_TREE_MISSING = VaultClientException.TreeError;
		public const int DBL_EXEC_TX_FAILED = VaultClientException.DatabaseError;
		public const int DBL_EXEC_TX_BEGIN_FAILED = 1101;
		public const int DBL_EXEC_TX_COMMIT_FAILED = 1102;
		public const int DBL_REPOSITORY_ACCESS_ERROR = 1103;
		public const int DBL_REPOSITORY_XML_ERROR = 1104;

		private VaultResponseCode() {}
	}

	/// <summary>
	/// The locks a connection takes on a repository's check-out list, until its transaction ends.
	/// </summary>
	public enum AppLockType
	{
		LockforCheckInSCC = 1
	}

	/// <summary>
	/// Transactions that change a repository's tree, the contents of its files, its check-outs
	/// and its labels.
	/// </summary>
	public sealed partial class VaultSqlSCC
	{
		/// <summary>
		/// The login of a user (users live in the master database); set by the server when it
		/// starts.
		/// </summary>
		public static Func<int, string> UserLogin;

		/// <summary>
		/// Locks the repository's row until the connection's transaction ends.
		/// </summary>
		public static int LockRepository(VaultSqlConn conn, int nRepID)
		{
			return conn.ExecuteScalar("SELECT repid FROM repositories WHERE repid = @p0 AND NOT deleted FOR UPDATE", nRepID) == null
				? VaultClientException.RepositoryLockFailed : VaultResponseCode.S_OK;
		}

		/// <summary>
		/// Starts a transaction of the repository dated dtTxBegin; nTxID gets its number, which is
		/// also the revision it makes.
		/// </summary>
		public static int OpenSCCTransaction(VaultSqlConn conn, int nUserID, int nRepID, string strComment, bool bImport,
			ref long nTxID, ref VaultDateTime dtTxBegin)
		{
			nTxID = Convert.ToInt64(conn.ExecuteScalar("SELECT nextval(pg_get_serial_sequence('transactions', 'txid'))"));
			conn.ExecuteNonQuery("INSERT INTO transactions (txid, repid, revision, userid, userlogin, txdate, comment) VALUES (@p0, @p1, @p0, @p2, @p3, @p4, @p5)",
				nTxID, nRepID, nUserID, UserLogin(nUserID), dtTxBegin.ToDateTime(), strComment ?? "");
			return VaultResponseCode.S_OK;
		}

		/// <summary>
		/// Makes the transaction's revision the repository's latest.
		/// </summary>
		public static int CloseSCCTransaction(VaultSqlConn conn, int nUserID, int nRepID, long nTxID)
		{
			conn.ExecuteNonQuery("UPDATE repositories SET revision = @p1 WHERE repid = @p0", nRepID, nTxID);
			return VaultResponseCode.S_OK;
		}

		public static int LockCheckoutList(VaultSqlConn conn, int nRepID, AppLockType lockType)
		{
			conn.ExecuteNonQuery("SELECT pg_advisory_xact_lock(@p0, @p1)", (int)lockType, nRepID);
			return VaultResponseCode.S_OK;
		}

		/// <summary>
		/// Notes the objects (IDs as "12,57,") that a transaction being committed changes.
		/// </summary>
		public static int AddPendingTransactionObjects(VaultSqlConn conn, int nRepID, long nTxID, string strObjIDs)
		{
			foreach (string s in strObjIDs.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
				conn.ExecuteNonQuery("INSERT INTO pendingtxobjects (repid, txid, objid) VALUES (@p0, @p1, @p2)", nRepID, nTxID, long.Parse(s));
			return VaultResponseCode.S_OK;
		}

		public static int DeletePendingTransactionObjects(VaultSqlConn conn, int nRepID, long nTxID)
		{
			conn.ExecuteNonQuery("DELETE FROM pendingtxobjects WHERE repid = @p0 AND txid = @p1", nRepID, nTxID);
			return VaultResponseCode.S_OK;
		}

		/// <summary>
		/// The objects that branch points record as made from any of objIDs: the branches that an
		/// obliteration of those objects would leave without their source, for which it is
		/// refused. Called with none, as EndTx does before a transaction's branches, it finds none.
		/// </summary>
		public static List<long> CheckSessionBranchSandboxForObliteration(VaultSqlConn conn, Guid sessionID, params long[] objIDs)
		{
			List<long> branches = new List<long>();
			using (DbDataReader r = conn.ExecuteReader("SELECT DISTINCT objid FROM branchpoints WHERE fromobjid = ANY(@p0) ORDER BY objid", objIDs))
			{
				while (r.Read())
					branches.Add(r.GetInt64(0));
			}
			return branches;
		}

		/// <summary>
		/// Folder rights are kept by path in the master database, where VaultSqlAdmin keeps them:
		/// the rights on a folder that the transaction nTxID renamed or moved (from the tree of
		/// revision nRevID) go to its new path.
		/// </summary>
		public static int RefreshSecurityAssignments(VaultSqlConn conn, int nRepID, long nTxID, long nRevID)
		{
			VaultRepository before = new VaultRepository(nRepID, nRevID, false, GetTreeObjects(conn, nRepID, nRevID));
			VaultRepository after = new VaultRepository(nRepID, nTxID, false, GetTreeObjects(conn, nRepID, nTxID));
			try
			{
				using (VaultSqlConn master = VaultSqlAdmin.OpenMaster())
				{
					foreach (VaultFolderRightsItem i in VaultSqlAdmin.GetRightsOfRepository(master, nRepID))
					{
						VaultFSObject o = before.Find(i.Path);
						VaultFSObject moved = o == null ? null : after.FindByID(o.ID);
						if (moved != null && string.Compare(moved.FullPath, o.FullPath, StringComparison.OrdinalIgnoreCase) != 0)
							VaultSqlAdmin.MoveRights(master, nRepID, i.Path, moved.FullPath);
					}
				}
			}
			catch (VaultDbException e)
			{
				conn.LogException(e);
				return e.StatusCode;
			}
			return VaultResponseCode.S_OK;
		}

		#region Tree and contents
		public static long NextObjectID(VaultSqlConn conn)
		{
			return Convert.ToInt64(conn.ExecuteScalar("SELECT nextval(pg_get_serial_sequence('fsobjects', 'objid'))"));
		}

		/// <summary>
		/// Adds the object, unless it is there already (an undeleted one).
		/// </summary>
		public static void AddObject(VaultSqlConn conn, long nObjID, int nRepID, bool bIsFolder)
		{
			conn.ExecuteNonQuery("INSERT INTO fsobjects (objid, repid, isfolder) VALUES (@p0, @p1, @p2) ON CONFLICT (objid) DO NOTHING", nObjID, nRepID, bIsFolder);
		}

		/// <summary>
		/// Removes objects and all their versions for good; false, removing nothing, when a version
		/// of another object stood in one of them.
		/// </summary>
		public static bool ObliterateObjects(VaultSqlConn conn, long[] objIDs)
		{
			if (conn.ExecuteScalar("SELECT 1 FROM fsobjectversions WHERE parentobjid = ANY(@p0) AND NOT objid = ANY(@p0)", objIDs) != null)
				return false;
			conn.ExecuteNonQuery("DELETE FROM fsobjects WHERE objid = ANY(@p0)", objIDs);
			return true;
		}

		/// <summary>
		/// Whether any of the objects is pinned.
		/// </summary>
		public static bool IsPinned(VaultSqlConn conn, long[] objIDs)
		{
			return conn.ExecuteScalar("SELECT 1 FROM pins WHERE objid = ANY(@p0) AND torevision IS NULL", objIDs) != null;
		}

		/// <summary>
		/// Pins an object at a version from nRevision on.
		/// </summary>
		public static void Pin(VaultSqlConn conn, long nObjID, long nVersion, long nRevision)
		{
			conn.ExecuteNonQuery("INSERT INTO pins (objid, version, fromrevision) VALUES (@p0, @p1, @p2)", nObjID, nVersion, nRevision);
		}

		/// <summary>
		/// Ends an object's pin at nRevision.
		/// </summary>
		public static void Unpin(VaultSqlConn conn, long nObjID, long nRevision)
		{
			conn.ExecuteNonQuery("UPDATE pins SET torevision = @p1 WHERE objid = @p0 AND torevision IS NULL", nObjID, nRevision);
		}

		/// <summary>
		/// Sets extended properties of an object from its version nVersion on.
		/// </summary>
		public static void SetExtProperties(VaultSqlConn conn, long nObjID, long nVersion, string[] names, string[] values)
		{
			for (int i = 0; i < names.Length; i++)
			{
				conn.ExecuteNonQuery("INSERT INTO extproperties (objid, fromversion, name, value) VALUES (@p0, @p1, @p2, @p3) " +
					"ON CONFLICT (objid, fromversion, name) DO UPDATE SET value = @p3", nObjID, nVersion, names[i], values[i] ?? "");
			}
		}

		/// <summary>
		/// The extended properties of an object at its version nVersion.
		/// </summary>
		public static VaultNameValueCollection GetExtProperties(VaultSqlConn conn, long nObjID, long nVersion)
		{
			VaultNameValueCollection coll = new VaultNameValueCollection();
			using (DbDataReader r = conn.ExecuteReader("SELECT DISTINCT ON (name) name, value FROM extproperties WHERE objid = @p0 AND fromversion <= @p1 " +
				"ORDER BY name, fromversion DESC", nObjID, nVersion))
			{
				while (r.Read())
					coll.Add(r.GetString(0), r.GetString(1));
			}
			return coll;
		}

		/// <summary>
		/// Writes the object as its new version, standing from nRevision on; returns its ID.
		/// </summary>
		public static long AddObjectVersion(VaultSqlConn conn, VaultFSObject o, long nTxID, long nRevision)
		{
			return Convert.ToInt64(conn.ExecuteScalar("INSERT INTO fsobjectversions (objid, version, parentobjid, name, txid, fromrevision, filelength, md5, moddate) " +
				"VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8) RETURNING objverid",
				o.ID, o.Version, o.ParentID, o.Name, nTxID, nRevision, o.FileLength, o.MD5 ?? "", o.ModDate));
		}

		/// <summary>
		/// Ends the standing in the tree of an object's latest version at nRevision.
		/// </summary>
		public static void CloseObjectVersion(VaultSqlConn conn, long nObjID, long nRevision)
		{
			conn.ExecuteNonQuery("UPDATE fsobjectversions SET torevision = @p1 WHERE objid = @p0 AND torevision IS NULL", nObjID, nRevision);
		}

		/// <summary>
		/// The revision from which a version of an object stands in the tree, or -1.
		/// </summary>
		public static long GetVersionRevision(VaultSqlConn conn, long nObjID, long nVersion)
		{
			object o = conn.ExecuteScalar("SELECT fromrevision FROM fsobjectversions WHERE objid = @p0 AND version = @p1", nObjID, nVersion);
			return o == null ? -1 : Convert.ToInt64(o);
		}

		/// <summary>
		/// The other folders that objects of a repository are shared into at a revision, as pairs
		/// of the object and the folder.
		/// </summary>
		public static List<KeyValuePair<long, long>> GetShareLinks(VaultSqlConn conn, int nRepID, long nRevision)
		{
			List<KeyValuePair<long, long>> links = new List<KeyValuePair<long, long>>();
			using (DbDataReader r = conn.ExecuteReader("SELECT s.objid, s.parentobjid FROM sharelinks s JOIN fsobjects o ON o.objid = s.objid " +
				"WHERE o.repid = @p0 AND s.fromrevision <= @p1 AND (s.torevision IS NULL OR s.torevision > @p1) ORDER BY s.fromrevision", nRepID, nRevision))
			{
				while (r.Read())
					links.Add(new KeyValuePair<long, long>(r.GetInt64(0), r.GetInt64(1)));
			}
			return links;
		}

		/// <summary>
		/// Shares an object into a folder from nRevision on.
		/// </summary>
		public static void AddShareLink(VaultSqlConn conn, long nObjID, long nFolderID, long nRevision)
		{
			conn.ExecuteNonQuery("INSERT INTO sharelinks (objid, parentobjid, fromrevision) VALUES (@p0, @p1, @p2)", nObjID, nFolderID, nRevision);
		}

		/// <summary>
		/// Ends an object's share into a folder at nRevision.
		/// </summary>
		public static void CloseShareLink(VaultSqlConn conn, long nObjID, long nFolderID, long nRevision)
		{
			conn.ExecuteNonQuery("UPDATE sharelinks SET torevision = @p2 WHERE objid = @p0 AND parentobjid = @p1 AND torevision IS NULL", nObjID, nFolderID, nRevision);
		}

		/// <summary>
		/// Version nVersion (0: the latest) of an object of the repository, outside any tree, or
		/// null.
		/// </summary>
		public static VaultFSObject GetObjectVersion(VaultSqlConn conn, int nRepID, long nObjID, long nVersion)
		{
			List<VaultFSObject> found = ReadTreeObjects(conn.ExecuteReader(TreeObjectColumns + "WHERE o.repid = @p0 AND v.objid = @p1 AND (@p2 = 0 OR v.version = @p2) " +
				"ORDER BY v.version DESC LIMIT 1", nRepID, nObjID, nVersion));
			return found.Count == 0 ? null : found[0];
		}

		/// <summary>
		/// Records that an object was branched from a version of another by a transaction.
		/// </summary>
		public static void AddBranchPoint(VaultSqlConn conn, long nObjID, long nFromObjID, long nFromObjVersion, long nTxID)
		{
			conn.ExecuteNonQuery("INSERT INTO branchpoints (objid, fromobjid, fromobjversion, txid) VALUES (@p0, @p1, @p2, @p3)", nObjID, nFromObjID, nFromObjVersion, nTxID);
		}

		/// <summary>
		/// Deletes the branch points of the objects; returns how many there were.
		/// </summary>
		public static int DeleteBranchPoints(VaultSqlConn conn, long[] objIDs)
		{
			return conn.ExecuteNonQuery("DELETE FROM branchpoints WHERE objid = ANY(@p0)", objIDs);
		}

		public static void SetContent(VaultSqlConn conn, long nObjVerID, byte[] content)
		{
			conn.ExecuteNonQuery("INSERT INTO filecontents (objverid, content) VALUES (@p0, @p1)", nObjVerID, content);
		}

		public static void CopyContent(VaultSqlConn conn, long nFromObjVerID, long nToObjVerID)
		{
			conn.ExecuteNonQuery("INSERT INTO filecontents (objverid, content) SELECT @p1, content FROM filecontents WHERE objverid = @p0", nFromObjVerID, nToObjVerID);
		}

		/// <summary>
		/// The content of a file version of the repository, or null.
		/// </summary>
		public static byte[] GetContent(VaultSqlConn conn, int nRepID, long nObjVerID)
		{
			return conn.ExecuteScalar("SELECT c.content FROM filecontents c JOIN fsobjectversions v ON v.objverid = c.objverid " +
				"JOIN fsobjects o ON o.objid = v.objid WHERE c.objverid = @p0 AND o.repid = @p1", nObjVerID, nRepID) as byte[];
		}
		#endregion

		#region Check-outs
		private static long NextCheckOutRevision(VaultSqlConn conn, int nRepID)
		{
			return Convert.ToInt64(conn.ExecuteScalar("UPDATE repositories SET checkoutrevision = checkoutrevision + 1 WHERE repid = @p0 RETURNING checkoutrevision", nRepID));
		}

		/// <summary>
		/// Ends the check-outs of an object, of one user (0: any) on one host (null: any), and
		/// keeps them as releases; returns the check-out list's new revision, or -1 when there was
		/// none.
		/// </summary>
		public static long ReleaseCheckOuts(VaultSqlConn conn, int nRepID, long nObjID, int nUserID, string strHostname)
		{
			const string Where = "WHERE repid = @p0 AND objid = @p1 AND (@p2 = 0 OR userid = @p2) AND (@p3::text IS NULL OR hostname = @p3)";
			if (conn.ExecuteScalar("SELECT 1 FROM checkouts " + Where, nRepID, nObjID, nUserID, strHostname) == null)
				return -1;
			long nListRevision = NextCheckOutRevision(conn, nRepID);
			conn.ExecuteNonQuery("INSERT INTO checkoutreleases (repid, objid, userlogin, hostname, listrevision) SELECT repid, objid, userlogin, hostname, @p4 FROM checkouts " + Where,
				nRepID, nObjID, nUserID, strHostname, nListRevision);
			conn.ExecuteNonQuery("DELETE FROM checkouts " + Where, nRepID, nObjID, nUserID, strHostname);
			return nListRevision;
		}

		/// <summary>
		/// The check-outs of a repository written after its check-out list's revision
		/// nKnownListRevision (-1: all), each file with all its users, and the check-outs that
		/// ended since then. The paths are those given at check-out. The list is the same for
		/// every caller: bUserOnly, nUserID, nRevID and nReserved do not change it.
		/// </summary>
		public static int GetFSLockChanges(VaultSqlConn conn, bool bUserOnly, int nRepID, int nUserID, long nKnownListRevision, long nRevID, int nReserved,
			ref bool bHasChildCheckOuts, ref VaultCheckOutItemColl items, ref VaultCheckOutReleaseColl releases)
		{
			items = new VaultCheckOutItemColl();
			releases = new VaultCheckOutReleaseColl();
			Dictionary<long, List<VaultCheckOutUser>> byFile = new Dictionary<long, List<VaultCheckOutUser>>();
			using (DbDataReader r = conn.ExecuteReader("SELECT objid, userid, userlogin, hostname, reppath, localpath, folderid, locktype, comment, miscinfo, checkouttime FROM checkouts " +
				"WHERE repid = @p0 AND objid IN (SELECT objid FROM checkouts WHERE repid = @p0 AND listrevision > @p1) ORDER BY objid, checkouttime",
				nRepID, nKnownListRevision))
			{
				while (r.Read())
				{
					List<VaultCheckOutUser> users;
					if (!byFile.TryGetValue(r.GetInt64(0), out users))
						byFile[r.GetInt64(0)] = users = new List<VaultCheckOutUser>();
					users.Add(new VaultCheckOutUser { UserID = r.GetInt32(1), Name = r.GetString(2), Hostname = r.GetString(3), RepPath = r.GetString(4),
						LocalPath = r.GetString(5), FolderID = r.GetInt64(6), LockType = r.GetInt32(7), Comment = r.GetString(8), MiscInfo = r.GetString(9),
						LockDate = new VaultDateTime(r.GetDateTime(10), VaultDateTime.LocalKind) });
				}
			}
			foreach (KeyValuePair<long, List<VaultCheckOutUser>> f in byFile)
				items.Add(new VaultCheckOutItem { FileID = f.Key, CheckOutUsers = f.Value.ToArray() });
			bHasChildCheckOuts = items.Count > 0;
			if (nKnownListRevision >= 0)
			{
				using (DbDataReader r = conn.ExecuteReader("SELECT objid, userlogin, hostname FROM checkoutreleases WHERE repid = @p0 AND listrevision > @p1 ORDER BY listrevision", nRepID, nKnownListRevision))
				{
					while (r.Read())
						releases.Add(new VaultCheckOutRelease { FileID = r.GetInt64(0), Name = r.GetString(1), Hostname = r.GetString(2) });
				}
			}
			return VaultResponseCode.S_OK;
		}

		/// <summary>
		/// The revision of a repository's check-out list and the date of its newest check-out.
		/// </summary>
		public static long GetCheckOutListRevision(VaultSqlConn conn, int nRepID, out DateTime dtNewestLock)
		{
			object o = conn.ExecuteScalar("SELECT max(checkouttime) FROM checkouts WHERE repid = @p0", nRepID);
			dtNewestLock = o is DateTime ? (DateTime)o : DateTime.MinValue;
			return Convert.ToInt64(conn.ExecuteScalar("SELECT checkoutrevision FROM repositories WHERE repid = @p0", nRepID));
		}

		/// <summary>
		/// Checks out the items given as XML (the resource SqlXmlLockItems, one "item" element
		/// each, with the attributes idx, objid, objverid, folderid, type, path, localpath);
		/// htStatic gets each item's status by idx. An item another user has checked out
		/// exclusively, or that is to be checked out exclusively while others have it, is refused.
		/// nCheckOutResultID gets the check-out list's new revision.
		/// </summary>
		public static int CheckOutItems(VaultSqlConn conn, int nUserID, int nRepID, string strHostname, string strXml, string strComment, string strMiscInfo,
			ref int nCheckOutResultID, ref HybridDictionary htStatic)
		{
			htStatic = new HybridDictionary();
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(strXml);
			long nListRevision = NextCheckOutRevision(conn, nRepID);
			foreach (XmlElement e in doc.DocumentElement.SelectNodes("item"))
			{
				long nObjID = long.Parse(e.GetAttribute("objid"));
				int nType = int.Parse(e.GetAttribute("type"));
				if (conn.ExecuteScalar("SELECT 1 FROM checkouts WHERE objid = @p0 AND userid <> @p1 AND (locktype = 2 OR @p2 = 2)", nObjID, nUserID, nType) != null)
				{
					htStatic[int.Parse(e.GetAttribute("idx"))] = VaultClientException.CheckedOutByAnotherUser;
					continue;
				}
				conn.ExecuteNonQuery("INSERT INTO checkouts (repid, objid, userid, userlogin, hostname, reppath, localpath, folderid, locktype, comment, miscinfo, listrevision) " +
					"VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p11) ON CONFLICT (objid, userid) DO UPDATE SET hostname = @p4, reppath = @p5, " +
					"localpath = @p6, folderid = @p7, locktype = @p8, comment = @p9, miscinfo = @p10, checkouttime = now(), listrevision = @p11",
					nRepID, nObjID, nUserID, UserLogin(nUserID), strHostname ?? "", e.GetAttribute("path"), e.GetAttribute("localpath"),
					long.Parse(e.GetAttribute("folderid")), nType, strComment ?? "", strMiscInfo ?? "", nListRevision);
				htStatic[int.Parse(e.GetAttribute("idx"))] = VaultResponseCode.S_OK;
			}
			nCheckOutResultID = (int)nListRevision;
			return VaultResponseCode.S_OK;
		}
		#endregion

		#region Labels
		/// <summary>
		/// Labels a version of an object, with the versions of the objects under it at the
		/// revision that version stands in; returns the label's ID, or 0 when the object already
		/// has a label of that name.
		/// </summary>
		public static long AddLabel(VaultSqlConn conn, int nRepID, long nObjID, long nObjVerID, int nUserID, string strName, string strComment)
		{
			if (conn.ExecuteScalar("SELECT 1 FROM labels WHERE repid = @p0 AND objid = @p1 AND lower(name) = lower(@p2)", nRepID, nObjID, strName) != null)
				return 0;
			long nRevision = Convert.ToInt64(conn.ExecuteScalar("SELECT COALESCE(torevision - 1, (SELECT revision FROM repositories WHERE repid = @p1)) FROM fsobjectversions WHERE objverid = @p0", nObjVerID, nRepID));
			long nLabelID = Convert.ToInt64(conn.ExecuteScalar("INSERT INTO labels (repid, objid, objverid, name, comment, userid, userlogin, revision) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7) RETURNING labelid",
				nRepID, nObjID, nObjVerID, strName, strComment ?? "", nUserID, UserLogin(nUserID), nRevision));
			conn.ExecuteNonQuery("WITH RECURSIVE sub(objid) AS (SELECT @p1::bigint UNION SELECT v.objid FROM fsobjectversions v JOIN sub ON v.parentobjid = sub.objid " +
				"WHERE v.fromrevision <= @p2 AND (v.torevision IS NULL OR v.torevision > @p2)) INSERT INTO labelitems (labelid, objid, objverid) " +
				"SELECT @p0, v.objid, v.objverid FROM fsobjectversions v JOIN sub ON sub.objid = v.objid WHERE v.fromrevision <= @p2 AND (v.torevision IS NULL OR v.torevision > @p2)",
				nLabelID, nObjID, nRevision);
			return nLabelID;
		}

		public static bool DeleteLabel(VaultSqlConn conn, int nRepID, long nLabelID, long nObjID)
		{
			return conn.ExecuteNonQuery("DELETE FROM labels WHERE repid = @p0 AND labelid = @p1 AND objid = @p2", nRepID, nLabelID, nObjID) > 0;
		}

		public static bool UpdateLabelComment(VaultSqlConn conn, int nRepID, long nLabelID, string strComment)
		{
			return conn.ExecuteNonQuery("UPDATE labels SET comment = @p2 WHERE repid = @p0 AND labelid = @p1", nRepID, nLabelID, strComment ?? "") > 0;
		}
		#endregion
	}
}
