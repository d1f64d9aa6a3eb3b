/*
 * Drives the tracker's DragnetWebService and ScriptingWebServices end to end, through clients
 * bound to the running site. ServerFixture supplies the URLs, the admin password and sessions
 * opened on the version control server. Each fact creates its own project with a unique name and
 * one milestone, so facts share the servers but not their data. Most service calls return a status
 * code, asserted to be 0 on success or a named MantisStatusCode on refusal. Calls with no valid
 * session instead throw a SOAP fault, which AssertFault matches by its code. AddItem relies on
 * AddItem2 writing the new ID back into its ref argument.
 */
using System;
using System.Linq;
using System.Web.Services.Protocols;
using MantisLib;
using VaultLib;
using Xunit;

/// <summary>
/// The work item tracker's web services, through the started site, on a session of the version
/// control server.
/// </summary>
[Collection("server")]
public class DragnetServiceTests
{
	/// <summary>
	/// Shared by every class in the "server" collection; xUnit passes it to the constructor, so the
	/// servers are started once for all of them.
	/// </summary>
	private readonly ServerFixture _server;

	public DragnetServiceTests(ServerFixture server)
	{
		_server = server;
	}

	/// <summary>
	/// Passes only when the action throws a SoapException whose message holds the code followed by
	/// a colon, e.g. "1006:". The colon keeps "1006" from matching inside a longer code such as
	/// "10060:".
	/// </summary>
	private static void AssertFault(string strCode, Action a)
	{
		Assert.Contains(strCode + ":", Assert.Throws<SoapException>(a).Message);
	}

	/// <summary>
	/// Returns the new project's ID and gives its only milestone through nMID. The ID is found by
	/// listing every project and picking the generated name, because AddProject returns only a
	/// status.
	/// </summary>
	private static int AddProject(DragnetServiceClient c, out int nMID)
	{
		// A GUID-based name never collides with other facts or earlier runs, which matters because
		// project names must be unique (see FailDBNameConflict below).
		string strName = "p" + Guid.NewGuid().ToString("N");
		Assert.Equal(0, c.AddProject(new MantisProject { Name = strName, Description = "tests" }));
		MantisProject[] projects;
		Assert.Equal(0, c.ListProjects(out projects));
		int nPID = projects.Single(p => p.Name == strName).ID;
		Assert.Equal(0, c.AddMilestone(nPID, new MantisMilestone(0, "1.0", "", new DateTime(2027, 1, 31), nPID)));
		MantisMilestone[] milestones;
		Assert.Equal(0, c.ListMilestones(nPID, out milestones));
		// Single throws unless the fresh project holds exactly the one milestone just added.
		nMID = milestones.Single().ID;
		return nPID;
	}

	/// <summary>
	/// The defaults assign the item to user 1, the admin as ListUsers shows, and give it status 2,
	/// which the other facts treat as open. Type, priority and platform are fixed values that the
	/// facts below never vary.
	/// </summary>
	private static MantisItem AddItem(DragnetServiceClient c, int nPID, int nMID, string strDescription, int nAssignee = 1, string strTags = "", int nStatus = 2)
	{
		MantisItem item = new MantisItem { ProjectID = nPID, MilestoneID = nMID, Description = strDescription, Details = "details of " + strDescription,
			TypeID = 2, StatusID = nStatus, PriorityID = 3, PlatformID = 1, AssigneeID = nAssignee, Tags = strTags };
		// AddItem2 takes the item by ref and must fill in its server-assigned ID; the next line
		// checks that the ID is positive.
		Assert.Equal(0, c.AddItem2(ref item));
		Assert.True(item.ID > 0);
		return item;
	}

