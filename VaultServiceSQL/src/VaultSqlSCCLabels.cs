using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Xml;
using VaultLib;
using VaultServiceBase;

namespace VaultServiceSQL
{
	/// <summary>
	/// Queries of the structure a label holds, of merge markers and of the revisions that made
	/// versions.
	/// </summary>
	public sealed partial class VaultSqlSCC
	{
		/// <summary>
		/// The tree a label holds: the versions of its items, under the folders that led to the
		/// labeled object when it was labeled; null when the repository has no such label.
		/// </summary>
		public static VaultRepository GetLabelTree(VaultSqlConn conn, int nRepID, long nLabelID)
		{
			object rev = conn.ExecuteScalar("SELECT revision FROM labels WHERE repid = @p0 AND labelid = @p1", nRepID, nLabelID);
			if (rev == null)
				return null;
			const string AtRevision = "v.fromrevision <= @p1 AND (v.torevision IS NULL OR v.torevision > @p1)";
			List<VaultFSObject> objects = ReadTreeObjects(conn.ExecuteReader(
				"WITH RECURSIVE up(objid) AS (SELECT v.parentobjid FROM labels l JOIN fsobjectversions v ON v.objverid = l.objverid WHERE l.labelid = @p0 " +
				"UNION SELECT v.parentobjid FROM fsobjectversions v JOIN up ON v.objid = up.objid WHERE " + AtRevision + ") " +
				TreeObjectColumns + "JOIN up ON up.objid = v.objid WHERE " + AtRevision +
				" UNION ALL " + TreeObjectColumns + "JOIN labelitems i ON i.objverid = v.objverid WHERE i.labelid = @p0", nLabelID, Convert.ToInt64(rev)));
			return new VaultRepository(nRepID, Convert.ToInt64(rev), false, objects);
		}

		/// <summary>
		/// Whether the label holds the object; labels here keep the full object paths of their
		/// items.
		/// </summary>
		public static int ObjIDInLabel(VaultSqlConn conn, int nRepID, long nObjID, long nLabelID, ref LabelFormat format, ref bool bInLabel)
		{
			format = LabelFormat.E_FULL_OBJID_PATH;
			bInLabel = conn.ExecuteScalar("SELECT 1 FROM labelitems i JOIN labels l ON l.labelid = i.labelid WHERE l.repid = @p0 AND i.labelid = @p1 AND i.objid = @p2",
				nRepID, nLabelID, nObjID) != null;
			return VaultClientException.Success;
		}

		/// <summary>
		/// For each item of strXml (item elements with the attributes idx and path), the request
		/// idx gets the IDs of the objects along that path in the label ("1/5/7") and the object
		/// there; neither when the label holds no such path.
		/// </summary>
		public static void ConvertLabelPathsToObjIDPaths(VaultSqlConn conn, int nRepID, long nLabelID, string strXml, ref VaultRequestGetFile[] requests)
		{
			VaultRepository tree = GetLabelTree(conn, nRepID, nLabelID);
			foreach (XmlElement e in LoadItems(strXml))
			{
				VaultRequestGetFile req = requests[int.Parse(e.GetAttribute("idx"))];
				VaultFSObjects path;
				int nFileOffset;
				if (tree == null || tree.GetObjectsByPath(e.GetAttribute("path"), out path, out nFileOffset) != VaultClientException.Success)
					continue;
				List<string> ids = new List<string>();
				foreach (VaultFSObject o in path)
					ids.Add(o.ID.ToString());
				req.ObjIDPath = string.Join("/", ids);
				req.ObjID = path[path.Count - 1].ID;
			}
		}

