using System;
using System.Collections;
using System.Collections.Generic;
using VaultLib;
using VaultServiceBase;
using VaultServiceSQL;
using VaultServiceAPILib;

namespace Vault
{
	/// <summary>
	/// What EndTx applies a transaction with: its requests, the SQL transaction, the tree being
	/// changed (a copy of the latest, stamped with the TxID) and what the changes leave to do.
	/// </summary>
	public class VaultTransactionContainer : IDisposable
	{
		public VaultDateTime dtBeginTx;
		public VaultIntTx IntermediateTx;
		public VaultSqlConn SQLConn;
		public long TxID;
		/// <summary>
		/// The 1-based position of the request being applied.
		/// </summary>
		public int TxItem;
		public int UserID;
		public string Hostname;
		public VaultRepository Rep;
		/// <summary>
		/// The objects of the tree by the path they had when the transaction began.
		/// </summary>
		public readonly Dictionary<string, long> NewParentPaths = new Dictionary<string, long>(StringComparer.OrdinalIgnoreCase);
		public readonly VaultNamespaceChangeList NamespaceChangeList;
		public VaultCheckOutItemColl CheckOuts;
		/// <summary>
		/// Check-outs (VaultRequestUndoCheckOut) that the checked in files end.
		/// </summary>
		public readonly ArrayList UndoCheckouts = new ArrayList();
		public readonly List<VaultFolder> ClosedOutRootFolders = new List<VaultFolder>();
		public bool RefreshSecurityAssignments;
		/// <summary>
		/// The new content of files, by object ID.
		/// </summary>
		public readonly Dictionary<long, byte[]> Contents = new Dictionary<long, byte[]>();
		/// <summary>
		/// The extended properties set (VaultRequestChangeExtProperty), by the object they are set
		/// on, written with the version that the transaction leaves it at.
		/// </summary>
		public readonly List<KeyValuePair<VaultFSObject, VaultRequestChangeExtProperty>> ExtProperties = new List<KeyValuePair<VaultFSObject, VaultRequestChangeExtProperty>>();
		/// <summary>
		/// The objects that branches, snapshots and adds by reference made, each with the version
		/// it was made from.
		/// </summary>
		public readonly List<VaultBranchPointInfo> BranchPoints = new List<VaultBranchPointInfo>();

		public VaultTransactionContainer()
		{
			NamespaceChangeList = new VaultNamespaceChangeList(this);
		}

		/// <summary>
		/// Gives a file the content uploaded for the current request (none: empty).
		/// </summary>
		public void SetContent(VaultFSObject file)
		{
			byte[] content;
			lock (IntermediateTx.Uploads)
			{
				if (!IntermediateTx.Uploads.TryGetValue(TxItem - 1, out content))
					content = new byte[0];
			}
			SetContent(file, content);
		}

		/// <summary>
		/// Gives a file a content.
		/// </summary>
		public void SetContent(VaultFSObject file, byte[] content)
		{
			Contents[file.ID] = content;
			file.FileLength = content.Length;
			file.MD5 = BitConverter.ToString(new VaultMD5CryptoServiceProvider().ComputeHash(content)).Replace("-", "");
			file.ModDate = DateTime.Now;
		}

		public void Dispose()
		{
			Contents.Clear();
		}
	}

	/// <summary>
	/// The paths a transaction renamed, moved or deleted.
	/// </summary>
	public class VaultNamespaceChangeList : List<string>
	{
		private readonly VaultTransactionContainer _vtc;

		public VaultNamespaceChangeList(VaultTransactionContainer vtc)
		{
			_vtc = vtc;
		}

		/// <summary>
		/// Where the item at a path from before the transaction stands now (the path itself when
		/// it left the tree).
		/// </summary>
		public string GetNewPath(string strOldPath)
		{
			long nObjID;
			VaultFSObject o;
			return (_vtc.NewParentPaths.TryGetValue(strOldPath, out nObjID) && (o = _vtc.Rep.FindByID(nObjID)) != null) ? o.FullPath : strOldPath;
		}
	}

