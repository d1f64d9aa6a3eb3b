using System;
using System.Web.UI.WebControls;
using MantisLib;
using API = MantisServiceAPI.MantisServiceAPI;

namespace MantisControlsLib
{
	/// <summary>
	/// The user's saved queries of the request's project (of all projects without one), after
	/// "(none)" (-1).
	/// </summary>
	public class SavedQueryList : DropDownList
	{
		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
			Items.Add(new ListItem("(none)", "-1"));
			SavedQueryColl queries;
			API.ListSavedQueries(FieldValues.CurrentUID(), FieldValues.RequestPID(), out queries);
			foreach (SavedQuery sq in queries)
				Items.Add(new ListItem(sq.Name, sq.QueryID.ToString()));
		}
	}
}
