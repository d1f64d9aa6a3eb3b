using System;
using System.Collections.Generic;
using System.Text;
using VaultLib;
using VaultPluginClient;
using VaultServiceBase;
using VaultServiceSQL;

namespace VaultServiceAPILib
{
	/// <summary>
	/// Properties, cloaks and merge markers of objects, searches of their content, and the
	/// integrations, external sources and plug-ins a repository is connected to.
	/// </summary>
	public partial class VaultServiceAPI
	{
		/// <summary>
		/// The name under which the notification server is registered as a plug-in.
		/// </summary>
		public const string NotificationServerName = "NotificationServer";

		/// <summary>
		/// The object at a path of the latest tree, as its version nObjVerID (0: the current
		/// one) stands.
		/// </summary>
		private static int FindVersion(VaultSqlConn conn, int nRepID, string strItemPath, long nObjVerID, out VaultFSObject o)
		{
			VaultRepository tree = TreeManager.GetRepository(conn, nRepID, 0);
			o = tree == null ? null : tree.Find(strItemPath);
			if (tree == null)
				return VaultClientException.InvalidRepository;
			if (o != null && nObjVerID > 0 && nObjVerID != o.ObjVerID)
			{
				long nObjID;
				long nRevision = VaultSqlSCC.GetObjVerRevision(conn, nRepID, nObjVerID, out nObjID);
				o = (nRevision < 0 || nObjID != o.ID) ? null : TreeManager.GetRepository(conn, nRepID, nRevision).FindByID(nObjID);
			}
			return o == null ? VaultClientException.ObjectNotFound : VaultClientException.Success;
		}

		public static int GetObjectProperties(int nUserID, int nRepID, string strItemPath, long nObjVerID, ref VaultObjectProperties vProperties)
		{
			VaultObjectProperties p = null;
			int nStatus = WithSqlConn(conn =>
			{
				VaultFSObject o;
				int nFound = FindVersion(conn, nRepID, strItemPath, nObjVerID, out o);
				if (o != null)
					p = new VaultObjectProperties { ObjID = o.ID, ObjVerID = o.ObjVerID, Version = o.Version, ItemPath = o.FullPath, IsFolder = o.IsFolder,
						FileLength = o.FileLength, MD5 = o.MD5, ModifiedDate = new VaultDateTime(o.ModDate, VaultDateTime.LocalKind) };
				return nFound;
			});
			if (p != null)
				vProperties = p;
			return nStatus;
		}

		/// <summary>
		/// The extended properties of an object version: those set at it or an earlier version.
		/// </summary>
		public static int GetExtObjectProperties(int nUserID, int nRepID, string strItemPath, long nObjVerID, ref VaultNameValueCollection coll)
		{
			VaultNameValueCollection found = null;
			int nStatus = WithSqlConn(conn =>
			{
				VaultFSObject o;
				int nFound = FindVersion(conn, nRepID, strItemPath, nObjVerID, out o);
				if (o != null)
					found = VaultSqlSCC.GetExtProperties(conn, o.ID, o.Version);
				return nFound;
			});
			if (found != null)
				coll = found;
			return nStatus;
		}

		#region Cloaks
		public static int CloakObject(int nRepID, int nUserID, string strItemPath)
		{
			return WithSqlConn(conn =>
			{
				VaultFSObject o;
				int nFound = FindVersion(conn, nRepID, strItemPath, 0, out o);
				if (o != null)
					VaultSqlSCC.AddCloak(conn, nRepID, nUserID, o.ID);
				return nFound;
			});
		}

		/// <summary>
		/// Ends the user's cloak of an object; ObjectNotFound when it was not cloaked.
		/// </summary>
		public static int UnCloakObject(int nRepID, int nUserID, string strItemPath)
		{
			return WithSqlConn(conn =>
			{
				VaultFSObject o;
				int nFound = FindVersion(conn, nRepID, strItemPath, 0, out o);
				return (o != null && !VaultSqlSCC.DeleteCloak(conn, nRepID, nUserID, o.ID)) ? VaultClientException.ObjectNotFound : nFound;
			});
		}