	/// <summary>
	/// A check-out that a rename or move carries to the item's new path.
	/// </summary>
	public class VaultNamespaceChangeCheckOut
	{
		public long ObjID;
		public long FolderObjID;
		public long TargetObjVerID;
		public int CheckOutType;
		public string Comment;
		public string Hostname;
		public string ItemPath;
		public string LocalPath;
		public string MiscInfo;

		public string SearchItemPath
		{
			get { return ItemPath.ToLowerInvariant(); }
		}
	}

	/// <summary>
	/// An event that plug-ins can be told of.
	/// </summary>
	public abstract class VaultTriggerEvent
	{
		public int UserID;
	}

	public class VaultTriggerEventEndTx : VaultTriggerEvent
	{
		public int RepID;
		public long TxID;
		public long PreviousRevID;

		public VaultTriggerEventEndTx(int nRepID, long nTxID, long nPreviousRevID, int nUserID)
		{
			RepID = nRepID;
			TxID = nTxID;
			PreviousRevID = nPreviousRevID;
			UserID = nUserID;
		}

		public override string ToString()
		{
			return string.Format("EndTx: repository {0}, transaction {1} after revision {2}, user {3}", RepID, TxID, PreviousRevID, UserID);
		}
	}

	public class VaultTriggerEventCheckOutChange : VaultTriggerEvent
	{
		public int[] CheckOutListRevisions;

		public VaultTriggerEventCheckOutChange(int[] revisions, int nUserID)
		{
			CheckOutListRevisions = revisions;
			UserID = nUserID;
		}

		public override string ToString()
		{
			return "CheckOutChange: check-out list revisions " + string.Join(", ", CheckOutListRevisions) + ", user " + UserID;
		}
	}

	/// <summary>
	/// The changes of a transaction's requests, made on vtc.Rep. Each takes the status of the
	/// requests before it and changes nothing unless that is S_OK. Changes of an object's own
	/// properties are not kept by this server: they are refused with InvalidRequest.
	/// </summary>
	public sealed class VaultTransaction
	{
		private VaultTransaction() {}

		private static int Apply(int nStatus, Func<int> change)
		{
			return nStatus != VaultResponseCode.S_OK ? nStatus : change();
		}

		private static int Refuse(int nStatus)
		{
			return Apply(nStatus, () => VaultClientException.InvalidRequest);
		}

		private static bool NameTaken(VaultFSObject folder, string strName, VaultFSObject self)
		{
			return folder.Children.Exists(c => c != self && string.Compare(c.Name, strName, StringComparison.OrdinalIgnoreCase) == 0);
		}

		/// <summary>
		/// What stands at a path other than the root (of a shared item: its place there), or null.
		/// </summary>
		private static VaultFSObject Place(VaultTransactionContainer vtc, string strPath)
		{
			VaultFSObject o = vtc.Rep.Find(strPath);
			return (o == null || o.Parent == null) ? null : o;
		}

		/// <summary>
		/// The item at a path other than the root (of a shared item: at its first place), or null.
		/// </summary>
		private static VaultFSObject Item(VaultTransactionContainer vtc, string strPath)
		{
			VaultFSObject o = Place(vtc, strPath);
			return o == null ? null : vtc.Rep.FindByID(o.ID);
		}

		/// <summary>
		/// Has the places of a changed item take its new version after the commit.
		/// </summary>
		private static void CloseOut(VaultTransactionContainer vtc, VaultFSObject o)
		{
			if (!vtc.ClosedOutRootFolders.Contains((VaultFolder)o.Parent))
				vtc.ClosedOutRootFolders.Add((VaultFolder)o.Parent);
		}

		/// <summary>
		/// Whether the object (with bUnder: or one under it) is pinned.
		/// </summary>
		private static bool Pinned(VaultTransactionContainer vtc, VaultFSObject o, bool bUnder)
		{
			List<long> ids = new List<long>();
			Stack<VaultFSObject> todo = new Stack<VaultFSObject>();
			todo.Push(o);
			while (todo.Count > 0)
			{
				VaultFSObject f = todo.Pop();
				ids.Add(f.ID);
				if (bUnder)
					f.Children.ForEach(todo.Push);
			}
			return VaultSqlSCC.IsPinned(vtc.SQLConn, ids.ToArray());
		}

