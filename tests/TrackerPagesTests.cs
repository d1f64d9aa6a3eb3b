/*
 * Integration tests that drive the item tracker's pages over HTTP on a server shared by the
 * collection's fixture. Each test logs in through the login form, gets and posts pages as a
 * browser would, and checks the HTML, the redirect location or the status code. Test data is set
 * up, and results read back, through the tracker's service client and through SQL run directly on
 * the sgmaster and sgdragnet databases. Project, user and group names carry a GUID fragment, so
 * tests sharing the server do not see each other's data, but the all-project lists also hold items
 * from other tests.
 */
using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using MantisLib;
using Xunit;

/// <summary>
/// The work item tracker's pages, opened and posted through the started site after a login on
/// its login page.
/// </summary>
[Collection("server")]
public partial class TrackerPagesTests
{
	/// <summary>
	/// Gives the server's URL, the admin password, the service client, SQL access and user
	/// creation; xUnit hands the same instance to every test class in the "server" collection.
	/// </summary>
	private readonly ServerFixture _server;

	public TrackerPagesTests(ServerFixture server)
	{
		_server = server;
	}

	/// <summary>
	/// Each call makes a client with its own cookie container, and so its own session. The login
	/// page is fetched before the post so the post is built from that page's form, and the redirect
	/// after a good login is followed. Users other than admin pass their own password.
	/// </summary>
	private WebPageClient LoggedIn(string strLogin = "admin", string strPassword = null)
	{
		WebPageClient web = new WebPageClient(_server.TrackerUrl, new CookieContainer());
		web.Get("Login.aspx");
		web.Post("Login.aspx", "ButtonLogin", "TextBoxUser", strLogin, "TextBoxPassword", strPassword ?? _server.AdminPassword);
		web.Follow();
		return web;
	}

	/// <summary>
	/// The form field whose name ends with the control's ID (the pages sit in masters).
	/// </summary>
	private static string Field(WebPageClient web, string strID)
	{
		// Builds a pattern for a name ending in "$" plus the escaped ID and returns the whole name
		// found in the current HTML. IDs holding "$", such as a nested control's, match the same
		// way; First throws when no field has that ID, failing the test.
		return Regex.Matches(web.Html, "name=\"([^\"]*\\$" + Regex.Escape(strID) + ")\"").Cast<Match>().First().Groups[1].Value;
	}

	private static string Text(WebPageClient web)
	{
		// Tags become spaces, runs of whitespace collapse to one space and entities are decoded,
		// so a message split over elements or holding entities can be matched as plain text.
		return WebUtility.HtmlDecode(Regex.Replace(Regex.Replace(web.Html, "<[^>]+>", " "), "\\s+", " "));
	}

	/// <summary>
	/// Whether the item list on the page, or on one of its further pages (50 items a page), holds the text.
	/// </summary>
	private static bool ListsOnSomePage(WebPageClient web, string strPage, string strText)
	{
		// The pager postbacks (grid target and Page$N argument) are read once, from the page first
		// loaded, so only the pages it links to are visited. Each loop step checks the HTML it
		// holds and then posts the next page event; the check after the loop covers the last page
		// posted.
		web.Get(strPage);
		foreach (Match m in Regex.Matches(web.Html, "__doPostBack\\(&#39;([^&]+GridViewWorkItems)&#39;,&#39;(Page\\$\\d+)&#39;").Cast<Match>().ToList())
		{
			if (web.Html.Contains(strText))
				return true;
			web.Post(strPage, "pager", "__EVENTTARGET", m.Groups[1].Value, "__EVENTARGUMENT", m.Groups[2].Value);
		}
		return web.Html.Contains(strText);
	}

