using System;
using System.Collections;
using System.Web.UI.WebControls;

namespace MantisControlsLib
{
	/// <summary>
	/// The columns an item list can show, to check; the custom fields show their labels.
	/// </summary>
	public class ColumnsCheckBoxList : CheckBoxList
	{
		private static readonly string[] Columns = { "Type", "Description", "Details", "Priority", "Status", "Assignee", "Resolver",
			"Reporter", "Project", "Category", "Milestone", "Platform", "Version", "Custom1", "Custom2", "Tags", "Access Type",
			"Date Created", "Date Modified", "Modified By", "Last Commented", "Last Commented By" };

		/// <summary>
		/// The checked columns; set, checks those given (by name or text, ignoring case) and no
		/// others.
		/// </summary>
		public ArrayList CheckedValues
		{
			get
			{
				ArrayList list = new ArrayList();
				foreach (ListItem li in Items)
				{
					if (li.Selected)
						list.Add(li.Value);
				}
				return list;
			}
			set
			{
				foreach (ListItem li in Items)
				{
					li.Selected = false;
					foreach (object o in value)
					{
						if (string.Equals(li.Value, o as string, StringComparison.OrdinalIgnoreCase) ||
							string.Equals(li.Text, o as string, StringComparison.OrdinalIgnoreCase))
							li.Selected = true;
					}
				}
			}
		}

		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
			foreach (string strColumn in Columns)
				Items.Add(new ListItem(FieldValues.ColumnText(strColumn), strColumn));
		}
	}
}
