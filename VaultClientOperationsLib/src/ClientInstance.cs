using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using VaultClientNetLib;
using VaultLib;

namespace VaultClientOperationsLib
{
	/// <summary>
	/// A client of one repository of the version control server, on VaultConnection's session:
	/// the tree and check-outs it last fetched, local working folders, fetches to disk and commits
	/// of change sets.
	/// </summary>
	public class ClientInstance
	{
		private readonly VaultConnection _connection = new VaultConnection();
		private int _nRepID;
		private VaultClientFolder _root;
		private VaultCheckOutItem[] _checkOuts = new VaultCheckOutItem[0];
		private readonly Dictionary<string, string> _workingFolders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		public string UserLogin;

		/// <summary>
		/// Logs in to the server (e.g. http://host:8380/VaultService) and makes the repository of
		/// that name the active one; the server's status (a refused login's too) or
		/// InvalidRepository.
		/// </summary>
		public int Login(string strServerUrl, string strUser, string strPassword, string strRepository)
		{
			int nRet;
			try
			{
				nRet = _connection.Login(strServerUrl, strUser, strPassword, VaultConnection.AccessLevelType.Client);
			}
			catch (System.Web.Services.Protocols.SoapException e)
			{
				return SoapExceptions.GetSoapExceptionStatusCodeInt(e);
			}
			if (nRet != VaultClientException.Success)
				return nRet;
			VaultRepositoryInfo rep = _connection.ListRepositories().FirstOrDefault(r => string.Compare(r.RepName, strRepository, true) == 0);
			if (rep == null)
				return VaultClientException.InvalidRepository;
			UserLogin = strUser;
			_nRepID = rep.RepID;
			Refresh();
			return nRet;
		}

		private static void Check(int nStatus)
		{
			if (nStatus != VaultClientException.Success)
				throw new VaultClientException(nStatus);
		}

		/// <summary>
		/// Fetches the repository's tree and check-out list again.
		/// </summary>
		public void Refresh()
		{
			VaultDateTime dtSecurity = VaultDate.EmptyDate();
			long nRevision = 0;
			VaultRepositoryDelta rd = null;
			Check(_connection.VaultService.GetRepositoryStructure(_nRepID, 0, -1, VaultDate.EmptyDate(), ref dtSecurity, ref nRevision, ref rd, false));
			_root = new VaultClientFolder(rd.Root);

			long nListRevision = 0;
			VaultDateTime dtLock = VaultDate.EmptyDate();
			bool bRefresh;
			VaultCheckOutRelease[] releases;
			Check(_connection.VaultService.GetCheckOutListChanges(_nRepID, ref nListRevision, ref dtLock, out bRefresh, out _checkOuts, out releases));
			_checkOuts = _checkOuts ?? new VaultCheckOutItem[0];
		}

		/// <summary>
		/// The file or folder at the repository path ("$", "$/a/b.txt", any case), or null.
		/// </summary>
		public VaultClientTreeObject FindTreeObject(string strPath)
		{
			strPath = strPath.Replace('\\', '/').TrimEnd('/');
			if (strPath != "$" && !strPath.StartsWith("$/"))
				return null;
			return _root.Find(strPath.Substring(1));
		}

		/// <summary>
		/// Who has the file checked out (none: an empty list).
		/// </summary>
		public VaultCheckOutUser[] GetCheckOutUsers(VaultClientFile file)
		{
			VaultCheckOutItem item = _checkOuts.FirstOrDefault(c => c.FileID == file.ID);
			return item == null || item.CheckOutUsers == null ? new VaultCheckOutUser[0] : item.CheckOutUsers;
		}

		/// <summary>
		/// Ends the check-outs of the files at or below the path (the server lets the admin end
		/// another user's).
		/// </summary>
		public void UndoCheckOut(string strPath)
		{
			VaultRequestUndoCheckOut[] requests = { new VaultRequestUndoCheckOut { ItemPath = strPath } };
			Check(_connection.VaultService.UndoCheckOut(_nRepID, ref requests));
			Refresh();
		}

		/// <summary>
		/// The folder on disk that stands for the repository folder (and, below it, its
		/// subfolders).
		/// </summary>
		public void SetWorkingFolder(string strVaultPath, string strDiskPath)
		{
			_workingFolders[strVaultPath.TrimEnd('/')] = strDiskPath;
		}

		/// <summary>
		/// The folder on disk for the repository folder: its own working folder, or its nearest
		/// parent's with the names below it; null when none is set.
		/// </summary>
		public string GetWorkingFolder(string strVaultPath)
		{
			string strPath = strVaultPath.TrimEnd('/');
			string strBelow = string.Empty;
			while (true)
			{
				string strDisk;
				if (_workingFolders.TryGetValue(strPath, out strDisk))
					return strDisk + strBelow.Replace('/', Path.DirectorySeparatorChar);
				int nSlash = strPath.LastIndexOf('/');
				if (nSlash < 0)
					return null;
				strBelow = strPath.Substring(nSlash) + strBelow;
				strPath = strPath.Substring(0, nSlash);
			}
		}

