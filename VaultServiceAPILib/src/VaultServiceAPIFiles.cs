using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using VaultLib;
using VaultServiceBase;
using VaultServiceSQL;

namespace VaultServiceAPILib
{
	/// <summary>
	/// A download prepared on a session and fetched outside the SOAP call, by its ID: the
	/// versions of files it holds, and the shelved files with their content, by their
	/// repository path. Once ended it holds none.
	/// </summary>
	[Serializable]
	public class VaultIntDnld : IDisposable
	{
		public string DownloadID = Guid.NewGuid().ToString();
		public int RepID;
		public long CurrRevID;
		public readonly Dictionary<string, long> Files = new Dictionary<string, long>();
		public readonly Dictionary<string, byte[]> Contents = new Dictionary<string, byte[]>();

		public void Dispose()
		{
			Files.Clear();
			Contents.Clear();
		}
	}

	public partial class VaultServiceAPI
	{
		private static VaultTreeManager TreeManager
		{
			get { return (VaultTreeManager)ApplicationState.Instance["TreeManager"]; }
		}

		/// <summary>
		/// Prepares a download of the files the requests name (a file, or all files under a
		/// folder, at the request's revision; bShelved: the files uploaded for items of
		/// shelvesets); each request gets its status. The download is fetched by its ID from the
		/// site's download handler. No file here was imported with what its external source
		/// holds, so external files (bExternal) are not found. A user who may not reach the
		/// repository is refused, and the files he may not view are left out.
		/// </summary>
		public static int PrepareGetFiles(int nUserID, int nRepID, VaultRequestGetFile[] requests, bool bShelved, bool bExternal,
			ref string strDownloadID, ref VaultIntDnld dnld)
		{
			if (requests == null || requests.Length == 0)
				return VaultClientException.InvalidRequest;
			VaultIntDnld prepared = new VaultIntDnld();
			prepared.RepID = nRepID;
			int nStatus = WithSqlConn(conn =>
			{
				VaultRepository latest;
				VaultUserSecurityRights vsr;
				int nResult = LoadUserRights(conn, nRepID, nUserID, false, out latest, out vsr);
				if (nResult != VaultClientException.Success)
				{
					Array.ForEach(requests, req => req.Response = new VaultResponseItem(nResult));
					return nResult;
				}
				foreach (VaultRequestGetFile req in requests)
				{
					int nFound = VaultClientException.ObjectNotFound;
					if (bShelved)
					{
						byte[] content = VaultSqlSCC.GetShelvedContent(conn, nRepID, ((VaultRequestGetShelvedFile)req).ShelveSetID, req.ItemPath);
						if (content != null && CheckPermissions(latest, req.ItemPath, SecurityConfig.VIEW_RIGHT, vsr))
						{
							prepared.Contents[req.ItemPath] = content;
							nFound = VaultClientException.Success;
						}
					}
					else if (!bExternal)
					{
						VaultRepository tree = TreeManager.GetRepository(conn, nRepID, req.Revision);
						if (tree == null)
							return VaultClientException.InvalidRepository;
						VaultFSObject o = tree.Find(req.ItemPath);
						if (o != null && CanView(latest, o, vsr))
						{
							AddFiles(o, o.FullPath, prepared.Files, c => CanView(latest, c, vsr));
							nFound = VaultClientException.Success;
						}
					}
					req.Response = new VaultResponseItem(nFound);
					if (nFound != VaultClientException.Success)
						nResult = nFound;
				}
				return nResult;
			});
			if (nStatus == VaultClientException.Success)
			{
				dnld = prepared;
				strDownloadID = prepared.DownloadID;
			}
			return nStatus;
		}

		/// <summary>
		/// The files of an object at strPath by their paths under it, which of a shared folder
		/// follow the place it was found at; those not visible are left out.
		/// </summary>
		private static void AddFiles(VaultFSObject o, string strPath, Dictionary<string, long> files, Predicate<VaultFSObject> visible)
		{
			if (!o.IsFolder)
				files[strPath] = o.ObjVerID;
			foreach (VaultFSObject c in o.Children.FindAll(visible))
				AddFiles(c, strPath + "/" + c.Name, files, visible);
		}

		/// <summary>
		/// The content of a file version of a prepared download.
		/// </summary>
		public static byte[] GetDownloadContent(VaultIntDnld dnld, long nObjVerID)
		{
			byte[] content = null;
			int nStatus = WithSqlConn(conn => { content = VaultSqlSCC.GetContent(conn, dnld.RepID, nObjVerID); return VaultClientException.Success; });
			if (nStatus != VaultClientException.Success)
				throw new VaultDbException(nStatus);
			return content ?? new byte[0];
		}

