using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using VaultLib;
using VaultServiceBase;
using VaultServiceSQL;

namespace VaultServiceAPILib
{
	/// <summary>
	/// The administration of the server: repositories, users and groups, who may reach what,
	/// settings, backups, folder export, plug-ins and integrations. The callers check that the
	/// session is the admin's.
	/// Settings (Web.config appSettings): "BackupFolder", where backups are kept.
	/// </summary>
	public sealed class VaultAdminServiceAPI
	{
		private VaultAdminServiceAPI() {}

		private static int WithConn(bool bMaster, Func<VaultSqlConn, int> f)
		{
			return VaultServiceAPI.WithSqlConn(f, bMaster);
		}

		private static int Status(bool bDone)
		{
			return bDone ? VaultClientException.Success : VaultClientException.ObjectNotFound;
		}

		/// <summary>
		/// Whether a folder exists; creates it when it does not and bCreateIfNotPresent.
		/// </summary>
		public static bool CheckDirectory(string strPath, bool bCreateIfNotPresent)
		{
			bool bExists = Directory.Exists(strPath);
			if (!bExists && bCreateIfNotPresent)
				Directory.CreateDirectory(strPath);
			return bExists;
		}

		#region Repositories
		public static int GetRepositories(int nUserID, ref VaultRepositoryInfoColl reps)
		{
			return VaultServiceAPI.GetRepositories(nUserID, ref reps);
		}

		public static int GetRepositoryInfoAll(int nRepID, ref VaultRepositoryInfo vrInfo)
		{
			return VaultServiceAPI.GetRepositoryInfo(0, nRepID, out vrInfo);
		}

		/// <summary>
		/// Creates a repository, made by the session's user.
		/// </summary>
		public static int AddRepository(string strRepName, bool bSecEnabled)
		{
			VaultUser user = VaultLoginInfo.Current.LoginVaultUser;
			return WithConn(false, conn => VaultSqlSCC.AddRepository(conn, strRepName, bSecEnabled, user.UserID, user.Login) == 0
				? VaultClientException.DuplicateName : VaultClientException.Success);
		}

		public static int EditRepository(int nRepID, string strRepName, bool bSecEnabled)
		{
			return WithConn(false, conn => VaultSqlSCC.EditRepository(conn, nRepID, strRepName, bSecEnabled));
		}

		/// <summary>
		/// Deletes a repository with its files and history, and who may reach it.
		/// </summary>
		public static int DeleteRepository(int nRepID)
		{
			int nStatus = WithConn(false, conn => Status(VaultSqlSCC.DeleteRepository(conn, nRepID)));
			if (nStatus == VaultClientException.Success)
			{
				((VaultTreeManager)ApplicationState.Instance["TreeManager"]).FlushRepositoryFromCache(nRepID);
				nStatus = WithConn(true, conn => { VaultSqlAdmin.DeleteRepository(conn, nRepID); return VaultClientException.Success; });
			}
			return nStatus;
		}

		public static int SetRepositoryOptions(VaultRepositoryOptions vOptions)
		{
			return WithConn(false, conn => Status(VaultSqlSCC.SetRepositorySecurity(conn, vOptions.RepID, vOptions.SecurityEnabled)));
		}

		/// <summary>
		/// The repositories a user may reach, himself or through a group.
		/// </summary>
		public static int GetUserRepositories(int nUserID, out VaultRepositoryInfoColl reps)
		{
			List<int> ids = null;
			VaultRepositoryInfoColl coll = new VaultRepositoryInfoColl();
			int nStatus = WithConn(true, conn => { ids = VaultSqlAdmin.GetUserRepositoryIDs(conn, nUserID); return VaultClientException.Success; });
			if (nStatus == VaultClientException.Success)
				nStatus = WithConn(false, conn => { coll.AddRange(VaultSqlSCC.GetRepositories(conn).FindAll(r => ids.Contains(r.RepID))); return VaultClientException.Success; });
			reps = coll;
			return nStatus;
		}