		/// <summary>
		/// The object last deleted from the folder of a path under the path's name (of those
		/// deleted with it, when a deleted folder's ID is given), or null.
		/// </summary>
		private static VaultDeletedObject Deleted(VaultTransactionContainer vtc, long nFolderID, string strName, long nTxID)
		{
			List<long> parentIDs;
			VaultDeletedObject found = null;
			foreach (VaultDeletedObject d in VaultSqlSCC.GetDeletedObjects(vtc.SQLConn, new long[] { nFolderID }, out parentIDs))
			{
				if ((strName == null || string.Compare(d.FullPath, strName, StringComparison.OrdinalIgnoreCase) == 0) && (nTxID == 0 || d.TxID == nTxID)
					&& vtc.Rep.FindByID(d.ObjID) == null && (found == null || d.TxID > found.TxID))
					found = d;
			}
			return found;
		}

		/// <summary>
		/// Puts a deleted object back into a folder as its last version stood, and the objects
		/// deleted with it under it.
		/// </summary>
		private static void Restore(VaultTransactionContainer vtc, VaultDeletedObject d, VaultFSObject folder)
		{
			VaultFSObject last = VaultSqlSCC.GetObjectVersion(vtc.SQLConn, vtc.Rep.RepID, d.ObjID, 0);
			VaultFSObject o = last.IsFolder ? new VaultFolder() : new VaultFSObject();
			o.ID = last.ID;
			o.Name = last.Name;
			o.IsFolder = last.IsFolder;
			o.StandAs(last);
			vtc.Rep.Add(o, folder);
			if (!o.IsFolder)
				vtc.SetContent(o, VaultSqlSCC.GetContent(vtc.SQLConn, vtc.Rep.RepID, last.ObjVerID));
			List<long> parentIDs;
			foreach (VaultDeletedObject child in VaultSqlSCC.GetDeletedObjects(vtc.SQLConn, new long[] { o.ID }, out parentIDs))
			{
				if (child.TxID == d.TxID)
					Restore(vtc, child, o);
			}
		}

		private static int Add(VaultTransactionContainer vtc, string strPath, bool bFolder)
		{
			VaultFSObject parent = vtc.Rep.Find(RepositoryPath.GetFolder(strPath));
			string strName = RepositoryPath.GetLeafName(strPath);
			if (parent == null || !parent.IsFolder)
				return VaultClientException.ObjectNotFound;
			if (NameTaken(parent, strName, null))
				return VaultClientException.DuplicateName;
			VaultFSObject o = bFolder ? new VaultFolder() : new VaultFSObject();
			o.ID = VaultSqlSCC.NextObjectID(vtc.SQLConn);
			o.Name = strName;
			o.IsFolder = bFolder;
			o.ModDate = DateTime.Now;
			vtc.Rep.Add(o, parent);
			if (!bFolder)
				vtc.SetContent(o);
			return VaultResponseCode.S_OK;
		}

		public static int ProcessAddFile(int nStatus, VaultRequestAddFile req, VaultResponseAddFile resp, VaultTransactionContainer vtc)
		{
			return Apply(nStatus, () => Add(vtc, req.ItemPath, false));
		}

		public static int PreCheckProcessAddFolder(int nStatus, VaultRequestAddFolder req, bool bApply, VaultResponseAddFolder resp, VaultTransactionContainer vtc)
		{
			return Apply(nStatus, () => Add(vtc, req.ItemPath, true));
		}

		/// <summary>
		/// A new version of a file, with the uploaded content; the user's check-out of it ends.
		/// </summary>
		public static int ProcessCheckIn(int nStatus, VaultRequestCheckIn req, VaultResponseCheckIn resp, VaultTransactionContainer vtc)
		{
			return Apply(nStatus, () =>
			{
				VaultFSObject o = Item(vtc, req.ItemPath);
				if (o == null || o.IsFolder)
					return VaultClientException.ObjectNotFound;
				if (Pinned(vtc, o, false))
					return VaultClientException.ItemPinned;
				vtc.SetContent(o);
				CloseOut(vtc, o);
				vtc.UndoCheckouts.Add(new VaultRequestUndoCheckOut { ItemPath = req.ItemPath, Hostname = vtc.Hostname, ID = o.ID });
				return VaultResponseCode.S_OK;
			});
		}

