using System.Collections.Generic;
using System.IO;
using VaultLib;

namespace VaultClientOperationsLib
{
	/// <summary>
	/// What a commit does with a modified file whose content is the repository's:
	/// CommitUnchanged checks it in all the same, OverwriteWritable leaves it out.
	/// </summary>
	public enum UnchangedHandler { CommitUnchanged, OverwriteWritable }

	/// <summary>
	/// How the local copies are left after a commit: Writable clears their read-only mark.
	/// </summary>
	public enum LocalCopyType { Writable }

	/// <summary>
	/// Which fetched files are made writable: All of them.
	/// </summary>
	public enum MakeWritableType { All }

	/// <summary>
	/// The modified time that a fetched file gets: CheckInTime, the time of its version.
	/// </summary>
	public enum SetFileTimeType { CheckInTime }

	/// <summary>
	/// What a fetch does with a local file that is there already: OverwriteClientData replaces it.
	/// </summary>
	public enum MergeType { OverwriteClientData }

	/// <summary>
	/// The items of one commit, in the order the server carries them out.
	/// </summary>
	public class ChangeSetItemColl : List<ChangeSetItem> {}

	/// <summary>
	/// One change of a commit: it turns into the server's requests, each with the local file whose
	/// content it uploads (null for none).
	/// </summary>
	public abstract class ChangeSetItem
	{
		public VaultDateTime ModifiedDate;
		public string Comment;
		public string MiscInfo;

		protected ChangeSetItem(VaultDateTime dtModified, string strComment, string strMiscInfo)
		{
			ModifiedDate = dtModified;
			Comment = strComment;
			MiscInfo = strMiscInfo;
		}

		internal abstract void AddRequests(ClientInstance client, UnchangedHandler unchanged, List<VaultRequestItem> requests, List<string> uploads);

		protected static void Add(List<VaultRequestItem> requests, List<string> uploads, VaultRequestItem request, string strDiskPath)
		{
			requests.Add(request);
			uploads.Add(strDiskPath);
		}

		/// <summary>
		/// The folder on disk with what it holds, added below the repository path (existing ones
		/// updated, when the folder is there already).
		/// </summary>
		protected static void AddTree(ClientInstance client, UnchangedHandler unchanged, string strDiskPath, string strVaultPath, List<VaultRequestItem> requests, List<string> uploads)
		{
			VaultClientTreeObject existing = client.FindTreeObject(strVaultPath);
			if (existing == null)
				Add(requests, uploads, new VaultRequestAddFolder { ItemPath = strVaultPath }, null);
			foreach (string strDir in Directory.GetDirectories(strDiskPath))
				AddTree(client, unchanged, strDir, strVaultPath + "/" + Path.GetFileName(strDir), requests, uploads);
			foreach (string strFile in Directory.GetFiles(strDiskPath))
			{
				string strPath = strVaultPath + "/" + Path.GetFileName(strFile);
				VaultClientFile file = client.FindTreeObject(strPath) as VaultClientFile;
				if (file == null)
					Add(requests, uploads, new VaultRequestAddFile { ItemPath = strPath }, strFile);
				else
					CheckIn(client, unchanged, file, strFile, requests, uploads);
			}
		}

		protected static void CheckIn(ClientInstance client, UnchangedHandler unchanged, VaultClientFile file, string strDiskPath, List<VaultRequestItem> requests, List<string> uploads)
		{
			if (unchanged == UnchangedHandler.CommitUnchanged || !client.IsUnchanged(file, strDiskPath))
				Add(requests, uploads, new VaultRequestCheckIn { ItemPath = file.FullPath }, strDiskPath);
		}
	}

	/// <summary>
	/// A new empty folder.
	/// </summary>
	public class ChangeSetItem_CreateFolder : ChangeSetItem
	{
		public string NewFolderPath;

		public ChangeSetItem_CreateFolder(VaultDateTime dtModified, string strComment, string strMiscInfo, string strNewFolderPath)
			: base(dtModified, strComment, strMiscInfo)
		{
			NewFolderPath = strNewFolderPath;
		}

		internal override void AddRequests(ClientInstance client, UnchangedHandler unchanged, List<VaultRequestItem> requests, List<string> uploads)
		{
			Add(requests, uploads, new VaultRequestAddFolder { ItemPath = NewFolderPath }, null);
		}
	}

	/// <summary>
	/// A folder on disk, with all it holds, added at a repository path.
	/// </summary>
	public class ChangeSetItem_AddFolder : ChangeSetItem
	{
		public string DiskPath;
		public string NewFolderPath;

		public ChangeSetItem_AddFolder(VaultDateTime dtModified, string strComment, string strMiscInfo, string strDiskPath, string strNewFolderPath)
			: base(dtModified, strComment, strMiscInfo)
		{
			DiskPath = strDiskPath;
			NewFolderPath = strNewFolderPath;
		}

