using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using VaultLib;
using VaultServiceBase;
using VaultServiceSQL;
using VaultLib.WebProvider;
using Vault;

namespace VaultServiceAPILib
{
	public partial class VaultServiceAPI
	{
		/// <summary>
		/// Begins a transaction of requests on a repository's latest tree: each request gets a
		/// response, whose status says whether its item is there (for an add: its folder), in
		/// the tree or as an earlier request adds, renames or moves it. Only
		/// when every request is accepted does the transaction begin: strTxID and vit are then
		/// set, for EndTx to apply it. A transaction with a begin date is imported as made by
		/// nTxUserID. A user whose access to the repository is below ReadWrite or not set (himself
		/// or through his groups) gets a VaultSecurityException; the admin may always.
		/// </summary>
		public static int BeginTx(int nTxUserID, int nRepID, VaultDateTime dtBeginTx, string strComment, ref VaultRequestItem[] requests,
			out string strTxID, out VaultIntTx vit)
		{
			strTxID = "-";
			vit = null;
			int nLoginUserID = VaultServiceAPISystem.GetSessionUserID();
			if (!VaultServiceAPISystem.IsAdmin(nLoginUserID))
			{
				VaultSqlConn master;
				int nAccessStatus = VaultServiceAPISystem.GetOpenMasterSqlConn(out master);
				if (nAccessStatus != VaultClientException.Success)
					return nAccessStatus;
				using (master)
				{
					int? level = VaultSqlAdmin.GetRepositoryAccessLevel(master, nRepID, nLoginUserID);
					if (level.GetValueOrDefault() < (int)VaultRepositoryAccess.ReadWrite)
						throw new VaultSecurityException(VaultClientException.NoPermissionForOperation);
				}
			}
			VaultRequestItem[] items = requests ?? new VaultRequestItem[0];
			int nStatus = WithSqlConn(conn =>
			{
				VaultRepository rep = null;
				VaultServiceAPISystem.GetCurrentTree(conn, nRepID, ref rep);
				int nResult = VaultClientException.Success;
				List<string> made = new List<string>();
				foreach (VaultRequestItem item in items)
				{
					string strPath = item.ItemPath ?? "";
					// An add, undelete or obliterate names an item that is not in the tree: its folder is.
					if ((item.Type == VaultRequestType.AddFile || item.Type == VaultRequestType.AddFolder || item.Type == VaultRequestType.AddFileByReference
						|| item.Type == VaultRequestType.Undelete || item.Type == VaultRequestType.Obliterate) && strPath.LastIndexOf('/') > 0)
						strPath = strPath.Substring(0, strPath.LastIndexOf('/'));
					item.Response = new VaultResponseItem();
					item.Response.Status = (rep.Find(strPath) != null || made.Exists(m => string.Compare(strPath, m, true) == 0 || strPath.StartsWith(m + "/", StringComparison.OrdinalIgnoreCase)))
						? VaultClientException.Success : VaultClientException.ObjectNotFound;
					if (item is VaultRequestAddFolder || item is VaultRequestAddFile || item is VaultRequestUndelete)
						made.Add(item.ItemPath);
					else if (item is VaultRequestRename)
						made.Add(RepositoryPath.GetFolder(item.ItemPath) + "/" + ((VaultRequestRename)item).NewName);
					else if (item is VaultRequestMove)
						made.Add(((VaultRequestMove)item).DestFolderPath + "/" + RepositoryPath.GetLeafName(item.ItemPath));
					if (item.Response.Status != VaultClientException.Success)
						nResult = item.Response.Status;
				}
				return nResult;
			});
			if (nStatus == VaultClientException.Success)
			{
				vit = new VaultIntTx();
				vit.TxSessionID = Guid.NewGuid().ToString();
				vit.RepID = nRepID;
				vit.UserID = nTxUserID;
				vit.Comment = strComment;
				vit.Items = items;
				if (!VaultDate.IsEmptyDate(dtBeginTx))
				{
					vit.ImportTxBegin = dtBeginTx;
					vit.ImportUserID = nTxUserID;
				}
				strTxID = vit.TxSessionID;
			}
			return nStatus;
		}

