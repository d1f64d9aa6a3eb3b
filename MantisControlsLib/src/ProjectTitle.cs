using System.Web.UI;
using System.Web.UI.WebControls;
using MantisLib;
using API = MantisServiceAPI.MantisServiceAPI;

namespace MantisControlsLib
{
	/// <summary>
	/// The name of the request's project; "All Projects" without one.
	/// </summary>
	public class ProjectTitle : WebControl
	{
		public ProjectTitle() : base(HtmlTextWriterTag.H2) {}

		protected override void RenderContents(HtmlTextWriter writer)
		{
			int nPID = FieldValues.RequestPID();
			if (nPID == 0)
			{
				writer.WriteEncodedText("All Projects");
				return;
			}
			// The session's current project, when it is the request's one.
			MantisProject project = Page.Session[MantisKeys.CURR_PROJECT] as MantisProject;
			if (project == null || project.ID != nPID)
				API.ListProject(FieldValues.CurrentUID(), nPID, out project);
			if (project != null)
				writer.WriteEncodedText(project.Name);
		}
	}
}
