using System;
using System.Collections;
using System.Collections.Generic;
using VaultLib;
using VaultServiceBase;
using VaultServiceSQL;

namespace VaultServiceAPILib
{
	/// <summary>
	/// A history query that a session has open: the items it found, under its token QueryID.
	/// </summary>
	public class VaultIntHistoryQuery : IDisposable
	{
		public readonly string QueryID = Guid.NewGuid().ToString("N");
		public readonly ArrayList Items;

		public VaultIntHistoryQuery(ICollection items, int nRowLimit)
		{
			Items = new ArrayList(items);
			if (nRowLimit > 0 && Items.Count > nRowLimit)
				Items.RemoveRange(nRowLimit, Items.Count - nRowLimit);
		}

		public void Dispose()
		{
			Items.Clear();
		}
	}

	/// <summary>
	/// History queries and deleted objects.
	/// </summary>
	public partial class VaultServiceAPI
	{
		/// <summary>
		/// The latest tree of a repository, the item at strPath in it, and the IDs of that item
		/// and of every object that ever stood under it; a missing repository or item gives
		/// its status code.
		/// </summary>
		private static int FindHistoryObjects(VaultSqlConn conn, int nRepID, string strPath, out VaultRepository tree, out long[] objIDs)
		{
			objIDs = null;
			tree = TreeManager.GetRepository(conn, nRepID, 0);
			if (tree == null)
				return VaultClientException.InvalidRepository;
			VaultFSObject item = tree.Find(strPath);
			if (item == null)
				return VaultClientException.ObjectNotFound;
			objIDs = VaultSqlSCC.GetFolderObjIDs(conn, item.ID, tree.RevID, true).ToArray();
			return VaultClientException.Success;
		}

		/// <summary>
		/// Whether a date lies from the query's BeginDate to its EndDate; an empty date sets no
		/// bound.
		/// </summary>
		private static bool InQueryDates(VaultHistoryQueryRequest req, VaultDateTime dt)
		{
			DateTime d = dt.ToLocalTime().ToDateTime();
			return (req.BeginDate == null || VaultDate.IsEmptyDate(req.BeginDate) || d >= req.BeginDate.ToLocalTime().ToDateTime())
				&& (req.EndDate == null || VaultDate.IsEmptyDate(req.EndDate) || d <= req.EndDate.ToLocalTime().ToDateTime());
		}

		/// <summary>
		/// Reads the history favorite of fav.ID, which must hold a query, into fav.
		/// </summary>
		private static int ReadHistoryFavorite(ref VaultHistoryFavorite fav)
		{
			int nStatus = GetHistoryFavoriteItem(fav.ID, ref fav);
			return nStatus == VaultClientException.Success && fav.Query == null ? VaultClientException.ObjectNotFound : nStatus;
		}

		/// <summary>
		/// Opens a query of the versions made of the item reqHQ.TopName and of the items under it
		/// between the query's dates, newest first and at most nRowLimit when it is above 0.
		/// </summary>
		public static int BeginHistoryQuery(int nUserID, int nRowLimit, VaultHistoryQueryRequest reqHQ, ref int nRowsRetrieved, ref VaultIntHistoryQuery q)
		{
			List<VaultHistoryItem> items = null;
			int nStatus = WithSqlConn(conn =>
			{
				VaultRepository tree;
				long[] objIDs;
				int nFound = FindHistoryObjects(conn, reqHQ.RepID, reqHQ.TopName, out tree, out objIDs);
				if (nFound != VaultClientException.Success)
					return nFound;
				items = VaultSqlSCC.GetObjectVersions<VaultHistoryItem>(conn, objIDs, 0).FindAll(i => InQueryDates(reqHQ, i.TxDate));
				foreach (VaultHistoryItem i in items)
				{
					VaultFSObject o = tree.FindByID(i.ObjID);
					if (o != null)
						i.Name = o.FullPath;
				}
				List<long> parentIDs;
				foreach (VaultDeletedObject d in VaultSqlSCC.GetDeletedObjects(conn, objIDs, out parentIDs))
				{
					VaultFSObject o = TreeManager.GetRepository(conn, reqHQ.RepID, VaultSqlSCC.GetTxRevision(conn, reqHQ.RepID, d.TxID) - 1).FindByID(d.ObjID);
					items.FindAll(i => i.ObjID == d.ObjID).ForEach(i => i.Name = o.FullPath);
				}
				return VaultClientException.Success;
			});
			if (nStatus != VaultClientException.Success)
				return nStatus;
			items.Reverse();
			q = new VaultIntHistoryQuery(items, nRowLimit);
			nRowsRetrieved = q.Items.Count;
			return nStatus;
		}

