using System;
using System.Collections;

namespace VaultLib
{
	/// <summary>
	/// A user's options of one category: each name with its value.
	/// </summary>
	public class VaultUserOptions
	{
		public string[] nameList = new string[0];
		public string[] valueList = new string[0];
	}

	/// <summary>
	/// The paths of a repository whose changes a user is to be told of.
	/// </summary>
	[Serializable]
	public class NotificationCriteriaOptions
	{
		public string[] Paths;
	}

	/// <summary>
	/// The paths of a repository whose changes a user is to be told of from now on, in place of
	/// those kept before.
	/// </summary>
	[Serializable]
	public class UpdateNotificationCriteriaOptions : NotificationCriteriaOptions {}

	/// <summary>
	/// A history query: the transactions of repository RepID on the item TopName and under it,
	/// from BeginDate to EndDate.
	/// </summary>
	[Serializable]
	public class VaultHistoryQueryRequest
	{
		public int RepID;
		public string TopName;
		public VaultDateTime BeginDate;
		public VaultDateTime EndDate;
	}

	/// <summary>
	/// The history of an item to merge into another: the query of its transactions, and the
	/// item TargetName that the merge markers found lead to (any item when it is empty).
	/// </summary>
	[Serializable]
	public class VaultMergeBranchesHistoryQueryRequest : VaultHistoryQueryRequest
	{
		public string TargetName;
	}

	/// <summary>
	/// A merge of versions StartVersion to EndVersion of one item into another, as kept by
	/// SaveMergeMarker.
	/// </summary>
	[Serializable]
	public class MergeMarker
	{
		public int MergeMarkerID;
		public long SrcObjID;
		public string SrcItemPath;
		public long TgtObjID;
		public string TgtItemPath;
		public int UserID;
		public long StartVersion;
		public long EndVersion;
	}

	/// <summary>
	/// A history query that a user keeps under a name; Query is its details.
	/// </summary>
	[Serializable]
	public class VaultHistoryFavorite
	{
		public int ID;
		public string Name;
		public VaultHistoryQueryRequest Query;
	}

	[Serializable]
	public class VaultHistoryFavoriteColl : ArrayList {}

	/// <summary>
	/// A version that a history query found; Name is its path in the latest tree, or its own
	/// name when it has left it.
	/// </summary>
	[Serializable]
	public class VaultHistoryItem : VaultObjectVersionInfo {}

	/// <summary>
	/// A transaction that a version history query found.
	/// </summary>
	[Serializable]
	public class VaultTxHistoryItem : VaultFolderExportTxInfo {}
}
