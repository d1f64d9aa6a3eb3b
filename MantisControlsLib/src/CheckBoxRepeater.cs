using System;
using System.Linq;
using System.Web.UI.WebControls;
using MantisLib;

namespace MantisControlsLib
{
	/// <summary>
	/// The values of a field of items, in the request's project, each with a check box.
	/// </summary>
	public class CheckBoxRepeater : CheckBoxList
	{
		/// <summary>
		/// The field whose values are listed; setting it lists them.
		/// </summary>
		public RepeaterType Type
		{
			get { return (RepeaterType)(ViewState["Type"] ?? RepeaterType.None); }
			set
			{
				ViewState["Type"] = value;
				FieldValues.Fill(this, FieldValues.Get(value, FieldValues.RequestPID()), false);
			}
		}

		/// <summary>
		/// The IDs of the checked values; set, checks those and no others.
		/// </summary>
		public int[] SelectedValues
		{
			get { return Items.Cast<ListItem>().Where(li => li.Selected).Select(li => int.Parse(li.Value)).ToArray(); }
			set
			{
				foreach (ListItem li in Items)
					li.Selected = Array.IndexOf(value, int.Parse(li.Value)) >= 0;
			}
		}
	}
}