		public static int PreCheckProcessDelete(int nStatus, VaultRequestDelete req, VaultResponseDelete resp, bool bApply, VaultTransactionContainer vtc)
		{
			return Apply(nStatus, () =>
			{
				VaultFSObject o = Place(vtc, req.ItemPath);
				if (o == null)
					return VaultClientException.ObjectNotFound;
				if (Pinned(vtc, o, true))
					return VaultClientException.ItemPinned;
				if (req.Type == VaultRequestType.DestroyBranch)
				{
					if (!o.IsFolder || vtc.Rep.SharedItems.Contains(o) || VaultSqlSCC.GetObjectBranchPoints(vtc.SQLConn, new long[] { o.ID }, vtc.TxID).Count == 0)
						return VaultClientException.InvalidRequest;
					List<long> ids = new List<long>();
					Stack<VaultFSObject> todo = new Stack<VaultFSObject>(new[] { o });
					while (todo.Count > 0)
					{
						VaultFSObject c = todo.Pop();
						if (c != o && vtc.Rep.SharedItems.Contains(c))
							continue;
						ids.Add(c.ID);
						c.Children.ForEach(todo.Push);
					}
					VaultSqlSCC.DeleteBranchPoints(vtc.SQLConn, ids.ToArray());
				}
				vtc.NamespaceChangeList.Add(o.FullPath);
				vtc.Rep.Remove(o);
				return VaultResponseCode.S_OK;
			});
		}

		public static int PreCheckProcessRename(int nStatus, VaultRequestRename req, bool bApply, VaultTransactionContainer vtc)
		{
			return Apply(nStatus, () =>
			{
				VaultFSObject o = Item(vtc, req.ItemPath);
				if (o == null)
					return VaultClientException.ObjectNotFound;
				if (string.IsNullOrEmpty(req.NewName) || req.NewName.IndexOf('/') >= 0)
					return VaultClientException.InvalidRequest;
				if (NameTaken(o.Parent, req.NewName, o))
					return VaultClientException.DuplicateName;
				if (Pinned(vtc, o, false))
					return VaultClientException.ItemPinned;
				vtc.NamespaceChangeList.Add(o.FullPath);
				vtc.RefreshSecurityAssignments |= o.IsFolder;
				o.Name = req.NewName;
				CloseOut(vtc, o);
				return VaultResponseCode.S_OK;
			});
		}

		public static int PreCheckProcessMove(int nStatus, VaultRequestMove req, bool bApply, VaultTransactionContainer vtc)
		{
			return Apply(nStatus, () =>
			{
				VaultFSObject o = Place(vtc, req.ItemPath);
				VaultFSObject dest = vtc.Rep.Find(req.DestFolderPath);
				if (o == null || dest == null || !dest.IsFolder)
					return VaultClientException.ObjectNotFound;
				dest = vtc.Rep.FindByID(dest.ID);
				for (VaultFSObject f = dest; f != null; f = f.Parent)
				{
					if (f.ID == o.ID)
						return VaultClientException.InvalidRequest;
				}
				if (NameTaken(dest, o.Name, o))
					return VaultClientException.DuplicateName;
				if (Pinned(vtc, o, false))
					return VaultClientException.ItemPinned;
				vtc.NamespaceChangeList.Add(o.FullPath);
				vtc.RefreshSecurityAssignments |= o.IsFolder;
				vtc.Rep.Move(o, dest);
				return VaultResponseCode.S_OK;
			});
		}

		public static int PreCheckProcessChangeProperty(int nStatus, VaultRequestChangeProperty req, VaultResponseChangeProperty resp, bool bApply, VaultTransactionContainer vtc)
		{
			return Refuse(nStatus);
		}

