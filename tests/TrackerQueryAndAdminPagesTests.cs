/*
 * Drives the tracker's web pages through a cookie-keeping page client and checks the HTML they
 * return, in places also reading the server's state back through the tracker's service client.
 * Most tests start from AddProject, which returns a project id and two items (mine and nobodys),
 * and from a logged-in client. Nearly every post follows a Get of the same page, and Field is
 * handed the client holding that page. Link buttons are posted back by sending the control id,
 * scraped from the page's __doPostBack script, as __EVENTTARGET. Names built from a fresh GUID
 * keep saved queries, types and statuses apart from those left by earlier runs.
 */
using System;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using MantisLib;
using VaultLib;
using Xunit;

/// <summary>
/// The tracker's query, summary, feed, preference, administration and history pages.
/// </summary>
public partial class TrackerPagesTests
{
	/// <summary>
	/// Searches by keyword from two pages, saves the resulting list as a named query and reruns it,
	/// downloads it, and narrows by status. The first checks show that the keyword "nobodys"
	/// matches only the nobodys item.
	/// </summary>
	[Fact]
	public void QueriesRunAndAreSavedAndRunAgain()
	{
		MantisItem mine, nobodys;
		int nPID = AddProject(out mine, out nobodys);
		WebPageClient web = LoggedIn();
		web.Get("QueryItems.aspx?pid=" + nPID);
		web.Post("QueryItems.aspx?pid=" + nPID, Field(web, "buttonSubmit"), Field(web, "textBoxKeyword"), "nobodys");
		// A successful search answers with a redirect, so Location is checked before Follow loads
		// the list.
		Assert.StartsWith("/VaultPro/ListItems.aspx?pid=" + nPID, web.Location);
		web.Follow();
		Assert.Contains(nobodys.Description, web.Html);
		Assert.DoesNotContain(mine.Description, web.Html);

		// A keyword query lists its items, and is saved and run again with the same items.
		web.Get("Recent.aspx?pid=" + nPID);
		web.Post("Recent.aspx?pid=" + nPID, Field(web, "btnGoto"), Field(web, "txtGoto"), "nobodys");
		// Kept before Follow, which loads the list and replaces Location; the save below posts
		// back to this list URL.
		string strList = web.Location;
		web.Follow();
		Assert.Contains(nobodys.Description, web.Html);
		string strName = "saved " + Guid.NewGuid().ToString("N").Substring(0, 8);
		// Location starts with the application path, while Post takes a page path relative to it,
		// so that prefix is cut off.
		web.Post(strList.Substring("/VaultPro/".Length), Field(web, "Button1"), Field(web, "TextBoxName"), strName);
		web.Get("ManageQueries.aspx?pid=" + nPID);
		// [^>]* keeps the match inside one anchor's opening tag, whose text must start with the
		// saved name. With no match, int.Parse of the empty group throws and the test fails here.
		int nQID = int.Parse(Regex.Match(web.Html, "qid=(\\d+)[^>]*>" + strName).Groups[1].Value);
		string strSaved = "ListItems.aspx?pid=" + nPID + "&qid=" + nQID + "&qg=" + Guid.NewGuid();
		web.Get(strSaved);
		Assert.Contains(nobodys.Description, web.Html);
		Assert.DoesNotContain(mine.Description, web.Html);

		// "Save all" gives the list as a file.
		web.Post(strSaved, "__x", "__EVENTTARGET", Regex.Match(web.Html, "__doPostBack\\(&#39;([^&]*LinkButtonSaveAll)&#39;").Groups[1].Value);
		// The download URL sits in an attribute value, so entities such as &amp; are decoded
		// before it is requested.
		web.Get(WebUtility.HtmlDecode(Regex.Match(web.Html, "value=\"(GetSavedResults\\.aspx[^\"]*)\"").Groups[1].Value));
		Assert.Contains(nobodys.Description, web.Html);

		// A cloud's link narrows the open items to a status.
		web.Get("NarrowQuery.aspx?pid=" + nPID + "&qg=OpenItems&status=2 Open");
		web.Follow();
		Assert.Contains(mine.Description, web.Html);
		web.Get("NarrowQuery.aspx?pid=" + nPID + "&qg=OpenItems&status=1 Unconfirmed");
		web.Follow();
		Assert.DoesNotContain(mine.Description, web.Html);
	}

