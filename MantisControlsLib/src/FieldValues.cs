using System.Collections;
using System.Web;
using System.Web.UI.WebControls;
using MantisLib;
using MantisServiceLib;
using API = MantisServiceAPI.MantisServiceAPI;

namespace MantisControlsLib
{
	/// <summary>
	/// The values the controls offer, from the data layer, and the request's project and user.
	/// </summary>
	internal static class FieldValues
	{
		/// <summary>
		/// The request's project ("pid"); 0 for none.
		/// </summary>
		public static int RequestPID()
		{
			int nPID;
			return int.TryParse(HttpContext.Current.Request.QueryString["pid"], out nPID) ? nPID : 0;
		}

		public static int CurrentUID()
		{
			return Helpers.GetCurrUIDAndUpdateSession(HttpContext.Current.Session);
		}

		/// <summary>
		/// The text a column is shown by: a custom field's label (application "custom1" or
		/// "custom2") where it has one, else the column's name.
		/// </summary>
		public static string ColumnText(string strColumn)
		{
			if (strColumn == ItemSortType.CUSTOM1 || strColumn == ItemSortType.CUSTOM2)
			{
				MantisCustomLabel label = HttpContext.Current.Application[strColumn.ToLower()] as MantisCustomLabel;
				if (label != null && !string.IsNullOrEmpty(label.Label))
					return label.Label;
			}
			return strColumn;
		}

		/// <summary>
		/// The values (each an ItemFieldBase) a field of items takes in the project; null for the
		/// fields that are typed in.
		/// </summary>
		public static IEnumerable Get(RepeaterType type, int nPID)
		{
			switch (type)
			{
				case RepeaterType.Project:
					return Projects();
				case RepeaterType.Type:
					return Types();
				case RepeaterType.Milestone:
					return Milestones(nPID);
				case RepeaterType.Status:
					return Statuses();
				case RepeaterType.Priority:
					return Priorities();
				case RepeaterType.Assignee:
				case RepeaterType.Resolver:
				case RepeaterType.Reporter:
					return Users(nPID);
				case RepeaterType.Category:
					return Categories(nPID);
				case RepeaterType.Platform:
					return Platforms();
			}
			return null;
		}

		public static MantisProjectColl Projects()
		{
			MantisProjectColl coll;
			API.ListProjects(CurrentUID(), out coll);
			return coll;
		}

		public static MantisItemTypeColl Types()
		{
			MantisItemTypeColl coll;
			API.ListItemTypes(out coll);
			return coll;
		}

		public static MantisMilestoneColl Milestones(int nPID)
		{
			MantisMilestoneColl coll;
			API.ListMilestones(nPID, out coll);
			return coll;
		}

		public static MantisStatusColl Statuses()
		{
			MantisStatusColl coll;
			API.ListItemStatusValues(out coll);
			return coll;
		}

		public static MantisPriorityColl Priorities()
		{
			MantisPriorityColl coll;
			API.ListItemPriorities(out coll);
			return coll;
		}

		public static MantisUserColl Users(int nPID)
		{
			MantisUserColl coll;
			API.ListUsers(nPID, out coll);
			return coll;
		}

		public static MantisCategoryColl Categories(int nPID)
		{
			MantisCategoryColl coll;
			API.ListCategories(nPID, out coll);
			return coll;
		}

		public static MantisPlatformColl Platforms()
		{
			MantisPlatformColl coll;
			API.ListPlatforms(out coll);
			return coll;
		}

		/// <summary>
		/// Lists the values (their IDs, shown by their labels), after a "(none)" entry of value 0 if
		/// bNone; the selected value stays selected where it is still listed.
		/// </summary>
		public static void Fill(ListControl list, IEnumerable values, bool bNone)
		{
			string strSelected = list.SelectedValue;
			list.Items.Clear();
			if (bNone)
				list.Items.Add(new ListItem("(none)", "0"));
			if (values != null)
			{
				foreach (ItemFieldBase f in values)
					list.Items.Add(new ListItem(f.Label, f.ID.ToString()));
			}
			ListItem li = list.Items.FindByValue(strSelected);
			if (li != null)
				li.Selected = true;
		}
	}
}
