using System.Collections.Generic;
using VaultLib;

namespace VaultClientOperationsLib
{
	/// <summary>
	/// A file or folder of the repository tree, as the client last fetched it.
	/// </summary>
	public class VaultClientTreeObject
	{
		public long ID;
		public long ObjVerID;
		public string Name;
		/// <summary>
		/// The repository path, e.g. "$/src/a.txt".
		/// </summary>
		public string FullPath;
		public VaultDateTime ModifiedDate;
	}

	public class VaultClientFile : VaultClientTreeObject
	{
		public long FileLength;
		public string MD5;
	}

	public class VaultClientFolder : VaultClientTreeObject
	{
		public List<VaultClientFolder> Folders = new List<VaultClientFolder>();
		public List<VaultClientFile> Files = new List<VaultClientFile>();

		/// <summary>
		/// The folder of the server's tree, with its files and subfolders; a folder's modified
		/// date is the latest of what it holds.
		/// </summary>
		public VaultClientFolder(VaultFolderDelta fd)
		{
			ID = fd.ObjID;
			ObjVerID = fd.ObjVerID;
			Name = fd.Name;
			FullPath = fd.FullPath;
			ModifiedDate = VaultDate.EmptyDate();
			foreach (VaultFileDelta f in fd.Files)
			{
				Files.Add(new VaultClientFile { ID = f.ObjID, ObjVerID = f.ObjVerID, Name = f.Name, FullPath = FullPath + "/" + f.Name,
					FileLength = f.FileLength, MD5 = f.MD5, ModifiedDate = f.ModDate });
				Later(f.ModDate);
			}
			foreach (VaultFolderDelta d in fd.Folders)
			{
				VaultClientFolder sub = new VaultClientFolder(d);
				Folders.Add(sub);
				Later(sub.ModifiedDate);
			}
		}

		private void Later(VaultDateTime dt)
		{
			if (dt != null && dt.ToUniversalDateTime() > ModifiedDate.ToUniversalDateTime())
				ModifiedDate = dt;
		}

		/// <summary>
		/// The file or folder at the path below this folder (names as "a/b.txt", in any case),
		/// or null.
		/// </summary>
		public VaultClientTreeObject Find(string strRelativePath)
		{
			VaultClientTreeObject o = this;
			foreach (string strName in strRelativePath.Split(new[] { '/' }, System.StringSplitOptions.RemoveEmptyEntries))
			{
				VaultClientFolder folder = o as VaultClientFolder;
				if (folder == null)
					return null;
				o = (VaultClientTreeObject)folder.Folders.Find(d => string.Compare(d.Name, strName, true) == 0)
					?? folder.Files.Find(f => string.Compare(f.Name, strName, true) == 0);
				if (o == null)
					return null;
			}
			return o;
		}
	}
}