		public static VaultCheckInRequest CreateRequestCheckIn(int nRepID, string strItemPath, string strBaseFile, string strContentFile)
		{
			return new VaultCheckInRequest { RepID = nRepID, ItemPath = strItemPath, BaseFile = strBaseFile, ContentFile = strContentFile };
		}

		/// <summary>
		/// Checks in the files of the check-in requests (VaultCheckInRequest), and then the other
		/// requests, in one transaction of nUserID on the login's session.
		/// </summary>
		public static int CommitRequests(int nUserID, int nRepID, ArrayList checkIns, VaultRequestItem[] otherRequests, string strComment)
		{
			List<VaultRequestItem> items = new List<VaultRequestItem>();
			foreach (VaultCheckInRequest req in checkIns)
				items.Add(new VaultRequestCheckIn { ItemPath = req.ItemPath });
			items.AddRange(otherRequests ?? new VaultRequestItem[0]);
			VaultRequestItem[] requests = items.ToArray();
			string strTxID;
			VaultIntTx vit;
			int nStatus = BeginTx(nUserID, nRepID, VaultDate.EmptyDate(), strComment, ref requests, out strTxID, out vit);
			if (nStatus != VaultClientException.Success)
				return nStatus;
			for (int i = 0; i < checkIns.Count; i++)
				vit.Uploads[i] = File.ReadAllBytes(((VaultCheckInRequest)checkIns[i]).ContentFile);
			VaultDateTime dtTxBegin;
			long nNewRevision;
			VaultResponseItem[] responses;
			VaultRepository repNew;
			return EndTx(nUserID, strTxID, 1, vit, out dtTxBegin, out nNewRevision, out responses, out repNew);
		}

		/// <summary>
		/// Ends check-outs (VaultRequestUndoCheckOut: the file ID and the host): with bOwnOnly
		/// only those of nUserID, else those of any user. checkOutResultId gets the check-out
		/// list's new revision, or -1 when none ended.
		/// </summary>
		private static int ReleaseLocks(VaultSqlConn conn, string strHostname, int nRepID, int nUserID, ArrayList requests, bool bRemoted, bool bOwnOnly,
			out int checkOutResultId)
		{
			long nListRevision = -1;
			foreach (VaultRequestUndoCheckOut req in requests)
			{
				nListRevision = Math.Max(nListRevision, VaultSqlSCC.ReleaseCheckOuts(conn, nRepID, req.ID, bOwnOnly ? nUserID : 0, req.Hostname ?? strHostname));
				req.Response = new VaultResponseItem(VaultResponseCode.S_OK);
			}
			checkOutResultId = (int)nListRevision;
			return VaultResponseCode.S_OK;
		}

