using System.Web.UI;
using System.Web.UI.WebControls;
using VaultLib;

namespace MantisControlsLib
{
	/// <summary>
	/// The foot of the tracker's pages: the product's name.
	/// </summary>
	public class Footer : WebControl
	{
		public Footer() : base(HtmlTextWriterTag.Div) {}

		protected override void RenderContents(HtmlTextWriter writer)
		{
			writer.WriteEncodedText(Brander.ShortProductName + " work item tracking");
		}
	}
}
