// Stand-in for the AJAX control toolkit's tabs, which no registry here serves. The real ones
// show one panel at a time and switch on the client; these show every panel, each under its
// header, as plain HTML, and a click on a header posts back to make that tab the active one.
using System;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace AjaxControlToolkit
{
	[ParseChildren(false), PersistChildren(true)]
	public class TabContainer : WebControl, IPostBackEventHandler
	{
		public TabContainer() : base(HtmlTextWriterTag.Div) {}

		public event EventHandler ActiveTabChanged;

		public int ActiveTabIndex
		{
			get { return (int)(ViewState["ActiveTabIndex"] ?? 0); }
			set { ViewState["ActiveTabIndex"] = value; }
		}

		public TabPanel ActiveTab
		{
			get { return Controls.OfType<TabPanel>().ElementAtOrDefault(ActiveTabIndex); }
		}

		/// <summary>
		/// A click on a header (the tab's index the argument) makes its tab the active one.
		/// </summary>
		public void RaisePostBackEvent(string eventArgument)
		{
			ActiveTabIndex = int.Parse(eventArgument);
			if (ActiveTabChanged != null)
				ActiveTabChanged(this, EventArgs.Empty);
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
			writer.AddAttribute(HtmlTextWriterAttribute.Href, Page.ClientScript.GetPostBackClientHyperlink(Parent,
				Parent.Controls.OfType<TabPanel>().ToList().IndexOf(this).ToString()));
			writer.RenderBeginTag(HtmlTextWriterTag.A);
			writer.WriteEncodedText(HeaderText);
			writer.RenderEndTag();
			writer.RenderEndTag();
			base.RenderContents(writer);
		}
	}
}