	/// <summary>
	/// A project with a milestone and two open items: one the admin's, one nobody's.
	/// </summary>
	private int AddProject(out MantisItem mine, out MantisItem nobodys)
	{
		// The name is "pg" and ten hex digits of a new GUID; service calls return 0 on success,
		// and the new project's ID is found by listing projects and matching that name.
		DragnetServiceClient c = _server.TrackerClient();
		string strName = "pg" + Guid.NewGuid().ToString("N").Substring(0, 10);
		Assert.Equal(0, c.AddProject(new MantisProject { Name = strName, Description = "pages" }));
		MantisProject[] projects;
		c.ListProjects(out projects);
		int nPID = projects.Single(p => p.Name == strName).ID;
		Assert.Equal(0, c.AddMilestone(nPID, new MantisMilestone(0, "1.0", "", new DateTime(2027, 1, 31), nPID)));
		MantisMilestone[] milestones;
		c.ListMilestones(nPID, out milestones);
		// Both items share the one milestone and fixed type, status, priority and platform IDs;
		// only the assignee differs, 1 for the admin's item and 0 for nobody's. AddItem2 fills the
		// passed item, and later tests use its ID.
		Func<string, int, MantisItem> add = (d, a) =>
		{
			MantisItem i = new MantisItem { ProjectID = nPID, MilestoneID = milestones[0].ID, Description = d, Details = "details of " + d,
				TypeID = 2, StatusID = 2, PriorityID = 3, PlatformID = 1, AssigneeID = a, Tags = "pages" };
			Assert.Equal(0, c.AddItem2(ref i));
			return i;
		};
		mine = add("mine " + strName, 1);
		nobodys = add("nobodys " + strName, 0);
		return nPID;
	}

	[Fact]
	public void LoginRefusesAWrongPasswordAndLogoutEndsTheSession()
	{
		WebPageClient web = new WebPageClient(_server.TrackerUrl, new CookieContainer());
		// Without a session the home page redirects to the login page with a return URL.
		web.Get("Default.aspx");
		Assert.StartsWith("/VaultPro/Login.aspx?ReturnUrl=", web.Location);
		web.Follow();
		web.Post("Login.aspx", "ButtonLogin", "TextBoxUser", "admin", "TextBoxPassword", "wrong");
		Assert.Contains("The password is not correct.", Text(web));

		web = LoggedIn();
		Assert.Contains("Projects At-A-Glance", web.Html);
		// Logout is a postback whose target is the logout link's control name, read from its
		// __doPostBack call in the page.
		web.Post("Default.aspx", "__x", "__EVENTTARGET", Regex.Match(web.Html, "__doPostBack\\(&#39;([^&]*LinkButtonLogout)").Groups[1].Value);
		Assert.Equal("/VaultPro/Login.aspx", web.Location);
		// Once logged out, the home page redirects to the login page again, so the session has
		// ended.
		web.Get("Default.aspx");
		Assert.StartsWith("/VaultPro/Login.aspx", web.Location);
	}

