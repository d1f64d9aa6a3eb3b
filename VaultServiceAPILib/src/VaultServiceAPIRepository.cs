using System;
using System.Collections.Generic;
using VaultLib;
using VaultServiceBase;
using VaultServiceSQL;

namespace VaultServiceAPILib
{
	/// <summary>
	/// The server's version, its users and repositories, and reading a repository's tree.
	/// </summary>
	public partial class VaultServiceAPI
	{
		/// <summary>
		/// The protocol versions this server speaks.
		/// </summary>
		private static readonly int[] ServiceVersions = { 1 };

		/// <summary>
		/// The versions among the client's that this server speaks too.
		/// </summary>
		public static int[] ValidateServiceVersions(int[] clientSupportedVersions)
		{
			List<int> common = new List<int>();
			if (clientSupportedVersions != null)
			{
				foreach (int v in clientSupportedVersions)
				{
					if (Array.IndexOf(ServiceVersions, v) >= 0 && !common.Contains(v))
						common.Add(v);
				}
			}
			return common.ToArray();
		}

		public static void GetVersionInfo(int nUserID, VaultServiceVersionBase vsv)
		{
			if (vsv == null)
				return;
			Version v = typeof(VaultServiceAPI).Assembly.GetName().Version;
			vsv.Major = v.Major;
			vsv.Minor = v.Minor;
			vsv.Build = v.Build;
			vsv.Revision = v.Revision;
		}

		/// <summary>
		/// Runs f on an open connection to the source control database (bMaster: the master
		/// database); a database failure gives its status code.
		/// </summary>
		internal static int WithSqlConn(Func<VaultSqlConn, int> f, bool bMaster = false)
		{
			VaultSqlConn conn;
			int nStatus = bMaster ? VaultServiceAPISystem.GetOpenMasterSqlConn(out conn) : VaultServiceAPISystem.GetOpenSqlConn(out conn);
			if (nStatus != VaultClientException.Success)
				return nStatus;
			using (conn)
				return f(conn);
		}

		/// <summary>
		/// Success when the repository exists and the user may reach it: the admin always,
		/// another user when an access above NoAccess is set for him or one of his groups;
		/// NoPermissionForOperation otherwise.
		/// </summary>
		public static int CheckUserRepositoryAccess(VaultSqlConn sc, int nRepID, int nUserID, bool bIsAdmin)
		{
			if (VaultSqlSCC.GetRepository(sc, nRepID) == null)
				return VaultClientException.InvalidRepository;
			if (bIsAdmin || VaultServiceAPISystem.IsAdmin(nUserID))
				return VaultClientException.Success;
			int? level = null;
			int nStatus = WithSqlConn(master => { level = VaultSqlAdmin.GetRepositoryAccessLevel(master, nRepID, nUserID); return VaultClientException.Success; }, true);
			return (nStatus == VaultClientException.Success && level.GetValueOrDefault() <= (int)VaultRepositoryAccess.NoAccess)
				? VaultClientException.NoPermissionForOperation : nStatus;
		}

		/// <summary>
		/// Whether the user whose rights vsr holds (null: any user) has a right on the item at a
		/// path of the tree vr.
		/// </summary>
		public static bool CheckPermissions(VaultRepository vr, string strPath, int nRight, VaultUserSecurityRights vsr)
		{
			return vsr == null || (vsr.GetRights(strPath) & nRight) == nRight;
		}

		public static int GetRepositories(int nUserID, ref VaultRepositoryInfoColl reps)
		{
			VaultRepositoryInfoColl coll = new VaultRepositoryInfoColl();
			int nStatus = WithSqlConn(conn => { coll.AddRange(VaultSqlSCC.GetRepositories(conn)); return VaultClientException.Success; });
			reps = coll;
			return nStatus;
		}

		public static int GetRepositoryInfo(int nUserID, int nRepID, out VaultRepositoryInfo rep)
		{
			VaultRepositoryInfo ri = null;
			int nStatus = WithSqlConn(conn =>
			{
				ri = VaultSqlSCC.GetRepository(conn, nRepID);
				return ri == null ? VaultClientException.InvalidRepository : VaultClientException.Success;
			});
			rep = ri;
			return nStatus;
		}

		public static int GetUserList(ref VaultUserColl users)
		{
			VaultUserColl coll = users;
			return WithSqlConn(conn => { coll.AddRange(VaultSqlMaster.GetUsers(conn)); return VaultClientException.Success; }, true);
		}

