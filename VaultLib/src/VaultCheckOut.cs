using System;
using System.Collections;

namespace VaultLib
{
	/// <summary>
	/// A checked out file (FileID) and the users who have it checked out.
	/// </summary>
	[Serializable]
	public class VaultCheckOutItem
	{
		public long FileID;
		public VaultCheckOutUser[] CheckOutUsers;
	}

	[Serializable]
	public class VaultCheckOutItemColl : ArrayList {}

	/// <summary>
	/// One user's check-out of a file: where (RepPath in the folder FolderID, LocalPath on
	/// Hostname), how (LockType: 1 shared, 2 exclusive) and since when.
	/// </summary>
	[Serializable]
	public class VaultCheckOutUser
	{
		public int UserID;
		public string Name;
		public string Hostname;
		public string RepPath;
		public string LocalPath;
		public long FolderID;
		public int LockType;
		public string Comment;
		public string MiscInfo;
		public VaultDateTime LockDate;
	}

	/// <summary>
	/// A check-out that ended: the file, and the user and host that had it.
	/// </summary>
	[Serializable]
	public class VaultCheckOutRelease
	{
		public long FileID;
		public string Name;
		public string Hostname;
	}

	[Serializable]
	public class VaultCheckOutReleaseColl : ArrayList {}

	/// <summary>
	/// A label: its Name on the version ObjVerID (0: the current one) of object ObjID, and the
	/// ID the server gave it.
	/// </summary>
	[Serializable]
	public class VaultLabelItem
	{
		public long LabelID;
		public string Name;
		public string Comment;
		public long ObjID;
		public long ObjVerID;
	}

	/// <summary>
	/// A label to put in place of another (ReplaceLabel).
	/// </summary>
	[Serializable]
	public class VaultReplaceLabelItem : VaultLabelItem {}

	/// <summary>
	/// The label that a copy of a label made (CopyLabelByName, CopyLabelByID).
	/// </summary>
	[Serializable]
	public class VaultLabelResult : VaultLabelItem {}

	/// <summary>
	/// A label that a label query found: also the path of the item it is on.
	/// </summary>
	[Serializable]
	public class VaultLabelItemX : VaultLabelItem
	{
		public string ItemPath;
	}

	/// <summary>
	/// Who last changed lines of a file: each region is a run of lines (1-based, inclusive)
	/// that the same version of the file made.
	/// </summary>
	[Serializable]
	public class VaultBlameRegionResponse
	{
		public VaultBlameRegion[] Regions;
	}

	[Serializable]
	public class VaultBlameRegion
	{
		public int StartLine;
		public int EndLine;
		public long Version;
		public long TxID;
		public string UserLogin;
		public string Comment;
	}

	/// <summary>
	/// A line of a file, with the version that last changed it and who checked that version in.
	/// </summary>
	[Serializable]
	public class VaultBlameNode
	{
		public string Line;
		public long Version;
		public string UserLogin;
	}

	/// <summary>
	/// Which changes to an item a user watches.
	/// </summary>
	public enum VaultWatcherType
	{
		CheckIns,
		CheckOuts
	}

	/// <summary>
	/// An item a user watches: its object, its current path and what is watched.
	/// </summary>
	[Serializable]
	public class VaultWatcher
	{
		public long ObjID;
		public string Path;
		public VaultWatcherType Type;
	}

	/// <summary>
	/// Paths of a repository, as "$/folder/file".
	/// </summary>
	public sealed class RepositoryPath
	{
		private RepositoryPath() {}

		/// <summary>
		/// The folder a path stands in ("$" for "$/a"); "" for the root.
		/// </summary>
		public static string GetFolder(string strPath)
		{
			int i = strPath.TrimEnd('/').LastIndexOf('/');
			return i < 0 ? "" : strPath.Substring(0, i);
		}

		public static string GetLeafName(string strPath)
		{
			string s = strPath.TrimEnd('/');
			return s.Substring(s.LastIndexOf('/') + 1);
		}

		/// <summary>
		/// The path without surrounding blanks and trailing slashes.
		/// </summary>
		public static string CleanPath(string strPath)
		{
			return strPath.Trim().TrimEnd('/');
		}

		/// <summary>
		/// The deepest folder that holds both paths ("" when none does).
		/// </summary>
		public static string GetCommonRoot(string strPath1, string strPath2)
		{
			string[] a = CleanPath(strPath1).Split('/'), b = CleanPath(strPath2).Split('/');
			int n = 0;
			while (n < a.Length && n < b.Length && string.Compare(a[n], b[n], StringComparison.OrdinalIgnoreCase) == 0)
				n++;
			return string.Join("/", a, 0, n);
		}
	}

	public sealed class Misc
	{
		private Misc() {}

		/// <summary>
		/// The MD5 of a text's UTF-8 bytes, as two 64-bit numbers (first and second half).
		/// </summary>
		public static void ConvertStringToMD5BufferSqlInt64s(string s, out long nHash, out long nXtraHash)
		{
			ConvertMD5BufferToSqlInt64s(GetStringMD5HashCode(s), out nHash, out nXtraHash);
		}

		public static byte[] GetStringMD5HashCode(string s)
		{
			return new VaultMD5CryptoServiceProvider().ComputeHash(System.Text.Encoding.UTF8.GetBytes(s ?? ""));
		}

		/// <summary>
		/// An MD5 as two 64-bit numbers (first and second half); no MD5 gives 0 and 0.
		/// </summary>
		public static void ConvertMD5BufferToSqlInt64s(byte[] md5, out long nHash, out long nXtraHash)
		{
			nHash = md5 == null ? 0 : BitConverter.ToInt64(md5, 0);
			nXtraHash = md5 == null ? 0 : BitConverter.ToInt64(md5, 8);
		}

		/// <summary>
		/// A hash of a text that stays the same from run to run (FNV-1a of its UTF-8 bytes).
		/// </summary>
		public static int GetStringHashCode(string s)
		{
			uint h = 2166136261;
			foreach (byte b in System.Text.Encoding.UTF8.GetBytes(s ?? ""))
				h = (h ^ b) * 16777619;
			return (int)h;
		}
	}

	/// <summary>
	/// The CRC-32 (IEEE) of a file's content.
	/// </summary>
	public class FileCRC32
	{
		public uint GetCRC(string strFilename)
		{
			return GetCRC(System.IO.File.ReadAllBytes(strFilename));
		}

		public uint GetCRC(byte[] content)
		{
			uint crc = 0xFFFFFFFF;
			foreach (byte b in content)
			{
				crc ^= b;
				for (int k = 0; k < 8; k++)
					crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
			}
			return ~crc;
		}
	}
}
