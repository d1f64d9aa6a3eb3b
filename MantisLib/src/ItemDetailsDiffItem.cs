using System;

namespace MantisLib
{
	/// <summary>
	/// One changed block between two texts: where it starts (0-based line) and how many lines it
	/// has on each side, and those lines.
	/// </summary>
	[Serializable]
	public class ItemDetailsDiffItem
	{
		private long _nOrigLineNumber = 0;
		private long _nOrigNumberOfLines = 0;
		private string _strOrigLines = string.Empty;
		private long _nModLineNumber = 0;
		private long _nModNumberOfLines = 0;
		private string _strModLines = string.Empty;

		public ItemDetailsDiffItem() {}

		public long OrigLineNumber { get { return _nOrigLineNumber; } set { _nOrigLineNumber = value; } }
		public long OrigNumberOfLines { get { return _nOrigNumberOfLines; } set { _nOrigNumberOfLines = value; } }
		public string OrigLines { get { return _strOrigLines; } set { _strOrigLines = value; } }
		public long ModLineNumber { get { return _nModLineNumber; } set { _nModLineNumber = value; } }
		public long ModNumberOfLines { get { return _nModNumberOfLines; } set { _nModNumberOfLines = value; } }
		public string ModLines { get { return _strModLines; } set { _strModLines = value; } }
	}
}