		public static int GetRepositoryUsers(int nRepID, bool bActiveUsersOnly, bool bIncludeGroups, out VaultUserColl users)
		{
			VaultUserColl coll = new VaultUserColl();
			int nStatus = WithConn(true, conn => { coll.AddRange(VaultSqlAdmin.GetRepositoryUsers(conn, nRepID, bActiveUsersOnly, bIncludeGroups)); return VaultClientException.Success; });
			users = coll;
			return nStatus;
		}

		public static int AddRepositoryAccess(int nRepID, int nUserIDorGroupID, bool isGroup, VaultRepositoryAccess accessLevel)
		{
			VaultRepositoryInfo ri;
			int nStatus = VaultServiceAPI.GetRepositoryInfo(0, nRepID, out ri);
			if (nStatus != VaultClientException.Success)
				return nStatus;
			return WithConn(true, conn => { VaultSqlAdmin.SetRepositoryAccess(conn, nRepID, nUserIDorGroupID, isGroup, (int)accessLevel); return VaultClientException.Success; });
		}

		public static int RemoveRepositoryAccess(int nRepID, int nUserIDorGroupID, bool isGroup)
		{
			return WithConn(true, conn => Status(VaultSqlAdmin.RemoveRepositoryAccess(conn, nRepID, nUserIDorGroupID, isGroup)));
		}
		#endregion

		#region Users and groups
		public static int AddUser(VaultUser vUser)
		{
			return WithConn(true, conn => VaultSqlAdmin.AddUser(conn, vUser) ? VaultClientException.Success : VaultClientException.DuplicateName);
		}

		public static int EditUser(VaultUser vUser)
		{
			return WithConn(true, conn => VaultSqlAdmin.EditUser(conn, vUser));
		}

		public static int GetUserList(ref VaultUserColl users)
		{
			return VaultServiceAPI.GetUserList(ref users);
		}

		/// <summary>
		/// Adds a group owned by a repository (isRepo) or a project; owner 0 makes it global.
		/// </summary>
		public static int AddGroup(int nOwnerID, bool isRepo, string strName, string strDescription, VaultUser[] members, VaultGroupShare[] shares)
		{
			return WithConn(true, conn => VaultSqlAdmin.AddGroup(conn, isRepo ? 'R' : 'P', nOwnerID, strName, strDescription, members, shares) == 0
				? VaultClientException.DuplicateName : VaultClientException.Success);
		}

		public static int EditGroup(VaultGroupDetails vGroup)
		{
			return WithConn(true, conn => VaultSqlAdmin.EditGroup(conn, vGroup));
		}

		public static int DeleteGroup(int nGroupID)
		{
			return WithConn(true, conn => Status(VaultSqlAdmin.DeleteGroup(conn, nGroupID)));
		}

		/// <summary>
		/// A group with its members and shares; its owner's name is the repository's, or
		/// "Global" for a global group.
		/// </summary>
		public static int GetGroupDetails(int nGroupID, out VaultGroupDetails vGroup)
		{
			VaultGroupDetails g = null;
			int nStatus = WithConn(true, conn => Status((g = VaultSqlAdmin.GetGroupDetails(conn, nGroupID)) != null));
			if (nStatus == VaultClientException.Success)
			{
				g.OwnerName = g.OwnerID == 0 ? "Global" : g.OwnerID.ToString();
				VaultRepositoryInfo ri;
				if (g.OwnerType == 'R' && g.OwnerID != 0 && VaultServiceAPI.GetRepositoryInfo(0, g.OwnerID, out ri) == VaultClientException.Success)
					g.OwnerName = ri.RepName;
			}
			vGroup = g;
			return nStatus;
		}

		public static int GetGroupList(ref VaultGroupColl groups)
		{
			VaultGroupColl coll = groups;
			return WithConn(true, conn =>
			{
				foreach (VaultGroupDetails d in VaultSqlAdmin.GetGroups(conn))
				{
					VaultGroup g = new VaultGroup();
					g.GroupID = d.GroupID;
					g.Name = d.Name;
					g.Description = d.Description;
					coll.Add(g);
				}
				return VaultClientException.Success;
			});
		}