		/// <summary>
		/// A folder (by path, or by ID when the path is empty) and all under it, at its version
		/// nObjVersion (0 or less: the current one); with bWithCurrentName under its current name.
		/// The items the user may not view are left out; a user who may not reach the repository
		/// is refused.
		/// </summary>
		public static int GetRepositoryFolderDelta(int nUserID, int nRepID, string strItemPath, long nObjID, long nObjVersion, bool bWithCurrentName,
			out VaultFolderDelta vfDelta)
		{
			VaultFolderDelta delta = null;
			int nStatus = WithSqlConn(conn =>
			{
				VaultRepository tree;
				VaultUserSecurityRights vsr;
				int nAccess = LoadUserRights(conn, nRepID, nUserID, false, out tree, out vsr);
				if (nAccess != VaultClientException.Success)
					return nAccess;
				VaultFSObject folder = string.IsNullOrEmpty(strItemPath) ? tree.FindByID(nObjID) : tree.Find(strItemPath);
				if (folder == null || !folder.IsFolder || !CanView(tree, folder, vsr))
					return VaultClientException.ObjectNotFound;
				string strCurrentName = folder.Name;
				if (nObjVersion > 0 && nObjVersion != folder.Version)
				{
					long nRevision = VaultSqlSCC.GetVersionRevision(conn, folder.ID, nObjVersion);
					if (nRevision < 0)
						return VaultClientException.ObjectNotFound;
					folder = TreeManager.GetRepository(conn, nRepID, nRevision).FindByID(folder.ID);
				}
				delta = FolderDelta(folder, folder.FullPath, null, null, o => CanView(tree, o, vsr));
				if (bWithCurrentName)
					delta.Name = strCurrentName;
				return VaultClientException.Success;
			});
			vfDelta = delta;
			return nStatus;
		}

		/// <summary>
		/// The folder nID at its version nVersion (0 or less: the current one) and all under it.
		/// </summary>
		public static int GetFolderEntriesDelta(int nUserID, int nRepID, long nID, long nVersion, out VaultFolderDelta vfdFolder)
		{
			return GetRepositoryFolderDelta(nUserID, nRepID, null, nID, nVersion, false, out vfdFolder);
		}

		/// <summary>
		/// For each object version of a repository, the revision that made it; all or none.
		/// </summary>
		public static int GetObjVerIDTreeRevOrigin(int nRepID, int nUserID, long[] objVerIDs, ref long[] originRevisions)
		{
			Dictionary<long, long> origins = null;
			int nStatus = WithSqlConn(conn =>
			{
				origins = VaultSqlSCC.GetVersionOrigins(conn, nRepID, objVerIDs);
				return origins.Count == new HashSet<long>(objVerIDs).Count ? VaultClientException.Success : VaultClientException.ObjectNotFound;
			});
			if (nStatus == VaultClientException.Success)
				originRevisions = Array.ConvertAll(objVerIDs, id => origins[id]);
			return nStatus;
		}

		/// <summary>
		/// The check-outs of a repository that changed after the check-out list's revision the
		/// caller knows, and those that ended since; with no known revision (0 or less), or one
		/// the list never had, the whole list, and bRefreshList is set. The known revision and
		/// newest lock date become the list's.
		/// </summary>
		public static int GetCheckoutListChanges(int nUserID, bool bAdminRequesting, bool bStrictFiltering, int nRepID,
			ref long nCheckoutListRevision, ref VaultDateTime dtLastLockDate, out bool bRefreshList,
			out VaultCheckOutItemColl checkOutItems, out VaultCheckOutReleaseColl checkOutReleases)
		{
			long nKnown = nCheckoutListRevision, nLatest = 0;
			DateTime dtNewest = DateTime.MinValue;
			bool bRefresh = false;
			VaultCheckOutItemColl items = null;
			VaultCheckOutReleaseColl releases = null;
			int nStatus = WithSqlConn(conn =>
			{
				if (VaultSqlSCC.GetRepository(conn, nRepID) == null)
					return VaultClientException.InvalidRepository;
				nLatest = VaultSqlSCC.GetCheckOutListRevision(conn, nRepID, out dtNewest);
				bRefresh = nKnown <= 0 || nKnown > nLatest;
				bool bHasCheckOuts = false;
				return VaultSqlSCC.GetFSLockChanges(conn, false, nRepID, nUserID, bRefresh ? -1 : nKnown, 0, 0, ref bHasCheckOuts, ref items, ref releases);
			});
			bRefreshList = bRefresh;
			checkOutItems = items;
			checkOutReleases = releases;
			if (nStatus == VaultClientException.Success)
			{
				nCheckoutListRevision = nLatest;
				if (dtNewest != DateTime.MinValue)
					dtLastLockDate = new VaultDateTime(dtNewest, VaultDateTime.LocalKind);
			}
			return nStatus;
		}