		/// <summary>
		/// Writes the changes of the new tree against the current one: a new version of each
		/// object added (or undeleted), renamed, moved or given new content, from the new revision
		/// on, and the end of each object's version that left the tree; the folders items were
		/// shared into or left, the branch points made and the extended properties set. The new
		/// tree's objects get the IDs and numbers of their new versions.
		/// </summary>
		private static int SaveRepository(VaultTransactionContainer vtc, VaultRepository repCurrent, VaultRepository repNew)
		{
			foreach (VaultFSObject o in repNew.Objects)
			{
				if (repCurrent.FindByID(o.ID) == null)
					VaultSqlSCC.AddObject(vtc.SQLConn, o.ID, repNew.RepID, o.IsFolder);
			}
			foreach (VaultFSObject o in repNew.Objects)
			{
				VaultFSObject old = repCurrent.FindByID(o.ID);
				byte[] content;
				bool bNewContent = vtc.Contents.TryGetValue(o.ID, out content);
				if (old != null && !bNewContent && old.Name == o.Name && old.ParentID == o.ParentID)
					continue;
				// The object's version until now (a new object's is 0, an undeleted one's its last).
				long nPrevObjVerID = o.ObjVerID;
				if (old != null)
					VaultSqlSCC.CloseObjectVersion(vtc.SQLConn, o.ID, repNew.RevID);
				o.Version++;
				o.ObjVerID = VaultSqlSCC.AddObjectVersion(vtc.SQLConn, o, vtc.TxID, repNew.RevID);
				if (bNewContent)
					VaultSqlSCC.SetContent(vtc.SQLConn, o.ObjVerID, content);
				else if (!o.IsFolder)
					VaultSqlSCC.CopyContent(vtc.SQLConn, nPrevObjVerID, o.ObjVerID);
			}
			foreach (VaultFSObject old in repCurrent.Objects)
			{
				if (repNew.FindByID(old.ID) == null)
					VaultSqlSCC.CloseObjectVersion(vtc.SQLConn, old.ID, repNew.RevID);
			}
			foreach (VaultFSObject s in repNew.SharedItems)
			{
				if (repNew.ShareStands(s) && !repCurrent.SharedItems.Exists(c => c.ID == s.ID && c.ParentID == s.ParentID))
					VaultSqlSCC.AddShareLink(vtc.SQLConn, s.ID, s.ParentID, repNew.RevID);
			}
			foreach (VaultFSObject c in repCurrent.SharedItems)
			{
				if (!repNew.SharedItems.Exists(s => s.ID == c.ID && s.ParentID == c.ParentID && repNew.ShareStands(s)))
					VaultSqlSCC.CloseShareLink(vtc.SQLConn, c.ID, c.ParentID, repNew.RevID);
			}
			foreach (VaultBranchPointInfo bp in vtc.BranchPoints)
				VaultSqlSCC.AddBranchPoint(vtc.SQLConn, bp.ObjID, bp.FromObjID, bp.FromObjVersion, vtc.TxID);
			foreach (KeyValuePair<VaultFSObject, VaultRequestChangeExtProperty> p in vtc.ExtProperties)
				VaultSqlSCC.SetExtProperties(vtc.SQLConn, p.Key.ID, p.Key.Version, p.Value.Names, p.Value.Values);
			return VaultResponseCode.S_OK;
		}

		/// <summary>
		/// Reads the new revision's tree back from the database and compares it with the tree
		/// the transaction made.
		/// </summary>
		private static int VerifyTree(VaultIntTx vit, VaultSqlConn conn, VaultRepository repNew, long nNewRevision, VaultLogManager logMgr)
		{
			List<VaultFSObject> saved = VaultSqlSCC.GetTreeObjects(conn, vit.RepID, nNewRevision);
			int nSame = 0;
			foreach (VaultFSObject o in saved)
			{
				VaultFSObject n = repNew.FindByID(o.ID);
				if (n != null && n.ObjVerID == o.ObjVerID && n.ParentID == o.ParentID)
					nSame++;
			}
			if (nSame == saved.Count && nSame == new List<VaultFSObject>(repNew.Objects).Count)
				return VaultResponseCode.S_OK;
			logMgr.LogMessage(VaultLogEntryType.Error, "EndTx(): the saved tree of revision " + nNewRevision + " differs from the transaction's tree.");
			return VaultResponseCode.DBL_TREE_MISSING;
		}

		/// <summary>
		/// A session keeps nothing for a transaction outside its VaultIntTx, which the caller
		/// disposes.
		/// </summary>
		private static void PostTransactionCleanup(Guid sessionID)
		{
		}
	}

	/// <summary>
	/// A file to check in from the server's disk: its repository path, the file its current
	/// content was read to, and the file with its new content.
	/// </summary>
	public class VaultCheckInRequest
	{
		public int RepID;
		public string ItemPath;
		public string BaseFile;
		public string ContentFile;
	}
}