		/// <summary>
		/// The groups a repository may use: its own, the global ones and those shared with it.
		/// </summary>
		public static int GetGroupsForRep(int nRepID, out VaultGroupSummary[] groups)
		{
			List<VaultGroupSummary> list = new List<VaultGroupSummary>();
			int nStatus = WithConn(true, conn =>
			{
				foreach (VaultGroupDetails d in VaultSqlAdmin.GetGroups(conn))
				{
					VaultGroupSharePermission perm = d.Permission('R', nRepID);
					if (perm == VaultGroupSharePermission.NoAccess)
						continue;
					VaultGroupSummary s = new VaultGroupSummary();
					s.GroupID = d.GroupID;
					s.Name = d.Name;
					s.Description = d.Description;
					s.OwnerType = d.OwnerType;
					s.OwnerID = d.OwnerID;
					s.Permission = perm;
					list.Add(s);
				}
				return VaultClientException.Success;
			});
			groups = list.ToArray();
			return nStatus;
		}
		#endregion

		#region Rights
		public static int AddRights(VaultFolderRightsItem[] vRights)
		{
			return WithConn(true, conn => { Array.ForEach(vRights, i => VaultSqlAdmin.SetRights(conn, i)); return VaultClientException.Success; });
		}

		/// <summary>
		/// Removes rights; ObjectNotFound when one of them was not set.
		/// </summary>
		public static int RemoveRights(VaultFolderRightsItem[] vRights)
		{
			return WithConn(true, conn => Status(Array.FindAll(vRights, i => !VaultSqlAdmin.RemoveRights(conn, i)).Length == 0));
		}

		public static int CopyRights(int nUserIDToCopyFrom, int nUserIDToCopyTo)
		{
			return WithConn(true, conn => { VaultSqlAdmin.CopyRights(conn, nUserIDToCopyFrom, nUserIDToCopyTo); return VaultClientException.Success; });
		}

		public static int ListRightsByFolder(int nRepID, string strPath, ref VaultFolderRightsItemColl rights, ref VaultFolderRightsItemColl inherited)
		{
			VaultFolderRightsItemColl own = new VaultFolderRightsItemColl(), above = new VaultFolderRightsItemColl();
			int nStatus = WithConn(true, conn =>
			{
				own.AddRange(VaultSqlAdmin.GetRightsByFolder(conn, nRepID, strPath, false));
				above.AddRange(VaultSqlAdmin.GetRightsByFolder(conn, nRepID, strPath, true));
				return VaultClientException.Success;
			});
			rights = own;
			inherited = above;
			return nStatus;
		}

		public static int ListRightsByUser(int nUserID, ref VaultFolderRightsItemColl rights)
		{
			return ListRightsByOwner(nUserID, false, ref rights);
		}

		public static int ListRightsByGroup(int nGroupID, ref VaultFolderRightsItemColl rights)
		{
			return ListRightsByOwner(nGroupID, true, ref rights);
		}

		private static int ListRightsByOwner(int nID, bool bIsGroup, ref VaultFolderRightsItemColl rights)
		{
			VaultFolderRightsItemColl coll = new VaultFolderRightsItemColl();
			int nStatus = WithConn(true, conn => { coll.AddRange(VaultSqlAdmin.GetRightsByOwner(conn, nID, bIsGroup)); return VaultClientException.Success; });
			rights = coll;
			return nStatus;
		}
		#endregion

		#region Settings
		/// <summary>
		/// Fills in the options of the repository vOptions.RepID.
		/// </summary>
		public static int ListRepositoryOptions(VaultRepositoryOptions vOptions)
		{
			return WithConn(false, conn =>
			{
				VaultRepositoryInfo rep = VaultSqlSCC.GetRepository(conn, vOptions.RepID);
				if (rep == null)
					return VaultClientException.InvalidRepository;
				vOptions.SecurityEnabled = rep.SecurityEnabled;
				return VaultClientException.Success;
			});
		}

		/// <summary>
		/// Reads a setting kept as the XML of its object; a new object when it was never set.
		/// </summary>
		internal static int GetOption<T>(string strName, out T value) where T : new()
		{
			string strXml = null;
			int nStatus = WithConn(true, conn => { strXml = VaultSqlAdmin.GetServerOption(conn, strName); return VaultClientException.Success; });
			value = strXml == null ? new T() : (T)new System.Xml.Serialization.XmlSerializer(typeof(T)).Deserialize(new StringReader(strXml));
			return nStatus;
		}

