using System.Web.UI;
using System.Web.UI.WebControls;
using MantisLib;
using MantisServiceLib;

namespace MantisControlsLib
{
	/// <summary>
	/// The projects, each linking to its recent items; the request's one is of class "selected".
	/// </summary>
	public class ProjectSwitch : WebControl
	{
		public ProjectSwitch() : base(HtmlTextWriterTag.Ul) {}

		protected override void RenderContents(HtmlTextWriter writer)
		{
			int nPID = FieldValues.RequestPID();
			foreach (MantisProject p in FieldValues.Projects())
				TabList.RenderTab(writer, p.Label, Helpers.GenerateProjURL(MantisPage.TRACKING_HOME, p.ID.ToString()), p.ID == nPID);
		}
	}
}