	[Fact]
	public void HomePagesShowTheProjectsMilestonesAndRecentItems()
	{
		MantisItem mine, nobodys;
		int nPID = AddProject(out mine, out nobodys);
		WebPageClient web = LoggedIn();
		web.Get("Default.aspx");
		Assert.Matches("Milestone.*Open.*My open.*Unassigned", Text(web));
		// The project's row runs from its pid link to the end of its table; its six link counts,
		// read in order, are compared with what one admin item and one unassigned open item should
		// give.
		Assert.Equal(new[] { "2", "0", "1", "0", "0", "1" }, Regex.Matches(Regex.Match(web.Html, "pid=" + nPID + "'.*?</table>", RegexOptions.Singleline).Value,
			">(\\d+)</a>").Cast<Match>().Select(m => m.Groups[1].Value).ToArray());

		// The recent list for the project shows both items, the one without pid shows the admin's
		// item, and so does the user's own recent list.
		web.Get("Recent.aspx?pid=" + nPID);
		Assert.Equal(200, web.Status);
		Assert.Contains(mine.Description, web.Html);
		Assert.Contains(nobodys.Description, web.Html);
		web.Get("Recent.aspx");
		Assert.Contains(mine.Description, web.Html);
		web.Get("MyRecent.aspx?pid=" + nPID);
		Assert.Contains(mine.Description, web.Html);

		// The go-to box: a number opens the item, one that doesn't exist is reported, a word
		// lists the items that have it.
		web.Post("Recent.aspx?pid=" + nPID, Field(web, "btnGoto"), Field(web, "txtGoto"), mine.ID.ToString());
		web.Follow();
		// A number in the box opens that item, whose description appears as an input's value.
		Assert.Contains("value=\"" + mine.Description + "\"", web.Html);
		web.Post("ShowItem.aspx?pid=0&itemid=" + mine.ID, Field(web, "btnGoto"), Field(web, "txtGoto"), "999999");
		web.Follow();
		Assert.Contains("Item: 999999 either does not exist", Text(web));
		// The page is fetched again first so the next post is built from its form rather than from
		// the item page.
		web.Get("Recent.aspx?pid=" + nPID);
		web.Post("Recent.aspx?pid=" + nPID, Field(web, "btnGoto"), Field(web, "txtGoto"), "nobodys");
		web.Follow();
		Assert.Contains(nobodys.Description, web.Html);
		Assert.DoesNotContain(mine.Description, web.Html);
		web.Get("Default.aspx");
		// The second word of the description is the unique project name; on the home page it
		// redirects to a search over all projects.
		web.Post("Default.aspx", Field(web, "btnGoto"), Field(web, "txtGoto"), nobodys.Description.Split(' ')[1]);
		Assert.StartsWith("/VaultPro/ListItemsAllProjects.aspx?qg=", web.Location);
		web.Follow();
		Assert.Contains(nobodys.Description, web.Html);
	}

	[Fact]
	public void OpenItemsPagesListTheOpenAndTheUsersItems()
	{
		MantisItem mine, nobodys;
		int nPID = AddProject(out mine, out nobodys);
		WebPageClient web = LoggedIn();
		web.Get("OpenItems.aspx?pid=" + nPID);
		Assert.Contains(mine.Description, web.Html);
		Assert.Contains(nobodys.Description, web.Html);
		// The user's open items page shows the admin's item but not the unassigned one.
		web.Get("MyOpenItems.aspx?pid=" + nPID);
		Assert.Contains(mine.Description, web.Html);
		Assert.DoesNotContain(nobodys.Description, web.Html);
		// The all-project lists hold items from other tests too, so every page of the grid is
		// searched.
		Assert.True(ListsOnSomePage(web, "OpenItemsAllProjects.aspx", nobodys.Description));
		Assert.True(ListsOnSomePage(web, "MyOpenItemsAllProjects.aspx", mine.Description));
		Assert.False(ListsOnSomePage(web, "MyOpenItemsAllProjects.aspx", nobodys.Description));
	}

	[Fact]
	public void OpenItemsListTheItemsOfEveryMilestone()
	{
		MantisItem mine, nobodys;
		int nPID = AddProject(out mine, out nobodys);
		DragnetServiceClient c = _server.TrackerClient();
		string[] descriptions = new string[2];
		for (int i = 0; i < 2; i++)
		{
			// Two more milestones, each with one item assigned to the admin, so the open item
			// lists have to show items from all three milestones.
			Assert.Equal(0, c.AddMilestone(nPID, new MantisMilestone(0, "later" + i, "", new DateTime(2028 + i, 1, 31), nPID)));
			MantisMilestone[] milestones;
			c.ListMilestones(nPID, out milestones);
			MantisItem item = new MantisItem { ProjectID = nPID, MilestoneID = milestones.Single(m => m.Name == "later" + i).ID, Description = "later item " + i + " " + nPID,
				TypeID = 2, StatusID = 2, PriorityID = 3, PlatformID = 1, AssigneeID = 1 };
			Assert.Equal(0, c.AddItem2(ref item));
			descriptions[i] = item.Description;
		}
		WebPageClient web = LoggedIn();
		foreach (string strPage in new[] { "OpenItems.aspx?pid=", "MyOpenItems.aspx?pid=" })
		{
			web.Get(strPage + nPID);
			Assert.Contains(mine.Description, web.Html);
			Assert.Contains(descriptions[0], web.Html);
			Assert.Contains(descriptions[1], web.Html);
		}
	}

