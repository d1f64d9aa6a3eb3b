using System;
using System.Collections.Generic;
using VaultLib;

namespace VaultServiceBase
{
	/// <summary>
	/// A file or folder of a repository's tree, as one of its versions stands at a revision.
	/// </summary>
	public class VaultFSObject
	{
		public long ID;
		public long ObjVerID;
		public long Version;
		public long ParentID;
		public string Name;
		public bool IsFolder;
		public long FileLength;
		public string MD5;
		public DateTime ModDate;
		public VaultFSObject Parent;
		public List<VaultFSObject> Children = new List<VaultFSObject>();

		/// <summary>
		/// A copy of the object, outside any tree.
		/// </summary>
		internal VaultFSObject Copy()
		{
			VaultFSObject c = (VaultFSObject)MemberwiseClone();
			c.Parent = null;
			c.Children = new List<VaultFSObject>();
			return c;
		}

		/// <summary>
		/// Stands in the tree as another version of the object, where it stands.
		/// </summary>
		public void StandAs(VaultFSObject version)
		{
			ObjVerID = version.ObjVerID;
			Version = version.Version;
			FileLength = version.FileLength;
			MD5 = version.MD5;
			ModDate = version.ModDate;
		}

		/// <summary>
		/// The path from the root, as "$/folder/file".
		/// </summary>
		public string FullPath
		{
			get { return Parent == null ? Name : Parent.FullPath + "/" + Name; }
		}
	}

	/// <summary>
	/// A folder of a tree.
	/// </summary>
	public class VaultFolder : VaultFSObject
	{
		/// <summary>
		/// Brings the other places (sharedItems) of the items that a transaction changed in this
		/// folder to what the items are at nNewRevision: their name, version and content.
		/// </summary>
		public void CloseOutParentFolder(long nOldRevision, long nNewRevision, List<VaultFSObject> sharedItems)
		{
			foreach (VaultFSObject s in sharedItems)
			{
				VaultFSObject o = Children.Find(c => c.ID == s.ID && !sharedItems.Contains(c));
				if (o == null || o.Version == s.Version && o.Name == s.Name)
					continue;
				s.Name = o.Name;
				s.StandAs(o);
			}
		}
	}

	/// <summary>
	/// Objects of a tree, such as those along a path from the root.
	/// </summary>
	public class VaultFSObjects : System.Collections.ArrayList
	{
		public new VaultFSObject this[int nIndex]
		{
			get { return (VaultFSObject)base[nIndex]; }
		}
	}

	/// <summary>
	/// How a label keeps the paths of its items: by the IDs of the objects along them.
	/// </summary>
	public enum LabelFormat
	{
		E_FULL_OBJID_PATH
	}

	/// <summary>
	/// An object found in a tree by its path.
	/// </summary>
	public class VaultFindFolderEntry
	{
		public VaultFSObject FSObject;
	}

	/// <summary>
	/// A repository's tree at one revision.
	/// </summary>
	public class VaultRepository
	{
		public int RepID;
		public string RepName;
		public long RevID;
		public bool SecurityEnabled;
		public VaultFSObject Root;
		private readonly Dictionary<long, VaultFSObject> _byID = new Dictionary<long, VaultFSObject>();
		/// <summary>
		/// Of a copy: the paths its objects had in the tree it was copied from.
		/// </summary>
		private IDictionary<string, long> _formerPaths;