		internal static int SetOption<T>(string strName, T value)
		{
			StringWriter w = new StringWriter();
			new System.Xml.Serialization.XmlSerializer(typeof(T)).Serialize(w, value);
			return WithConn(true, conn => { VaultSqlAdmin.SetServerOption(conn, strName, w.ToString()); return VaultClientException.Success; });
		}

		/// <summary>
		/// Whether the repository's files are indexed, as the index service last set it; off
		/// when it never did.
		/// </summary>
		public static int GetRepositoryIndexInfo(int nRepID, out RepositoryIndexInfo info)
		{
			RepositoryIndexInfo found = null;
			int nStatus = WithConn(false, conn =>
			{
				if (VaultSqlSCC.GetRepository(conn, nRepID) == null)
					return VaultClientException.InvalidRepository;
				found = VaultSqlSCC.GetRepositoryIndexInfo(conn, nRepID);
				return VaultClientException.Success;
			});
			info = found;
			return nStatus;
		}

		/// <summary>
		/// Sends a test message with the given mail settings: "OK", or what went wrong.
		/// </summary>
		public static string SendTestEmail(VaultServerEmailOptions vOptions, string strAddress)
		{
			try
			{
				Emailer.Send(vOptions, strAddress, "Test message", "The server can send mail with these settings.");
				return "OK";
			}
			catch (Exception e)
			{
				VaultServiceAPISystem.LogMessage(VaultLogEntryType.Error, e, "Test mail to {0} through {1}:{2} failed.", strAddress, vOptions.SMTPServer, vOptions.SMTPPort);
				return e.InnerException != null ? e.Message + " " + e.InnerException.Message : e.Message;
			}
		}

		public static int GetServerEmailOptions(out VaultServerEmailOptions vOptions)
		{
			return GetOption("EmailOptions", out vOptions);
		}

		public static int SetServerEmailOptions(VaultServerEmailOptions vOptions)
		{
			return SetOption("EmailOptions", vOptions);
		}

		/// <summary>
		/// The connection string of the source control database, encrypted (RSA, PKCS#1 v1.5, in
		/// blocks of 100 bytes of its UTF-8 text) with the key that GetRSAKey gave.
		/// </summary>
		public static int GetConnectString(string strKey, ref byte[] bufBob)
		{
			using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
			{
				rsa.FromXmlString(strKey);
				byte[] plain = Encoding.UTF8.GetBytes(ConfigurationManager.ConnectionStrings["sgvault"].ConnectionString);
				MemoryStream ms = new MemoryStream();
				for (int i = 0; i < plain.Length; i += 100)
				{
					byte[] block = new byte[Math.Min(100, plain.Length - i)];
					Array.Copy(plain, i, block, 0, block.Length);
					byte[] enc = rsa.Encrypt(block, false);
					ms.Write(enc, 0, enc.Length);
				}
				bufBob = ms.ToArray();
			}
			return VaultClientException.Success;
		}

		/// <summary>
		/// Serial numbers are licence keys. Their format is not known to this server, so no
		/// serial number is valid and none is added.
		/// </summary>
		public static int AddSerialNum(string strSerial)
		{
			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Error, "Serial number refused: it is not valid.");
			return VaultClientException.InvalidSerialNumber;
		}

		/// <summary>
		/// The serial numbers the server holds; as none is ever added, the list stays empty.
		/// </summary>
		public static int GetSerialNums(out VaultStringColl serials)
		{
			VaultStringColl list = new VaultStringColl();
			serials = list;
			return WithConn(true, conn => { list.AddRange(VaultSqlAdmin.GetSerialNumbers(conn)); return VaultClientException.Success; });
		}

		/// <summary>
		/// The serial numbers that have expired: none, as none is held.
		/// </summary>
		public static int GetOldSerialNums(out VaultStringColl serials)
		{
			serials = new VaultStringColl();
			return VaultClientException.Success;
		}

		public static int DeleteSerialNum(string strSerial)
		{
			return WithConn(true, conn => Status(VaultSqlAdmin.DeleteSerialNumber(conn, strSerial)));
		}
		#endregion

