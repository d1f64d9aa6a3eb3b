using System;

namespace Mantis
{
	public enum GridType
	{
		Created = 0,
		Updated = 1,
		Commented = 2,
		Items = 3,
		ItemsAllProjects = 4,
	}

	/// <summary>
	/// Values are powers of two so they can be combined; All is the sum of the five, 1+2+4+8+16 =
	/// 31.
	/// </summary>
	[Flags]
	public enum ItemListButtons
	{
		None = 0,
		Customize = 1,
		AllItems = 2,
		Grouped = 4,
		Clouds = 8,
		SavedQuery = 16,
		All = 31,
	}

	/// <summary>
	/// Where a list's query comes from: a filter kept in the session, a saved query, or one of
	/// the open items' lists.
	/// </summary>
	public enum ReportTypes
	{
		ReportingService = 0,
		SavedQuery = 1,
		OpenItems = 2,
		OpenItemsByUser = 3,
		OpenItemsByUserAllProjects = 4,
		OpenItemsAllProjects = 5,
	}

	/// <summary>
	/// The statuses that can't be deleted or renamed.
	/// </summary>
	public sealed class Enum
	{
		public enum ItemStatusFixedID
		{
			OPEN = 2,
			CLOSED = 4,
		}
	}

	/// <summary>
	/// The two arrays are presumably kept index-aligned.
	/// </summary>
	public struct QueryListItems
	{
		public int[] itemIds;
		public string[] itemStrings;
	}
}