		/// <summary>
		/// Builds the tree from its objects in any order; the root is the one without a parent.
		/// </summary>
		public VaultRepository(int nRepID, long nRevID, bool bSecurityEnabled, IEnumerable<VaultFSObject> objects)
		{
			RepID = nRepID;
			RevID = nRevID;
			SecurityEnabled = bSecurityEnabled;
			foreach (VaultFSObject o in objects)
				_byID[o.ID] = o;
			foreach (VaultFSObject o in _byID.Values)
			{
				VaultFSObject parent;
				if (o.ParentID != 0 && _byID.TryGetValue(o.ParentID, out parent))
				{
					o.Parent = parent;
					parent.Children.Add(o);
				}
				else if (o.ParentID == 0)
				{
					Root = o;
				}
			}
			foreach (VaultFSObject o in _byID.Values)
				o.Children.Sort((a, b) => string.Compare(a.Name, b.Name, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>
		/// The other places of items shared into more than one folder: each stands in its own
		/// folder with the ID, name and version of the item (a folder's with the same children),
		/// while FindByID gives the item at its first place.
		/// </summary>
		public readonly List<VaultFSObject> SharedItems = new List<VaultFSObject>();

		/// <summary>
		/// Shares an item of the tree into a folder; returns its place there.
		/// </summary>
		public VaultFSObject AddShare(VaultFSObject o, VaultFSObject folder)
		{
			VaultFSObject s = o.Copy();
			s.Children = o.Children;
			s.Parent = folder;
			s.ParentID = folder.ID;
			folder.Children.Add(s);
			SharedItems.Add(s);
			return s;
		}

		/// <summary>
		/// Whether a place of a shared item still stands: the item is in the tree and the folder
		/// is reached from the root, not through the item itself.
		/// </summary>
		public bool ShareStands(VaultFSObject s)
		{
			for (VaultFSObject f = s.Parent; f != Root; f = f.Parent)
			{
				if (f == null || f.ID == s.ID)
					return false;
			}
			return FindByID(s.ID) != null;
		}

		public IEnumerable<VaultFSObject> Objects
		{
			get { return _byID.Values; }
		}

		/// <summary>
		/// A copy of the tree, to be changed by a transaction, stamped with the revision that the
		/// transaction makes. paths gets the ID of every object by its path as it stands now; the
		/// copy keeps finding them by these paths (GetObjectsByPath).
		/// </summary>
		public VaultRepository ReferenceCopy(long nRevID, IDictionary<string, long> paths)
		{
			List<VaultFSObject> copies = new List<VaultFSObject>();
			foreach (VaultFSObject o in _byID.Values)
			{
				paths[o.FullPath] = o.ID;
				copies.Add(o.Copy());
			}
			VaultRepository copy = new VaultRepository(RepID, nRevID, SecurityEnabled, copies);
			foreach (VaultFSObject s in SharedItems)
				copy.AddShare(copy.FindByID(s.ID), copy.FindByID(s.ParentID));
			copy.RepName = RepName;
			copy._formerPaths = paths;
			return copy;
		}

		/// <summary>
		/// Drops the places of shared items that no longer stand (ShareStands): their item or
		/// folder left the tree, or the folder lies under its own share.
		/// </summary>
		public void CleanShareFolderEntries()
		{
			foreach (VaultFSObject s in SharedItems.FindAll(e => !ShareStands(e)))
			{
				s.Parent.Children.Remove(s);
				SharedItems.Remove(s);
			}
		}

		public void Add(VaultFSObject o, VaultFSObject parent)
		{
			o.Parent = parent;
			o.ParentID = parent.ID;
			parent.Children.Add(o);
			_byID[o.ID] = o;
		}

		/// <summary>
		/// Takes an object and all under it out of the tree. An item shared elsewhere leaves
		/// only this place: when it is its first place, the item stays at another.
		/// </summary>
		public void Remove(VaultFSObject o)
		{
			o.Parent.Children.Remove(o);
			if (SharedItems.Remove(o))
				return;
			o.Parent = null;
			Forget(o);
		}

		private void Forget(VaultFSObject o)
		{
			VaultFSObject s = SharedItems.Find(e => e.ID == o.ID && ShareStands(e));
			if (s != null)
			{
				SharedItems.Remove(s);
				_byID[o.ID] = s;
				foreach (VaultFSObject c in s.Children)
					c.Parent = s;
				return;
			}
			_byID.Remove(o.ID);
			foreach (VaultFSObject c in o.Children)
				Forget(c);
		}

		/// <summary>
		/// Moves an object, or the place of a shared item, to another folder.
		/// </summary>
		public void Move(VaultFSObject o, VaultFSObject newParent)
		{
			o.Parent.Children.Remove(o);
			if (!SharedItems.Contains(o))
			{
				Add(o, newParent);
				return;
			}
			o.Parent = newParent;
			o.ParentID = newParent.ID;
			newParent.Children.Add(o);
		}

		public VaultFindFolderEntry GetFFEObjectByPath(string strPath)
		{
			VaultFSObject o = Find(strPath);
			return o == null ? null : new VaultFindFolderEntry { FSObject = o };
		}

		/// <summary>
		/// The objects along a path, from the root to the object there (of a copy: also the
		/// object that had the path before the copy was changed); fileOffset is the position of
		/// the file among them (-1 when the path is a folder).
		/// </summary>
		public int GetObjectsByPath(string strPath, out VaultFSObjects objects, out int fileOffset)
		{
			objects = new VaultFSObjects();
			fileOffset = -1;
			long nFormerID;
			VaultFSObject found = Find(strPath);
			if (found == null && _formerPaths != null && _formerPaths.TryGetValue(strPath, out nFormerID))
				found = FindByID(nFormerID);
			for (VaultFSObject o = found; o != null; o = o.Parent)
				objects.Insert(0, o);
			if (objects.Count == 0)
				return VaultClientException.ObjectNotFound;
			if (!objects[objects.Count - 1].IsFolder)
				fileOffset = objects.Count - 1;
			return VaultClientException.Success;
		}

		public VaultFSObject FindByID(long nObjID)
		{
			VaultFSObject o;
			return _byID.TryGetValue(nObjID, out o) ? o : null;
		}

		/// <summary>
		/// The object at a path such as "$/a/b.txt" (names compared ignoring case), or null.
		/// </summary>
		public VaultFSObject Find(string strPath)
		{
			if (Root == null || strPath == null)
				return null;
			string[] parts = strPath.Trim().TrimEnd('/').Split('/');
			if (string.Compare(parts[0], Root.Name, StringComparison.OrdinalIgnoreCase) != 0)
				return null;
			VaultFSObject current = Root;
			for (int i = 1; i < parts.Length && current != null; i++)
				current = current.Children.Find(c => string.Compare(c.Name, parts[i], StringComparison.OrdinalIgnoreCase) == 0);
			return current;
		}
	}
}