		/// <summary>
		/// Opens the query of the history favorite vhFav.ID, which vhFav receives.
		/// </summary>
		public static int BeginHistoryFavoriteQuery(ref VaultHistoryFavorite vhFav, int nUserID, int nRowLimit, ref int nRowsRetrieved, ref VaultIntHistoryQuery q)
		{
			int nStatus = ReadHistoryFavorite(ref vhFav);
			return nStatus != VaultClientException.Success ? nStatus : BeginHistoryQuery(nUserID, nRowLimit, vhFav.Query, ref nRowsRetrieved, ref q);
		}

		/// <summary>
		/// Items nStart to nEnd (inclusive) of an open history query.
		/// </summary>
		public static int GetHistoryQueryItems(VaultIntHistoryQuery q, int nStart, int nEnd, ref VaultHistoryItem[] vhiItems)
		{
			return GetQueryItems(q, nStart, nEnd, ref vhiItems);
		}

		/// <summary>
		/// Items nStart to nEnd (inclusive) of an open version history query.
		/// </summary>
		public static int GetVersionHistoryQueryItems(VaultIntHistoryQuery q, int nStart, int nEnd, ref VaultTxHistoryItem[] vthiItems)
		{
			return GetQueryItems(q, nStart, nEnd, ref vthiItems);
		}

		private static int GetQueryItems<T>(VaultIntHistoryQuery q, int nStart, int nEnd, ref T[] items)
		{
			if (nStart < 0 || nEnd < nStart || nEnd >= q.Items.Count)
				return VaultClientException.InvalidRequest;
			items = (T[])q.Items.GetRange(nStart, nEnd - nStart + 1).ToArray(typeof(T));
			return VaultClientException.Success;
		}

		/// <summary>
		/// Opens a query of the transactions, from revision nStartVersion on and between the
		/// query's dates, that changed the item hqr.TopName of repository nRepID or the items under
		/// it, newest first and at most nRowLimit when it is above 0.
		/// </summary>
		public static int BeginVersionHistoryQuery(int nRepID, int nUserID, int nRowLimit, long nStartVersion, VaultHistoryQueryRequest hqr,
			out long nRowsRetrieved, out VaultIntHistoryQuery q, ref VaultTxHistoryItem ti)
		{
			List<VaultTxHistoryItem> txs = null;
			int nStatus = WithSqlConn(conn =>
			{
				VaultRepository tree;
				long[] objIDs;
				int nFound = FindHistoryObjects(conn, nRepID, hqr.TopName, out tree, out objIDs);
				if (nFound != VaultClientException.Success)
					return nFound;
				txs = VaultSqlSCC.GetObjectTransactions<VaultTxHistoryItem>(conn, objIDs, tree.RevID)
					.FindAll(t => t.Revision >= nStartVersion && InQueryDates(hqr, t.TxDate));
				return VaultClientException.Success;
			});
			q = null;
			nRowsRetrieved = 0;
			if (nStatus != VaultClientException.Success)
				return nStatus;
			txs.Reverse();
			q = new VaultIntHistoryQuery(txs, nRowLimit);
			nRowsRetrieved = q.Items.Count;
			return nStatus;
		}

		/// <summary>
		/// Opens the version history query of the history favorite hfav.ID, which hfav
		/// receives.
		/// </summary>
		public static int BeginVersionHistoryFavoriteQuery(ref VaultHistoryFavorite hfav, int nRepID, int nUserID, int nRowLimit, long nStartVersion,
			ref int nRowsRetrieved, ref VaultIntHistoryQuery q)
		{
			int nStatus = ReadHistoryFavorite(ref hfav);
			if (nStatus != VaultClientException.Success)
				return nStatus;
			long nRows;
			VaultTxHistoryItem ti = null;
			nStatus = BeginVersionHistoryQuery(nRepID, nUserID, nRowLimit, nStartVersion, hfav.Query, out nRows, out q, ref ti);
			nRowsRetrieved = (int)nRows;
			return nStatus;
		}

