using System;

namespace VaultLib
{
	/// <summary>
	/// Whether a repository's files are indexed for finding text in them (EnabledIndexing: on,
	/// with the index being built), and what the index service last said of it.
	/// </summary>
	public sealed class RepositoryIndexInfo
	{
		public enum RepositoryIndexStatus
		{
			Unknown = 0,
			Enabled = 1,
			Suspended = 2,
			Disabled = 3,
			EnabledIndexing = 4
		}

		public RepositoryIndexStatus IndexStatus;
		public string LastStatusMessage;

		/// <summary>
		/// The status of a number, Unknown for a number that is none.
		/// </summary>
		public static RepositoryIndexStatus ConvertIntToRepositoryIndexStatus(int n)
		{
			return Enum.IsDefined(typeof(RepositoryIndexStatus), n) ? (RepositoryIndexStatus)n : RepositoryIndexStatus.Unknown;
		}
	}
}
