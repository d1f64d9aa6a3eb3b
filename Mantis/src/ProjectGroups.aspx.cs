using System;
using MantisLib;
using MantisServiceLib;

namespace Mantis
{
	/// <summary>
	/// Code behind for ProjectGroups.aspx: the public groups' picker starts with the project's
	/// public groups, and Save keeps those it holds.
	/// </summary>
	public class ProjectGroups : DragnetPage
	{
		protected EditPublicGroups EditPublicGroups1;

		private void Page_Load(object sender, EventArgs e)
		{
			if (!IsPostBack)
			{
				MantisGroupColl groups;
				Helpers.ListPublicGroups(this, ProjectID, out groups);
				EditPublicGroups1.AssignedGroups = groups;
			}
		}

		protected void ButtonSave_Click(object sender, EventArgs e)
		{
			Helpers.ModifyPublicGroups(this, ProjectID, EditPublicGroups1.AssignedGroups);
		}

		private int ProjectID
		{
			get { return int.Parse(Request.QueryString["pid"]); }
		}

		override protected void OnInit(EventArgs e)
		{
			this.Load += new EventHandler(this.Page_Load);
			base.OnInit(e);
		}
	}
}
