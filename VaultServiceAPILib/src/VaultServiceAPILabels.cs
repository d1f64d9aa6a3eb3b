using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using VaultLib;
using VaultServiceBase;
using VaultServiceSQL;

namespace VaultServiceAPILib
{
	/// <summary>
	/// A transaction's detail, labels, and external sources.
	/// </summary>
	public partial class VaultServiceAPI
	{
		/// <summary>
		/// The label queries begun, by token: the IDs of the labels found, in two result sets
		/// (0: those of the item and the folders that hold it, 1: those under it).
		/// </summary>
		private static readonly Dictionary<string, List<long>[]> _labelQueries = new Dictionary<string, List<long>[]>();

		/// <summary>
		/// A transaction of a repository: its date, user and comment, and the object versions it
		/// made, each with its path in the tree the transaction left.
		/// </summary>
		public static int GetTxItemDetail(bool bIsAdmin, int nRepID, int nUserID, long nTxID, out VaultDateTime dtLastChange, out VaultDateTime dtTxDate,
			out int nTxUserID, out string strTxUserLogin, out string strChangeSetComment, out VaultTxDetailHistoryItemColl items)
		{
			VaultFolderExportTxInfo tx = null;
			int nTxUser = 0;
			List<VaultTxDetailHistoryItem> list = new List<VaultTxDetailHistoryItem>();
			int nStatus = WithSqlConn(conn =>
			{
				tx = VaultSqlSCC.GetTransaction(conn, nRepID, nTxID, out nTxUser, list);
				if (tx == null)
					return VaultClientException.ObjectNotFound;
				VaultRepository tree = ((VaultTreeManager)ApplicationState.Instance["TreeManager"]).GetRepository(conn, nRepID, tx.Revision);
				foreach (VaultTxDetailHistoryItem i in list)
				{
					VaultFSObject o = tree.FindByID(i.ObjID);
					if (o != null)
						i.ItemPath = o.FullPath;
				}
				return VaultClientException.Success;
			});
			dtTxDate = dtLastChange = tx == null ? VaultDate.EmptyDate() : tx.TxDate;
			nTxUserID = nTxUser;
			strTxUserLogin = tx == null ? string.Empty : tx.UserLogin;
			strChangeSetComment = tx == null ? string.Empty : tx.Comment;
			items = new VaultTxDetailHistoryItemColl();
			items.AddRange(list);
			return nStatus;
		}

		public static int GetTxItemDetail(int nRepID, int nUserID, long nTxID, out VaultDateTime dtLastChange, out VaultDateTime dtTxDate,
			out int nTxUserID, out string strTxUserLogin, out string strChangeSetComment, out VaultTxDetailHistoryItemColl items)
		{
			return GetTxItemDetail(VaultServiceAPISystem.IsAdmin(nUserID), nRepID, nUserID, nTxID, out dtLastChange, out dtTxDate,
				out nTxUserID, out strTxUserLogin, out strChangeSetComment, out items);
		}

		/// <summary>
		/// Changes the comment of a transaction, which only its user or the admin may do. The
		/// items of a transaction keep no comment of their own, so one of its object versions
		/// (nObjVerID above 0) gives InvalidRequest.
		/// </summary>
		public static int UpdateTxComment(int nRepID, long nTxID, int nUserID, long nObjVerID, string strComment)
		{
			if (nObjVerID > 0)
				return VaultClientException.InvalidRequest;
			return WithSqlConn(conn =>
			{
				int nTxUserID;
				if (VaultSqlSCC.GetTransaction(conn, nRepID, nTxID, out nTxUserID, new List<VaultTxDetailHistoryItem>()) == null)
					return VaultClientException.ObjectNotFound;
				if (nTxUserID != nUserID && !VaultServiceAPISystem.IsAdmin(nUserID))
					return VaultClientException.NoPermissionForOperation;
				VaultSqlSCC.UpdateTxComment(conn, nRepID, nTxID, strComment);
				return VaultClientException.Success;
			});
		}

