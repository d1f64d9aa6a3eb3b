using System;
using System.Collections;
using System.Data.Common;
using System.IO;
using System.Xml;
using VaultLib;

namespace VaultServiceSQL
{
	/// <summary>
	/// Queries of shelvesets, and of versions by the CRC of their content. A "text pointer" names
	/// the row of a shelveset item whose serialized change or file content is written in chunks.
	/// </summary>
	public sealed partial class VaultSqlSCC
	{
		/// <summary>
		/// 0 when the user has a shelveset of that name in the repository (nID gets its ID),
		/// ObjectNotFound when not.
		/// </summary>
		public static int ShelveSetExists(VaultSqlConn conn, int nUserID, int nRepID, string strName, ref long nID)
		{
			object o = conn.ExecuteScalar("SELECT shelvesetid FROM shelvesets WHERE repid = @p0 AND userid = @p1 AND lower(name) = lower(@p2)", nRepID, nUserID, strName);
			if (o == null)
				return VaultClientException.ObjectNotFound;
			nID = Convert.ToInt64(o);
			return VaultClientException.Success;
		}

		/// <summary>
		/// Stores a shelveset, in place of ss.ShelvesetId when that is set, with the items of
		/// strXml (item elements with the attributes idx, name, path, details, type, comment,
		/// objverid, objpath, objid, complete, modified and rownum); ssid gets its ID.
		/// </summary>
		public static int SaveShelveSet(VaultSqlConn conn, ShelvesetDetails ss, int nUserID, string strXml, ref long ssid)
		{
			if (ss.ShelvesetId > 0)
				conn.ExecuteNonQuery("DELETE FROM shelvesets WHERE shelvesetid = @p0", ss.ShelvesetId);
			ssid = Convert.ToInt64(conn.ExecuteScalar("INSERT INTO shelvesets (repid, userid, name, commonancestorpath, commonancestorobjpath) " +
				"VALUES (@p0, @p1, @p2, @p3, @p4) RETURNING shelvesetid", ss.RepositoryId, nUserID, ss.Name, ss.CommonAncestorPath ?? "", ss.CommonAncestorObjPath ?? ""));
			foreach (XmlElement e in LoadItems(strXml))
			{
				conn.ExecuteNonQuery("INSERT INTO shelvesetitems (shelvesetid, idx, name, repositorypath, details, type, comment, objverid, objfullpath, objid, completeobjpath, " +
					"modifieddate, ideclientrownum) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p11, @p12)", ssid, int.Parse(e.GetAttribute("idx")),
					e.GetAttribute("name"), e.GetAttribute("path"), e.GetAttribute("details"), int.Parse(e.GetAttribute("type")), e.GetAttribute("comment"),
					long.Parse(e.GetAttribute("objverid")), e.GetAttribute("objpath"), long.Parse(e.GetAttribute("objid")), e.GetAttribute("complete") == "1",
					long.Parse(e.GetAttribute("modified")), int.Parse(e.GetAttribute("rownum")));
			}
			return VaultClientException.Success;
		}

		private static byte[] ItemPointer(long ssid, int nIndex)
		{
			byte[] ptr = new byte[12];
			BitConverter.GetBytes(ssid).CopyTo(ptr, 0);
			BitConverter.GetBytes(nIndex).CopyTo(ptr, 8);
			return ptr;
		}

		/// <summary>
		/// Writes a stream into a column of the shelveset item a pointer names, nChunkSize bytes
		/// at a time.
		/// </summary>
		private static int WriteChunks(VaultSqlConn conn, string strColumn, byte[] ptr, Stream s, int nChunkSize)
		{
			long ssid = BitConverter.ToInt64(ptr, 0);
			int nIndex = BitConverter.ToInt32(ptr, 8);
			if (conn.ExecuteNonQuery("UPDATE shelvesetitems SET " + strColumn + " = '' WHERE shelvesetid = @p0 AND idx = @p1", ssid, nIndex) == 0)
				return VaultClientException.ObjectNotFound;
			byte[] chunk = new byte[nChunkSize];
			int nRead;
			while ((nRead = s.Read(chunk, 0, nChunkSize)) > 0)
			{
				byte[] part = new byte[nRead];
				Array.Copy(chunk, part, nRead);
				conn.ExecuteNonQuery("UPDATE shelvesetitems SET " + strColumn + " = " + strColumn + " || @p2 WHERE shelvesetid = @p0 AND idx = @p1", ssid, nIndex, part);
			}
			return VaultClientException.Success;
		}

