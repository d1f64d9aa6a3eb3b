using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using MantisLib;
using MantisServiceLib;

namespace MantisControlsLib
{
	/// <summary>
	/// Writes the tabs of the tab controls: each a list entry linking to its page, the current
	/// one of class "selected".
	/// </summary>
	internal static class TabList
	{
		public static void RenderTab(HtmlTextWriter writer, string strText, string strUrl, bool bSelected)
		{
			if (bSelected)
				writer.AddAttribute(HtmlTextWriterAttribute.Class, "selected");
			writer.RenderBeginTag(HtmlTextWriterTag.Li);
			writer.AddAttribute(HtmlTextWriterAttribute.Href, strUrl);
			writer.RenderBeginTag(HtmlTextWriterTag.A);
			writer.WriteEncodedText(strText);
			writer.RenderEndTag();
			writer.RenderEndTag();
		}
	}

	/// <summary>
	/// The pages of a project's items.
	/// </summary>
	public class BugTrackingTabs : WebControl
	{
		private static readonly string[][] Tabs = {
			new string[] { "Recent Items", MantisPage.TRACKING_HOME }, new string[] { "My Recent Items", MantisPage.MY_RECENT },
			new string[] { "My Open", MantisPage.MY_OPEN }, new string[] { "Open", MantisPage.OPEN_ITEMS },
			new string[] { "Add", MantisPage.ADD_ITEM }, new string[] { "Query", MantisPage.QUERY },
			new string[] { "Summaries", MantisPage.SUMMARIES, "sumtype=at-a-glance" } };

		public BugTrackingTabs() : base(HtmlTextWriterTag.Ul) {}

		/// <summary>
		/// The page whose project ("pid") the tabs link in; this control's page unless set.
		/// </summary>
		public Page ParentPage { get; set; }

		/// <summary>
		/// The text of the current tab.
		/// </summary>
		public string SelectedTab
		{
			get { return (string)ViewState["SelectedTab"]; }
			set { ViewState["SelectedTab"] = value; }
		}

		protected override void RenderContents(HtmlTextWriter writer)
		{
			string strPID = (ParentPage ?? Page).Request.QueryString["pid"];
			foreach (string[] tab in Tabs)
				TabList.RenderTab(writer, tab[0], Helpers.GenerateProjURL(tab[1], strPID, tab.Skip(2).ToArray()), tab[0] == SelectedTab);
		}
	}

	/// <summary>
	/// The user's preference pages, in the request's project if it has one.
	/// </summary>
	public class PreferenceTabs : WebControl
	{
		private static readonly string[][] Tabs = {
			new string[] { "Display", MantisPage.DISPLAY_PREF }, new string[] { "Email", MantisPage.EMAIL_PREF },
			new string[] { "Manage Queries", MantisPage.MANAGE_QUERIES }, new string[] { "Password", MantisPage.PASSWORD } };

		public PreferenceTabs() : base(HtmlTextWriterTag.Ul) {}

		/// <summary>
		/// The text of the current tab.
		/// </summary>
		public string SelectedTab
		{
			get { return (string)ViewState["SelectedTab"]; }
			set { ViewState["SelectedTab"] = value; }
		}

		protected override void RenderContents(HtmlTextWriter writer)
		{
			string strPID = Page.Request.QueryString["pid"];
			foreach (string[] tab in Tabs)
				TabList.RenderTab(writer, tab[0], string.IsNullOrEmpty(strPID) ? tab[1] : Helpers.GenerateProjURL(tab[1], strPID), tab[0] == SelectedTab);
		}
	}

	/// <summary>
	/// The summaries of the request's project; the current one is the request's "sumtype".
	/// </summary>
	public class SummariesTabs : WebControl
	{
		private static readonly string[][] Tabs = {
			new string[] { "At-A-Glance", "at-a-glance" }, new string[] { "Assignee", "assignee" }, new string[] { "Category", "category" },
			new string[] { "Platform", "platform" }, new string[] { "Priority", "priority" },
			new string[] { "Reporter", "reporter" }, new string[] { "Resolver", "resolver" }, new string[] { "Status", "status" },
			new string[] { "Time Estimate", "time-estimate" } };

		public SummariesTabs() : base(HtmlTextWriterTag.Ul) {}

		protected override void RenderContents(HtmlTextWriter writer)
		{
			string strPID = Page.Request.QueryString["pid"];
			string strType = Page.Request.QueryString["sumtype"];
			foreach (string[] tab in Tabs)
				TabList.RenderTab(writer, tab[0], Helpers.GenerateProjURL(MantisPage.SUMMARIES, strPID, "sumtype=" + tab[1]),
					string.Equals(tab[1], strType, StringComparison.OrdinalIgnoreCase));
		}
	}

	/// <summary>
	/// The open and the resolved items of a list: the tabs link to this page with "view" 1 or 2
	/// (OpenTabVal).
	/// </summary>
	public class OpenTabs : WebControl
	{
		public OpenTabs() : base(HtmlTextWriterTag.Ul) {}

		/// <summary>
		/// OpenTabVal.Open or OpenTabVal.Completed: as set, else the request's "view", else open.
		/// </summary>
		public string SelectedTab
		{
			get { return (string)ViewState["SelectedTab"] ?? Page.Request.QueryString["view"] ?? OpenTabVal.Open; }
			set { ViewState["SelectedTab"] = value; }
		}

		protected override void RenderContents(HtmlTextWriter writer)
		{
			RenderTab(writer, "Open", OpenTabVal.Open);
			RenderTab(writer, "Resolved", OpenTabVal.Completed);
		}

		private void RenderTab(HtmlTextWriter writer, string strText, string strView)
		{
			NameValueCollection query = HttpUtility.ParseQueryString(Page.Request.Url.Query);
			query["view"] = strView;
			TabList.RenderTab(writer, strText, Path.GetFileName(Page.Request.Path) + "?" + query, strView == SelectedTab);
		}
	}
}
