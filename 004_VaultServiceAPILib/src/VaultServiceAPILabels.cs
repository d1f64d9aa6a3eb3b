using System;
using System.Collections.Generic;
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
		/// The label queries begun, by token: the IDs of the labels found.
		/// </summary>
		private static readonly Dictionary<string, List<long>> _labelQueries = new Dictionary<string, List<long>>();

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
			own.AddRange(under);
			lock (_labelQueries)
				_labelQueries[strQryToken] = own;
			return VaultClientException.Success;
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