	[Fact]
	public void OpenItemsListTheItemsWithoutAMilestone()
	{
		MantisItem mine, nobodys;
		int nPID = AddProject(out mine, out nobodys);
		// A client that never logs in files through the external page, and the resulting item has
		// no milestone.
		WebPageClient outsider = new WebPageClient(_server.TrackerUrl, new CookieContainer());
		outsider.Get("AddItemExternal.aspx?pid=" + nPID);
		outsider.Post("AddItemExternal.aspx?pid=" + nPID, Field(outsider, "btnSubmit"), Field(outsider, "txtDesc"), "no milestone " + nPID, Field(outsider, "txtDetails"), "x");
		WebPageClient web = LoggedIn();
		web.Get("OpenItems.aspx?pid=" + nPID);
		// The item without a milestone is listed under a "(None)" heading with a count of one.
		Assert.Contains("(None) (1)", Text(web));
		Assert.Contains("no milestone " + nPID, web.Html);
	}

	[Fact]
	public void AddItemPagesAddAnItemAndRefuseAnEmptyTitle()
	{
		MantisItem mine, nobodys;
		int nPID = AddProject(out mine, out nobodys);
		WebPageClient web = LoggedIn();
		string strPage = "AddItem.aspx?pid=" + nPID;
		web.Get(strPage);
		// An empty title is refused with a message, and the next post on the same client gets a
		// redirect to the new item's page.
		web.Post(strPage, Field(web, "btnSubmit"), Field(web, "txtDesc"), "", Field(web, "txtDetails"), "no title");
		Assert.Contains("A title is required.", web.Html);
		web.Post(strPage, Field(web, "btnSubmit"), Field(web, "txtDesc"), "added on the page", Field(web, "txtDetails"), "from the form");
		Assert.StartsWith("/VaultPro/ShowItem.aspx?pid=" + nPID + "&itemid=", web.Location);
		web.Follow();
		Assert.Contains("value=\"added on the page\"", web.Html);

		WebPageClient outsider = new WebPageClient(_server.TrackerUrl, new CookieContainer());
		outsider.Get("AddItemExternal.aspx?pid=" + nPID);
		outsider.Post("AddItemExternal.aspx?pid=" + nPID, Field(outsider, "btnSubmit"), Field(outsider, "txtDesc"), "from outside", Field(outsider, "txtDetails"), "x");
		// The external page does not redirect; it reports the new item's ID in its text.
		int nItemID = int.Parse(Regex.Match(Text(outsider), "The new Item ID is (\\d+)").Groups[1].Value);
		MantisItemFullDetail fd;
		Assert.Equal(0, _server.TrackerClient().ListItemFullDetails(nItemID, out fd));
		Assert.Equal("from outside", fd.Description);
		// An item filed without a login has reporter 0.
		Assert.Equal(0, fd.ReporterID);
	}

