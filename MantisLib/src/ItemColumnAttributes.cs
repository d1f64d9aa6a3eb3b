using System;

namespace MantisLib
{
	/// <summary>
	/// Marks a MantisItem property as a sortable column: the database column and the name shown.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class ItemSortColumnAttribute : Attribute
	{
		private string _strDbColumn;
		private string _strDisplayName;

		public ItemSortColumnAttribute(string strDbColumn, string strDisplayName)
		{
			_strDbColumn = strDbColumn;
			_strDisplayName = strDisplayName;
		}

		public string DbColumn { get { return _strDbColumn; } }
		public string DisplayName { get { return _strDisplayName; } }
	}

	/// <summary>
	/// Marks a MantisItem property as a column of the summaries: the id column, the description
	/// column and the column the summary is sorted by.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class ItemSummaryColumnAttribute : Attribute
	{
		private string _strDisplayName;
		private string _strDbColumn;
		private string _strDbDescriptionColumn;
		private string _strDbSortColumn;

		public ItemSummaryColumnAttribute(string strDisplayName, string strDbColumn, string strDbDescriptionColumn, string strDbSortColumn)
		{
			_strDisplayName = strDisplayName;
			_strDbColumn = strDbColumn;
			_strDbDescriptionColumn = strDbDescriptionColumn;
			_strDbSortColumn = strDbSortColumn;
		}

		public string DisplayName { get { return _strDisplayName; } }
		public string DbColumn { get { return _strDbColumn; } }
		public string DbDescriptionColumn { get { return _strDbDescriptionColumn; } }
		public string DbSortColumn { get { return _strDbSortColumn; } }
	}

	/// <summary>
	/// Base of the query tree attributes: a database column, the name shown and the place in the
	/// tree. Sorting orders them by that place.
	/// </summary>
	public abstract class QueryTreeAttributeBase : Attribute, IComparable
	{
		private string _strDbColumn;
		private string _strDisplayName;
		private int _nOrder;

		protected QueryTreeAttributeBase(string strDbColumn, string strDisplayName, int nOrder)
		{
			_strDbColumn = strDbColumn;
			_strDisplayName = strDisplayName;
			_nOrder = nOrder;
		}

		public string DbColumn { get { return _strDbColumn; } }
		public string DisplayName { get { return _strDisplayName; } }
		public int Order { get { return _nOrder; } }

		public int CompareTo(object o)
		{
			return _nOrder.CompareTo(((QueryTreeAttributeBase)o).Order);
		}
	}

	/// <summary>
	/// The fields offered in the query tree.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class InQueryTreeAttribute : QueryTreeAttributeBase
	{
		public InQueryTreeAttribute(string strDbColumn, string strDisplayName, int nOrder) : base(strDbColumn, strDisplayName, nOrder) {}
	}

	/// <summary>
	/// The fields of the first query tree of the querying page.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class QueryTreeP1 : QueryTreeAttributeBase
	{
		public QueryTreeP1(string strDbColumn, string strDisplayName, int nOrder) : base(strDbColumn, strDisplayName, nOrder) {}
	}

	/// <summary>
	/// The fields of the second query tree of the querying page.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class QueryTreeP2 : QueryTreeAttributeBase
	{
		public QueryTreeP2(string strDbColumn, string strDisplayName, int nOrder) : base(strDbColumn, strDisplayName, nOrder) {}
	}
}
