/*
 * Drives the admin web pages the way a browser would. Each test opens a page with Get, posts its
 * buttons and fields through a WebPageClient that carries the admin's login cookies, then checks
 * form fields, the page's message boxes, database rows read with _server.Sql, or downloaded files.
 * Tests make their own repositories, users and GUID-named groups, so they don't depend on each
 * other's data.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using VaultLib;
using Xunit;

/// <summary>
/// The admin pages of the site, opened and posted on the session of the admin's SOAP login.
/// </summary>
public partial class VaultServiceTxTests
{
	/// <summary>
	/// The cookie container comes from the admin SOAP client, so page requests run in that client's
	/// login session; each call builds its page client on whatever _server.AdminServiceClient()
	/// returns.
	/// </summary>
	private WebPageClient AdminPages()
	{
		return new WebPageClient(_server.BaseUrl, _server.AdminServiceClient().CookieContainer);
	}

	[Fact]
	public void TheFindInFilesPageSetsTheIndexingThroughTheIndexService()
	{
		int nRepID = _server.AddRepository("PageIndex");
		// Two files are committed so the page's indexed-file count has a known value, 2.
		Commit(_server.AdminClient(), nRepID, new[] { Add("$/a.txt"), Add("$/b.txt") }, "a", "b");
		string strPage = "Admin/FindInFilesPage.aspx?repid=" + nRepID;
		WebPageClient web = AdminPages();

		web.Get(strPage);
		// A new repository starts at status value 3; the purge check below shows that 3 means
		// indexing is off.
		Assert.Equal("3", WebPageClient.Fields(web.Html)["_rbFindInFilesStatus"]);
		web.Post(strPage, "_btnSave", "_rbFindInFilesStatus", "1");
		Assert.Empty(web.Messages("error"));
		Assert.Single(web.Messages("information"));
		web.Get(strPage);
		Assert.Equal("1", WebPageClient.Fields(web.Html)["_rbFindInFilesStatus"]);
		// Turning indexing on indexes both committed files before the page is loaded again.
		Assert.Contains("Indexed 2 files.", web.Html);
		web.Post(strPage, "_btnSave", "_rbFindInFilesStatus", "3", "_chkPurgeData", "on");
		// The purge result appears only in the status message stored in repositoryindexinfo, so
		// the check reads that row.
		Assert.Equal("Indexing off; the index was purged.", _server.Sql("sgvault", "SELECT laststatusmessage FROM repositoryindexinfo WHERE repid = @p0", nRepID));

		// A user without admin rights, logged in with password "pw", gets 403 on the same page.
		WebPageClient user = new WebPageClient(_server.BaseUrl, Login(AddUser().Login, "pw").CookieContainer);
		user.Get(strPage);
		Assert.Equal(403, user.Status);
	}

	[Fact]
	public void TheRebindPageBindsTheSolutionsUnderAFolderToTheServerURL()
	{
		int nRepID = _server.AddRepository("PageRebind");
		// The trailing strings pair with the items in order: null goes with the folder entry, and
		// the solution and the first project name the old server URL, while lib.csproj names none.
		Commit(_server.AdminClient(), nRepID, new[] { Add("$/src", true), Add("$/src/app.sln"), Add("$/src/app.csproj"), Add("$/src/lib.csproj") },
			null, "Project\r\n\tSccAuxPath = http://old/VaultService\r\n", "<SccAuxPath>http://old/VaultService</SccAuxPath>", "<Project />");
		// M is the name prefix that the page's controls get inside the MainContent placeholder;
		// every posted field name needs it.
		string strPage = "Admin/Rebind.aspx?repid=" + nRepID, M = "ctl00$MainContent$";
		WebPageClient web = AdminPages();

		web.Get(strPage);
		Assert.EndsWith("/VaultService", WebPageClient.Fields(web.Html)[M + "TextBoxServerURL"]);
		// Step one picks the folder and step two sets the new URL; the page then shows one result
		// row per solution or project file.
		web.Post(strPage, M + "Panel1NextButton", M + "WebRepository1$Folders", "$/src");
		web.Post(strPage, M + "ButtonPanel2", M + "TextBoxServerURL", "http://new/VaultService");
		// The regex reads each row's path and its status cell. lib.csproj has no URL to replace,
		// so it fails to bind; the expected rows are listed in the order the page gives them.
		Assert.Equal(new[] { "$/src/app.csproj:Bound to http://new/VaultService", "$/src/app.sln:Bound to http://new/VaultService", "$/src/lib.csproj:Failed to Bind" },
			Regex.Matches(web.Html, @"<td>\s*(\$/\S*)\s*<input.*?</td><td>(.*?)</td>", RegexOptions.Singleline).Cast<Match>().Select(m => m.Groups[1].Value + ":" + m.Groups[2].Value));
		// Builds name/value pairs that tick every row's CheckBoxSelectItem with "on".
		string[] boxes = Regex.Matches(web.Html, "name=\"([^\"]*CheckBoxSelectItem)\"").Cast<Match>().SelectMany(m => new[] { m.Groups[1].Value, "on" }).ToArray();
		web.Post(strPage, M + "ButtonRebind", boxes);
		// Only the two files that were bound are committed.
		Assert.Contains("Committed changes to 2 solutions and projects.", web.Html);

		var files = Download(nRepID, "$/src", 0);
		Assert.Equal("Project\r\n\tSccAuxPath = http://new/VaultService\r\n", files["src/app.sln"]);
		Assert.Equal("<SccAuxPath>http://new/VaultService</SccAuxPath>", files["src/app.csproj"]);
		// The project that failed to bind keeps its original content.
		Assert.Equal("<Project />", files["src/lib.csproj"]);
	}

	[Fact]
	public void TheUserAccessRightsPageListsAUsersRightsPerRepository()
	{
		VaultUser u = AddUser();
		int nUserID = Convert.ToInt32(_server.Sql("sgmaster", "SELECT userid FROM users WHERE login = @p0", u.Login));
		int nRepID = _server.AddRepository("PageRights");
		string strRepName = (string)_server.Sql("sgvault", "SELECT name FROM repositories WHERE repid = @p0", nRepID);
		VaultAdminServiceClient adm = _server.AdminServiceClient();
		// The test expects 0 from both admin calls. The folder right 3 shows up on the page as a
		// bare number next to the repository name.
		Assert.Equal(0, adm.AddRepositoryAccess(nRepID, nUserID, false, VaultRepositoryAccess.ReadOnly));
		Assert.Equal(0, adm.AddRights(new[] { new VaultFolderRightsItem { RepID = nRepID, Path = "$/src", ID = nUserID, Rights = 3 } }));

		WebPageClient web = AdminPages();
		web.Get("Admin/UserAccessRights.aspx?uid=" + nUserID);
		Assert.Contains("<h2>" + u.Login + " Access Rights</h2>", web.Html);
		Assert.Contains("<td>" + strRepName + "</td><td>ReadOnly</td>", web.Html);
		Assert.Contains("<td>" + strRepName + "</td><td>$/src</td><td>3</td>", web.Html);
	}

	[Fact]
	public void TheEmailSettingsPageSavesTheSettingsAndSendsATestMessage()
	{
		WebPageClient web = AdminPages();
		web.Get("EmailSettings.aspx");
		web.Post("EmailSettings.aspx", "ButtonSave", "TextBoxSMTPServer", "127.0.0.1", "TextBoxSMTPPort", _server.SmtpPort,
			"TextBoxFromAddress", "server@example.org", "TextBoxDigestSendTime", "20:30", "CheckBoxUseSSL", null, "TextBoxSMTPPassword", "smtp-secret");
		Assert.Equal("The settings have been saved.", Assert.Single(web.Messages("success")));
		// The SMTP password must not show up in the page, either after saving or on a fresh load.
		Assert.DoesNotContain("smtp-secret", web.Html);
		web.Get("EmailSettings.aspx");
		Assert.DoesNotContain("smtp-secret", web.Html);
		Assert.Equal("server@example.org|20:30", WebPageClient.Fields(web.Html)["TextBoxFromAddress"] + "|" + WebPageClient.Fields(web.Html)["TextBoxDigestSendTime"]);

		// An empty test address is refused with an error before anything is sent.
		web.Post("EmailSettings.aspx", "ButtonSendTestEmail", "TestEmailAddress", "");
		Assert.Contains("valid email address", Assert.Single(web.Messages("error")));
		// A random address lets Assert.Single find exactly this test's message among the mail
		// files.
		string strTo = Guid.NewGuid().ToString("N") + "@example.org";
		web.Post("EmailSettings.aspx", "ButtonSendTestEmail", "TestEmailAddress", strTo);
		Assert.Equal("The email was successfully sent.", Assert.Single(web.Messages("success")));
		Assert.Single(Directory.GetFiles(Path.Combine(ServerFixture.Root, "run", "mail")), f => File.ReadAllText(f).Contains("X-To: " + strTo));
	}

	[Fact]
	public void TheGroupPageAddsAGroupAndChangesItsMembers()
	{
		VaultUser u = AddUser();
		string strUserID = _server.Sql("sgmaster", "SELECT userid FROM users WHERE login = @p0", u.Login).ToString();
		WebPageClient web = AdminPages();
		web.Get("Group.aspx?gid=new");
		// A blank name and a name with a slash are both refused with a single error each.
		web.Post("Group.aspx?gid=new", "ButtonSubmit", "TextBoxName", " ");
		Assert.Equal("You must enter a group name.", Assert.Single(web.Messages("error")));
		web.Post("Group.aspx?gid=new", "ButtonSubmit", "TextBoxName", "a/b");
		Assert.Contains("alphanumeric", Assert.Single(web.Messages("error")));

		string strName = "g" + Guid.NewGuid().ToString("N").Substring(0, 10);
		// The user is moved into the group with a separate post before the submit that names the
		// group; a successful submit answers with a 302 redirect.
		web.Post("Group.aspx?gid=new", "ButtonArrowRight", "ListBoxUsersNotInGroup", strUserID);
		web.Post("Group.aspx?gid=new", "ButtonSubmit", "TextBoxName", strName, "TextBoxDescription", "d");
		Assert.Equal(302, web.Status);
		int nGroupID = (int)_server.Sql("sgmaster", "SELECT groupid FROM groups WHERE name = @p0", strName);
		// string_agg joins the members' logins, so a group with exactly this user gives just that
		// login.
		Assert.Equal(u.Login, _server.Sql("sgmaster", "SELECT string_agg(u.login, ',') FROM groupmembers m JOIN users u ON u.userid = m.userid WHERE m.groupid = @p0", nGroupID));

		web.Get("Group.aspx?gid=" + nGroupID);
		web.Post("Group.aspx?gid=" + nGroupID, "ButtonArrowLeft", "ListBoxUsersInGroup", strUserID);
		web.Post("Group.aspx?gid=" + nGroupID, "ButtonSubmit");
		// count(*) comes back as a long, so the expected value is 0L.
		Assert.Equal(0L, _server.Sql("sgmaster", "SELECT count(*) FROM groupmembers WHERE groupid = @p0", nGroupID));

		// A group id that doesn't exist still answers 200, and the failure appears only as an
		// error message on the page.
		web.Get("Group.aspx?gid=" + int.MaxValue);
		Assert.Equal(200, web.Status);
		Assert.StartsWith("An error occurred loading the group details: ", Assert.Single(web.Messages("error")));
	}

	[Fact]
	public void ANewRepositoryGroupIsSharedWithNoOtherRepository()
	{
		int nRepID = _server.AddRepository("PageGroupOwner"), nOtherID = _server.AddRepository("PageGroupOther");
		string strPage = "Group.aspx?gid=new&repid=" + nRepID, strName = "g" + Guid.NewGuid().ToString("N").Substring(0, 10);
		WebPageClient web = AdminPages();
		web.Get(strPage);
		var fields = WebPageClient.Fields(web.Html);
		// Finds the other repository's access row by its hidden repid field, then its dropdown by
		// swapping the field name's suffix; a new group starts at "No access" there.
		string strRow = fields.Single(f => f.Key.EndsWith("$HiddenFieldRepID") && f.Value == nOtherID.ToString()).Key;
		Assert.Equal("No access", fields[strRow.Replace("HiddenFieldRepID", "DropDownListAccessLevel")]);

		web.Post(strPage, "ButtonSubmit", "TextBoxName", strName);
		Assert.Equal(302, web.Status);
		// Saving without touching that row stores permission 0 for the other repository.
		Assert.Equal(0, Convert.ToInt32(_server.Sql("sgmaster", "SELECT s.permission FROM groupshares s JOIN groups g ON g.groupid = s.groupid WHERE g.name = @p0 AND s.shareid = @p1", strName, nOtherID)));
	}
}