	[Fact]
	public void ShowItemEditsTheItemAndTakesCommentsAndAttachments()
	{
		MantisItem mine, nobodys;
		int nPID = AddProject(out mine, out nobodys);
		WebPageClient web = LoggedIn();
		string strPage = "ShowItem.aspx?pid=" + nPID + "&itemid=" + mine.ID;
		web.Get(strPage);
		// One save changes the description, sets the status list to value 3 with a change comment
		// and posts an empty details field; the checks below expect an empty Details and the
		// status "Resolved".
		web.Post(strPage, Field(web, "ButtonSave"), Field(web, "TextBoxDescription"), "renamed on the page", Field(web, "StatusListBox1"), "3",
			Field(web, "TextBoxChangeComment"), "resolved it", Field(web, "LinkNotationViewerDetails"), "");
		// The page is fetched again before each post so each form is built from the item's saved
		// state.
		web.Get(strPage);
		web.Post(strPage, Field(web, "AddEditCommentControl1$ButtonUpdate"), Field(web, "AddEditCommentControl1$TextBoxSubject"), "a page comment",
			Field(web, "AddEditCommentControl1$TextBoxDetails"), "its body");
		web.Get(strPage);
		web.PostFile(strPage, Field(web, "ButtonAddAttachment"), Regex.Match(web.Html, "name=\"([^\"]*\\$FileUpload1)\"").Groups[1].Value, "note.txt",
			Encoding.UTF8.GetBytes("attached text"), Field(web, "TextBoxAttDetails"), "a note");
		// The HTML after the upload is kept to check the download link the page shows.
		string strAttachments = web.Html;

		MantisItemFullDetail fd;
		Assert.Equal(0, _server.TrackerClient().ListItemFullDetails(mine.ID, out fd));
		Assert.Equal("renamed on the page", fd.Description);
		Assert.Equal("", fd.Details);
		Assert.Equal("Resolved", fd.Status);
		// The change comment from the save and the comment added through the control are both
		// stored as comments, in that order.
		Assert.Equal(new[] { "resolved it", "its body" }, fd.Comments.Cast<MantisItemComment>().Select(x => x.Content));
		MantisItemAttachment att = fd.Attachments.Cast<MantisItemAttachment>().Single();
		// In the HTML the link's ampersand is written as the &amp; entity.
		Assert.Contains("GetAttachment.aspx?msgid=" + att.MsgID + "&amp;attid=" + att.AttID, strAttachments);
		web.Get("GetAttachment.aspx?msgid=" + att.MsgID + "&attid=" + att.AttID);
		Assert.Equal("attached text", web.Html);
		// An attachment ID that doesn't belong to the message gets a 401 answer.
		web.Get("GetAttachment.aspx?msgid=" + att.MsgID + "&attid=" + (att.AttID + 1000));
		Assert.Equal(401, web.Status);
	}

	[Fact]
	public void ShowItemsTabsListTheAttachmentsAndTimeEntries()
	{
		MantisItem mine, nobodys;
		int nPID = AddProject(out mine, out nobodys);
		WebPageClient web = LoggedIn();
		string strPage = "ShowItem.aspx?pid=" + nPID + "&itemid=" + mine.ID;
		web.Get(strPage);
		web.PostFile(strPage, Field(web, "ButtonAddAttachment"), Regex.Match(web.Html, "name=\"([^\"]*\\$FileUpload1)\"").Groups[1].Value, "note.txt",
			Encoding.UTF8.GetBytes("attached text"), Field(web, "TextBoxAttDetails"), "a note");
		web.Get(strPage);
		// Logs three units of time with a comment from the item page.
		web.Post(strPage, Field(web, "ButtonAddEditTimeLogEntry"), Field(web, "TimeLogEntryDuration"), "3", Field(web, "TimeLogEntryComment"), "logged on the page");

		// Opened again, a click on a tab's header lists what the item holds.
		Func<string, string> click = strTab =>
		{
			web.Get(strPage);
			Match header = Regex.Match(web.Html, "__doPostBack\\(&#39;([^&]+TabContainer2)&#39;,&#39;(\\d)&#39;\\)\">" + strTab);
			return web.Post(strPage, "__x", "__EVENTTARGET", header.Groups[1].Value, "__EVENTARGUMENT", header.Groups[2].Value);
		};
		Assert.Matches("GetAttachment\\.aspx\\?msgid=\\d+&amp;attid=\\d+\">note.txt<", click("Attachments"));
		Assert.Contains("<td>logged on the page</td>", click("Time Tracking"));
	}