		/// <summary>
		/// The objects the user cloaked, each by its current path with its object ID.
		/// </summary>
		public static int ListCloakedObjects(int nRepID, int nUserID, ref VaultNameValueCollection coll)
		{
			VaultNameValueCollection list = new VaultNameValueCollection();
			int nStatus = WithSqlConn(conn =>
			{
				VaultRepository tree = TreeManager.GetRepository(conn, nRepID, 0);
				if (tree == null)
					return VaultClientException.InvalidRepository;
				foreach (long nObjID in VaultSqlSCC.GetCloakedObjIDs(conn, nRepID, nUserID))
				{
					VaultFSObject o = tree.FindByID(nObjID);
					if (o != null)
						list.Add(o.FullPath, nObjID.ToString());
				}
				return VaultClientException.Success;
			});
			coll = list;
			return nStatus;
		}
		#endregion

		/// <summary>
		/// The lines of the latest content of the files a query names that hold its pattern
		/// (bCheckAccess: when the user may reach the repository).
		/// </summary>
		public static int FindInFiles(int nUserID, FindInFilesQuery q, bool bCheckAccess, out FindInFilesData[] arFifData)
		{
			List<FindInFilesData> found = new List<FindInFilesData>();
			arFifData = null;
			if (q == null || string.IsNullOrEmpty(q.Pattern))
				return VaultClientException.InvalidRequest;
			int nStatus = WithSqlConn(conn =>
			{
				int nAccess = bCheckAccess ? CheckUserRepositoryAccess(conn, q.RepID, nUserID, VaultServiceAPISystem.IsAdmin(nUserID)) : VaultClientException.Success;
				VaultRepository tree = TreeManager.GetRepository(conn, q.RepID, 0);
				if (nAccess != VaultClientException.Success || tree == null)
					return tree == null ? VaultClientException.InvalidRepository : nAccess;
				List<VaultFSObject> files = new List<VaultFSObject>();
				FindInFilesByFolderQuery byFolder = q as FindInFilesByFolderQuery;
				if (byFolder != null)
				{
					VaultFSObject folder = tree.Find(byFolder.FolderPath);
					if (folder == null || !folder.IsFolder)
						return VaultClientException.ObjectNotFound;
					Stack<VaultFSObject> todo = new Stack<VaultFSObject>(folder.Children);
					while (todo.Count > 0)
					{
						VaultFSObject o = todo.Pop();
						if (!o.IsFolder)
							files.Add(o);
						else if (byFolder.Recursive)
							o.Children.ForEach(todo.Push);
					}
				}
				else
				{
					foreach (string strPath in ((FindInFilesByFileListQuery)q).FilePaths ?? new string[0])
					{
						VaultFSObject o = tree.Find(strPath);
						if (o == null || o.IsFolder)
							return VaultClientException.ObjectNotFound;
						files.Add(o);
					}
				}
				StringComparison cmp = q.MatchCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
				files.Sort((a, b) => string.CompareOrdinal(a.FullPath, b.FullPath));
				foreach (VaultFSObject f in files)
				{
					string[] lines = libsgdcore_lite.GetLinesFromString(Encoding.UTF8.GetString(VaultSqlSCC.GetContent(conn, q.RepID, f.ObjVerID) ?? new byte[0]));
					for (int i = 0; i < lines.Length; i++)
					{
						if (lines[i].IndexOf(q.Pattern, cmp) >= 0)
							found.Add(new FindInFilesData { ItemPath = f.FullPath, Version = f.Version, LineNumber = i + 1, Line = lines[i] });
					}
				}
				return VaultClientException.Success;
			});
			arFifData = found.ToArray();
			return nStatus;
		}

