using System;
using System.Xml.Serialization;

namespace VaultLib
{
	/// <summary>
	/// The kinds of change a transaction request makes. Some kinds have more than one name.
	/// </summary>
	public sealed class VaultRequestType
	{
		public const int AddFile = 1;
		public const int AddFolder = 2;
		public const int CheckIn = 3;
		public const int Delete = 4;
		public const int Move = 5;
		public const int Rename = 6;
		public const int Share = 7;
		public const int BranchFolder = 8;
		public const int CopyBranch = 9;
		public const int Snapshot = 10;
		public const int Pin = 11;
		public const int Unpin = 12;
		public const int Undelete = 13;
		public const int Obliterate = 14;
		public const int Rollback = 15;
		public const int ChangeProperty = 16;
		public const int ChangeExtProperty = 17;
		public const int DestroyBranch = 18;
		public const int AddFileByReference = 19;

		public const int MOVE = Move, vrqMove = Move;
		public const int RENAME = Rename, vrqRename = Rename;
		public const int SHARE = Share, vrqShare = Share;
		public const int COPYBRANCH = CopyBranch, vrqCopyBranch = CopyBranch;
		public const int SNAPSHOT = Snapshot, vrqSnapshot = Snapshot;

		private static readonly string[] Names = {
			"Unknown", "AddFile", "AddFolder", "CheckIn", "Delete", "Move", "Rename", "Share",
			"BranchFolder", "CopyBranch", "Snapshot", "Pin", "Unpin", "Undelete", "Obliterate",
			"Rollback", "ChangeProperty", "ChangeExtProperty", "DestroyBranch", "AddFileByReference" };

		private VaultRequestType() {}

		public static string GetRequestTypeName(int nType)
		{
			return (nType > 0 && nType < Names.Length) ? Names[nType] : Names[0];
		}
	}

	/// <summary>
	/// The server's answer to one request of a transaction.
	/// </summary>
	[Serializable]
	public class VaultResponseItem
	{
		public int Status;
	}

	/// <summary>
	/// One change of a transaction, on the item at ItemPath.
	/// </summary>
	[Serializable]
	[XmlInclude(typeof(VaultRequestMove))]
	[XmlInclude(typeof(VaultRequestRename))]
	[XmlInclude(typeof(VaultRequestShare))]
	[XmlInclude(typeof(VaultRequestCopyBranch))]
	[XmlInclude(typeof(VaultRequestSnapshot))]
	[XmlInclude(typeof(VaultRequestUndoCheckOut))]
	public class VaultRequestItem
	{
		public int Type;
		public string ItemPath;
		public VaultResponseItem Response;
	}

	[Serializable]
	public class VaultRequestMove : VaultRequestItem
	{
		public string DestFolderPath;
		public VaultRequestMove() { Type = VaultRequestType.Move; }
	}

	[Serializable]
	public class VaultRequestRename : VaultRequestItem
	{
		public string NewName;
		public VaultRequestRename() { Type = VaultRequestType.Rename; }
	}

	[Serializable]
	public class VaultRequestShare : VaultRequestItem
	{
		public string DestFolderPath;
		public VaultRequestShare() { Type = VaultRequestType.Share; }
	}

	[Serializable]
	public class VaultRequestCopyBranch : VaultRequestItem
	{
		public string DestBranchPath;
		public VaultRequestCopyBranch() { Type = VaultRequestType.CopyBranch; }
	}

	[Serializable]
	public class VaultRequestSnapshot : VaultRequestItem
	{
		public string SnapshotPath;
		public VaultRequestSnapshot() { Type = VaultRequestType.Snapshot; }
	}

	/// <summary>
	/// Ends the check-out of object ID by the user on Hostname.
	/// </summary>
	[Serializable]
	public class VaultRequestUndoCheckOut : VaultRequestItem
	{
		public string Hostname;
		public long ID;
	}
}
