/*
 * Tests passwords, transaction comments and details, version history tokens, per-user cloaks,
 * repository options and object properties, shelved downloads, find in files, merge markers,
 * plugin lookup, notification server tickets, external details and notification criteria against a
 * running server. Most tests use a fresh user made by AddUser, logged in with "pw" and given
 * access by Allow, next to the admin client. ObjVerID reads version ids by SQL. The notification
 * test edits the pluginnotifications table in sgmaster, which is not tied to any repository, so it
 * clears that row first and unregisters before it asserts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using VaultLib;
using VaultPluginClient;
using Xunit;

/// <summary>
/// Passwords, transaction details, cloaks, object properties, find in files, merge markers,
/// shelved downloads, integrations and the notification server, through the started site.
/// </summary>
public partial class VaultServiceTxTests
{
	/// <summary>
	/// The lookup matches by item name rather than path, so the name must be unique among the
	/// repository's objects.
	/// </summary>
	private long ObjVerID(int nRepID, string strName, int nVersion)
	{
		return (long)_server.Sql("sgvault", "SELECT v.objverid FROM fsobjectversions v JOIN fsobjects o ON o.objid = v.objid WHERE o.repid = @p0 AND v.name = @p1 AND v.version = @p2",
			nRepID, strName, nVersion);
	}

	[Fact]
	public void APasswordChangesOnlyWithTheOldOne()
	{
		VaultUser u = AddUser();
		VaultServiceClient c = Login(u.Login, "pw");
		// A wrong old password faults with 1001, the same code that a failed login raises below.
		AssertFault("1001", () => c.ChangePassword("wrong", "pw2"));
		Assert.Equal(0, c.ChangePassword("pw", "pw2"));
		// After the change, the old password no longer logs in and the new one gives a valid
		// session.
		AssertFault("1001", () => Login(u.Login, "pw"));
		Assert.Equal(0, Login(u.Login, "pw2").ValidateSession());
	}

	[Fact]
	public void TransactionCommentsAreChangedByTheirUserOrTheAdmin()
	{
		VaultUser u = AddUser();
		VaultServiceClient c = Login(u.Login, "pw"), admin = _server.AdminClient();
		int nRepID = _server.AddRepository("TxComment");
		Allow(nRepID, u);
		// The admin commits the first transaction and the user commits the second, so each owns
		// one.
		long nTx1 = Commit(admin, nRepID, new[] { Add("$/d", true), Add("$/d/a.txt") }, null, "a");
		long nTx2 = Commit(c, nRepID, new VaultRequestItem[] { new VaultRequestCheckIn { ItemPath = "$/d/a.txt" } }, "b");

		// The user may not change the comment of the admin's transaction (1012).
		AssertFault("1012", () => c.UpdateTxComment(nRepID, nTx1, 0, "mine"));
		// Passing the object version id of a.txt version 2 with its own transaction faults with
		// 1007. Only 0 succeeds below.
		AssertFault("1007", () => c.UpdateTxComment(nRepID, nTx2, ObjVerID(nRepID, "a.txt", 2), "item"));
		AssertFault("1013", () => c.UpdateTxComment(nRepID, nTx2 + 1000, 0, "none"));
		Assert.Equal(0, c.UpdateTxComment(nRepID, nTx2, 0, "second"));
		Assert.Equal(0, admin.UpdateTxComment(nRepID, nTx1, 0, "first"));

		VaultDateTime dtBegin, dtEnd;
		int nUserID;
		string strLogin, strComment;
		VaultTxDetailHistoryItem[] items;
		Assert.Equal(0, admin.GetTransactionDetail(nRepID, nTx2, out dtBegin, out dtEnd, out nUserID, out strLogin, out strComment, out items));
		// The detail shows the committing user, the updated comment and the single checked-in item
		// at version 2.
		Assert.Equal(u.Login + ":second:$/d/a.txt@2", strLogin + ":" + strComment + ":" + Assert.Single(items).ItemPath + "@" + items[0].Version);
		// The user can read the details of the admin's transaction. Its items list the folder
		// before the file.
		Assert.Equal(0, c.GetTxItemDetail(nRepID, nTx1, out nUserID, out strLogin, out strComment, out items));
		Assert.Equal("admin:first", strLogin + ":" + strComment);
		Assert.Equal(new[] { "$/d", "$/d/a.txt" }, items.Select(i => i.ItemPath));
		AssertFault("1013", () => c.GetTxItemDetail(nRepID, nTx2 + 1000, out nUserID, out strLogin, out strComment, out items));
	}

	[Fact]
	public void VersionHistoryQueryItemsAreReadUntilTheQueryEnds()
	{
		VaultServiceClient c = _server.AdminClient();
		int nRepID = _server.AddRepository("TxVerHist");
		long nTx1 = Commit(c, nRepID, new[] { Add("$/a.txt") }, "1");
		long nTx2 = Commit(c, nRepID, new VaultRequestItem[] { new VaultRequestCheckIn { ItemPath = "$/a.txt" } }, "2");
		int nRows = 0;
		string strToken = null;
		Assert.Equal(0, c.BeginVersionHistoryQuery(nRepID, 0, 0, new VaultHistoryQueryRequest { RepID = nRepID, TopName = "$/a.txt" }, ref nRows, ref strToken));

		VaultTxHistoryItem[] items = null;
		// Rows come newest first, so the second transaction precedes the first.
		Assert.Equal(0, c.GetVersionHistoryQueryItems(strToken, 0, 1, ref items));
		Assert.Equal(new[] { nTx2, nTx1 }, items.Select(i => i.TxID));
		AssertFault("1007", () => c.GetVersionHistoryQueryItems(strToken, 1, 2, ref items));
		// Another client gets 2300, and after the query ends, both ending and reading fault with
		// 2300 as well.
		AssertFault("2300", () => _server.AdminClient().GetVersionHistoryQueryItems(strToken, 0, 0, ref items));
		Assert.Equal(0, c.EndVersionHistoryQuery(strToken));
		AssertFault("2300", () => c.EndVersionHistoryQuery(strToken));
		AssertFault("2300", () => c.GetVersionHistoryQueryItems(strToken, 0, 0, ref items));
	}

	[Fact]
	public void CloaksAreKeptPerUser()
	{
		VaultUser u = AddUser();
		VaultServiceClient c = Login(u.Login, "pw");
		int nRepID = _server.AddRepository("TxCloak");
		Allow(nRepID, u);
		// Only folders are added, so no contents are passed.
		Commit(c, nRepID, new[] { Add("$/d", true), Add("$/d/sub", true) });

		Assert.Equal(0, c.CloakObject(nRepID, "$/d/sub"));
		AssertFault("1013", () => c.CloakObject(nRepID, "$/none"));
		string[][] cloaked = null;
		// The result holds two parallel arrays: element 0 has the cloaked paths and element 1 has
		// their object ids as strings.
		Assert.Equal(0, c.ListCloakedObjects(nRepID, ref cloaked));
		Assert.Equal("$/d/sub", Assert.Single(cloaked[0]));
		Assert.Equal(_server.Sql("sgvault", "SELECT objid FROM fsobjectversions WHERE name = 'sub' AND objid IN (SELECT objid FROM fsobjects WHERE repid = @p0)", nRepID).ToString(), cloaked[1][0]);
		string[][] others = null;
		// Cloaks are kept per user. The admin sees none, and uncloaking the user's path as the
		// admin faults with 1013.
		Assert.Equal(0, _server.AdminClient().ListCloakedObjects(nRepID, ref others));
		Assert.Empty(others[0]);
		AssertFault("1013", () => _server.AdminClient().UnCloakObject(nRepID, "$/d/sub"));

		Assert.Equal(0, c.UnCloakObject(nRepID, "$/d/sub"));
		// Uncloaking a path that is no longer cloaked faults with 1013.
		AssertFault("1013", () => c.UnCloakObject(nRepID, "$/d/sub"));
		Assert.Equal(0, c.ListCloakedObjects(nRepID, ref cloaked));
		Assert.Empty(cloaked[0]);
	}

	[Fact]
	public void RepositoryOptionsAndObjectPropertiesDescribeTheRepository()
	{
		VaultServiceClient c = _server.AdminClient();
		int nRepID = _server.AddRepository("TxProps");
		Commit(c, nRepID, new[] { Add("$/a.txt"), Add("$/b.txt") }, "one", "b");
		// a.txt goes from "one", 3 bytes, to "one two", 7 bytes, in version 2.
		Commit(c, nRepID, new VaultRequestItem[] { new VaultRequestCheckIn { ItemPath = "$/a.txt" } }, "one two");
		int nIntegID = 0;
		Assert.Equal(0, _server.AdminServiceClient().AddIntegration(1, nRepID, "tracker://active", true, false, ref nIntegID));
		Assert.Equal(0, _server.AdminServiceClient().AddIntegration(2, nRepID, "tracker://inactive", false, false, ref nIntegID));

		VaultRepositoryOptions options = new VaultRepositoryOptions { RepID = nRepID };
		Assert.Equal(0, c.GetRepositoryOptions(ref options));
		VaultServerOptions server = null;
		Assert.Equal(0, _server.AdminServiceClient().ListServerOptions(ref server));
		// The server option is a string in kilobytes, and the repository option gives the same
		// limit in bytes.
		Assert.Equal(long.Parse(server.MaxRequestLength) * 1024, options.MaxRequestLengthBytes);
		// Only the integration added as active appears here, while GetIntegrations with false
		// below lists both.
		Assert.Equal("tracker://active", Assert.Single(options.IntegrationConnections));
		VaultRepositoryOptions none = new VaultRepositoryOptions { RepID = nRepID + 1000 };
		// An unknown repository id faults with 1014, not 1013.
		AssertFault("1014", () => c.GetRepositoryOptions(ref none));
		string[] integrations = null;
		Assert.Equal(0, c.GetIntegrations(nRepID, false, ref integrations));
		Assert.Equal(new[] { "tracker://active", "tracker://inactive" }, integrations);

		VaultObjectProperties p = null;
		// An object version id of 0 gives the latest version. A specific id gives that version.
		Assert.Equal(0, c.GetObjectProperties(nRepID, "$/a.txt", 0, ref p));
		Assert.Equal("$/a.txt:2:7", p.ItemPath + ":" + p.Version + ":" + p.FileLength);
		Assert.Equal(0, c.GetObjectProperties(nRepID, "$/a.txt", ObjVerID(nRepID, "a.txt", 1), ref p));
		Assert.Equal("1:3", p.Version + ":" + p.FileLength);
		// The version id of b.txt does not belong to $/a.txt, so the call faults with 1013.
		AssertFault("1013", () => c.GetObjectProperties(nRepID, "$/a.txt", ObjVerID(nRepID, "b.txt", 1), ref p));
		AssertFault("1013", () => c.GetObjectProperties(nRepID, "$/none.txt", 0, ref p));
		string[][] ext = null;
		Assert.Equal(0, c.GetExtObjectProperties(nRepID, "$/a.txt", 0, ref ext));
		Assert.Empty(ext[0]);
	}

	[Fact]
	public void ShelvedFilesAreDownloadedFromTheirShelveSet()
	{
		VaultUser u = AddUser();
		VaultServiceClient c = Login(u.Login, "pw");
		int nRepID = _server.AddRepository("TxShelveGet");
		Allow(nRepID, u);
		Commit(c, nRepID, new[] { Add("$/a.txt") }, "a");
		string strShelveID;
		// Only a.txt has a token, "t1", and only that item gets uploaded content.
		Assert.Equal(0, c.BeginSaveShelveSet(new ShelvesetDetails { Name = "wip", RepositoryId = nRepID,
			Items = new[] { ShelveItem("$/a.txt", 3, "t1"), ShelveItem("$/b.txt", 5, null) } }, false, out strShelveID));
		// The shelved content is sent through Transfer, keyed by the shelve ID and the item's
		// token, before the save ends.
		c.Transfer("shelve=" + strShelveID + "&token=t1", Encoding.UTF8.GetBytes("a shelved"));
		long nSSID;
		Assert.Equal(0, c.EndSaveShelveSet(strShelveID, out nSSID));

		VaultServiceClient admin = _server.AdminClient();
		VaultRequestGetShelvedFile[] requests = { new VaultRequestGetShelvedFile { ItemPath = "$/b.txt", ShelveSetID = nSSID } };
		string strDownloadID = null;
		// The admin downloads from the user's shelve set. b.txt, which got no content, makes the
		// call return 1013 and sets the same status in its response.
		Assert.Equal(1013, admin.BeginDownloadShelvedFiles(nRepID, nSSID, ref requests, ref strDownloadID));
		Assert.Equal(1013, requests[0].Response.Status);
		requests = new[] { new VaultRequestGetShelvedFile { ItemPath = "$/a.txt", ShelveSetID = nSSID } };
		Assert.Equal(0, admin.BeginDownloadShelvedFiles(nRepID, nSSID, ref requests, ref strDownloadID));
		using (ZipArchive zip = new ZipArchive(new MemoryStream(admin.Transfer("download=" + strDownloadID, null))))
			Assert.Equal("a.txt:a shelved", string.Join(",", zip.Entries.Select(e => e.FullName + ":" + new StreamReader(e.Open()).ReadToEnd())));
		// A second begin, with the download ID still set, faults with 2100.
		AssertFault("2100", () => admin.BeginDownloadShelvedFiles(nRepID, nSSID, ref requests, ref strDownloadID));
	}

	[Fact]
	public void FindInFilesListsTheLinesHoldingThePattern()
	{
		VaultServiceClient c = _server.AdminClient();
		int nRepID = _server.AddRepository("TxFind");
		// The folders take null. b.txt has a CRLF line break.
		Commit(c, nRepID, new[] { Add("$/d", true), Add("$/d/a.txt"), Add("$/d/sub", true), Add("$/d/sub/b.txt") }, null, "one\ntwo\nthree", null, "Two birds\r\nno");
		FindInFilesData[] found;

		Assert.Equal(0, c.FindInFilesByFolder(new FindInFilesByFolderQuery { RepID = nRepID, Pattern = "two", FolderPath = "$/d", Recursive = true }, true, out found));
		// Matching ignores case by default, so "Two birds" matches. Line numbers start at 1, and
		// the line text has no line ending.
		Assert.Equal(new[] { "$/d/a.txt:2:two", "$/d/sub/b.txt:1:Two birds" }, found.Select(f => f.ItemPath + ":" + f.LineNumber + ":" + f.Line));
		Assert.Equal(0, c.FindInFilesByFolder(new FindInFilesByFolderQuery { RepID = nRepID, Pattern = "two", MatchCase = true, FolderPath = "$/d", Recursive = true }, true, out found));
		Assert.Equal("$/d/a.txt", Assert.Single(found).ItemPath);
		// Without Recursive, only files directly in $/d are searched.
		Assert.Equal(0, c.FindInFilesByFolder(new FindInFilesByFolderQuery { RepID = nRepID, Pattern = "two", FolderPath = "$/d" }, true, out found));
		Assert.Equal("$/d/a.txt", Assert.Single(found).ItemPath);
		Assert.Equal(0, c.FindInFilesByFolder(new FindInFilesByFolderQuery { RepID = nRepID, Pattern = "zebra", FolderPath = "$/d", Recursive = true }, true, out found));
		Assert.Empty(found);
		// A file path given as the folder faults with 1013.
		AssertFault("1013", () => c.FindInFilesByFolder(new FindInFilesByFolderQuery { RepID = nRepID, Pattern = "two", FolderPath = "$/d/a.txt" }, true, out found));
		// With the last argument false, the unknown folder comes back as return code 1013 rather
		// than as a fault.
		Assert.Equal(1013, c.FindInFilesByFolder(new FindInFilesByFolderQuery { RepID = nRepID, Pattern = "two", FolderPath = "$/none" }, false, out found));

		Assert.Equal(0, c.FindInFilesByFileList(new FindInFilesByFileListQuery { RepID = nRepID, Pattern = "NO", FilePaths = new[] { "$/d/sub/b.txt" } }, true, out found));
		Assert.Equal("$/d/sub/b.txt:2:no", Assert.Single(found).ItemPath + ":" + found[0].LineNumber + ":" + found[0].Line);
		AssertFault("1013", () => c.FindInFilesByFileList(new FindInFilesByFileListQuery { RepID = nRepID, Pattern = "no", FilePaths = new[] { "$/d/none.txt" } }, true, out found));
	}

	[Fact]
	public void MergeMarkersAreSavedBetweenObjectsOfTheRepository()
	{
		VaultServiceClient c = _server.AdminClient();
		int nRepID = _server.AddRepository("TxMarker");
		Commit(c, nRepID, new[] { Add("$/a.txt"), Add("$/b.txt") }, "a", "b");
		// The object ids are reached through the version ids, since SaveMergeMarker takes object
		// ids.
		long nA = (long)_server.Sql("sgvault", "SELECT objid FROM fsobjectversions WHERE objverid = @p0", ObjVerID(nRepID, "a.txt", 1));
		long nB = (long)_server.Sql("sgvault", "SELECT objid FROM fsobjectversions WHERE objverid = @p0", ObjVerID(nRepID, "b.txt", 1));

		int nMarkerID;
		Assert.Equal(0, c.SaveMergeMarker(nRepID, nA, "$/a.txt", nB, "$/b.txt", 1, 2, out nMarkerID));
		// The saved row is read back by SQL. It shows the paths, the version range and user id 1
		// for the admin client.
		Assert.Equal("$/a.txt>$/b.txt:1-2 by 1", _server.Sql("sgvault",
			"SELECT srcitempath || '>' || tgtitempath || ':' || startversion || '-' || endversion || ' by ' || userid FROM mergemarkers WHERE mergemarkerid = @p0 AND repid = @p1", nMarkerID, nRepID));
		// An unknown target object makes the call return 1013 and sets the marker id to -1.
		Assert.Equal(1013, c.SaveMergeMarker(nRepID, nA, "$/a.txt", nB + 1000, "$/x.txt", 1, 2, out nMarkerID));
		Assert.Equal(-1, nMarkerID);
	}

	[Fact]
	public void PluginsAndTheNotificationServerAreFoundByTheirRegisteredName()
	{
		VaultAdminServiceClient adm = _server.AdminServiceClient();
		// Any leftover NotificationServer row is removed, so the first authenticate call sees no
		// notification server.
		_server.Sql("sgmaster", "DELETE FROM pluginnotifications WHERE name = @p0", VaultNotificationServerName);
		VaultUser u = AddUser();
		VaultServiceClient c = Login(u.Login, "pw");
		int nRepID = _server.AddRepository("TxNotify");
		Allow(nRepID, u);
		Commit(c, nRepID, new[] { Add("$/a.txt") }, "a");

		// A new GUID makes a plugin name that is not registered yet, so the first lookup faults
		// with 1013.
		string strPlugin = "Indexer" + Guid.NewGuid().ToString("N"), strURL;
		AssertFault("1013", () => c.GetPluginURLByName(strPlugin, out strURL));
		Assert.Equal(0, adm.RegisterPluginNotification("http://localhost:9/index", strPlugin, new ulong[] { 1 }));
		Assert.Equal(0, c.GetPluginURLByName(strPlugin, out strURL));
		Assert.Equal("http://localhost:9/index", strURL);

		int nEnabled;
		string strTicket;
		Assert.Equal(0, c.AuthenticateWithNotificationServer(out nEnabled, out strURL, out strTicket));
		// With no notification server registered, it reports 0 and gives no ticket.
		Assert.Equal(0, nEnabled);
		Assert.Null(strTicket);
		Assert.Equal(0, adm.RegisterPluginNotification("http://localhost:9/notify", VaultNotificationServerName, new ulong[0]));
		Assert.Equal(0, c.AuthenticateWithNotificationServer(out nEnabled, out strURL, out strTicket));
		// The registration is removed before the asserts, so it does not stay behind if one of
		// them fails.
		adm.UnregisterPluginNotification("http://localhost:9/notify", VaultNotificationServerName);
		Assert.Equal("1:http://localhost:9/notify", nEnabled + ":" + strURL);

		// The ticket names the login session, which the sessionless structure delta takes.
		VaultServiceClient anonymous = new VaultServiceClient(_server.BaseUrl + "VaultService.asmx");
		VaultRepositoryDelta rd;
		// The ticket parses as a GUID, and this client, which never logged in, uses it in place of
		// a session.
		Assert.Equal(0, anonymous.GetRepositoryStructureDelta(new Guid(strTicket), nRepID, 0, 0, out rd));
		Assert.Equal("a.txt", Assert.Single(rd.Root.Files).Name);
		// A random GUID is refused with 1002, and so is the ticket once its session has logged
		// out.
		Assert.Equal(1002, anonymous.GetRepositoryStructureDelta(Guid.NewGuid(), nRepID, 0, 0, out rd));
		Assert.Equal(0, c.Logout());
		Assert.Equal(1002, anonymous.GetRepositoryStructureDelta(new Guid(strTicket), nRepID, 0, 0, out rd));
	}

	/// <summary>
	/// The registered name that AuthenticateWithNotificationServer responds to in the test above.
	/// </summary>
	private const string VaultNotificationServerName = "NotificationServer";

	[Fact]
	public void ImportedDetailsAreNotFoundForObjectsThatHaveNone()
	{
		VaultServiceClient c = _server.AdminClient();
		int nRepID = _server.AddRepository("TxExtern");
		Commit(c, nRepID, new[] { Add("$/a.txt") }, "a");
		VaultExternalSource source = new VaultExternalSource { Name = "OldVC" };
		Assert.Equal(0, _server.AdminServiceClient().AddExternalSource(ref source));

		VaultItemExternInfo info;
		// a.txt was committed normally, so it has no imported details. Both the property call and
		// the download return 1013.
		Assert.Equal(1013, c.GetExternalProperties(nRepID, "$/a.txt", out info));
		VaultRequestGetExternalFile[] requests = { new VaultRequestGetExternalFile { ItemPath = "$/a.txt" } };
		string strDownloadID = null;
		Assert.Equal(1013, c.BeginDownloadExternalFiles(nRepID, ref requests, ref strDownloadID));
		Assert.Equal(1013, requests[0].Response.Status);
	}

	[Fact]
	public void NotificationCriteriaAreTheRepositoryPathsTheUserKeeps()
	{
		VaultUser u = AddUser();
		VaultServiceClient c = Login(u.Login, "pw");
		int nRepID = _server.AddRepository("TxCriteria");
		Assert.Equal(0, c.SetUserOptionsAndNotificationCriteria(nRepID, 1, new string[0], new string[0], new UpdateNotificationCriteriaOptions { Paths = new[] { "$/src" } }));
		NotificationCriteriaOptions nco;
		Assert.Equal(0, c.GetNotificationCriteriaOptions(nRepID, out nco));
		// The user reads back the single path set for this repository.
		Assert.Equal("$/src", Assert.Single(nco.Paths));
		Assert.Equal(0, _server.AdminClient().GetNotificationCriteriaOptions(nRepID, out nco));
		// The admin has set no criteria and sees none, so criteria are kept per user. A null list
		// counts as empty.
		Assert.Empty(nco.Paths ?? new string[0]);
	}
}
