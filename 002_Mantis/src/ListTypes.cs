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
	/// The two arrays are presumably kept index-aligned.
	/// </summary>
	public struct QueryListItems
	{
		public int[] itemIds;
		public string[] itemStrings;
	}
}