	[Fact]
	public void UserGroupsPickerStartsWithTheUsersGroupsAndSavesThem()
	{
		VaultLib.VaultUser u = _server.AddUser("ug");
		string strName = "ug" + Guid.NewGuid().ToString("N").Substring(0, 10);
		// Groups are inserted by SQL, whose RETURNING clause gives the new ID; the user starts as
		// a member of the "old" group only.
		int nOld = Convert.ToInt32(_server.Sql("sgmaster", "INSERT INTO groups (name) VALUES (@p0) RETURNING groupid", strName + "old"));
		int nNew = Convert.ToInt32(_server.Sql("sgmaster", "INSERT INTO groups (name) VALUES (@p0) RETURNING groupid", strName + "new"));
		_server.Sql("sgmaster", "INSERT INTO groupmembers (groupid, userid) VALUES (@p0, @p1)", nOld, u.UserID);
		WebPageClient web = LoggedIn();
		string strPage = "UserGroups.aspx?uid=" + u.UserID;
		Func<string> assigned = () => Regex.Match(web.Html, "<select[^>]*lbAssigned\"[^>]*>(.*?)</select>", RegexOptions.Singleline).Groups[1].Value;
		web.Get(strPage);
		Assert.Contains("value=\"" + nOld + "\"", assigned());
		// The left and right buttons only move entries between the two lists in the form; the
		// membership is written only by the save.
		web.Post(strPage, Field(web, "btnLeft"), Field(web, "lbAssigned"), nOld.ToString());
		web.Post(strPage, Field(web, "btnRight"), Field(web, "lbUnAssigned"), nNew.ToString());
		web.Post(strPage, Field(web, "ButtonSave"));
		web.Get(strPage);
		Assert.Contains("value=\"" + nNew + "\"", assigned());
		Assert.DoesNotContain("value=\"" + nOld + "\"", assigned());
		// count(*) comes back as a long; after the save only the new group still has a row for the
		// user.
		Assert.Equal(new[] { nNew }, new[] { nOld, nNew }.Where(g => (long)_server.Sql("sgmaster",
			"SELECT count(*) FROM groupmembers WHERE groupid = @p0 AND userid = @p1", g, u.UserID) == 1));
	}

	[Fact]
	public void GroupsGridListsTheProjectsGroupsAndModifiesOne()
	{
		MantisItem mine, nobodys;
		int nPID = AddProject(out mine, out nobodys);
		string strName = "grp" + Guid.NewGuid().ToString("N").Substring(0, 10);
		// A group owned by the project, owner type 'P' with the project's ID, so that the
		// project's group grid lists it.
		int nGID = Convert.ToInt32(_server.Sql("sgmaster", "INSERT INTO groups (name, ownertype, ownerid) VALUES (@p0, 'P', @p1) RETURNING groupid", strName, nPID));
		WebPageClient web = LoggedIn();
		web.Get("ProjectGroups.aspx?pid=" + nPID);
		Assert.Contains("<td>" + strName + "</td>", web.Html);
		web.Get("ModifyGroup.aspx?pid=" + nPID + "&gid=" + nGID);
		Assert.Contains("value=\"" + strName + "\"", web.Html);
		web.Post("ModifyGroup.aspx?pid=" + nPID + "&gid=" + nGID, Field(web, "ButtonSubmit"), Field(web, "txtGroupName"), strName + "x");
		web.Get("ProjectGroups.aspx?pid=" + nPID);
		Assert.Contains("<td>" + strName + "x</td>", web.Html);

		// Members are picked from the users, and the user's and the project's public groups from
		// the groups.
		VaultLib.VaultUser u = _server.AddUser("grp");
		web.Get("ModifyGroup.aspx?pid=" + nPID + "&gid=" + nGID);
		// The member is moved in through the nested user picker, and the submit stores it, as the
		// membership count shows.
		web.Post("ModifyGroup.aspx?pid=" + nPID + "&gid=" + nGID, Field(web, "ctrlEditUsers$btnRight"), Field(web, "ctrlEditUsers$lbUnAssigned"), u.UserID.ToString());
		web.Post("ModifyGroup.aspx?pid=" + nPID + "&gid=" + nGID, Field(web, "ButtonSubmit"));
		Assert.Equal(1L, _server.Sql("sgmaster", "SELECT count(*) FROM groupmembers WHERE groupid = @p0 AND userid = @p1", nGID, u.UserID));
		foreach (string strPage in new[] { "UserGroups.aspx?uid=" + u.UserID, "ProjectGroups.aspx?pid=" + nPID })
		{
			web.Get(strPage);
			// On each page the first unassigned option is moved right through the button whose
			// name is the list's with lbUnAssigned replaced, and must then open the assigned list;
			// nothing is saved here.
			Match list = Regex.Match(web.Html, "name=\"([^\"]*\\$lbUnAssigned)\"[^>]*>\\s*<option value=\"(\\d+)\"");
			web.Post(strPage, list.Groups[1].Value.Replace("lbUnAssigned", "btnRight"), list.Groups[1].Value, list.Groups[2].Value);
			Assert.Matches("<select[^>]*lbAssigned\"[^>]*>\\s*<option value=\"" + list.Groups[2].Value + "\"", web.Html);
		}
	}