	[Fact]
	public void CallsNeedASessionOfTheServerOrATicket()
	{
		DragnetServiceClient none = new DragnetServiceClient(_server.TrackerUrl + "DragnetWebService.asmx");
		MantisProject[] projects;
		// A client with no session ID or ticket at all is rejected with a fault, not a status
		// code.
		AssertFault("1006", () => none.ListProjects(out projects));
		// A random session ID that the server never issued fails the same way. CheckLoggedIn then
		// reports false rather than faulting.
		none.Auth.VaultSessionID = Guid.NewGuid().ToString();
		AssertFault("1006", () => none.ListProjects(out projects));
		Assert.False(none.CheckLoggedIn());

		DragnetServiceClient c = _server.TrackerClient();
		Assert.True(c.CheckLoggedIn());
		// The fixture's admin session resolves to user ID 1.
		Assert.Equal(1, c.GetLoggedInUserID());

		DragnetServiceClient plain = new DragnetServiceClient(_server.TrackerUrl + "DragnetWebService.asmx");
		string strTicket;
		// LoginPlainText reports a wrong password as a status code rather than a fault.
		Assert.Equal(MantisStatusCode.FailIncorrectPassword, plain.LoginPlainText("admin", "wrong", out strTicket));
		Assert.Equal(0, plain.LoginPlainText("admin", _server.AdminPassword, out strTicket));
		// The ticket from a plain-text login goes in Auth.Token, a second way to authenticate
		// besides VaultSessionID.
		plain.Auth.Token = strTicket;
		Assert.Equal(0, plain.ListProjects(out projects));
	}

	[Fact]
	public void ProjectsMilestonesAndCategoriesAreKept()
	{
		DragnetServiceClient c = _server.TrackerClient();
		int nMID;
		int nPID = AddProject(c, out nMID);
		MantisProject p;
		Assert.Equal(0, c.GetProject(nPID, out p));
		// Name uniqueness ignores case: the upper-cased name of an existing project is refused.
		Assert.Equal(MantisStatusCode.FailDBNameConflict, c.AddProject(new MantisProject { Name = p.Name.ToUpper() }));
		p.Description = "changed";
		// ModifyProject sends back the whole object read by GetProject, with only Description
		// changed.
		Assert.Equal(0, c.ModifyProject(p));
		Assert.Equal(0, c.GetProject(nPID, out p));
		Assert.Equal("changed", p.Description);

		MantisMilestone m;
		Assert.Equal(0, c.GetMilestone(nPID, nMID, out m));
		m.Label = "1.1";
		Assert.Equal(0, c.ModifyMilestone(nPID, m));
		Assert.Equal(0, c.GetMilestone(nPID, nMID, out m));
		Assert.Equal("1.1", m.Label);
		// The category is passed with ID 0, so the server assigns one; ListCategories must then
		// return exactly this category.
		Assert.Equal(0, c.AddCategory(nPID, new MantisCategory(0, nPID, "UI", 0, "", 0, "", "")));
		MantisCategory[] categories;
		Assert.Equal(0, c.ListCategories(nPID, out categories));
		MantisCategory cat = categories.Single();
		cat.Label = "GUI";
		Assert.Equal(0, c.ModifyCategory(nPID, cat));
		Assert.Equal(0, c.GetCategory(nPID, cat.ID, out cat));
		Assert.Equal("GUI", cat.Label);
		Assert.Equal(0, c.DeleteCategory(nPID, cat.ID));
		// A deleted category reports the generic FailIDNotFound, while a deleted project reports
		// FailProjectIDNotFound (see the end of this fact).
		Assert.Equal(MantisStatusCode.FailIDNotFound, c.GetCategory(nPID, cat.ID, out cat));

		// A milestone with open items stays; once they are resolved it goes.
		MantisItem item = AddItem(c, nPID, nMID, "open one");
		Assert.Equal(MantisStatusCode.FailMilestonesAssignedToOpenItems, c.DeleteMilestone(nPID, nMID));
		// Status 3 reads as "Resolved" in ItemsAreAddedModifiedAndListed; it is what lets the
		// milestone be deleted.
		item.StatusID = 3;
		Assert.Equal(0, c.ModifyItem(item));
		Assert.Equal(0, c.DeleteMilestone(nPID, nMID));
		// Deleting the same milestone a second time is refused with FailMilestoneNotInProject.
		Assert.Equal(MantisStatusCode.FailMilestoneNotInProject, c.DeleteMilestone(nPID, nMID));

		Assert.Equal(0, c.DeleteProject(nPID));
		Assert.Equal(MantisStatusCode.FailProjectIDNotFound, c.GetProject(nPID, out p));
	}

