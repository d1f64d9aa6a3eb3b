using System;

namespace MantisLib
{
	/// <summary>
	/// A query filter saved under a name.
	/// </summary>
	[Serializable]
	public class SavedQuery
	{
		private int _nQueryID = 0;
		private string _strName = string.Empty;
		private MantisItemQueryFilter _qf = null;

		public SavedQuery() {}

		public SavedQuery(int nQueryID, string strName, MantisItemQueryFilter qf)
		{
			_nQueryID = nQueryID;
			_strName = strName;
			_qf = qf;
		}

		public int QueryID
		{
			get { return _nQueryID; }
			set { _nQueryID = value; }
		}
		public string Name
		{
			get { return _strName; }
			set { _strName = value; }
		}
		public MantisItemQueryFilter QueryFilter
		{
			get { return _qf; }
			set { _qf = value; }
		}
	}

	/// <summary>
	/// One sort of a query: the column (a sort column name such as "Priority") and its direction.
	/// </summary>
	[Serializable]
	public class MantisItemQuerySort
	{
		private string _strColumn = string.Empty;
		private bool _bAscending = true;

		public MantisItemQuerySort() {}

		public MantisItemQuerySort(string strColumn, bool bAscending)
		{
			_strColumn = strColumn;
			_bAscending = bAscending;
		}

		public string Column
		{
			get { return _strColumn; }
			set { _strColumn = value; }
		}
		public bool Ascending
		{
			get { return _bAscending; }
			set { _bAscending = value; }
		}
	}
}
