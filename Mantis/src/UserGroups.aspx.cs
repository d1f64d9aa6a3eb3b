using System;
using MantisLib;
using MantisServiceLib;

namespace Mantis
{
	/// <summary>
	/// Code behind for UserGroups.aspx: the picker starts with the user's groups, and Save makes
	/// the user a member of the groups it holds and of no others.
	/// </summary>
	public class UserGroups : DragnetPage
	{
		protected EditGroups EditGroups1;

		private void Page_Load(object sender, EventArgs e)
		{
			if (!IsPostBack)
			{
				MantisGroupColl groups, mine = new MantisGroupColl();
				Helpers.ListGroups(this, 0, out groups);
				foreach (MantisGroup g in groups)
				{
					if (g.Members.Find(UserID) != null)
						mine.Add(g);
				}
				EditGroups1.IsAdd = false;
				EditGroups1.AssignedGroups = mine;
			}
		}

		protected void ButtonSave_Click(object sender, EventArgs e)
		{
			MantisGroupColl groups, assigned = EditGroups1.AssignedGroups;
			Helpers.ListGroups(this, 0, out groups);
			foreach (MantisGroup g in groups)
			{
				MantisUser member = g.Members.Find(UserID);
				bool bAssigned = false;
				foreach (MantisGroup a in assigned)
					bAssigned |= a.ID == g.ID;
				if (bAssigned == (member != null))
					continue;
				if (bAssigned)
					g.Members.Add(new MantisUser(UserID, string.Empty));
				else
					g.Members.Remove(member);
				Helpers.ModifyGroup(this, g);
			}
		}

		private int UserID
		{
			get { return int.Parse(Request.QueryString["uid"]); }
		}

		override protected void OnInit(EventArgs e)
		{
			this.Load += new EventHandler(this.Page_Load);
			base.OnInit(e);
		}
	}
}
