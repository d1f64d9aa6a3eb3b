using System;
using System.Web.UI.WebControls;
using MantisLib;

namespace MantisControlsLib
{
	/// <summary>
	/// The columns items sort by (MantisItem's sort columns). The custom fields show their labels;
	/// a labelled one's value is then "custom1" or "custom2", the name a query stores for it.
	/// </summary>
	public class SortList : DropDownList
	{
		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
			foreach (string strColumn in MantisItem.GetSortColumns())
			{
				string strText = FieldValues.ColumnText(strColumn);
				Items.Add(new ListItem(strText, strText == strColumn ? strColumn : strColumn.ToLower()));
			}
		}
	}
}