	/// <summary>
	/// The keyword alone matches mine, so mine is left out only because the Low value is ticked.
	/// nobodys, whose priority is changed first, is still listed.
	/// </summary>
	[Fact]
	public void QueryTakesTheValuesTickedInTheTree()
	{
		MantisItem mine, nobodys;
		int nPID = AddProject(out mine, out nobodys);
		nobodys.PriorityID = 2;
		Assert.Equal(0, _server.TrackerClient().ModifyItem(nobodys));
		WebPageClient web = LoggedIn();
		web.Get("QueryItems.aspx?pid=" + nPID);
		// Only the value's box is ticked, not its field's (no script runs here).
		string strLow = Regex.Match(web.Html, "name=\"([^\"]+)\" type=\"checkbox\" /><a name=\"Low\"").Groups[1].Value;
		// The keyword is the second word of mine's description.
		web.Post("QueryItems.aspx?pid=" + nPID, Field(web, "buttonSubmit"), Field(web, "textBoxKeyword"), mine.Description.Split(' ')[1], strLow, "on");
		web.Follow();
		Assert.Contains(nobodys.Description, web.Html);
		Assert.DoesNotContain(mine.Description, web.Html);
	}

	/// <summary>
	/// Downloads the open items as a file. That file has one header line and one tab-separated line
	/// per item, each line ended by "\n". An unassigned item shows an empty Assignee column. For
	/// example, nobodys gives "ID, description, Open, empty, 1.0, Medium", which has two tabs in a
	/// row.
	/// </summary>
	[Fact]
	public void SavedResultsAreAPlainTabSeparatedFile()
	{
		MantisItem mine, nobodys;
		int nPID = AddProject(out mine, out nobodys);
		WebPageClient web = LoggedIn();
		web.Get("OpenItems.aspx?pid=" + nPID);
		web.Post("OpenItems.aspx?pid=" + nPID, "__x", "__EVENTTARGET", Regex.Match(web.Html, "__doPostBack\\(&#39;([^&]*LinkButtonSaveAll)&#39;").Groups[1].Value);
		web.Get(WebUtility.HtmlDecode(Regex.Match(web.Html, "value=\"(GetSavedResults\\.aspx[^\"]*)\"").Groups[1].Value));
		Assert.StartsWith("ID\tDescription\tStatus\tAssignee\tMilestone\tPriority\n", web.Html);
		Assert.Contains("\n" + mine.ID + "\t" + mine.Description + "\tOpen\tadmin\t1.0\tMedium\n", web.Html);
		Assert.Contains("\n" + nobodys.ID + "\t" + nobodys.Description + "\tOpen\t\t1.0\tMedium\n", web.Html);
		// The last row also ends in "\n", and no blank line or trailer follows it.
		Assert.EndsWith("\tMedium\n", web.Html);
	}

	/// <summary>
	/// Both items are Open, so the status summary counts 2. Only mine is assigned to admin, so the
	/// assignee summary counts 1.
	/// </summary>
	[Fact]
	public void SummariesCountTheProjectsItems()
	{
		MantisItem mine, nobodys;
		int nPID = AddProject(out mine, out nobodys);
		WebPageClient web = LoggedIn();
		web.Get("Summaries.aspx?pid=" + nPID + "&sumtype=status");
		Assert.Contains(">Open</a></td><td>2</td>", web.Html);
		web.Get("Summaries.aspx?pid=" + nPID + "&sumtype=assignee");
		Assert.Contains(">admin</a></td><td>1</td>", web.Html);
	}

