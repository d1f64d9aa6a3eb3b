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
	[XmlInclude(typeof(VaultResponseAddFile))]
	[XmlInclude(typeof(VaultResponseAddFolder))]
	[XmlInclude(typeof(VaultResponseCheckIn))]
	[XmlInclude(typeof(VaultResponseDelete))]
	[XmlInclude(typeof(VaultResponseRollback))]
	[XmlInclude(typeof(VaultResponseObliterate))]
	[XmlInclude(typeof(VaultResponseChangeProperty))]
	[XmlInclude(typeof(VaultResponseChangeExtProperty))]
	public class VaultResponseItem
	{
		public int Status;

		public VaultResponseItem() {}

		public VaultResponseItem(int nStatus)
		{
			Status = nStatus;
		}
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
	[XmlInclude(typeof(VaultRequestAddFileByReference))]
	[XmlInclude(typeof(VaultRequestUndoCheckOut))]
	[XmlInclude(typeof(VaultRequestAddFile))]
	[XmlInclude(typeof(VaultRequestAddFolder))]
	[XmlInclude(typeof(VaultRequestCheckIn))]
	[XmlInclude(typeof(VaultRequestDelete))]
	[XmlInclude(typeof(VaultRequestBranch))]
	[XmlInclude(typeof(VaultRequestPin))]
	[XmlInclude(typeof(VaultRequestUnpin))]
	[XmlInclude(typeof(VaultRequestUndelete))]
	[XmlInclude(typeof(VaultRequestRollback))]
	[XmlInclude(typeof(VaultRequestObliterate))]
	[XmlInclude(typeof(VaultRequestChangeProperty))]
	[XmlInclude(typeof(VaultRequestChangeExtProperty))]
	[XmlInclude(typeof(VaultRequestGetFile))]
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

	/// <summary>
	/// Shares the item at ItemPath into the folder DestFolderPath, as the same object.
	/// </summary>
	[Serializable]
	public class VaultRequestShare : VaultRequestItem
	{
		public string DestFolderPath;
		public VaultRequestShare() { Type = VaultRequestType.Share; }
	}

	/// <summary>
	/// Branches the folder at ItemPath to DestBranchPath, as new objects.
	/// </summary>
	[Serializable]
	public class VaultRequestCopyBranch : VaultRequestBranch
	{
		public string DestBranchPath;
		public VaultRequestCopyBranch() { Type = VaultRequestType.CopyBranch; }
	}

	/// <summary>
	/// Branches the folder at ItemPath to SnapshotPath as it stood in the label LabelID, or else
	/// at the revision Revision.
	/// </summary>
	[Serializable]
	public class VaultRequestSnapshot : VaultRequestBranch
	{
		public string SnapshotPath;
		public long LabelID;
		public long Revision;
		public VaultRequestSnapshot() { Type = VaultRequestType.Snapshot; }
	}

	/// <summary>
	/// Adds a file at ItemPath with the content and history of version ObjVersion of the file
	/// ObjID.
	/// </summary>
	[Serializable]
	public class VaultRequestAddFileByReference : VaultRequestBranch
	{
		public long ObjID;
		public long ObjVersion;
		public VaultRequestAddFileByReference() { Type = VaultRequestType.AddFileByReference; }
	}

	/// <summary>
	/// Checks out the file at ItemPath to LocalPath (CheckOutType: 1 shared, 2 exclusive).
	/// </summary>
	[Serializable]
	public class VaultRequestCheckOut : VaultRequestItem
	{
		public int CheckOutType;
		public string Comment;
		public string LocalPath;
		public string MiscInfo;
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
	/// <summary>
	/// Adds a file at ItemPath; its content is uploaded for the request's position in the
	/// transaction (an upload of none: an empty file).
	/// </summary>
	[Serializable]
	public class VaultRequestAddFile : VaultRequestItem
	{
		public VaultRequestAddFile() { Type = VaultRequestType.AddFile; }
	}

	[Serializable]
	public class VaultRequestAddFolder : VaultRequestItem
	{
		public VaultRequestAddFolder() { Type = VaultRequestType.AddFolder; }
	}

	/// <summary>
	/// Checks in a new version of the file at ItemPath, with the content uploaded for the request.
	/// </summary>
	[Serializable]
	public class VaultRequestCheckIn : VaultRequestItem
	{
		public VaultRequestCheckIn() { Type = VaultRequestType.CheckIn; }
	}

	[Serializable]
	public class VaultRequestDelete : VaultRequestItem
	{
		public VaultRequestDelete() { Type = VaultRequestType.Delete; }
	}

	/// <summary>
	/// Of the item at ItemPath that is shared: branches it in its place, which then holds a new
	/// object.
	/// </summary>
	[Serializable]
	public class VaultRequestBranch : VaultRequestItem
	{
		public VaultRequestBranch() { Type = VaultRequestType.BranchFolder; }
	}

	/// <summary>
	/// Holds the item at ItemPath at a version (0: its current one) until it is unpinned.
	/// </summary>
	[Serializable]
	public class VaultRequestPin : VaultRequestItem
	{
		public long Version;
		public VaultRequestPin() { Type = VaultRequestType.Pin; }
	}

	[Serializable]
	public class VaultRequestUnpin : VaultRequestItem
	{
		public VaultRequestUnpin() { Type = VaultRequestType.Unpin; }
	}

	/// <summary>
	/// Brings back the object last deleted from ItemPath, with what it held.
	/// </summary>
	[Serializable]
	public class VaultRequestUndelete : VaultRequestItem
	{
		public VaultRequestUndelete() { Type = VaultRequestType.Undelete; }
	}

	/// <summary>
	/// Gives the file at ItemPath the content of its earlier version Version, as a new version.
	/// </summary>
	[Serializable]
	public class VaultRequestRollback : VaultRequestItem
	{
		public long Version;
		public VaultRequestRollback() { Type = VaultRequestType.Rollback; }
	}

	/// <summary>
	/// Removes the object last deleted from ItemPath, and all its versions, for good.
	/// </summary>
	[Serializable]
	public class VaultRequestObliterate : VaultRequestItem
	{
		public VaultRequestObliterate() { Type = VaultRequestType.Obliterate; }
	}

	[Serializable]
	public class VaultRequestChangeProperty : VaultRequestItem
	{
		public VaultRequestChangeProperty() { Type = VaultRequestType.ChangeProperty; }
	}

	/// <summary>
	/// Sets extended properties of the item at ItemPath (Names[i] to Values[i]), from the version
	/// the transaction leaves it at on.
	/// </summary>
	[Serializable]
	public class VaultRequestChangeExtProperty : VaultRequestItem
	{
		public string[] Names;
		public string[] Values;
		public VaultRequestChangeExtProperty() { Type = VaultRequestType.ChangeExtProperty; }
	}

	/// <summary>
	/// Asks for the file at ItemPath, or for all files under the folder there, as they stood in
	/// the tree at Revision (0: the latest).
	/// </summary>
	[Serializable]
	public class VaultRequestGetFile : VaultRequestItem
	{
		public long Revision;
		/// <summary>
		/// Of a file of a label: its path in the label, the IDs of the objects along it ("1/5/7",
		/// filled in by the server), the object, and the versions the client has and wants (0:
		/// none, and the label's).
		/// </summary>
		public string SearchItemPath;
		public string ObjIDPath;
		public long ObjID;
		public long BaseObjVerID;
		public long TargetObjVerID;
	}

	/// <summary>
	/// Asks for the file uploaded for the item at ItemPath (its repository path) of shelveset
	/// ShelveSetID.
	/// </summary>
	[Serializable]
	public class VaultRequestGetShelvedFile : VaultRequestGetFile
	{
		public long ShelveSetID;
	}

	/// <summary>
	/// Asks for a file as the product it was imported from holds it.
	/// </summary>
	[Serializable]
	public class VaultRequestGetExternalFile : VaultRequestGetFile {}

	[Serializable] public class VaultResponseAddFile : VaultResponseItem {}
	[Serializable] public class VaultResponseAddFolder : VaultResponseItem {}
	[Serializable] public class VaultResponseCheckIn : VaultResponseItem {}
	[Serializable] public class VaultResponseDelete : VaultResponseItem {}
	[Serializable] public class VaultResponseRollback : VaultResponseItem {}
	[Serializable] public class VaultResponseChangeProperty : VaultResponseItem {}
	[Serializable] public class VaultResponseChangeExtProperty : VaultResponseItem {}

	[Serializable]
	public class VaultResponseObliterate : VaultResponseItem
	{
		public string[] BranchedConflicts;
		public string[] ObliteratedObjects;
	}
}
