using System;

namespace VaultLib
{
	/// <summary>
	/// What changed in a repository's tree between two revisions: from the root down, the
	/// folders that hold a change, with the files and folders added or changed in them and the
	/// IDs of the objects that left them. From revision 0 it is the whole tree.
	/// </summary>
	[Serializable]
	public class VaultRepositoryDelta
	{
		public int RepID;
		public long BaseRevision;
		public long TargetRevision;
		public VaultFolderDelta Root;
	}

	[Serializable]
	public class VaultFolderDelta
	{
		public long ObjID;
		public long ObjVerID;
		public long Version;
		public string Name;
		public string FullPath;
		public VaultFolderDelta[] Folders = new VaultFolderDelta[0];
		public VaultFileDelta[] Files = new VaultFileDelta[0];
		public long[] RemovedObjIDs = new long[0];
	}

	[Serializable]
	public class VaultFileDelta
	{
		public long ObjID;
		public long ObjVerID;
		public long Version;
		public string Name;
		public long FileLength;
		public string MD5;
		public VaultDateTime ModDate;
	}
}