		public static int PreCheckProcessSetExtProperties(int nStatus, VaultRequestChangeExtProperty req, bool bApply, VaultTransactionContainer vtc)
		{
			return Apply(nStatus, () =>
			{
				VaultFSObject o = vtc.Rep.Find(req.ItemPath);
				if (o == null)
					return VaultClientException.ObjectNotFound;
				if (req.Names == null || req.Values == null || req.Names.Length != req.Values.Length)
					return VaultClientException.InvalidRequest;
				vtc.ExtProperties.Add(new KeyValuePair<VaultFSObject, VaultRequestChangeExtProperty>(o, req));
				return VaultResponseCode.S_OK;
			});
		}

		/// <summary>
		/// Pins an item at a version it has had (0: its current one), and has the tree hold it (in
		/// all its places) at that version.
		/// </summary>
		public static int PreCheckProcessPin(int nStatus, VaultRequestPin req, bool bApply, VaultTransactionContainer vtc)
		{
			return Apply(nStatus, () =>
			{
				VaultFSObject o = Item(vtc, req.ItemPath);
				if (o == null)
					return VaultClientException.ObjectNotFound;
				if (Pinned(vtc, o, false))
					return VaultClientException.ItemPinned;
				VaultFSObject version = VaultSqlSCC.GetObjectVersion(vtc.SQLConn, vtc.Rep.RepID, o.ID, req.Version);
				if (version == null || req.Version < 0)
					return VaultClientException.InvalidRequest;
				VaultSqlSCC.Pin(vtc.SQLConn, o.ID, version.Version, vtc.TxID);
				o.StandAs(version);
				CloseOut(vtc, o);
				return VaultResponseCode.S_OK;
			});
		}

		/// <summary>
		/// Ends an item's pin; the tree holds its latest version again, in all its places.
		/// </summary>
		public static int PreCheckProcessUnpin(int nStatus, VaultRequestUnpin req, bool bApply, VaultTransactionContainer vtc)
		{
			return Apply(nStatus, () =>
			{
				VaultFSObject o = Item(vtc, req.ItemPath);
				if (o == null)
					return VaultClientException.ObjectNotFound;
				if (!Pinned(vtc, o, false))
					return VaultClientException.InvalidRequest;
				VaultSqlSCC.Unpin(vtc.SQLConn, o.ID, vtc.TxID);
				o.StandAs(VaultSqlSCC.GetObjectVersion(vtc.SQLConn, vtc.Rep.RepID, o.ID, 0));
				CloseOut(vtc, o);
				return VaultResponseCode.S_OK;
			});
		}

		/// <summary>
		/// Shares an item into a folder as the same object; a folder into one under itself is
		/// refused.
		/// </summary>
		public static int PreCheckProcessShare(int nStatus, VaultRequestShare req, bool bApply, VaultTransactionContainer vtc)
		{
			return Apply(nStatus, () =>
			{
				VaultFSObject o = Item(vtc, req.ItemPath);
				VaultFSObject dest = vtc.Rep.Find(req.DestFolderPath);
				if (o == null || dest == null || !dest.IsFolder)
					return VaultClientException.ObjectNotFound;
				if (NameTaken(dest, o.Name, null))
					return VaultClientException.DuplicateName;
				VaultFSObject s = vtc.Rep.AddShare(o, vtc.Rep.FindByID(dest.ID));
				if (vtc.Rep.ShareStands(s))
					return VaultResponseCode.S_OK;
				vtc.Rep.Remove(s);
				return VaultClientException.InvalidRequest;
			});
		}

