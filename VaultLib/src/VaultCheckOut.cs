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

	[Serializable]
	public class VaultStringColl : ArrayList {}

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
	}

	public sealed class Misc
	{
		private Misc() {}

		/// <summary>
		/// The MD5 of a text's UTF-8 bytes, as two 64-bit numbers (first and second half).
		/// </summary>
		public static void ConvertStringToMD5BufferSqlInt64s(string s, out long nHash, out long nXtraHash)
		{
			byte[] md5 = new VaultMD5CryptoServiceProvider().ComputeHash(System.Text.Encoding.UTF8.GetBytes(s ?? ""));
			nHash = BitConverter.ToInt64(md5, 0);
			nXtraHash = BitConverter.ToInt64(md5, 8);
		}
	}
}
