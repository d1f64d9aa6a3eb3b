using System;
using System.Collections;

namespace MantisLib
{
	/// <summary>
	/// One tag of a cloud: the name shown, the value it stands for (an ID, or the tag itself) and
	/// its size, the weight it gets in the layout.
	/// </summary>
	[Serializable]
	public class CloudItem
	{
		private string _strName = string.Empty;
		private string _strValue = string.Empty;
		private int _nSize = 0;

		public CloudItem() {}

		public CloudItem(string strName, string strValue, int nSize)
		{
			_strName = strName;
			_strValue = strValue;
			_nSize = nSize;
		}

		public string Name
		{
			get { return _strName; }
			set { _strName = value; }
		}
		public string Value
		{
			get { return _strValue; }
			set { _strValue = value; }
		}
		public int Size
		{
			get { return _nSize; }
			set { _nSize = value; }
		}

		/// <summary>
		/// Orders cloud items by name, ignoring case.
		/// </summary>
		public class NameComparer : IComparer
		{
			public int Compare(object x, object y)
			{
				return string.Compare(((CloudItem)x).Name, ((CloudItem)y).Name, StringComparison.OrdinalIgnoreCase);
			}
		}
	}
}