		/// <summary>
		/// Makes a branch: of a folder at DestBranchPath (VaultRequestCopyBranch) or, as it stood
		/// in a label or at a revision, at SnapshotPath (VaultRequestSnapshot); of a file version
		/// at ItemPath (VaultRequestAddFileByReference); of a shared item in its place
		/// (VaultRequestBranch), which it then leaves.
		/// </summary>
		public static int PreCheckProcessBranchOrSnapshot(int nStatus, Guid sessionID, VaultRequestBranch req, bool bApply, VaultTransactionContainer vtc)
		{
			return Apply(nStatus, () =>
			{
				VaultRequestAddFileByReference byRef = req as VaultRequestAddFileByReference;
				VaultRequestSnapshot snapshot = req as VaultRequestSnapshot;
				VaultRequestCopyBranch copy = req as VaultRequestCopyBranch;
				VaultFSObject source;
				string strDest = req.ItemPath;
				if (byRef != null)
				{
					source = VaultSqlSCC.GetObjectVersion(vtc.SQLConn, vtc.Rep.RepID, byRef.ObjID, byRef.ObjVersion);
					if (source == null || source.IsFolder)
						return VaultClientException.ObjectNotFound;
				}
				else
				{
					VaultFSObject place = Place(vtc, req.ItemPath);
					source = place == null ? null : vtc.Rep.FindByID(place.ID);
					if (source == null)
						return VaultClientException.ObjectNotFound;
					if (copy != null)
						strDest = copy.DestBranchPath;
					else if (snapshot != null)
					{
						strDest = snapshot.SnapshotPath;
						VaultRepository then = snapshot.LabelID != 0 ? VaultSqlSCC.GetLabelTree(vtc.SQLConn, vtc.Rep.RepID, snapshot.LabelID)
							: ((VaultTreeManager)ApplicationState.Instance["TreeManager"]).GetRepository(vtc.SQLConn, vtc.Rep.RepID, snapshot.Revision);
						source = then == null ? null : then.FindByID(source.ID);
						if (source == null)
							return VaultClientException.ObjectNotFound;
					}
					else if (vtc.Rep.SharedItems.Exists(e => e.ID == place.ID))
						vtc.Rep.Remove(place);
					else
						return VaultClientException.InvalidRequest;
				}
				VaultFSObject parent = vtc.Rep.Find(RepositoryPath.GetFolder(strDest ?? ""));
				string strName = RepositoryPath.GetLeafName(strDest);
				if (parent == null || !parent.IsFolder)
					return VaultClientException.ObjectNotFound;
				if (string.IsNullOrEmpty(strName) || NameTaken(parent, strName, null))
					return VaultClientException.DuplicateName;
				parent = vtc.Rep.FindByID(parent.ID);
				for (VaultFSObject f = parent; f != null; f = f.Parent)
				{
					if (f.ID == source.ID)
						return VaultClientException.InvalidRequest;
				}
				Branch(vtc, source, parent, strName);
				return VaultResponseCode.S_OK;
			});
		}

		/// <summary>
		/// Adds to a folder a new object made from a version of another, and to it one made from
		/// each object under that, with their content; each is noted as a branch point.
		/// </summary>
		private static void Branch(VaultTransactionContainer vtc, VaultFSObject source, VaultFSObject parent, string strName)
		{
			VaultFSObject o = source.IsFolder ? new VaultFolder() : new VaultFSObject();
			o.ID = VaultSqlSCC.NextObjectID(vtc.SQLConn);
			o.Name = strName;
			o.IsFolder = source.IsFolder;
			o.FileLength = source.FileLength;
			o.MD5 = source.MD5;
			o.ModDate = source.ModDate;
			vtc.Rep.Add(o, parent);
			byte[] content;
			if (!o.IsFolder)
				vtc.Contents[o.ID] = vtc.Contents.TryGetValue(source.ID, out content) ? content : VaultSqlSCC.GetContent(vtc.SQLConn, vtc.Rep.RepID, source.ObjVerID);
			vtc.BranchPoints.Add(new VaultBranchPointInfo { ObjID = o.ID, FromObjID = source.ID, FromObjVersion = source.Version });
			foreach (VaultFSObject c in source.Children.ToArray())
				Branch(vtc, c, o, c.Name);
		}

		/// <summary>
		/// Gives a file the content of an earlier version, as its new version.
		/// </summary>
		public static int PreCheckProcessRollback(int nStatus, VaultRequestRollback req, bool bApply, VaultTransactionContainer vtc)
		{
			return Apply(nStatus, () =>
			{
				VaultFSObject o = Item(vtc, req.ItemPath);
				if (o == null || o.IsFolder)
					return VaultClientException.ObjectNotFound;
				if (Pinned(vtc, o, false))
					return VaultClientException.ItemPinned;
				VaultFSObject version = req.Version > 0 && req.Version < o.Version ? VaultSqlSCC.GetObjectVersion(vtc.SQLConn, vtc.Rep.RepID, o.ID, req.Version) : null;
				if (version == null)
					return VaultClientException.InvalidRequest;
				vtc.SetContent(o, VaultSqlSCC.GetContent(vtc.SQLConn, vtc.Rep.RepID, version.ObjVerID));
				return VaultResponseCode.S_OK;
			});
		}