	[Fact]
	public void FieldValuesAndUsersAreListed()
	{
		DragnetServiceClient c = _server.TrackerClient();
		MantisStatus[] statuses;
		Assert.Equal(0, c.ListStatusValues(out statuses));
		// Only statuses whose meaning is Open are kept, and they must come in the order
		// Unconfirmed, Open.
		Assert.Equal(new[] { "Unconfirmed", "Open" }, statuses.Where(s => s.StatusMeaning == ItemStatusType.Open).Select(s => s.Label));
		MantisItemType[] types;
		Assert.Equal(0, c.ListTypes(out types));
		Assert.Contains(types, t => t.ID == (int)ItemTypeVal.Bug && t.Label == "Bug");
		MantisPlatform[] platforms;
		Assert.Equal(0, c.ListPlatforms(out platforms));
		MantisPriority[] priorities;
		Assert.Equal(0, c.ListPriorities(out priorities));
		Assert.Equal("Urgent", priorities.Single(x => x.ID == (int)PriorityVal.Urgent).Label);
		MantisCustomLabel[] labels;
		Assert.Equal(0, c.ListCustomLabels(out labels));
		Assert.Equal(2, labels.Length);
		MantisTimeUnit[] units;
		MantisTimeLogType[] logTypes;
		Assert.Equal(0, c.ListTimeUnitsAndTimeLogTypes(out units, out logTypes));
		Assert.Contains(units, u => u.Label == "Hours");
		Assert.NotEmpty(logTypes);
		// A user created through the admin service must appear in ListUsers(0), labelled by its
		// login, alongside the admin with ID 1.
		VaultUser u1 = _server.AddUser("dn");
		MantisUser[] users;
		Assert.Equal(0, c.ListUsers(0, out users));
		Assert.Contains(users, x => x.ID == 1 && x.Label == "admin");
		Assert.Contains(users, x => x.ID == u1.UserID && x.Label == u1.Login);
	}

