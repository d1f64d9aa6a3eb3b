using System;

namespace MantisLib
{
	/// <summary>
	/// The files a comment's attachments were checked in as: the repository, and an item for
	/// each file version.
	/// </summary>
	[Serializable]
	public class VaultChangeSet
	{
		private int _nRepID = 0;
		private VaultChangeSetItem[] _items = new VaultChangeSetItem[0];

		public VaultChangeSet() {}

		public int RepID
		{
			get { return _nRepID; }
			set { _nRepID = value; }
		}
		public VaultChangeSetItem[] VaultChangeSetItems
		{
			get { return _items; }
			set { _items = value; }
		}
	}

	[Serializable]
	public class VaultChangeSetItem
	{
		private long _nID = 0;

		public VaultChangeSetItem() {}

		public long ID
		{
			get { return _nID; }
			set { _nID = value; }
		}
	}
}