		/// <summary>
		/// The pointer to the serialized change of item nIndex of a shelveset.
		/// </summary>
		public static int GetTextPtr(VaultSqlConn conn, long ssid, int nIndex, ref byte[] ptr)
		{
			if (conn.ExecuteScalar("SELECT 1 FROM shelvesetitems WHERE shelvesetid = @p0 AND idx = @p1", ssid, nIndex) == null)
				return VaultClientException.ObjectNotFound;
			ptr = ItemPointer(ssid, nIndex);
			return VaultClientException.Success;
		}

		public static int UpdateSerializedShelvesetItems(VaultSqlConn conn, byte[] ptr, int nActualSize, int nChunkSize, byte[] contents)
		{
			using (MemoryStream s = new MemoryStream(contents, 0, nActualSize))
				return WriteChunks(conn, "serialized", ptr, s, nChunkSize);
		}

		/// <summary>
		/// Records the size and CRC of the file of item nIndex of a shelveset; ptr gets the
		/// pointer its content is written to.
		/// </summary>
		public static int ShelveFileInfo(VaultSqlConn conn, int nRepID, long ssid, int nIndex, long nSize, uint nCRC, ref byte[] ptr)
		{
			if (conn.ExecuteNonQuery("UPDATE shelvesetitems i SET filelength = @p3, crc = @p4 FROM shelvesets s WHERE s.shelvesetid = i.shelvesetid AND s.repid = @p0 " +
				"AND i.shelvesetid = @p1 AND i.idx = @p2", nRepID, ssid, nIndex, nSize, (long)nCRC) == 0)
				return VaultClientException.ObjectNotFound;
			ptr = ItemPointer(ssid, nIndex);
			return VaultClientException.Success;
		}

		public static int ShelveFileContentsInDB(VaultSqlConn conn, string strFilename, long nSize, byte[] ptr, int nChunkSize)
		{
			using (FileStream s = File.OpenRead(strFilename))
				return WriteChunks(conn, "content", ptr, s, nChunkSize);
		}

		public static int DeleteShelveSet(VaultSqlConn conn, int nUserID, int nRepID, string strName)
		{
			return conn.ExecuteNonQuery("DELETE FROM shelvesets WHERE repid = @p0 AND userid = @p1 AND lower(name) = lower(@p2)", nRepID, nUserID, strName) > 0
				? VaultClientException.Success : VaultClientException.ObjectNotFound;
		}

		private const string ShelvesetColumns = "SELECT shelvesetid, userid, name, commonancestorpath, repid, commonancestorobjpath FROM shelvesets ";

		private static T ReadShelveset<T>(DbDataReader r) where T : ShelvesetSummary, new()
		{
			T ss = new T();
			ss.ShelvesetId = r.GetInt64(0);
			ss.CreatorId = r.GetInt32(1);
			ss.Name = r.GetString(2);
			ss.CommonAncestorPath = r.GetString(3);
			ShelvesetDetails d = ss as ShelvesetDetails;
			if (d != null)
			{
				d.RepositoryId = r.GetInt32(4);
				d.CommonAncestorObjPath = r.GetString(5);
			}
			return ss;
		}

		/// <summary>
		/// The user's shelvesets of a repository, by name.
		/// </summary>
		public static int GetShelveSetList(VaultSqlConn conn, int nUserID, int nRepID, ref ArrayList list)
		{
			list = new ArrayList();
			using (DbDataReader r = conn.ExecuteReader(ShelvesetColumns + "WHERE repid = @p0 AND userid = @p1 ORDER BY lower(name)", nRepID, nUserID))
			{
				while (r.Read())
					list.Add(ReadShelveset<ShelvesetSummary>(r));
			}
			return VaultClientException.Success;
		}