		/// <summary>
		/// Finds the labels of an item (nObjID, or the item at strItemPath when it is 0) of the
		/// latest tree, those of the folders that hold it (bGetInherited) and those of the items
		/// under it (bGetRecursive), at most nRowLimit of each when it is above 0, and keeps them
		/// for the query's token.
		/// </summary>
		public static int BeginLabelQuery(string strSessionID, int nRepID, int nUserID, short nLabelTreeType, string strItemPath, long nObjID,
			bool bGetRecursive, bool bGetInherited, ushort nObjTypeFlags, long nRowLimit,
			out long nRowsRetrieved, out long nRowsRetrievedRecursive, out string strQryToken)
		{
			List<long> own = null, under = new List<long>();
			int nStatus = WithSqlConn(conn =>
			{
				VaultRepository rep = null;
				VaultServiceAPISystem.GetCurrentTree(conn, nRepID, ref rep);
				VaultFSObject item = nObjID != 0 ? rep.FindByID(nObjID) : rep.Find(strItemPath);
				if (item == null)
					return VaultClientException.ObjectNotFound;
				own = VaultSqlSCC.GetLabelIDs(conn, new long[] { item.ID }, bGetInherited);
				if (bGetRecursive)
				{
					List<long> ids = new List<long>();
					Stack<VaultFSObject> todo = new Stack<VaultFSObject>(item.Children);
					while (todo.Count > 0)
					{
						VaultFSObject o = todo.Pop();
						ids.Add(o.ID);
						o.Children.ForEach(todo.Push);
					}
					under = VaultSqlSCC.GetLabelIDs(conn, ids.ToArray(), false).FindAll(id => !own.Contains(id));
				}
				return VaultClientException.Success;
			});
			nRowsRetrieved = nRowsRetrievedRecursive = 0;
			strQryToken = null;
			if (nStatus != VaultClientException.Success)
				return nStatus;
			if (nRowLimit > 0)
			{
				own = own.GetRange(0, (int)Math.Min(nRowLimit, own.Count));
				under = under.GetRange(0, (int)Math.Min(nRowLimit, under.Count));
			}
			nRowsRetrieved = own.Count;
			nRowsRetrievedRecursive = under.Count;
			strQryToken = strSessionID + ":" + Guid.NewGuid().ToString("N");
			lock (_labelQueries)
				_labelQueries[strQryToken] = new List<long>[] { own, under };
			return VaultClientException.Success;
		}

		/// <summary>
		/// The label query of a token that the session began, or null.
		/// </summary>
		private static List<long>[] FindLabelQuery(string strSessionID, string strQryToken)
		{
			List<long>[] q;
			lock (_labelQueries)
				return strQryToken != null && strQryToken.StartsWith(strSessionID + ":") && _labelQueries.TryGetValue(strQryToken, out q) ? q : null;
		}

		/// <summary>
		/// Labels nBegin to nEnd (inclusive) of a result set of an open label query, each with
		/// the path of its item in the latest tree.
		/// </summary>
		public static int GetLabelQueryItems(string strSessionID, string strQryToken, int nQueryResultSet, long nBegin, long nEnd, out VaultLabelItemX[] items)
		{
			items = null;
			List<long>[] q = FindLabelQuery(strSessionID, strQryToken);
			if (q == null)
				return VaultClientException.ObjectNotFound;
			if (nQueryResultSet < 0 || nQueryResultSet >= q.Length || nBegin < 0 || nEnd < nBegin || nEnd >= q[nQueryResultSet].Count)
				return VaultClientException.InvalidRequest;
			List<VaultLabelItemX> found = null;
			int nStatus = WithSqlConn(conn =>
			{
				found = VaultSqlSCC.GetLabels(conn, q[nQueryResultSet].GetRange((int)nBegin, (int)(nEnd - nBegin + 1)).ToArray());
				foreach (VaultLabelItemX l in found)
				{
					VaultRepository tree = TreeManager.GetRepository(conn, VaultSqlSCC.GetObjectRepository(conn, l.ObjID), 0);
					VaultFSObject o = tree == null ? null : tree.FindByID(l.ObjID);
					l.ItemPath = o == null ? null : o.FullPath;
				}
				return VaultClientException.Success;
			});
			if (nStatus == VaultClientException.Success)
				items = found.ToArray();
			return nStatus;
		}

		public static int EndLabelQuery(string strSessionID, string strQryToken)
		{
			lock (_labelQueries)
				return FindLabelQuery(strSessionID, strQryToken) != null && _labelQueries.Remove(strQryToken) ? VaultClientException.Success : VaultClientException.ObjectNotFound;
		}

