using System;
using System.Collections.Generic;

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
		public readonly List<VaultFSObject> Children = new List<VaultFSObject>();

		/// <summary>
		/// The path from the root, as "$/folder/file".
		/// </summary>
		public string FullPath
		{
			get { return Parent == null ? Name : Parent.FullPath + "/" + Name; }
		}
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
