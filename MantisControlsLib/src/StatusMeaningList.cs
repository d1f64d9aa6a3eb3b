using System;
using System.Web.UI.WebControls;
using MantisLib;

namespace MantisControlsLib
{
	/// <summary>
	/// What a status means for an item: open, completed or resolution (ItemStatusType values).
	/// </summary>
	public class StatusMeaningList : DropDownList
	{
		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
			foreach (ItemStatusType t in new ItemStatusType[] { ItemStatusType.Open, ItemStatusType.Completed, ItemStatusType.Resolution })
				Items.Add(new ListItem(t.ToString(), ((int)t).ToString()));
		}
	}
}