		/// <summary>
		/// A shelveset of the user with its items, in their order.
		/// </summary>
		public static int GetShelveSetDetails(VaultSqlConn conn, int nUserID, int nRepID, string strName, int nBufferSize, ref ShelvesetDetails ss)
		{
			using (DbDataReader r = conn.ExecuteReader(ShelvesetColumns + "WHERE repid = @p0 AND userid = @p1 AND lower(name) = lower(@p2)", nRepID, nUserID, strName))
			{
				if (!r.Read())
					return VaultClientException.ObjectNotFound;
				ss = ReadShelveset<ShelvesetDetails>(r);
			}
			ArrayList items = new ArrayList();
			using (DbDataReader r = conn.ExecuteReader("SELECT name, repositorypath, details, type, comment, objverid, objfullpath, objid, modifieddate, ideclientrownum, serialized " +
				"FROM shelvesetitems WHERE shelvesetid = @p0 ORDER BY idx", ss.ShelvesetId))
			{
				while (r.Read())
				{
					ShelvesetItem i = new ShelvesetItem();
					i.Name = r.GetString(0);
					i.RepositoryPath = r.GetString(1);
					i.Details = r.GetString(2);
					i.Type = r.GetInt32(3);
					i.Comment = r.GetString(4);
					i.ObjVerId = r.GetInt64(5);
					i.ObjFullPath = r.GetString(6);
					i.ObjId = r.GetInt64(7);
					i.ModifiedDate = new VaultDateTime(new DateTime(r.GetInt64(8), DateTimeKind.Utc), VaultDateTime.UtcKind);
					i.IDEClientRowNum = r.GetInt32(9);
					i.SerializedContents = (byte[])r.GetValue(10);
					items.Add(i);
				}
			}
			ss.Items = (ShelvesetItem[])items.ToArray(typeof(ShelvesetItem));
			return VaultClientException.Success;
		}

		public static int RenameShelveSet(VaultSqlConn conn, int nUserID, int nRepID, string strName, string strNewName, ref ShelvesetSummary summary)
		{
			using (DbDataReader r = conn.ExecuteReader("UPDATE shelvesets SET name = @p3 WHERE repid = @p0 AND userid = @p1 AND lower(name) = lower(@p2) " +
				"RETURNING shelvesetid, userid, name, commonancestorpath", nRepID, nUserID, strName, strNewName))
			{
				if (!r.Read())
					return VaultClientException.ObjectNotFound;
				summary = ReadShelveset<ShelvesetSummary>(r);
			}
			return VaultClientException.Success;
		}

		/// <summary>
		/// For each request (item elements of strXml in their order, with the attributes objid
		/// and crc), the newest version of the object whose content has that CRC-32.
		/// </summary>
		public static int FindVersionsByCRCs(VaultSqlConn conn, int nRepID, string strXml, ref VaultVersionByCRCRequest[] requests)
		{
			FileCRC32 crc = new FileCRC32();
			int n = 0;
			foreach (XmlElement e in LoadItems(strXml))
			{
				VaultVersionByCRCRequest req = requests[n++];
				using (DbDataReader r = conn.ExecuteReader("SELECT v.objverid, v.version, c.content FROM fsobjectversions v JOIN fsobjects o ON o.objid = v.objid " +
					"JOIN filecontents c ON c.objverid = v.objverid WHERE o.repid = @p0 AND v.objid = @p1 ORDER BY v.version DESC", nRepID, long.Parse(e.GetAttribute("objid"))))
				{
					while (r.Read())
					{
						if ((int)crc.GetCRC((byte[])r.GetValue(2)) == int.Parse(e.GetAttribute("crc")))
						{
							req.ObjVerID = r.GetInt64(0);
							req.Version = r.GetInt64(1);
							break;
						}
					}
				}
			}
			return VaultClientException.Success;
		}
	}
}