		/// <summary>
		/// Opens what merging the item mbhqr.TopName into another needs: the query of its
		/// transactions (as BeginVersionHistoryQuery; nGenesisVersion is the revision of the
		/// oldest), a label query of its own labels, and the merge markers from it (into the item
		/// mbhqr.TargetName only, when that is set).
		/// </summary>
		public static int BeginMergeBranchesHistoryQuery(string strSessionID, int nUserID, VaultMergeBranchesHistoryQueryRequest mbhqr, long nRowLimit,
			out long nVersionRowsRetrieved, out VaultIntHistoryQuery q, out long nGenesisVersion, out long nLabelsRowsRetrieved, out string strLabelQryToken,
			out List<MergeMarker> markers)
		{
			VaultTxHistoryItem ti = null;
			long nRows, nRecursive;
			List<MergeMarker> found = null;
			q = null;
			nVersionRowsRetrieved = nLabelsRowsRetrieved = 0;
			nGenesisVersion = 1;
			strLabelQryToken = null;
			markers = null;
			int nStatus = BeginVersionHistoryQuery(mbhqr.RepID, nUserID, 0, 0, mbhqr, out nRows, out q, ref ti);
			if (nStatus == VaultClientException.Success)
				nStatus = WithSqlConn(conn =>
				{
					VaultRepository tree = TreeManager.GetRepository(conn, mbhqr.RepID, 0);
					VaultFSObject target = string.IsNullOrEmpty(mbhqr.TargetName) ? null : tree.Find(mbhqr.TargetName);
					if (target == null && !string.IsNullOrEmpty(mbhqr.TargetName))
						return VaultClientException.ObjectNotFound;
					found = VaultSqlSCC.GetMergeMarkers(conn, mbhqr.RepID, tree.Find(mbhqr.TopName).ID, target == null ? 0 : target.ID);
					return VaultClientException.Success;
				});
			if (nStatus == VaultClientException.Success)
				nStatus = BeginLabelQuery(strSessionID, mbhqr.RepID, nUserID, 0, mbhqr.TopName, 0, false, false, 0, nRowLimit, out nLabelsRowsRetrieved, out nRecursive, out strLabelQryToken);
			if (nStatus != VaultClientException.Success)
				return nStatus;
			if (q.Items.Count > 0)
				nGenesisVersion = ((VaultTxHistoryItem)q.Items[q.Items.Count - 1]).Revision;
			q = new VaultIntHistoryQuery(q.Items, (int)nRowLimit);
			nVersionRowsRetrieved = q.Items.Count;
			markers = found;
			return nStatus;
		}

		/// <summary>
		/// The objects deleted from the folder strPath of the latest tree (bRecursive: also from
		/// the folders under it); a connection or tree not given is opened or built here.
		/// </summary>
		public static int ListDeletedObjects(VaultSqlConn sc, VaultRepository vr, VaultUserSecurityRights vsr, int nRepID, int nUserID,
			string strPath, bool bRecursive, ref VaultDeletedObjectColl dlist)
		{
			VaultDeletedObjectColl coll = dlist;
			if (sc == null)
				return WithSqlConn(conn => ListDeletedObjects(conn, vr, vsr, nRepID, nUserID, strPath, bRecursive, ref coll));
			VaultRepository tree = vr ?? TreeManager.GetRepository(sc, nRepID, 0);
			if (tree == null)
				return VaultClientException.InvalidRepository;
			VaultFSObject folder = tree.Find(strPath);
			if (folder == null || !folder.IsFolder)
				return VaultClientException.ObjectNotFound;
			List<long> folderIDs = new List<long>();
			Stack<VaultFSObject> todo = new Stack<VaultFSObject>();
			todo.Push(folder);
			while (todo.Count > 0)
			{
				VaultFSObject o = todo.Pop();
				folderIDs.Add(o.ID);
				if (bRecursive)
					o.Children.FindAll(c => c.IsFolder).ForEach(todo.Push);
			}
			List<long> parentIDs;
			List<VaultDeletedObject> deleted = VaultSqlSCC.GetDeletedObjects(sc, folderIDs.ToArray(), out parentIDs);
			for (int i = 0; i < deleted.Count; i++)
				deleted[i].FullPath = tree.FindByID(parentIDs[i]).FullPath + "/" + deleted[i].FullPath;
			dlist.AddRange(deleted);
			return VaultClientException.Success;
		}
	}
}