	[Fact]
	public void ItemsAreAddedModifiedAndListed()
	{
		DragnetServiceClient c = _server.TrackerClient();
		VaultUser other = _server.AddUser("dn");
		int nMID;
		int nPID = AddProject(c, out nMID);
		MantisItem mine = AddItem(c, nPID, nMID, "mine");
		MantisItem theirs = AddItem(c, nPID, nMID, "theirs", other.UserID);
		MantisItem blank = new MantisItem { ProjectID = nPID, Description = " ", StatusID = 2 };
		// An item with only a blank description, and no milestone, type or assignee, is refused
		// with InvalidData.
		Assert.Equal(MantisStatusCode.InvalidData, c.AddItem2(ref blank));

		MantisItemExpanded[] items;
		CloudColl clouds;
		// The items come in descending ID order here, so "theirs", added later, is first. Passing
		// true fills in Details.
		Assert.Equal(0, c.ListOpenItems(nPID, true, out items, out clouds));
		Assert.Equal(new[] { theirs.ID, mine.ID }, items.Select(i => i.ID));
		Assert.Equal("details of mine", items[1].Details);
		// ListMyOpenItems keeps only the items assigned to the session's user. Passing false
		// leaves Details empty.
		Assert.Equal(0, c.ListMyOpenItems(nPID, false, out items, out clouds));
		Assert.Equal(new[] { mine.ID }, items.Select(i => i.ID));
		Assert.Equal("", items[0].Details);
		Assert.True(c.IsItemIDValid(mine.ID));

		MantisItem edit;
		Assert.Equal(0, c.ListItemForEdit(mine.ID, out edit));
		edit.Description = "mine, renamed";
		// Status 3 closes the item: it leaves the open list at the next ListOpenItems and reads as
		// "Resolved" in full details.
		edit.StatusID = 3;
		Assert.Equal(0, c.ModifyItem(edit));
		MantisItemFullDetail fd;
		Assert.Equal(0, c.ListItemFullDetails(mine.ID, out fd));
		Assert.Equal("mine, renamed", fd.Description);
		Assert.Equal("Resolved", fd.Status);
		Assert.Equal("admin", fd.Reporter);
		Assert.Equal(0, c.ListOpenItems(nPID, false, out items, out clouds));
		Assert.Equal(new[] { theirs.ID }, items.Select(i => i.ID));
		AuditTrail[] audit;
		Assert.Equal(0, c.ListItemAudit(mine.ID, out audit));
		// Each audit row holds one changed field with its old and new value. The rows are sorted
		// descending as strings, so the assertion does not depend on the order the service returns
		// them in.
		Assert.Equal(new[] { "STATUS:2>3", "DESCRIPTION:mine>mine, renamed" },
			audit.Select(a => a.FieldName + ":" + a.OldValue + ">" + a.NewValue).OrderByDescending(s => s));
		// int.MaxValue serves as an ID that no item has.
		Assert.Equal(MantisStatusCode.FailItemIDNotFound, c.ListItemFullDetails(int.MaxValue, out fd));
	}

	[Fact]
	public void CommentsAttachmentsAndTimeLogGoWithTheItem()
	{
		DragnetServiceClient c = _server.TrackerClient();
		int nMID;
		int nPID = AddProject(c, out nMID);
		MantisItem item = AddItem(c, nPID, nMID, "with parts");
		// The comment, attachment record and time log entry all ride along on the single
		// ModifyItem call, rather than separate calls.
		item.ChangeComment = new MantisItemComment(item.ID, 0, "", "first", "the first comment");
		item.AddedAttachments = new MantisItemAttachmentFullDetailColl();
		item.AddedAttachments.Add(new MantisItemAttachmentFullDetail { FileName = "log.txt", Description = "a log", ContentType = "text/plain" });
		item.AddedTimeLogEntries = new MantisItemTimeLogEntryFullDetailColl();
		// Two units of unit ID 2 total 120 minutes (see the TimeLogDurationTotalMinutes assertion
		// below), so that unit counts hours.
		item.AddedTimeLogEntries.Add(new MantisItemTimeLogEntryFullDetail { TimeLogDate = DateTime.Today, TimeLogDurationValue = 2, TimeLogDurationUnitID = 2, TimeLogTypeID = 1 });
		Assert.Equal(0, c.ModifyItem(item));
		// AddItemComment needs only the item's ID on the item argument.
		Assert.Equal(0, c.AddItemComment(new MantisItem { ID = item.ID }, new MantisItemComment { Subject = "second", Content = "the second comment" }));

		MantisItemFullDetail fd;
		Assert.Equal(0, c.ListItemFullDetails(item.ID, out fd));
		MantisItemComment[] comments = fd.Comments.Cast<MantisItemComment>().ToArray();
		Assert.Equal(new[] { "first", "second" }, comments.Select(x => x.Subject));
		Assert.All(comments, x => Assert.Equal("admin", x.UserLogin));
		Assert.Equal("admin", fd.LastCommentedUser);
		Assert.Equal(120, fd.TimeLogEntries.Single().TimeLogDurationTotalMinutes);
		MantisItemAttachmentFullDetail att;
		// An attachment is found through the message it belongs to. The item's own MsgID finds it,
		// while the first comment's MsgID gives FailAttIDNotFound.
		Assert.Equal(0, c.ListAttachmentInfo(fd.MsgID, fd.AllAttachments[0].AttID, out att));
		Assert.Equal("log.txt", att.FileName);
		Assert.Equal(MantisStatusCode.FailAttIDNotFound, c.ListAttachmentInfo(comments[0].MsgID, att.AttID, out att));

		comments[1].Content = "edited";
		Assert.Equal(0, c.ModifyItemComment(comments[1]));
		Assert.Equal(0, c.DeleteItemComment(item.ID, comments[0].MsgID));
		// Deleting the same comment twice gives FailMsgIDNotFound the second time. Afterwards only
		// the edited second comment is left.
		Assert.Equal(MantisStatusCode.FailMsgIDNotFound, c.DeleteItemComment(item.ID, comments[0].MsgID));
		Assert.Equal(0, c.ListItemFullDetails(item.ID, out fd));
		Assert.Equal(new[] { "edited" }, fd.Comments.Cast<MantisItemComment>().Select(x => x.Content));
	}