		/// <summary>
		/// The file versions of the label that the items of strXml ask for (item elements with the
		/// attributes lastidx, crc1, crc2 and objid: the file, how deep it lies and the MD5 of the
		/// object path of its folder); an item whose folder path differs finds none.
		/// </summary>
		public static int CheckLabelFiles(VaultSqlConn conn, int nRepID, long nLabelID, string strXml, ref VaultFSObjects found)
		{
			VaultRepository tree = GetLabelTree(conn, nRepID, nLabelID);
			if (tree == null)
				return VaultClientException.ObjectNotFound;
			found = found ?? new VaultFSObjects();
			foreach (XmlElement e in LoadItems(strXml))
			{
				VaultFSObject o = tree.FindByID(long.Parse(e.GetAttribute("objid")));
				if (o == null || o.IsFolder)
					continue;
				List<string> ids = new List<string>();
				for (VaultFSObject p = o.Parent; p != null; p = p.Parent)
					ids.Insert(0, p.ID.ToString());
				long nHash, nXtraHash;
				Misc.ConvertMD5BufferToSqlInt64s(Misc.GetStringMD5HashCode(string.Join("/", ids)), out nHash, out nXtraHash);
				if (ids.Count == int.Parse(e.GetAttribute("lastidx")) && nHash == long.Parse(e.GetAttribute("crc1")) && nXtraHash == long.Parse(e.GetAttribute("crc2")))
					found.Add(o);
			}
			return VaultClientException.Success;
		}

		private static XmlNodeList LoadItems(string strXml)
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(strXml);
			return doc.DocumentElement.SelectNodes("item");
		}

		/// <summary>
		/// The labels, in the order of their IDs; ItemPath is left to the caller.
		/// </summary>
		public static List<VaultLabelItemX> GetLabels(VaultSqlConn conn, long[] labelIDs)
		{
			List<VaultLabelItemX> labels = new List<VaultLabelItemX>();
			using (DbDataReader r = conn.ExecuteReader("SELECT labelid, name, comment, objid, objverid FROM labels WHERE labelid = ANY(@p0) " +
				"ORDER BY array_position(@p0, labelid)", labelIDs))
			{
				while (r.Read())
				{
					VaultLabelItemX l = new VaultLabelItemX();
					l.LabelID = r.GetInt64(0);
					l.Name = r.GetString(1);
					l.Comment = r.GetString(2);
					l.ObjID = r.GetInt64(3);
					l.ObjVerID = r.GetInt64(4);
					labels.Add(l);
				}
			}
			return labels;
		}

		/// <summary>
		/// When a label was made or last promoted.
		/// </summary>
		public static DateTime GetLabelLastChange(VaultSqlConn conn, long nLabelID)
		{
			return Convert.ToDateTime(conn.ExecuteScalar("SELECT GREATEST(labeldate, (SELECT max(promotiondate) FROM labelpromotions p WHERE p.labelid = l.labelid)) " +
				"FROM labels l WHERE labelid = @p0", nLabelID));
		}

		/// <summary>
		/// The merges from an object, into nTgtObjID only when it is above 0.
		/// </summary>
		public static List<MergeMarker> GetMergeMarkers(VaultSqlConn conn, int nRepID, long nSrcObjID, long nTgtObjID)
		{
			List<MergeMarker> markers = new List<MergeMarker>();
			using (DbDataReader r = conn.ExecuteReader("SELECT mergemarkerid, srcobjid, srcitempath, tgtobjid, tgtitempath, userid, startversion, endversion FROM mergemarkers " +
				"WHERE repid = @p0 AND srcobjid = @p1 AND (@p2 <= 0 OR tgtobjid = @p2) ORDER BY mergemarkerid", nRepID, nSrcObjID, nTgtObjID))
			{
				while (r.Read())
				{
					MergeMarker m = new MergeMarker();
					m.MergeMarkerID = r.GetInt32(0);
					m.SrcObjID = r.GetInt64(1);
					m.SrcItemPath = r.GetString(2);
					m.TgtObjID = r.GetInt64(3);
					m.TgtItemPath = r.GetString(4);
					m.UserID = r.GetInt32(5);
					m.StartVersion = r.GetInt64(6);
					m.EndVersion = r.GetInt64(7);
					markers.Add(m);
				}
			}
			return markers;
		}

		/// <summary>
		/// The revision that made each of the versions of a repository, by version.
		/// </summary>
		public static Dictionary<long, long> GetVersionOrigins(VaultSqlConn conn, int nRepID, long[] objVerIDs)
		{
			Dictionary<long, long> origins = new Dictionary<long, long>();
			using (DbDataReader r = conn.ExecuteReader("SELECT v.objverid, v.fromrevision FROM fsobjectversions v JOIN fsobjects o ON o.objid = v.objid " +
				"WHERE o.repid = @p0 AND v.objverid = ANY(@p1)", nRepID, objVerIDs))
			{
				while (r.Read())
					origins[r.GetInt64(0)] = r.GetInt64(1);
			}
			return origins;
		}
	}
}