		private static string ParentPath(string strPath)
		{
			return strPath.Substring(0, Math.Max(strPath.LastIndexOf('/'), 1));
		}

		/// <summary>
		/// Fetches the folder (with its subfolders when bRecursive) into its working folder.
		/// </summary>
		public void Get(VaultClientFolder folder, bool bRecursive, bool bRefresh, MakeWritableType makeWritable, SetFileTimeType setFileTime, MergeType merge, VaultConnection.ProgressUpdateFunc progress)
		{
			Download(folder, RequireWorkingFolder(folder.FullPath), bRecursive, bRefresh, true, makeWritable, setFileTime, merge, progress);
		}

		/// <summary>
		/// Fetches the file into its folder's working folder.
		/// </summary>
		public void Get(VaultClientFile file, bool bRefresh, MakeWritableType makeWritable, SetFileTimeType setFileTime, MergeType merge, VaultConnection.ProgressUpdateFunc progress)
		{
			string strDir = RequireWorkingFolder(ParentPath(file.FullPath));
			Download(file, Path.Combine(strDir, file.Name), false, bRefresh, true, makeWritable, setFileTime, merge, progress);
		}

		private string RequireWorkingFolder(string strVaultPath)
		{
			string strDir = GetWorkingFolder(strVaultPath);
			if (strDir == null)
				throw new VaultClientException(VaultClientException.InvalidRequest, "No working folder is set for " + strVaultPath);
			return strDir;
		}

		/// <summary>
		/// Fetches the folder into a folder on disk of its name below strDiskPath, leaving the
		/// working folders as they are; bCreateFolder creates strDiskPath when it is missing.
		/// </summary>
		public void GetToNonWorkingFolder(VaultClientFolder folder, bool bRecursive, bool bRefresh, bool bCreateFolder, MakeWritableType makeWritable, SetFileTimeType setFileTime, string strDiskPath, VaultConnection.ProgressUpdateFunc progress)
		{
			Download(folder, Path.Combine(strDiskPath, folder.Name), bRecursive, bRefresh, bCreateFolder, makeWritable, setFileTime, MergeType.OverwriteClientData, progress);
		}

		/// <summary>
		/// Fetches the file into the folder strDiskPath (standing for the repository folder
		/// strVaultFolder), leaving the working folders as they are.
		/// </summary>
		public void GetToNonWorkingFolder(VaultClientFile file, bool bRefresh, bool bCreateFolder, MakeWritableType makeWritable, SetFileTimeType setFileTime, string strVaultFolder, string strDiskPath, VaultConnection.ProgressUpdateFunc progress)
		{
			Download(file, Path.Combine(strDiskPath, file.Name), false, bRefresh, bCreateFolder, makeWritable, setFileTime, MergeType.OverwriteClientData, progress);
		}

		/// <summary>
		/// Writes the object's latest files to disk: a file to strDiskPath, a folder's files below
		/// strDiskPath.
		/// </summary>
		private void Download(VaultClientTreeObject o, string strDiskPath, bool bRecursive, bool bRefresh, bool bCreateFolder, MakeWritableType makeWritable, SetFileTimeType setFileTime, MergeType merge, VaultConnection.ProgressUpdateFunc progress)
		{
			if (bRefresh)
				Refresh();
			string strBase = o is VaultClientFolder ? strDiskPath : Path.GetDirectoryName(strDiskPath);
			if (!Directory.Exists(strBase) && !bCreateFolder)
				throw new DirectoryNotFoundException(strBase);
			Directory.CreateDirectory(strBase);

			VaultRequestGetFile[] requests = { new VaultRequestGetFile { ItemPath = o.FullPath } };
			string strDownloadID = null;
			Check(_connection.VaultService.BeginDownloadFiles(_nRepID, ref requests, ref strDownloadID));
			string strPrefix = o.FullPath.Length > 2 ? o.FullPath.Substring(2) : string.Empty;
			byte[] archive;
			try
			{
				archive = _connection.VaultService.Transfer("download=" + strDownloadID, null);
			}
			finally
			{
				_connection.VaultService.EndDownloadFiles(strDownloadID);
			}
			using (ZipArchive zip = new ZipArchive(new MemoryStream(archive)))
			{
				List<ZipArchiveEntry> entries = zip.Entries.ToList();
				for (int i = 0; i < entries.Count; i++)
				{
					string strRelative = strPrefix.Length == 0 ? entries[i].FullName : entries[i].FullName.Substring(Math.Min(strPrefix.Length + 1, entries[i].FullName.Length));
					if (!bRecursive && strRelative.Contains("/"))
						continue;
					string strTarget = o is VaultClientFolder ? Path.Combine(strDiskPath, strRelative.Replace('/', Path.DirectorySeparatorChar)) : strDiskPath;
					Directory.CreateDirectory(Path.GetDirectoryName(strTarget));
					// OverwriteClientData: what is on disk is replaced.
					if (File.Exists(strTarget))
						File.SetAttributes(strTarget, FileAttributes.Normal);
					using (Stream s = entries[i].Open())
					using (FileStream f = new FileStream(strTarget, FileMode.Create, FileAccess.Write))
						s.CopyTo(f);
					VaultClientFile file = FindTreeObject("$/" + entries[i].FullName) as VaultClientFile;
					if (setFileTime == SetFileTimeType.CheckInTime && file != null)
						File.SetLastWriteTimeUtc(strTarget, file.ModifiedDate.ToUniversalDateTime());
					if (makeWritable == MakeWritableType.All)
						File.SetAttributes(strTarget, File.GetAttributes(strTarget) & ~FileAttributes.ReadOnly);
					if (progress != null)
						progress((i + 1) * 100 / entries.Count);
				}
			}
		}

