// Stand-in for the AJAX control toolkit's tabs, which no registry here serves. The real ones
// show one panel at a time and switch on the client; these show every panel, each under its
// header, as plain HTML.
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace AjaxControlToolkit
{
	[ParseChildren(false), PersistChildren(true)]
	public class TabContainer : WebControl
	{
		public TabContainer() : base(HtmlTextWriterTag.Div) {}

		public int ActiveTabIndex
		{
			get { return (int)(ViewState["ActiveTabIndex"] ?? 0); }
			set { ViewState["ActiveTabIndex"] = value; }
		}

		public TabPanel ActiveTab
		{
			get { return Controls.OfType<TabPanel>().ElementAtOrDefault(ActiveTabIndex); }
		}
	}

	[ParseChildren(false), PersistChildren(true)]
	public class TabPanel : WebControl
	{
		public TabPanel() : base(HtmlTextWriterTag.Div) {}

		public string HeaderText
		{
			get { return (string)ViewState["HeaderText"] ?? string.Empty; }
			set { ViewState["HeaderText"] = value; }
		}

		protected override void RenderContents(HtmlTextWriter writer)
		{
			writer.RenderBeginTag(HtmlTextWriterTag.H3);
			writer.WriteEncodedText(HeaderText);
			writer.RenderEndTag();
			base.RenderContents(writer);
		}
	}
}