		/// <summary>
		/// The versions of an object from nStartVersion on.
		/// </summary>
		public static int GetObjectVersionList(int nUserID, long nObjID, long nStartVersion, bool bGetExtendedProps, uint nFlags, ref VaultObjectVersionInfoColl versions)
		{
			VaultObjectVersionInfoColl coll = new VaultObjectVersionInfoColl();
			int nStatus = WithSqlConn(conn =>
			{
				if (VaultSqlSCC.GetObjectRepository(conn, nObjID) == 0)
					return VaultClientException.ObjectNotFound;
				coll.AddRange(VaultSqlSCC.GetObjectVersions<VaultObjectVersionInfo>(conn, new long[] { nObjID }, nStartVersion));
				return VaultClientException.Success;
			});
			versions = coll;
			return nStatus;
		}

		/// <summary>
		/// The branch points of a repository; for the admin only.
		/// </summary>
		public static int ListAllBranchPoints(int nUserID, int nRepID, ref VaultBranchPointInfoColl points)
		{
			if (!VaultServiceAPISystem.IsAdmin(nUserID))
				return VaultClientException.NoPermissionForOperation;
			VaultBranchPointInfoColl coll = new VaultBranchPointInfoColl();
			int nStatus = WithSqlConn(conn =>
			{
				if (VaultSqlSCC.GetRepository(conn, nRepID) == null)
					return VaultClientException.InvalidRepository;
				coll.AddRange(VaultSqlSCC.GetBranchPoints(conn, nRepID));
				return VaultClientException.Success;
			});
			points = coll;
			return nStatus;
		}

		/// <summary>
		/// Refuses a user who may not reach a repository (CheckUserRepositoryAccess); else gives
		/// its latest tree and the user's rights in it.
		/// </summary>
		private static int LoadUserRights(VaultSqlConn conn, int nRepID, int nUserID, bool bIsAdmin, out VaultRepository latest, out VaultUserSecurityRights vsr)
		{
			latest = null;
			vsr = new VaultUserSecurityRights(nUserID, bIsAdmin);
			int nStatus = CheckUserRepositoryAccess(conn, nRepID, nUserID, bIsAdmin);
			if (nStatus != VaultClientException.Success)
				return nStatus;
			latest = TreeManager.GetRepository(conn, nRepID, 0);
			return vsr.LoadPermissions(conn, latest);
		}

		/// <summary>
		/// Whether the user whose rights vsr holds may view an object of a tree of the
		/// repository, by the path it has in the latest tree (its own when it is no longer there);
		/// a folder also when he may view something under it, as the way to it.
		/// </summary>
		private static bool CanView(VaultRepository latest, VaultFSObject o, VaultUserSecurityRights vsr)
		{
			VaultFSObject current = latest.FindByID(o.ID);
			return CheckPermissions(latest, (current ?? o).FullPath, SecurityConfig.VIEW_RIGHT, vsr)
				|| o.Children.Exists(c => CanView(latest, c, vsr));
		}

		/// <summary>
		/// What changed in a repository's tree from nBaseRevision (0: nothing) to
		/// nTargetRevision (0 or less, or past the latest: the latest, which nTargetRevision is
		/// then set to), without the items the user may not view; a user who may not reach the
		/// repository is refused.
		/// </summary>
		public static int GetRepositoryTreeDelta(VaultTreeManager treeManager, bool bAdmin, int nUserID, int nRepID, long nBaseRevision,
			VaultDateTime dtLastClientSecurityCheck, bool bUseDBDeltaOnCacheMiss, bool bCompress,
			ref VaultDateTime dtLatestServerSecurityCheck, ref long nTargetRevision, out VaultRepositoryDelta rd, out VaultIntDnld dnld)
		{
			VaultRepositoryDelta delta = null;
			long nTarget = nTargetRevision;
			dnld = null;
			int nStatus = WithSqlConn(conn =>
			{
				VaultRepository latest;
				VaultUserSecurityRights vsr;
				int nAccess = LoadUserRights(conn, nRepID, nUserID, bAdmin, out latest, out vsr);
				if (nAccess != VaultClientException.Success)
					return nAccess;
				VaultRepository target = treeManager.GetRepository(conn, nRepID, nTarget);
				VaultRepository baseTree = (nBaseRevision > 0 && nBaseRevision < target.RevID) ? treeManager.GetRepository(conn, nRepID, nBaseRevision) : null;
				delta = new VaultRepositoryDelta();
				delta.RepID = nRepID;
				delta.BaseRevision = nBaseRevision > target.RevID ? target.RevID : Math.Max(nBaseRevision, 0);
				delta.TargetRevision = target.RevID;
				if (delta.BaseRevision < target.RevID)
					delta.Root = FolderDelta(target.Root, target.Root.FullPath, baseTree, target.SharedItems, o => CanView(latest, o, vsr));
				nTarget = target.RevID;
				return VaultClientException.Success;
			});
			rd = delta;
			nTargetRevision = nTarget;
			return nStatus;
		}

