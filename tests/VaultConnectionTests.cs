/*
 * Drives a VaultConnection logged in as admin at client access level. Tracker items and saved
 * queries made through the tracker service are read and deleted through the connection. Label,
 * history and deleted-object calls go through the connection's own VaultService, and an
 * unreachable URL must fail at login with the library's message.
 */
using System;
using System.Linq;
using MantisLib;
using VaultClientNetLib;
using VaultLib;
using Xunit;

/// <summary>
/// The client library's VaultConnection against the started server and tracker.
/// </summary>
public partial class VaultServiceTxTests
{
	private VaultConnection Connect()
	{
		VaultConnection conn = new VaultConnection();
		Assert.Equal(0, conn.Login(_server.BaseUrl, "admin", _server.AdminPassword, VaultConnection.AccessLevelType.Client));
		return conn;
	}

	[Fact]
	public void TheConnectionHandsItsSessionToTheTracker()
	{
		DragnetServiceClient c = _server.TrackerClient();
		string strName = "cn" + Guid.NewGuid().ToString("N").Substring(0, 10);
		Assert.Equal(0, c.AddProject(new MantisProject { Name = strName }));
		MantisProject[] projects;
		c.ListProjects(out projects);
		int nPID = projects.Single(p => p.Name == strName).ID;
		MantisItem mine = new MantisItem { ProjectID = nPID, Description = "mine", StatusID = 2, AssigneeID = 1 };
		MantisItem nobodys = new MantisItem { ProjectID = nPID, Description = "nobodys", StatusID = 2 };
		Assert.Equal(0, c.AddItem2(ref mine));
		Assert.Equal(0, c.AddItem2(ref nobodys));
		SavedQuery sq = new SavedQuery();
		Assert.Equal(0, c.SaveQuery("to delete", new MantisItemQueryFilter { Projects = new[] { nPID } }, ref sq));

		VaultConnection conn = Connect();
		MantisItemExpanded[] items;
		CloudColl clouds;
		Assert.Equal(0, conn.ListDragnetOpenItems(nPID, false, out items, out clouds));
		// Both open items come back, the later-added one first. Only mine, assigned to user 1,
		// counts as the caller's own, and the connection reports user 1 as the logged-in user.
		Assert.Equal(new[] { nobodys.ID, mine.ID }, items.Select(i => i.ID));
		Assert.Equal(0, conn.ListDragnetMyOpenItems(nPID, false, out items, out clouds));
		Assert.Equal(new[] { mine.ID }, items.Select(i => i.ID));
		Assert.Equal(1, conn.GetDragnetLoggedInUserID());
		Assert.Equal(0, conn.DeleteDragnetQuery(sq.QueryID));
		// Deleting the saved query a second time returns FailIDNotFound instead of throwing.
		Assert.Equal(MantisStatusCode.FailIDNotFound, conn.DeleteDragnetQuery(sq.QueryID));
		Assert.Contains(conn.ListRepositories(), r => r.RepID > 0);
	}

	[Fact]
	public void TheConnectionsServiceClientCallsLabelsHistoryAndDeletedObjects()
	{
		VaultServiceClient c = _server.AdminClient();
		int nRepID = _server.AddRepository("Conn");
		Commit(c, nRepID, new[] { Add("$/a.txt") }, "a");
		// Only a.txt has been committed at this point, so the one non-folder row is its object.
		long nFileID = Convert.ToInt64(_server.Sql("sgvault", "SELECT objid FROM fsobjects WHERE repid = @p0 AND NOT isfolder", nRepID));
		Commit(c, nRepID, new[] { Add("$/b.txt") }, "b");
		Commit(c, nRepID, new VaultRequestItem[] { new VaultRequestDelete { ItemPath = "$/b.txt" } });
		VaultClientNetLib.ClientService.VaultService vs = Connect().VaultService;

		VaultLabelItem label = new VaultLabelItem { Name = "rel", ObjID = nFileID };
		Assert.Equal(0, vs.AddLabel(nRepID, ref label));
		Assert.Equal(0, vs.DeleteLabel(nRepID, label.LabelID, "$/a.txt"));
		int nRows = 0;
		string strToken = null;
		Assert.Equal(0, vs.BeginHistoryQuery(new VaultHistoryQueryRequest { RepID = nRepID, TopName = "$/a.txt", BeginDate = VaultDate.EmptyDate(), EndDate = VaultDate.EmptyDate() },
			10, ref nRows, ref strToken));
		VaultHistoryItem[] history = null;
		// The item range is inclusive, 0 to nRows - 1. a.txt was committed once, so its history
		// holds a single entry at version 1, even after a label was added and removed.
		Assert.Equal(0, vs.GetHistoryQueryItems(strToken, 0, nRows - 1, ref history));
		Assert.Equal(new[] { "$/a.txt:1" }, history.Select(i => i.Name + ":" + i.Version));
		VaultDeletedObject[] deleted = null;
		Assert.Equal(0, vs.ListDeletedObjects(nRepID, "$", false, ref deleted));
		Assert.Equal(new[] { "$/b.txt" }, deleted.Select(d => d.FullPath));
	}

	[Fact]
	public void AWrongServerUrlGivesTheNoServerMessage()
	{
		// Port 1 on the loopback address has no listener, and Assert.Throws needs exactly
		// System.Exception.
		Exception e = Assert.Throws<Exception>(() => new VaultConnection().Login("http://127.0.0.1:1/VaultService", "admin", "x", VaultConnection.AccessLevelType.Client));
		Assert.StartsWith("Unable to connect to http://127.0.0.1:1/VaultService. No server was found", e.Message);
	}
}