	[Fact]
	public void ProjectGroupsKeepsThePublicGroupsWhoseMembersFileOnlyPublicItems()
	{
		MantisItem mine, nobodys;
		int nPID = AddProject(out mine, out nobodys);
		// The project is set to allow public items.
		_server.Sql("sgdragnet", "UPDATE projects SET allowpublicitems = true WHERE projectid = @p0", nPID);
		VaultLib.VaultUser u = _server.AddUser("pub");
		int nGID = Convert.ToInt32(_server.Sql("sgmaster", "INSERT INTO groups (name, ownertype, ownerid) VALUES (@p0, 'P', @p1) RETURNING groupid", "pub" + nPID, nPID));
		_server.Sql("sgmaster", "INSERT INTO groupmembers (groupid, userid) VALUES (@p0, @p1)", nGID, u.UserID);
		// Files an item from the given session and reads its access type through the service,
		// taking the item ID from the redirect.
		Func<WebPageClient, AccessType> add = web =>
		{
			web.Get("AddItem.aspx?pid=" + nPID);
			web.Post("AddItem.aspx?pid=" + nPID, Field(web, "btnSubmit"), Field(web, "txtDesc"), "filed", Field(web, "txtDetails"), "x");
			MantisItemFullDetail fd;
			_server.TrackerClient().ListItemFullDetails(int.Parse(Regex.Match(web.Location, "itemid=(\\d+)").Groups[1].Value), out fd);
			return fd.ItemAccessType;
		};
		// While the project has not taken the group, the member's item is Private.
		Assert.Equal(AccessType.Private, add(LoggedIn(u.Login, "pw")));

		WebPageClient admin = LoggedIn();
		string strPage = "ProjectGroups.aspx?pid=" + nPID;
		admin.Get(strPage);
		// Moving the group into the project's list and saving it makes the member's new items
		// Public, while the admin's stay Private.
		admin.Post(strPage, Field(admin, "btnRight"), Field(admin, "lbUnAssigned"), nGID.ToString());
		admin.Post(strPage, Field(admin, "ButtonSave"));
		admin.Get(strPage);
		Assert.Matches("<select[^>]*lbAssigned\"[^>]*>\\s*<option value=\"" + nGID + "\"", admin.Html);
		Assert.Equal(AccessType.Public, add(LoggedIn(u.Login, "pw")));
		Assert.Equal(AccessType.Private, add(admin));
	}

	[Fact]
	public void ErrorAndHelpPagesAnswer()
	{
		WebPageClient web = LoggedIn();
		// The error page shows a generic message.
		web.Get("error.aspx");
		Assert.Contains("An unknown error has occurred.", Text(web));
		web.Get("Help.aspx?hid=home");
		// A help ID redirects to the help page, with the topic page named in turl.
		Assert.Equal("/VaultPro/help/itemtrackingwebhelp.html?turl=Overview.html", web.Location);
	}
}