		/// <summary>
		/// The same delta for the user of an open login session, named by its ID (the ticket
		/// AuthenticateWithNotificationServer hands out) instead of by a session of the site;
		/// NotLoggedIn when no such session is open.
		/// </summary>
		public static int GetRepositoryTreeDelta(Guid sessionID, string strHost, VaultTreeManager treeManager, int nRepID, long nBaseRevision,
			long nTargetRevision, out VaultRepositoryDelta rd)
		{
			int nUserID = 0;
			rd = null;
			int nStatus = WithSqlConn(conn => { nUserID = VaultSqlMaster.GetSessionUserID(conn, sessionID); return VaultClientException.Success; }, true);
			if (nStatus != VaultClientException.Success)
				return nStatus;
			if (nUserID == 0)
			{
				VaultServiceAPISystem.LogMessage(VaultLogEntryType.Error, "Repository delta for " + strHost + " refused: no session " + sessionID);
				return VaultClientException.NotLoggedIn;
			}
			VaultDateTime dtSecurity = VaultDate.EmptyDate();
			VaultIntDnld dnld;
			return GetRepositoryTreeDelta(treeManager, VaultServiceAPISystem.IsAdmin(nUserID), nUserID, nRepID, nBaseRevision,
				VaultDate.EmptyDate(), false, false, ref dtSecurity, ref nTargetRevision, out rd, out dnld);
		}

		/// <summary>
		/// The delta of a folder of the target tree at strPath (of a shared folder: the place it
		/// is reached through) against the same folder of the base tree (null: the empty tree),
		/// or null when nothing in it changed; items not visible are left out. A folder that left
		/// the path is compared with where it was, unless it is shared (shared: the target's
		/// SharedItems).
		/// </summary>
		private static VaultFolderDelta FolderDelta(VaultFSObject folder, string strPath, VaultRepository baseTree, List<VaultFSObject> shared, Predicate<VaultFSObject> visible)
		{
			VaultFSObject before = baseTree == null ? null : baseTree.Find(strPath);
			bool bChanged = before == null || before.ID != folder.ID;
			if (bChanged)
				before = (baseTree == null || shared.Exists(e => e.ID == folder.ID)) ? null : baseTree.FindByID(folder.ID);
			bChanged = bChanged || before.ObjVerID != folder.ObjVerID;
			List<VaultFolderDelta> folders = new List<VaultFolderDelta>();
			List<VaultFileDelta> files = new List<VaultFileDelta>();
			List<long> removed = new List<long>();
			foreach (VaultFSObject child in folder.Children.FindAll(visible))
			{
				if (child.IsFolder)
				{
					VaultFolderDelta fd = FolderDelta(child, strPath + "/" + child.Name, baseTree, shared, visible);
					if (fd != null)
						folders.Add(fd);
				}
				else
				{
					VaultFSObject old = before == null ? null : before.Children.Find(c => c.ID == child.ID);
					if (old == null || old.ObjVerID != child.ObjVerID)
						files.Add(FileDelta(child));
				}
			}
			if (before != null)
			{
				foreach (VaultFSObject oldChild in before.Children)
				{
					if (!folder.Children.Exists(c => c.ID == oldChild.ID))
						removed.Add(oldChild.ID);
				}
			}
			if (!bChanged && folders.Count == 0 && files.Count == 0 && removed.Count == 0)
				return null;

			VaultFolderDelta d = new VaultFolderDelta();
			d.ObjID = folder.ID;
			d.ObjVerID = folder.ObjVerID;
			d.Version = folder.Version;
			d.Name = folder.Name;
			d.FullPath = strPath;
			d.Folders = folders.ToArray();
			d.Files = files.ToArray();
			d.RemovedObjIDs = removed.ToArray();
			return d;
		}

		private static VaultFileDelta FileDelta(VaultFSObject file)
		{
			VaultFileDelta d = new VaultFileDelta();
			d.ObjID = file.ID;
			d.ObjVerID = file.ObjVerID;
			d.Version = file.Version;
			d.Name = file.Name;
			d.FileLength = file.FileLength;
			d.MD5 = file.MD5;
			d.ModDate = new VaultDateTime(file.ModDate, VaultDateTime.LocalKind);
			return d;
		}
	}
}