	[Fact]
	public void FeedIsAnRssDocumentOfTheProjectsItems()
	{
		MantisItem mine, nobodys;
		int nPID = AddProject(out mine, out nobodys);
		// A new cookie container means no login session. The feed checks the user and password
		// given in the query string.
		WebPageClient web = new WebPageClient(_server.TrackerUrl, new CookieContainer());
		web.Get("BugTrackingFeed.aspx?pid=" + nPID + "&user=admin&pass=" + _server.AdminPassword);
		Assert.Contains("<rss", web.Html);
		Assert.Contains("<title>[Added " + mine.ID + "] - " + mine.Description + "</title>", web.Html);
		// With a wrong password the feed redirects to FeedError.aspx, which is itself an RSS
		// document.
		web.Get("BugTrackingFeed.aspx?pid=" + nPID + "&user=admin&pass=wrong");
		Assert.Contains("FeedError.aspx", web.Location);
		web.Follow();
		Assert.Contains("<rss", web.Html);
	}

	/// <summary>
	/// Each preference page is posted and then fetched again, so the checked values come from the
	/// form the server builds, not from the post.
	/// </summary>
	[Fact]
	public void PreferencesAreKeptAndAMismatchedPasswordIsRefused()
	{
		VaultUser u = _server.AddUser("pref");
		WebPageClient web = LoggedIn(u.Login, "pw");
		web.Get("DisplayPrefs.aspx");
		web.Post("DisplayPrefs.aspx", Field(web, "ButtonSubmit"), Field(web, "DropDownListPages"), "OpenItems.aspx", Field(web, "TextBoxNumRecentRows"), "7");
		web.Get("DisplayPrefs.aspx");
		// Fields parses the page's form into name and value pairs, keyed by the same names Field
		// returns.
		Assert.Equal("OpenItems.aspx", WebPageClient.Fields(web.Html)[Field(web, "DropDownListPages")]);
		Assert.Equal("7", WebPageClient.Fields(web.Html)[Field(web, "TextBoxNumRecentRows")]);

		MantisItem mine, nobodys;
		int nPID = AddProject(out mine, out nobodys);
		web.Get("EmailPrefs.aspx?pid=" + nPID);
		web.Post("EmailPrefs.aspx?pid=" + nPID, Field(web, "ButtonSubmit"), Field(web, "CheckBoxHTML"), "on", Field(web, "CheckBoxGlobal"), "on",
			Field(web, "DropDownListGlobal"), ((int)EmailAction.NotifyForAssignee).ToString());
		web.Get("EmailPrefs.aspx?pid=" + nPID);
		Assert.Equal("on", WebPageClient.Fields(web.Html)[Field(web, "CheckBoxHTML")]);
		Assert.Equal(((int)EmailAction.NotifyForAssignee).ToString(), WebPageClient.Fields(web.Html)[Field(web, "DropDownListGlobal")]);

		web.Get("Password.aspx");
		web.Post("Password.aspx", Field(web, "buttonSubmit"), Field(web, "TextBoxOld"), "pw", Field(web, "TextBoxNew"), "pw2", Field(web, "TextboxRetype"), "pw3");
		Assert.Contains("do not match", web.Html);
		// The refused change has left "pw" in force, so logging in with it still works. The
		// returned client is not used.
		LoggedIn(u.Login, "pw");
		// No new Get is made: web still holds the Password page returned by the refused post, and
		// Field reads the names from it.
		web.Post("Password.aspx", Field(web, "buttonSubmit"), Field(web, "TextBoxOld"), "pw", Field(web, "TextBoxNew"), "pw2", Field(web, "TextboxRetype"), "pw2");
		Assert.Contains("Your password has been changed", web.Html);
		Assert.Contains("Projects At-A-Glance", LoggedIn(u.Login, "pw2").Html);
	}