		#region Backups
		private static string BackupFolder
		{
			get { return ConfigurationManager.AppSettings["BackupFolder"]; }
		}

		private static string BackupPath(string strFileName)
		{
			return Path.Combine(BackupFolder, Path.GetFileName(strFileName ?? string.Empty));
		}

		/// <summary>
		/// Writes a backup of the source control database: a first line "-- " and its
		/// description, then every table (VaultSqlSCC.Backup).
		/// </summary>
		public static int CreateBackup(string strFileName, string strDescription)
		{
			Directory.CreateDirectory(BackupFolder);
			string strPath = BackupPath(strFileName);
			if (File.Exists(strPath))
				return VaultClientException.DuplicateName;
			return WithConn(false, conn =>
			{
				using (StreamWriter w = new StreamWriter(strPath, false, new UTF8Encoding(false)))
				{
					w.WriteLine("-- " + (strDescription ?? string.Empty).Replace('\n', ' '));
					VaultSqlSCC.Backup(conn, w);
				}
				return VaultClientException.Success;
			});
		}

		public static int ListBackups(out VaultBackupColl backups)
		{
			backups = new VaultBackupColl();
			if (!Directory.Exists(BackupFolder))
				return VaultClientException.Success;
			foreach (string strPath in Directory.GetFiles(BackupFolder))
			{
				VaultBackup b = new VaultBackup();
				b.FileName = Path.GetFileName(strPath);
				using (StreamReader r = new StreamReader(strPath))
					b.Description = (r.ReadLine() ?? string.Empty).Substring(3);
				FileInfo fi = new FileInfo(strPath);
				b.Size = fi.Length;
				b.BackupDate = new VaultDateTime(fi.LastWriteTime, VaultDateTime.LocalKind);
				backups.Add(b);
			}
			return VaultClientException.Success;
		}

		public static int DeleteBackup(string strFileName)
		{
			string strPath = BackupPath(strFileName);
			if (!File.Exists(strPath))
				return VaultClientException.ObjectNotFound;
			File.Delete(strPath);
			return VaultClientException.Success;
		}

		/// <summary>
		/// Brings the source control database back to a backup, and forgets the kept trees.
		/// </summary>
		public static int Restore(VaultRestore vRestore)
		{
			string strPath = BackupPath(vRestore.FileName);
			if (!File.Exists(strPath))
				return VaultClientException.ObjectNotFound;
			int nStatus = WithConn(false, conn =>
			{
				using (StreamReader r = new StreamReader(strPath))
					VaultSqlSCC.Restore(conn, r);
				return VaultClientException.Success;
			});
			ApplicationState.Instance["TreeManager"] = new VaultTreeManager();
			return nStatus;
		}
		#endregion

		#region Check-outs
		/// <summary>
		/// Ends the check-outs of the requested files, whoever holds them; each request's
		/// response tells whether its file was checked out.
		/// </summary>
		public static int UndoCheckOut(int nUserID, int nRepID, string strHostname, ref VaultRequestUndoCheckOut[] requests)
		{
			VaultRequestUndoCheckOut[] reqs = requests;
			return WithConn(false, conn =>
			{
				VaultRepository rep = null;
				VaultServiceAPISystem.GetCurrentTree(conn, nRepID, ref rep);
				foreach (VaultRequestUndoCheckOut req in reqs)
				{
					VaultFSObject o = req.ID != 0 ? rep.FindByID(req.ID) : rep.Find(req.ItemPath);
					req.Response = new VaultResponseItem();
					req.Response.Status = Status(o != null && VaultSqlSCC.DeleteCheckOuts(conn, nRepID, o.ID));
				}
				return VaultClientException.Success;
			});
		}
		#endregion

		#region Plug-ins and integrations
		private static string Triggers(ulong[] arTriggerEvents)
		{
			return string.Join(",", arTriggerEvents ?? new ulong[0]);
		}

		public static int RegisterPluginNotification(string strURL, string strName, ulong[] arTriggerEvents)
		{
			return WithConn(true, conn => VaultSqlAdmin.AddPluginNotification(conn, strURL, strName, Triggers(arTriggerEvents))
				? VaultClientException.Success : VaultClientException.DuplicateName);
		}

