using System;
using VaultLib;

namespace VaultPluginClientLib.VaultIndexService
{
	/// <summary>
	/// A change of a repository's indexing, as the index service takes it.
	/// </summary>
	[Serializable]
	public class RepositoryIndexStateChange
	{
		public int RepID;
		public RepositoryIndexInfo.RepositoryIndexStatus IndexStatus;
		public bool PurgeExistingData;
	}
}
