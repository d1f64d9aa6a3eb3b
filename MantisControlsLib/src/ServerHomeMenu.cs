using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using MantisLib;

namespace MantisControlsLib
{
	/// <summary>
	/// The pages over all projects, and the user's saved queries with a button that lists the
	/// chosen one's items.
	/// </summary>
	public class ServerHomeMenu : CompositeControl
	{
		private static readonly string[][] Tabs = {
			new string[] { "Projects", MantisPage.PROJECTS }, new string[] { "My Open", MantisPage.MY_OPEN_ALL },
			new string[] { "Open", MantisPage.OPEN_ALL }, new string[] { "Query Projects", MantisPage.QUERY_ALL } };

		private SavedQueryList _savedQueryList;
		private ImageButton _savedQueryLink;

		/// <summary>
		/// The text of the current tab.
		/// </summary>
		public string SelectedTab
		{
			get { return (string)ViewState["SelectedTab"]; }
			set { ViewState["SelectedTab"] = value; }
		}

		public SavedQueryList SavedQueryList
		{
			get
			{
				EnsureChildControls();
				return _savedQueryList;
			}
		}

		public ImageButton SavedQueryLink
		{
			get
			{
				EnsureChildControls();
				return _savedQueryLink;
			}
		}

		protected override HtmlTextWriterTag TagKey
		{
			get { return HtmlTextWriterTag.Div; }
		}

		protected override void CreateChildControls()
		{
			Controls.Clear();
			_savedQueryList = new SavedQueryList { ID = "SavedQueryList" };
			_savedQueryLink = new ImageButton { ID = "SavedQueryLink", ImageUrl = "Style/Images/arrowRwhite.png", AlternateText = "List the query's items",
				CausesValidation = false };
			_savedQueryLink.Click += SavedQueryLink_Click;
			Controls.Add(_savedQueryList);
			Controls.Add(_savedQueryLink);
		}

		/// <summary>
		/// Lists the chosen query's items; its filter goes to the session under a new "qg".
		/// </summary>
		private void SavedQueryLink_Click(object sender, ImageClickEventArgs e)
		{
			if (_savedQueryList.SelectedValue != "-1")
				Page.Response.Redirect(MantisPage.LIST_PROJECT_ITEMS + "?qid=" + _savedQueryList.SelectedValue + "&qg=" + Guid.NewGuid());
		}

		protected override void RenderContents(HtmlTextWriter writer)
		{
			writer.RenderBeginTag(HtmlTextWriterTag.Ul);
			foreach (string[] tab in Tabs)
				TabList.RenderTab(writer, tab[0], tab[1], tab[0] == SelectedTab);
			writer.RenderEndTag();
			writer.RenderBeginTag(HtmlTextWriterTag.P);
			_savedQueryList.RenderControl(writer);
			_savedQueryLink.RenderControl(writer);
			writer.RenderEndTag();
		}
	}
}