		public static int SetPluginNotificationTriggers(string strURL, string strName, ulong[] arTriggerEvents)
		{
			return WithConn(true, conn => Status(VaultSqlAdmin.SetPluginNotificationTriggers(conn, strURL, strName, Triggers(arTriggerEvents))));
		}

		public static int UnregisterPluginNotification(string strURL, string strName)
		{
			return WithConn(true, conn => Status(VaultSqlAdmin.DeletePluginNotification(conn, strURL, strName)));
		}

		public static int AddIntegration(int nTypeID, int nRepID, string strConnectString, bool bActive, bool bReadOnly, out int nIntegID)
		{
			int nID = 0;
			int nStatus = WithConn(false, conn =>
			{
				if (VaultSqlSCC.GetRepository(conn, nRepID) == null)
					return VaultClientException.InvalidRepository;
				nID = VaultSqlSCC.AddIntegration(conn, nTypeID, nRepID, strConnectString, bActive, bReadOnly);
				return VaultClientException.Success;
			});
			nIntegID = nID;
			return nStatus;
		}

		public static int EditIntegration(int nIntegrationID, string strConnectString, bool bActive, bool bReadOnly, out bool bSuccess)
		{
			bool bDone = false;
			int nStatus = WithConn(false, conn => Status(bDone = VaultSqlSCC.EditIntegration(conn, nIntegrationID, strConnectString, bActive, bReadOnly)));
			bSuccess = bDone;
			return nStatus;
		}

		public static int DeleteIntegration(int nIntegrationID, out bool bSuccess)
		{
			bool bDone = false;
			int nStatus = WithConn(false, conn => Status(bDone = VaultSqlSCC.DeleteIntegration(conn, nIntegrationID)));
			bSuccess = bDone;
			return nStatus;
		}
		#endregion

		#region Folder export
		/// <summary>
		/// The objects under a folder as a transaction left them (bGetDeletedItems: also those
		/// that had left it), the transactions up to it that made their versions, and their
		/// branch points.
		/// </summary>
		public static int GetInfoForFolderExport(int nUserID, int nRepID, long nTxID, long nFolderObjID, bool bGetDeletedItems,
			out long[] arObjIDs, out VaultFolderExportTxInfo[] arTxIDs, out string[][] arBranchObjIDsTxIDs)
		{
			long[] objIDs = new long[0];
			VaultFolderExportTxInfo[] txs = new VaultFolderExportTxInfo[0];
			string[][] branches = null;
			int nStatus = WithConn(false, conn =>
			{
				long nRevision = VaultSqlSCC.GetTxRevision(conn, nRepID, nTxID);
				if (nRevision == 0 || VaultSqlSCC.GetObjectRepository(conn, nFolderObjID) != nRepID)
					return VaultClientException.ObjectNotFound;
				objIDs = VaultSqlSCC.GetFolderObjIDs(conn, nFolderObjID, nRevision, bGetDeletedItems).ToArray();
				txs = VaultSqlSCC.GetObjectTransactions<VaultFolderExportTxInfo>(conn, objIDs, nRevision).ToArray();
				branches = VaultSqlSCC.GetObjectBranchPoints(conn, objIDs, nTxID).ToArray();
				return VaultClientException.Success;
			});
			arObjIDs = objIDs;
			arTxIDs = txs;
			arBranchObjIDsTxIDs = branches;
			return nStatus;
		}

		/// <summary>
		/// The transactions up to a transaction that made versions of the folders themselves,
		/// and their branch points.
		/// </summary>
		public static int GetInfoForIndirectFoldersExport(int nUserID, int nRepID, long nTxID, long[] arFolderObjIDs,
			out VaultFolderExportTxInfo[] arTxIDs, out string[][] arBranchObjIDsTxIDs)
		{
			VaultFolderExportTxInfo[] txs = new VaultFolderExportTxInfo[0];
			string[][] branches = null;
			int nStatus = WithConn(false, conn =>
			{
				long nRevision = VaultSqlSCC.GetTxRevision(conn, nRepID, nTxID);
				if (nRevision == 0)
					return VaultClientException.ObjectNotFound;
				txs = VaultSqlSCC.GetObjectTransactions<VaultFolderExportTxInfo>(conn, arFolderObjIDs ?? new long[0], nRevision).ToArray();
				branches = VaultSqlSCC.GetObjectBranchPoints(conn, arFolderObjIDs ?? new long[0], nTxID).ToArray();
				return VaultClientException.Success;
			});
			arTxIDs = txs;
			arBranchObjIDsTxIDs = branches;
			return nStatus;
		}