		/// <summary>
		/// Which versions of a file last changed its lines nStartLine to nEndLine (1-based; 0 or
		/// less, or past the end: to the last line) at its version nVersion (0 or less: the
		/// current one), as regions of lines from the same version.
		/// </summary>
		public static int BlameRegion(int nUserID, int nRepID, string strPath, long nVersion, int nStartLine, int nEndLine, ref VaultBlameRegionResponse response)
		{
			List<VaultBlameRegion> regions = new List<VaultBlameRegion>();
			int nStatus = WithSqlConn(conn =>
			{
				string[] lines;
				VaultObjectVersionInfo[] owners;
				int nBlamed = BlameLines(conn, nRepID, strPath, 0, ref nVersion, out lines, out owners);
				if (nBlamed != VaultClientException.Success)
					return nBlamed;
				int nLast = (nEndLine <= 0 || nEndLine > lines.Length) ? lines.Length : nEndLine;
				if (nStartLine < 1 || nStartLine > nLast)
					return VaultClientException.InvalidRequest;
				for (int line = nStartLine; line <= nLast; line++)
				{
					VaultObjectVersionInfo owner = owners[line - 1];
					VaultBlameRegion last = regions.Count > 0 ? regions[regions.Count - 1] : null;
					if (last != null && last.Version == owner.Version)
						last.EndLine = line;
					else
						regions.Add(new VaultBlameRegion { StartLine = line, EndLine = line, Version = owner.Version, TxID = owner.TxID, UserLogin = owner.UserLogin, Comment = owner.Comment });
				}
				return VaultClientException.Success;
			});
			if (nStatus == VaultClientException.Success)
			{
				response = new VaultBlameRegionResponse();
				response.Regions = regions.ToArray();
			}
			return nStatus;
		}

		/// <summary>
		/// The lines of a file at its version nVersion (0 or less: the current one, which
		/// nVersion becomes) and the version that last changed each, counting from its version
		/// nFirst (0 or less: the first), whose lines are all its own.
		/// </summary>
		private static int BlameLines(VaultSqlConn conn, int nRepID, string strPath, long nFirst, ref long nVersion,
			out string[] lines, out VaultObjectVersionInfo[] owners)
		{
			lines = null;
			owners = null;
			VaultRepository tree = TreeManager.GetRepository(conn, nRepID, 0);
			if (tree == null)
				return VaultClientException.InvalidRepository;
			VaultFSObject file = tree.Find(strPath);
			if (file == null || file.IsFolder)
				return VaultClientException.ObjectNotFound;
			long nTarget = nVersion > 0 ? nVersion : file.Version;
			bool bFound = false;
			foreach (VaultObjectVersionInfo v in VaultSqlSCC.GetObjectVersions<VaultObjectVersionInfo>(conn, new long[] { file.ID }, 1))
			{
				if (v.Version > nTarget)
					break;
				if (v.Version < nFirst)
					continue;
				string[] newLines = libsgdcore_lite.GetLinesFromString(Encoding.UTF8.GetString(VaultSqlSCC.GetContent(conn, nRepID, v.ObjVerID) ?? new byte[0]));
				VaultObjectVersionInfo[] newOwners = new VaultObjectVersionInfo[newLines.Length];
				svn_diff_t diff = null;
				if (lines != null)
					libsgdcore_lite.svn_diff_strings(lines, newLines, false, out diff);
				for (int i = 0; i < newOwners.Length; i++)
					newOwners[i] = v;
				for (; diff != null; diff = diff.next)
				{
					for (long k = 0; diff.type == type_e.svn_diff__type_common && k < diff.m_length[1]; k++)
						newOwners[diff.m_start[1] + k] = owners[diff.m_start[0] + k];
				}
				lines = newLines;
				owners = newOwners;
				bFound = v.Version == nTarget;
			}
			nVersion = nTarget;
			return bFound ? VaultClientException.Success : VaultClientException.ObjectNotFound;
		}

		/// <summary>
		/// Each line of a file at its version endVersion (0 or less: the current one, which
		/// endVersion becomes) with the version that last changed it, counting from its version
		/// startVersion (0 or less: the first), whose lines are all its own.
		/// </summary>
		public static int Blame(int nRepID, int nUserID, string strPath, ref long startVersion, ref long endVersion, ref ArrayList list)
		{
			long nFirst = startVersion, nVersion = endVersion;
			ArrayList nodes = list;
			int nStatus = WithSqlConn(conn =>
			{
				string[] lines;
				VaultObjectVersionInfo[] owners;
				int nBlamed = BlameLines(conn, nRepID, strPath, nFirst, ref nVersion, out lines, out owners);
				for (int i = 0; nBlamed == VaultClientException.Success && i < lines.Length; i++)
					nodes.Add(new VaultBlameNode { Line = lines[i], Version = owners[i].Version, UserLogin = owners[i].UserLogin });
				return nBlamed;
			});
			endVersion = nVersion;
			return nStatus;
		}