		internal override void AddRequests(ClientInstance client, UnchangedHandler unchanged, List<VaultRequestItem> requests, List<string> uploads)
		{
			AddTree(client, unchanged, DiskPath, NewFolderPath, requests, uploads);
		}
	}

	/// <summary>
	/// A file on disk added at a repository path.
	/// </summary>
	public class ChangeSetItem_AddFile : ChangeSetItem
	{
		public string DiskPath;
		public string NewFilePath;

		public ChangeSetItem_AddFile(VaultDateTime dtModified, string strComment, string strMiscInfo, string strDiskPath, string strNewFilePath)
			: base(dtModified, strComment, strMiscInfo)
		{
			DiskPath = strDiskPath;
			NewFilePath = strNewFilePath;
		}

		internal override void AddRequests(ClientInstance client, UnchangedHandler unchanged, List<VaultRequestItem> requests, List<string> uploads)
		{
			Add(requests, uploads, new VaultRequestAddFile { ItemPath = NewFilePath }, DiskPath);
		}
	}

	/// <summary>
	/// The content on disk of a file (or of a folder, its files) checked in over the repository's.
	/// </summary>
	public class ChangeSetItem_Modified : ChangeSetItem
	{
		public long ID;
		public long ObjVerID;
		public string DiskPath;
		public string ItemPath;
		public bool Merged;
		public long BaseVersion;

		public ChangeSetItem_Modified(VaultDateTime dtModified, string strComment, string strMiscInfo, long nID, long nObjVerID, string strDiskPath, string strItemPath, bool bMerged, long nBaseVersion)
			: base(dtModified, strComment, strMiscInfo)
		{
			ID = nID;
			ObjVerID = nObjVerID;
			DiskPath = strDiskPath;
			ItemPath = strItemPath;
			Merged = bMerged;
			BaseVersion = nBaseVersion;
		}

		internal override void AddRequests(ClientInstance client, UnchangedHandler unchanged, List<VaultRequestItem> requests, List<string> uploads)
		{
			VaultClientFile file = client.FindTreeObject(ItemPath) as VaultClientFile;
			if (file != null)
				CheckIn(client, unchanged, file, DiskPath, requests, uploads);
			else
				AddTree(client, unchanged, DiskPath, ItemPath, requests, uploads);
		}
	}

	/// <summary>
	/// A file or folder moved into another folder.
	/// </summary>
	public class ChangeSetItem_Move : ChangeSetItem
	{
		public long ID;
		public string ItemPath;
		public string DestFolderPath;

		public ChangeSetItem_Move(VaultDateTime dtModified, string strComment, string strMiscInfo, long nID, string strItemPath, string strDestFolderPath)
			: base(dtModified, strComment, strMiscInfo)
		{
			ID = nID;
			ItemPath = strItemPath;
			DestFolderPath = strDestFolderPath;
		}

		internal override void AddRequests(ClientInstance client, UnchangedHandler unchanged, List<VaultRequestItem> requests, List<string> uploads)
		{
			Add(requests, uploads, new VaultRequestMove { ItemPath = ItemPath, DestFolderPath = DestFolderPath }, null);
		}
	}

	/// <summary>
	/// A file or folder given a new name.
	/// </summary>
	public class ChangeSetItem_Rename : ChangeSetItem
	{
		public long ID;
		public string ItemPath;
		public string NewName;

		public ChangeSetItem_Rename(VaultDateTime dtModified, string strComment, string strMiscInfo, long nID, string strItemPath, string strNewName)
			: base(dtModified, strComment, strMiscInfo)
		{
			ID = nID;
			ItemPath = strItemPath;
			NewName = strNewName;
		}

		internal override void AddRequests(ClientInstance client, UnchangedHandler unchanged, List<VaultRequestItem> requests, List<string> uploads)
		{
			Add(requests, uploads, new VaultRequestRename { ItemPath = ItemPath, NewName = NewName }, null);
		}
	}

	/// <summary>
	/// A file or folder deleted.
	/// </summary>
	public class ChangeSetItem_Delete : ChangeSetItem
	{
		public string ItemPath;

		public ChangeSetItem_Delete(VaultDateTime dtModified, string strComment, string strMiscInfo, string strItemPath)
			: base(dtModified, strComment, strMiscInfo)
		{
			ItemPath = strItemPath;
		}

		internal override void AddRequests(ClientInstance client, UnchangedHandler unchanged, List<VaultRequestItem> requests, List<string> uploads)
		{
			Add(requests, uploads, new VaultRequestDelete { ItemPath = ItemPath }, null);
		}
	}
}