		public static int GetFolderExportRepositoryDelta(string strSessionID, int nRepID, long nBaseRevision, long nTargetRevision, out VaultRepositoryDelta rd)
		{
			VaultDateTime dtSecurity = VaultDate.EmptyDate();
			VaultIntDnld dnld;
			return VaultServiceAPI.GetRepositoryTreeDelta((VaultTreeManager)ApplicationState.Instance["TreeManager"], true, 0, nRepID, nBaseRevision,
				VaultDate.EmptyDate(), false, false, ref dtSecurity, ref nTargetRevision, out rd, out dnld);
		}

		public static int GetLabelPromotions(int nRepID, long nLabelID, out ArrayList arrPromotions)
		{
			ArrayList list = new ArrayList();
			int nStatus = WithConn(false, conn =>
			{
				if (!VaultSqlSCC.LabelExists(conn, nRepID, nLabelID))
					return VaultClientException.ObjectNotFound;
				list.AddRange(VaultSqlSCC.GetLabelPromotions(conn, nLabelID));
				return VaultClientException.Success;
			});
			arrPromotions = list;
			return nStatus;
		}

		/// <summary>
		/// The folders from the root down to the parent of an object version, as the tree of a
		/// transaction holds them.
		/// </summary>
		public static int GetParentPathsFromFolderEntries(int nRepID, long nObjID, long nObjVerID, long nTxID, out VaultFolderDelta[] vfDeltas)
		{
			List<VaultFolderDelta> list = new List<VaultFolderDelta>();
			int nStatus = WithConn(false, conn =>
			{
				long nVerObjID, nParentID;
				long nRevision = VaultSqlSCC.GetTxRevision(conn, nRepID, nTxID);
				if (nRevision == 0 || !VaultSqlSCC.GetObjectVersion(conn, nRepID, nObjVerID, out nVerObjID, out nParentID))
					return VaultClientException.ObjectNotFound;
				VaultRepository tree = ((VaultTreeManager)ApplicationState.Instance["TreeManager"]).GetRepository(conn, nRepID, nRevision);
				for (VaultFSObject f = tree.FindByID(nParentID); f != null; f = f.Parent)
				{
					VaultFolderDelta d = new VaultFolderDelta();
					d.ObjID = f.ID;
					d.ObjVerID = f.ObjVerID;
					d.Version = f.Version;
					d.Name = f.Name;
					d.FullPath = f.FullPath;
					list.Insert(0, d);
				}
				return Status(list.Count > 0);
			});
			vfDeltas = list.ToArray();
			return nStatus;
		}
		#endregion
	}

	/// <summary>
	/// The server's settings, kept in the master database and in the application's
	/// "AppServerSettings" under "ServerOptions".
	/// </summary>
	public sealed class VaultAdminServiceSystem
	{
		private VaultAdminServiceSystem() {}

		private static void Keep(VaultServerOptions vOptions)
		{
			System.Collections.Specialized.HybridDictionary settings = new System.Collections.Specialized.HybridDictionary();
			settings["ServerOptions"] = vOptions;
			ApplicationState.Instance["AppServerSettings"] = settings;
		}

		/// <summary>
		/// The server's settings, read from the database and kept.
		/// </summary>
		public static int ListServerOptions(bool bUseKept, out VaultServerOptions vOptions)
		{
			int nStatus = VaultAdminServiceAPI.GetOption("ServerOptions", out vOptions);
			if (nStatus == VaultClientException.Success)
				Keep(vOptions);
			return nStatus;
		}

		public static int SetServerOptions(VaultServerOptions vOptions)
		{
			int nStatus = VaultAdminServiceAPI.SetOption("ServerOptions", vOptions);
			if (nStatus == VaultClientException.Success)
				Keep(vOptions);
			return nStatus;
		}
	}
}