		/// <summary>
		/// Finds the label nLabelID, or when it is 0 the label named strLabel, of the item at
		/// strItemPath of the latest tree or of a folder holding it, and gives what the label
		/// holds at strLabelSubPath (its path in the label; empty: the labeled item): a folder as
		/// rd, a file as fd. nRootID is the root of the repository, dtLastModified when the label
		/// was made or last promoted. Label paths and downloads come with none. The items the user
		/// may not view are left out; a user who may not reach the repository is refused.
		/// </summary>
		public static int GetLabelStructureDelta(int nUserID, int nRepID, string strItemPath, ref long nLabelID, ref string strLabel, string strLabelSubPath,
			out long nRootID, out VaultDateTime dtLastModified, out StringCollection labelPaths,
			out StringCollection objLabelPaths, out VaultRepositoryDelta rd, out VaultFileDelta fd, out VaultIntDnld dnld)
		{
			long nID = nLabelID, nRoot = 0;
			string strName = strLabel;
			DateTime dtChanged = DateTime.MinValue;
			VaultRepositoryDelta repDelta = null;
			VaultFileDelta fileDelta = null;
			int nStatus = WithSqlConn(conn =>
			{
				VaultRepository tree;
				VaultUserSecurityRights vsr;
				int nAccess = LoadUserRights(conn, nRepID, nUserID, false, out tree, out vsr);
				if (nAccess != VaultClientException.Success)
					return nAccess;
				VaultFSObject item = tree.Find(strItemPath);
				if (item == null || !CanView(tree, item, vsr))
					return VaultClientException.ObjectNotFound;
				VaultLabelItemX label = VaultSqlSCC.GetLabels(conn, VaultSqlSCC.GetLabelIDs(conn, new long[] { item.ID }, true).ToArray())
					.Find(l => nID > 0 ? l.LabelID == nID : string.Compare(l.Name, strName, StringComparison.OrdinalIgnoreCase) == 0);
				if (label == null)
					return StatusNotInLabel;
				VaultRepository labelTree = VaultSqlSCC.GetLabelTree(conn, nRepID, label.LabelID);
				VaultFSObject top = string.IsNullOrEmpty(strLabelSubPath) ? labelTree.FindByID(label.ObjID) : labelTree.Find(strLabelSubPath);
				if (top == null || !CanView(tree, top, vsr))
					return VaultClientException.ObjectNotFound;
				if (top.IsFolder)
					repDelta = new VaultRepositoryDelta { RepID = nRepID, TargetRevision = labelTree.RevID, Root = FolderDelta(top, top.FullPath, null, null, o => CanView(tree, o, vsr)) };
				else
					fileDelta = FileDelta(top);
				nID = label.LabelID;
				strName = label.Name;
				nRoot = tree.Root.ID;
				dtChanged = VaultSqlSCC.GetLabelLastChange(conn, label.LabelID);
				return VaultClientException.Success;
			});
			nLabelID = nID;
			strLabel = strName;
			nRootID = nRoot;
			dtLastModified = nStatus == VaultClientException.Success ? new VaultDateTime(dtChanged, VaultDateTime.LocalKind) : VaultDate.EmptyDate();
			labelPaths = objLabelPaths = null;
			rd = repDelta;
			fd = fileDelta;
			dnld = null;
			return nStatus;
		}

		/// <summary>
		/// A request of a label download (PrepareGetLabelFiles) whose file the label holds gets
		/// it into the download; one not found in this or an earlier batch is not in the label.
		/// </summary>
		private static void ProcessCheckLabelResults(VaultRequestGetFile[] requests, ref VaultIntDnld dl, VaultFSObjects found)
		{
			foreach (VaultRequestGetFile req in requests)
			{
				VaultFSObject o = null;
				foreach (VaultFSObject f in found)
				{
					if (req != null && f.ID == req.ObjID)
						o = f;
				}
				if (o != null)
				{
					req.Response = new VaultResponseItem(VaultClientException.Success);
					dl.Files[req.ItemPath] = o.ObjVerID;
				}
				else if (req != null && req.Response == null)
				{
					req.Response = new VaultResponseItem(StatusNotInLabel);
				}
			}
		}

		/// <summary>
		/// Points the items of a label at the versions given, all or none; on failure
		/// nIdxFailed is the index of the item that could not be promoted.
		/// </summary>
		public static int PromoteLabelItems(int nUserID, int nRepID, string strItemPath, bool bCheckRoot, long nLabelID, string strLabelName,
			VaultLabelPromotionItem[] items, VaultDateTime dtLabelChange, bool bRemote, ref VaultDateTime dtLastChange, out int nIdxFailed, out string strRootPathConflict)
		{
			int nFailed = -1;
			string strLogin = VaultLoginInfo.Current.LoginVaultUser.Login;
			strRootPathConflict = string.Empty;
			int nStatus = WithSqlConn(conn =>
			{
				if (!VaultSqlSCC.LabelExists(conn, nRepID, nLabelID))
					return VaultClientException.ObjectNotFound;
				conn.BeginTransaction();
				for (int i = 0; i < items.Length; i++)
				{
					if (!VaultSqlSCC.PromoteLabelItem(conn, nLabelID, items[i].ObjID, items[i].ObjVerID, strLogin))
					{
						nFailed = i;
						return VaultClientException.ObjectNotFound;
					}
				}
				conn.CommitTransaction();
				return VaultClientException.Success;
			});
			nIdxFailed = nFailed;
			if (nStatus == VaultClientException.Success)
				dtLastChange = VaultDateTime.Now;
			return nStatus;
		}

		public static int AddOrEditExternalSource(ref VaultExternalSource source)
		{
			VaultExternalSource s = source;
			return WithSqlConn(conn => VaultSqlSCC.AddOrEditExternalSource(conn, s) ? VaultClientException.Success : VaultClientException.ObjectNotFound);
		}
	}
}