		/// <summary>
		/// Whether the file on disk holds the repository version's content.
		/// </summary>
		public bool IsUnchanged(VaultClientFile file, string strDiskPath)
		{
			using (MD5 md5 = MD5.Create())
			using (FileStream f = File.OpenRead(strDiskPath))
				return string.Compare(BitConverter.ToString(md5.ComputeHash(f)).Replace("-", ""), file.MD5, true) == 0;
		}

		/// <summary>
		/// Commits the change set as one transaction with the contents from disk, then fetches the
		/// tree again; returns the new revision. bKeepCheckedOut checks out again the files of the
		/// change set that the user had checked out; bRemoveLocalCopy deletes their local files.
		/// A request the server refuses throws its status, and nothing is committed.
		/// </summary>
		public long Commit(ChangeSetItemColl items, UnchangedHandler unchanged, bool bKeepCheckedOut, LocalCopyType localCopy, bool bRemoveLocalCopy)
		{
			List<VaultRequestItem> requestList = new List<VaultRequestItem>();
			List<string> uploads = new List<string>();
			foreach (ChangeSetItem item in items)
				item.AddRequests(this, unchanged, requestList, uploads);
			List<VaultRequestCheckOut> keep = new List<VaultRequestCheckOut>();
			foreach (VaultRequestItem r in requestList)
			{
				VaultClientFile file = FindTreeObject(r.ItemPath) as VaultClientFile;
				VaultCheckOutUser mine = file == null ? null : GetCheckOutUsers(file).FirstOrDefault(u => string.Compare(u.Name, UserLogin, true) == 0);
				if (bKeepCheckedOut && mine != null && r is VaultRequestCheckIn)
					keep.Add(new VaultRequestCheckOut { ItemPath = r.ItemPath, CheckOutType = mine.LockType, Comment = mine.Comment, LocalPath = mine.LocalPath, MiscInfo = mine.MiscInfo });
			}
			if (requestList.Count == 0)
				return 0;

			VaultRequestItem[] requests = requestList.ToArray();
			string strComment = string.Join(Environment.NewLine, items.Select(i => i.Comment).Where(c => !string.IsNullOrEmpty(c)).Distinct().ToArray());
			string strTxID;
			Check(_connection.VaultService.BeginTx(_nRepID, strComment, ref requests, out strTxID));
			for (int i = 0; i < uploads.Count; i++)
			{
				if (uploads[i] != null)
					_connection.VaultService.Transfer("tx=" + strTxID + "&index=" + i, File.ReadAllBytes(uploads[i]));
			}
			VaultDateTime dtTx;
			long nRevision;
			VaultResponseItem[] responses;
			Check(_connection.VaultService.EndTx(strTxID, 1, out dtTx, out nRevision, out responses));
			foreach (VaultResponseItem response in responses ?? new VaultResponseItem[0])
				Check(response.Status);

			if (keep.Count > 0)
			{
				VaultRequestCheckOut[] checkOuts = keep.ToArray();
				Check(_connection.VaultService.CheckOutFiles(_nRepID, ref checkOuts));
			}
			foreach (string strFile in uploads.Where(u => u != null && File.Exists(u)))
			{
				if (bRemoveLocalCopy)
					File.Delete(strFile);
				else if (localCopy == LocalCopyType.Writable)
					File.SetAttributes(strFile, File.GetAttributes(strFile) & ~FileAttributes.ReadOnly);
			}
			Refresh();
			return nRevision;
		}
	}
}