	[Fact]
	public void QueriesFilterSortAndAreSaved()
	{
		DragnetServiceClient c = _server.TrackerClient();
		int nMID;
		int nPID = AddProject(c, out nMID);
		MantisItem a = AddItem(c, nPID, nMID, "crash on save", 1, "ui crash");
		MantisItem b = AddItem(c, nPID, nMID, "slow save", 1, "perf");
		MantisItem d = AddItem(c, nPID, nMID, "crash on load", 1, "crash", 3);
		// Pins every filter to this fact's project, so items from other facts never match. Returns
		// the IDs in the order the service gives them.
		Func<MantisItemQueryFilter, int[]> run = qf =>
		{
			qf.Projects = new[] { nPID };
			MantisItemExpanded[] items;
			CloudColl clouds;
			Assert.Equal(0, c.QueryItems(qf, false, out items, out clouds));
			return items.Select(i => i.ID).ToArray();
		};
		// The resolved item d still matches, because no status criterion is set.
		Assert.Equal(new[] { a.ID, d.ID }, run(new MantisItemQueryFilter { Keywords = "crash", KeywordAreas = MantisItemQueryFilterKeywordAreas.Description }));
		// By default every keyword must appear: only a's description holds both "crash" and
		// "save".
		Assert.Equal(new[] { a.ID }, run(new MantisItemQueryFilter { Keywords = "crash save", KeywordAreas = MantisItemQueryFilterKeywordAreas.Description }));
		// With AllInclusiveKeywords false, any single keyword suffices, so all three items match.
		Assert.Equal(new[] { a.ID, b.ID, d.ID }, run(new MantisItemQueryFilter { Keywords = "crash save", AllInclusiveKeywords = false }));
		// Tag matching ignores case: "UI" finds a's tag "ui", and "perf" finds b.
		Assert.Equal(new[] { a.ID, b.ID }, run(new MantisItemQueryFilter { AnyTags = new[] { "UI", "perf" } }));
		// AllTags needs every listed tag, which only a carries.
		Assert.Equal(new[] { a.ID }, run(new MantisItemQueryFilter { AllTags = new[] { "crash", "ui" } }));
		// Sorting on "Item ID" with false reverses the ascending order that the unsorted queries
		// above return.
		Assert.Equal(new[] { d.ID, b.ID, a.ID }, run(new MantisItemQueryFilter { Sorts = new[] { new MantisItemQuerySort("Item ID", false) } }));
		// Statuses 1 and 2 leave out d, which was filed with status 3.
		MantisItemQueryFilter open = new MantisItemQueryFilter { Statuses = new[] { 1, 2 } };
		Assert.Equal(new[] { a.ID, b.ID }, run(open));

		SavedQuery sq = new SavedQuery();
		// SaveQuery fills sq with the stored query, including the QueryID that the later calls
		// use.
		Assert.Equal(0, c.SaveQuery("open ones", open, ref sq));
		SavedQuery[] queries = null;
		Assert.Equal(0, c.ListSavedQueries(nPID, ref queries));
		Assert.Equal(new[] { "open ones" }, queries.Select(q => q.Name));
		MantisItemExpanded[] found;
		CloudColl clouds2;
		Assert.Equal(0, c.RunSavedQuery(sq.QueryID, false, ref sq, out found, out clouds2));
		Assert.Equal(new[] { a.ID, b.ID }, found.Select(i => i.ID));
		sq.Name = "crashes";
		sq.QueryFilter.Keywords = "crash";
		// ModifyQuery stores the new name and the changed filter together.
		Assert.Equal(0, c.ModifyQuery(sq));
		SavedQuery got = new SavedQuery();
		Assert.Equal(0, c.GetSavedQuery(sq.QueryID, ref got));
		Assert.Equal("crashes", got.Name);
		Assert.Equal("crash", got.QueryFilter.Keywords);

		// Another user's query is not found by anyone else.
		VaultUser u = _server.AddUser("dn");
		DragnetServiceClient other = _server.TrackerClient(u.Login, "pw");
		Assert.Equal(MantisStatusCode.FailIDNotFound, other.GetSavedQuery(sq.QueryID, ref got));
		Assert.Equal(MantisStatusCode.FailIDNotFound, other.DeleteQuery(sq.QueryID));
		// The owner can still delete the query, after which it is not found for them either.
		Assert.Equal(0, c.DeleteQuery(sq.QueryID));
		Assert.Equal(MantisStatusCode.FailIDNotFound, c.GetSavedQuery(sq.QueryID, ref got));
	}