		/// <summary>
		/// Keeps that versions nStartVersion to nEndVersion of one object were merged into
		/// another; both must be objects of the repository's latest tree.
		/// </summary>
		public static int SaveMergeMarker(int nRepID, long nSrcObjID, string strSrcItemPath, long nTgtObjID, string strTgtItemPath,
			int nUserID, long nStartVersion, long nEndVersion, out int nMergeMarkerID)
		{
			int nID = -1;
			int nStatus = WithSqlConn(conn =>
			{
				VaultRepository tree = TreeManager.GetRepository(conn, nRepID, 0);
				if (tree == null)
					return VaultClientException.InvalidRepository;
				if (tree.FindByID(nSrcObjID) == null || tree.FindByID(nTgtObjID) == null)
					return VaultClientException.ObjectNotFound;
				nID = VaultSqlSCC.AddMergeMarker(conn, nRepID, nSrcObjID, strSrcItemPath, nTgtObjID, strTgtItemPath, nUserID, nStartVersion, nEndVersion);
				return VaultClientException.Success;
			});
			nMergeMarkerID = nID;
			return nStatus;
		}

		#region Integrations, external sources and plug-ins
		/// <summary>
		/// The connect strings of the repository's integrations (bActiveOnly: of the active ones).
		/// </summary>
		public static int GetIntegrations(int nRepID, bool bActiveOnly, out List<string> lstIntegrations)
		{
			List<string> list = null;
			int nStatus = WithSqlConn(conn =>
			{
				if (VaultSqlSCC.GetRepository(conn, nRepID) == null)
					return VaultClientException.InvalidRepository;
				list = VaultSqlSCC.GetIntegrationConnections(conn, nRepID, bActiveOnly);
				return VaultClientException.Success;
			});
			lstIntegrations = list;
			return nStatus;
		}

		/// <summary>
		/// What the product an object was imported from holds of it. No import keeps that here,
		/// so an object that exists has none: ObjectNotFound either way.
		/// </summary>
		public static int GetExternalProperties(int nRepID, int nUserID, string strPath, out VaultItemExternInfo externInfo)
		{
			externInfo = null;
			int nStatus = WithSqlConn(conn => { VaultFSObject o; return FindVersion(conn, nRepID, strPath, 0, out o); });
			return nStatus == VaultClientException.Success ? VaultClientException.ObjectNotFound : nStatus;
		}

		public static int QueryExternalHistory(int nRepID, int nUserID, string strPath, out VaultExternalHistoryItem[] historyResults)
		{
			VaultItemExternInfo info;
			historyResults = new VaultExternalHistoryItem[0];
			return GetExternalProperties(nRepID, nUserID, strPath, out info);
		}

		/// <summary>
		/// The callback URL of the plug-in registered under a name; ObjectNotFound when none is.
		/// </summary>
		public static int GetPluginURLByName(string strPluginName, out string strURL)
		{
			string strFound = null;
			int nStatus = WithSqlConn(conn => { strFound = VaultSqlAdmin.GetPluginURL(conn, strPluginName); return VaultClientException.Success; }, true);
			strURL = strFound;
			return (nStatus == VaultClientException.Success && strFound == null) ? VaultClientException.ObjectNotFound : nStatus;
		}

		/// <summary>
		/// Whether a notification server is registered (as the plug-in NotificationServerName),
		/// its URL, and the ticket it authenticates the user with: the ID of the user's login
		/// session, which GetRepositoryStructureDelta takes.
		/// </summary>
		public static int AuthenticateWithNotificationServer(int nUserID, string strSessionID, string strIPAddress,
			out int nAppNotifyEnabled, out string strNotifyServerURL, out string strAuthTicket)
		{
			nAppNotifyEnabled = 0;
			strAuthTicket = null;
			if (nUserID <= 0)
			{
				strNotifyServerURL = null;
				return VaultClientException.NotLoggedIn;
			}
			int nStatus = GetPluginURLByName(NotificationServerName, out strNotifyServerURL);
			if (nStatus == VaultClientException.ObjectNotFound)
				return VaultClientException.Success;
			if (nStatus == VaultClientException.Success)
			{
				nAppNotifyEnabled = 1;
				strAuthTicket = VaultLoginInfo.Current.SessionID.ToString();
				VaultServiceAPISystem.LogMessage(VaultLogEntryType.Information, "Notification server ticket for user " + nUserID + " from " + strIPAddress + ", session " + strSessionID);
			}
			return nStatus;
		}
		#endregion
	}
}