		/// <summary>
		/// Brings the object last deleted from a path back into its folder, with its history and
		/// the objects deleted with it.
		/// </summary>
		public static int PreCheckProcessUndelete(int nStatus, VaultRequestUndelete req, bool bApply, VaultTransactionContainer vtc)
		{
			return Apply(nStatus, () =>
			{
				VaultFSObject folder = vtc.Rep.Find(RepositoryPath.GetFolder(req.ItemPath));
				VaultDeletedObject d = folder == null ? null : Deleted(vtc, folder.ID, RepositoryPath.GetLeafName(req.ItemPath), 0);
				if (d == null)
					return VaultClientException.ObjectNotFound;
				if (NameTaken(folder, d.FullPath, null))
					return VaultClientException.DuplicateName;
				Restore(vtc, d, folder);
				return VaultResponseCode.S_OK;
			});
		}

		/// <summary>
		/// Removes the object last deleted from a path, the objects under it and all their
		/// versions from the database; obliteratedFolders gets their paths. An object that
		/// another was branched from stays (the branches go into branchedFolders), and so does a
		/// folder that a version of a live object stood in.
		/// </summary>
		public static int PreCheckProcessObliterate(int nStatus, VaultRequestObliterate req, ref VaultStringColl obliteratedFolders, ref VaultStringColl branchedFolders,
			bool bApply, VaultTransactionContainer vtc)
		{
			VaultStringColl obliterated = obliteratedFolders, branched = branchedFolders;
			return Apply(nStatus, () =>
			{
				VaultFSObject folder = vtc.Rep.Find(RepositoryPath.GetFolder(req.ItemPath));
				VaultDeletedObject d = folder == null ? null : Deleted(vtc, folder.ID, RepositoryPath.GetLeafName(req.ItemPath), 0);
				if (d == null)
					return vtc.Rep.Find(req.ItemPath) != null ? VaultClientException.InvalidRequest : VaultClientException.ObjectNotFound;
				List<long> ids = new List<long>();
				Stack<KeyValuePair<VaultDeletedObject, string>> todo = new Stack<KeyValuePair<VaultDeletedObject, string>>();
				todo.Push(new KeyValuePair<VaultDeletedObject, string>(d, folder.FullPath + "/" + d.FullPath));
				while (todo.Count > 0)
				{
					KeyValuePair<VaultDeletedObject, string> o = todo.Pop();
					ids.Add(o.Key.ObjID);
					obliterated.Add(o.Value);
					List<long> parentIDs;
					foreach (VaultDeletedObject child in VaultSqlSCC.GetDeletedObjects(vtc.SQLConn, new long[] { o.Key.ObjID }, out parentIDs))
						todo.Push(new KeyValuePair<VaultDeletedObject, string>(child, o.Value + "/" + child.FullPath));
				}
				List<long> branches = VaultSqlSCC.CheckSessionBranchSandboxForObliteration(vtc.SQLConn, VaultLoginInfo.Current.SessionID, ids.ToArray());
				branches.AddRange(vtc.BranchPoints.FindAll(bp => ids.Contains(bp.FromObjID)).ConvertAll(bp => bp.ObjID));
				foreach (long nBranchID in branches)
				{
					VaultFSObject b = vtc.Rep.FindByID(nBranchID);
					if (b != null && !ids.Contains(nBranchID))
						branched.Add(b.FullPath);
				}
				if (branched.Count > 0 || !VaultSqlSCC.ObliterateObjects(vtc.SQLConn, ids.ToArray()))
				{
					obliterated.Clear();
					return VaultClientException.InvalidRequest;
				}
				return VaultResponseCode.S_OK;
			});
		}
	}
}