	[Fact]
	public void SummariesCountTheMilestonesItems()
	{
		DragnetServiceClient c = _server.TrackerClient();
		int nMID;
		int nPID = AddProject(c, out nMID);
		AddItem(c, nPID, nMID, "one", 1, "ui crash");
		AddItem(c, nPID, nMID, "two", 1, "ui");
		AddItem(c, nPID, nMID, "three", 1, "old", 3);
		MilestoneSummary[] summaries;
		// A summary by "Status" gives one entry per milestone (one here), counting that
		// milestone's items per status label.
		Assert.Equal(0, c.ListSummaries(nPID, "Status", out summaries));
		Assert.Equal(new[] { "Open:2", "Resolved:1" }, summaries.Single().SummaryItems.Cast<SummaryItem>().Select(s => s.Label + ":" + s.Count));
		// An unknown column name is refused with a status code rather than a fault.
		Assert.Equal(MantisStatusCode.FailInvalidSummaryColumn, c.ListSummaries(nPID, "Nothing", out summaries));
		MilestoneAaG[] aag;
		Assert.Equal(0, c.ListAtAGlance(nPID, out aag));
		// MyOpen equals Open because every item is assigned to user 1, the caller. Unassigned is 0
		// since each item has an assignee.
		Assert.Equal(new[] { 2, 1, 2, 0, 0, 0 }, new[] { aag[0].Open, aag[0].Unresolved, aag[0].MyOpen, aag[0].MyUnresolved, aag[0].Urgent, aag[0].Unassigned });
		CloudItem[][] tags;
		Assert.Equal(0, c.GetOpenItemTags(nPID, true, 10, out tags));
		// The cloud counts only open items: the resolved item's tag "old" is absent, and "ui" has
		// size 2 because two open items carry it. The pages are flattened before comparing.
		Assert.Equal(new[] { "crash:1", "ui:2" }, tags.SelectMany(p => p).Select(t => t.Name + ":" + t.Size));
	}