		/// <summary>
		/// Has the user watch the item at the path for the changes of the type.
		/// </summary>
		public static int SubscribeWatcher(int nRepID, int nUserID, string strPath, VaultWatcherType watcherType)
		{
			return WithSqlConn(conn =>
			{
				VaultRepository tree = TreeManager.GetRepository(conn, nRepID, 0);
				if (tree == null)
					return VaultClientException.InvalidRepository;
				VaultFSObject o = tree.Find(strPath);
				if (o == null)
					return VaultClientException.ObjectNotFound;
				VaultSqlSCC.AddWatcher(conn, o.ID, nUserID, watcherType);
				return VaultClientException.Success;
			});
		}

		/// <summary>
		/// Has the user stop watching the object for the changes of the type.
		/// </summary>
		public static int UnsubscribeWatcher(int nUserID, long nObjID, VaultWatcherType watcherType)
		{
			return WithSqlConn(conn => VaultSqlSCC.DeleteWatcher(conn, nObjID, nUserID, watcherType)
				? VaultClientException.Success : VaultClientException.ObjectNotFound);
		}

		/// <summary>
		/// The items of the repository that the user watches, with their current paths.
		/// </summary>
		public static int ListWatchers(int nRepID, int nUserID, ref VaultWatcher[] watchers)
		{
			VaultWatcher[] found = null;
			int nStatus = WithSqlConn(conn =>
			{
				VaultRepository tree = TreeManager.GetRepository(conn, nRepID, 0);
				if (tree == null)
					return VaultClientException.InvalidRepository;
				List<VaultWatcher> list = VaultSqlSCC.GetWatchers(conn, nRepID, nUserID);
				foreach (VaultWatcher w in list)
				{
					VaultFSObject o = tree.FindByID(w.ObjID);
					w.Path = o == null ? null : o.FullPath;
				}
				found = list.ToArray();
				return VaultClientException.Success;
			});
			if (nStatus == VaultClientException.Success)
				watchers = found;
			return nStatus;
		}

		/// <summary>
		/// Labels the version vLabel.ObjVerID (0: the current one) of the object vLabel.ObjID as
		/// made by nTxUserID; vLabel gets the label's ID and the version labeled.
		/// </summary>
		public static int AddLabel(int nTxUserID, int nRepID, ref VaultLabelItem vLabel)
		{
			VaultLabelItem label = vLabel;
			return WithSqlConn(conn =>
			{
				VaultRepository tree = TreeManager.GetRepository(conn, nRepID, 0);
				if (tree == null)
					return VaultClientException.InvalidRepository;
				VaultFSObject o = tree.FindByID(label.ObjID);
				long nObjVerID = label.ObjVerID > 0 ? label.ObjVerID : (o == null ? 0 : o.ObjVerID);
				long nObjID, nParentID;
				if (o == null || !VaultSqlSCC.GetObjectVersion(conn, nRepID, nObjVerID, out nObjID, out nParentID) || nObjID != o.ID)
					return VaultClientException.ObjectNotFound;
				conn.BeginTransaction();
				long nLabelID = VaultSqlSCC.AddLabel(conn, nRepID, o.ID, nObjVerID, nTxUserID, label.Name, label.Comment);
				conn.CommitTransaction();
				if (nLabelID == 0)
					return VaultClientException.DuplicateName;
				label.LabelID = nLabelID;
				label.ObjVerID = nObjVerID;
				return VaultClientException.Success;
			});
		}

		/// <summary>
		/// Deletes the label nLabelID of the item at strItemPath of the latest tree.
		/// </summary>
		public static int DeleteLabel(int nUserID, int nRepID, long nLabelID, string strItemPath)
		{
			return WithSqlConn(conn =>
			{
				VaultRepository tree = TreeManager.GetRepository(conn, nRepID, 0);
				if (tree == null)
					return VaultClientException.InvalidRepository;
				VaultFSObject o = tree.Find(strItemPath);
				return o != null && VaultSqlSCC.DeleteLabel(conn, nRepID, nLabelID, o.ID) ? VaultClientException.Success : VaultClientException.ObjectNotFound;
			});
		}

		public static int UpdateLabelComment(int nRepID, long nLabelID, int nUserID, string strComment)
		{
			return WithSqlConn(conn => VaultSqlSCC.UpdateLabelComment(conn, nRepID, nLabelID, strComment) ? VaultClientException.Success : VaultClientException.ObjectNotFound);
		}
	}
}
