using System;
using System.Collections.Generic;
using VaultLib;
using VaultServiceBase;
using VaultServiceSQL;

namespace VaultServiceAPILib
{
	/// <summary>
	/// Keeps the latest tree of each repository, so that it is read from the database only when
	/// the repository has moved on or its security setting changed; trees of older revisions are
	/// read each time.
	/// </summary>
	public class VaultTreeManager
	{
		private readonly Dictionary<int, VaultRepository> _latest = new Dictionary<int, VaultRepository>();
		private readonly Dictionary<int, long> _pendingTxIDs = new Dictionary<int, long>();
		private int _nLastTransaction;

		/// <summary>
		/// The tree of a repository at a revision (0 or less, or past the latest: the latest),
		/// or null when there is no such repository.
		/// </summary>
		public VaultRepository GetRepository(VaultSqlConn conn, int nRepID, long nRevision)
		{
			VaultRepositoryInfo ri = VaultSqlSCC.GetRepository(conn, nRepID);
			if (ri == null)
				return null;
			if (nRevision <= 0 || nRevision >= ri.RevID)
			{
				lock (_latest)
				{
					VaultRepository cached;
					if (_latest.TryGetValue(nRepID, out cached) && cached.RevID == ri.RevID && cached.SecurityEnabled == ri.SecurityEnabled)
						return cached;
				}
				VaultRepository latest = Load(conn, ri, ri.RevID);
				lock (_latest)
					_latest[nRepID] = latest;
				return latest;
			}
			return Load(conn, ri, nRevision);
		}

		/// <summary>
		/// Reads the tree of a repository at a revision, with the items shared into other folders.
		/// </summary>
		private static VaultRepository Load(VaultSqlConn conn, VaultRepositoryInfo ri, long nRevision)
		{
			VaultRepository rep = new VaultRepository(ri.RepID, nRevision, ri.SecurityEnabled, VaultSqlSCC.GetTreeObjects(conn, ri.RepID, nRevision));
			rep.RepName = ri.RepName;
			foreach (KeyValuePair<long, long> link in VaultSqlSCC.GetShareLinks(conn, ri.RepID, nRevision))
				rep.AddShare(rep.FindByID(link.Key), rep.FindByID(link.Value));
			return rep;
		}

		/// <summary>
		/// The latest tree of a repository if it is kept, else null.
		/// </summary>
		public void GetCurrentTree(int nRepID, out VaultRepository rep)
		{
			lock (_latest)
				_latest.TryGetValue(nRepID, out rep);
		}

		/// <summary>
		/// Forgets the kept tree of a repository, so that the next one is read anew.
		/// </summary>
		public void FlushRepositoryFromCache(int nRepID)
		{
			lock (_latest)
				_latest.Remove(nRepID);
		}
	
		/// <summary>
		/// Notes a transaction being committed on a repository; returns its index.
		/// </summary>
		public int StartingRepositoryTransaction(int nRepID)
		{
			lock (_pendingTxIDs)
			{
				_pendingTxIDs[++_nLastTransaction] = 0;
				return _nLastTransaction;
			}
		}

		public void SetPendingRepositoryTxID(int nRepID, int nIndex, long nTxID)
		{
			lock (_pendingTxIDs)
				_pendingTxIDs[nIndex] = nTxID;
		}

		public void EndingRepositoryTransaction(int nIndex, int nRepID)
		{
			lock (_pendingTxIDs)
				_pendingTxIDs.Remove(nIndex);
		}

		/// <summary>
		/// Keeps a committed transaction's tree as the repository's latest.
		/// </summary>
		public void CacheNewCurrentTree(VaultRepository rep)
		{
			lock (_latest)
				_latest[rep.RepID] = rep;
		}
	}
}