	[Fact]
	public void SourceControlCheckInsCommentAndResolveItems()
	{
		DragnetServiceClient c = _server.TrackerClient();
		int nMID;
		int nPID = AddProject(c, out nMID);
		MantisItem a = AddItem(c, nPID, nMID, "fix me");
		MantisItem b = AddItem(c, nPID, nMID, "note me");
		MantisItemComment comment = new MantisItemComment { Subject = "check-in", Content = "fixed in 12" };
		// Passing true resolves the item as well as commenting; a's StatusID of 3 below shows
		// this.
		Assert.Equal(new[] { 0 }, c.UpdateItemsFromSCC(new[] { a.ID }, comment, true));
		// Each result stands at the place of its ID; an ID of 0 finds no item.
		Assert.Equal(new[] { 1, 0 }, c.UpdateItemsFromSCC(new[] { 0, a.ID }, null, true));
		// Passing false adds the comment but leaves b at status 2.
		Assert.Equal(new[] { 0 }, c.UpdateItemsFromSCC(new[] { b.ID }, comment, false));
		Assert.Equal(new[] { 0 }, c.AddCheckinComments(new[] { new MantisItem { ID = b.ID } }, new MantisItemComment { Subject = "again", Content = "more" }));
		MantisItemFullDetail fa, fb;
		Assert.Equal(0, c.ListItemFullDetails(a.ID, out fa));
		Assert.Equal(0, c.ListItemFullDetails(b.ID, out fb));
		Assert.Equal(3, fa.StatusID);
		Assert.Equal(2, fb.StatusID);
		// a still holds just one comment, so the call with a null comment added none.
		Assert.Equal(new[] { "check-in" }, fa.Comments.Cast<MantisItemComment>().Select(x => x.Subject));
		Assert.Equal(new[] { "check-in", "again" }, fb.Comments.Cast<MantisItemComment>().Select(x => x.Subject));

		fb.Description = "noted";
		Assert.Equal(0, c.ModifyItemFromSCC(fb, new MantisItemComment { Subject = "scc", Content = "from scc" }));
		b.StatusID = 4;
		a.StatusID = 4;
		// b is the object from AddItem, so it still carries the description "note me". The check
		// below shows that description in place, not the "noted" sent through ModifyItemFromSCC.
		Assert.Equal(0, c.BatchModifyItems(new[] { a, b }, new MantisItemComment { Subject = "batch", Content = "verified" }));
		Assert.Equal(0, c.ListItemFullDetails(b.ID, out fb));
		Assert.Equal(4, fb.StatusID);
		Assert.Equal("note me", fb.Description);
		// The comments accumulate in the order of the calls that added them.
		Assert.Equal(new[] { "check-in", "again", "scc", "batch" }, fb.Comments.Cast<MantisItemComment>().Select(x => x.Subject));
	}

	[Fact]
	public void ScriptingServiceGivesItemDetailsAndTags()
	{
		DragnetServiceClient c = _server.TrackerClient();
		int nMID;
		int nPID = AddProject(c, out nMID);
		// The tag includes the project ID, so the autocomplete lookup below finds only this fact's
		// tag.
		MantisItem item = AddItem(c, nPID, nMID, "<b>bold</b> title", 1, "zebra" + nPID);
		// Reuses the tracker client's cookie container, so the scripting calls carry the same
		// cookies.
		ScriptingServiceClient s = new ScriptingServiceClient(_server.TrackerUrl + "ScriptingWebServices.asmx", c.CookieContainer);
		string strHtml = s.GetItemDetails(item.ID.ToString());
		// The returned HTML escapes the markup in the description and details rather than
		// rendering it.
		Assert.Contains("<h1>Item " + item.ID + " - &lt;b&gt;bold&lt;/b&gt; title</h1>", strHtml);
		Assert.Contains("<b>Details:  </b>details of &lt;b&gt;bold&lt;/b&gt; title<br>", strHtml);
		Assert.Equal(new[] { "zebra" + nPID }, s.GetAutoCompleteTags("zebra" + nPID, 10, null));
	}
}
