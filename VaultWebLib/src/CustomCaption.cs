using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace VaultWebLib
{
	/// <summary>
	/// The caption of a part of a page.
	/// </summary>
	public class CustomCaption : WebControl
	{
		public CustomCaption() : base(HtmlTextWriterTag.H3) {}

		public string Text
		{
			get { return (string)ViewState["Text"] ?? string.Empty; }
			set { ViewState["Text"] = value; }
		}

		protected override void RenderContents(HtmlTextWriter writer)
		{
			writer.Write(HttpUtility.HtmlEncode(Text));
		}
	}
}