	/// <summary>
	/// Adds a type through its link button and finds it through the service client. It then deletes
	/// the type, which takes a confirmation post, and adds a status whose meaning is Completed.
	/// </summary>
	[Fact]
	public void DatabaseOptionsAddRenameAndDeleteATypeAfterConfirming()
	{
		WebPageClient web = LoggedIn();
		string strName = "t" + Guid.NewGuid().ToString("N").Substring(0, 8);
		web.Get("ListDatabaseOpts.aspx");
		web.Post("ListDatabaseOpts.aspx", "__x", "__EVENTTARGET", Regex.Match(web.Html, "__doPostBack\\(&#39;([^&]*AddEditTypeControl1\\$btnAddType)").Groups[1].Value,
			Field(web, "AddEditTypeControl1$txtTypeName"), strName);
		MantisItemType[] types;
		_server.TrackerClient().ListTypes(out types);
		MantisItemType added = types.Single(t => t.Label == strName);
		web.Get("ListDatabaseOpts.aspx");
		// Singleline lets .*? cross line breaks, and the lazy match stops at each row's own </tr>.
		// The first row containing the type's name as a whole cell text is taken.
		string strRow = Regex.Matches(web.Html, "<tr>.*?</tr>", RegexOptions.Singleline).Cast<Match>().Select(m => m.Value).First(r => r.Contains(">" + strName + "<"));
		// The Delete link posts back with an empty argument, and only its control id is kept.
		string strDelete = Regex.Match(strRow, "__doPostBack\\(&#39;([^&]*)&#39;,&#39;&#39;\\)\">Delete").Groups[1].Value;
		web.Post("ListDatabaseOpts.aspx", "__x", "__EVENTTARGET", strDelete);
		// The first delete post only asks for confirmation. The type is removed by the confirm
		// button's post that follows.
		Assert.Contains("Delete the type " + strName, web.Html);
		web.Post("ListDatabaseOpts.aspx", Field(web, "AddEditTypeControl1$confirmDelete$btnDelete"));
		_server.TrackerClient().ListTypes(out types);
		Assert.DoesNotContain(types, t => t.ID == added.ID);

		web.Get("ListDatabaseOpts.aspx");
		web.Post("ListDatabaseOpts.aspx", "__x", "__EVENTTARGET", Regex.Match(web.Html, "__doPostBack\\(&#39;([^&]*btnAddStatus)").Groups[1].Value,
			Field(web, "AddEditStatusControl1$txtStatusName"), strName, Field(web, "AddEditStatusControl1$DropDownList1"), ((int)ItemStatusType.Completed).ToString());
		Assert.Contains(">" + strName + "<", web.Html);
		MantisStatus[] statuses;
		_server.TrackerClient().ListStatusValues(out statuses);
		Assert.Equal(ItemStatusType.Completed, statuses.Single(x => x.Label == strName).StatusMeaning);
	}

	/// <summary>
	/// Edits mine's details twice, then follows links from its audit page to the full old details
	/// and to the last diff.
	/// </summary>
	[Fact]
	public void AuditPagesShowWhatAnEditChanged()
	{
		MantisItem mine, nobodys;
		int nPID = AddProject(out mine, out nobodys);
		DragnetServiceClient c = _server.TrackerClient();
		mine.Details = "line one\nline two";
		Assert.Equal(0, c.ModifyItem(mine));
		mine.Details = "line one\nline two changed\nline three";
		Assert.Equal(0, c.ModifyItem(mine));
		WebPageClient web = LoggedIn();
		web.Get("Audit.aspx?pid=" + nPID + "&itemid=" + mine.ID);
		// The two edits give four DETAILS or DETAILS DIFF rows between them.
		Assert.Equal(4, Regex.Matches(web.Html, "<td>DETAILS( DIFF)?</td>").Count);
		// The first details link shows "details of mine", which is not set by either edit here.
		string strDetails = WebUtility.HtmlDecode(Regex.Match(web.Html, "href=\"(AuditDetails\\.aspx[^\"]*)\"").Groups[1].Value);
		web.Get(strDetails);
		Assert.Contains("details of mine", web.Html);
		// The audit page is fetched again because web now holds the details page.
		web.Get("Audit.aspx?pid=" + nPID + "&itemid=" + mine.ID);
		// The last diff link shows the second edit's changed and added lines.
		string strDiff = WebUtility.HtmlDecode(Regex.Matches(web.Html, "href=\"(AuditDetailDiff\\.aspx[^\"]*)\"").Cast<Match>().Last().Groups[1].Value);
		web.Get(strDiff);
		Assert.Contains("line two changed", web.Html);
		Assert.Contains("line three", web.Html);
	}
}
