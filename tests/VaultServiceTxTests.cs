/*
 * Integration tests that drive a running Vault site over SOAP through VaultServiceClient, covering
 * check-in transactions, downloads, folder structure, check-out lists, labels and blame. Each test
 * makes its own repository through the shared ServerFixture and builds history with Commit, which
 * opens a transaction with BeginTx, uploads each content by request index with Transfer and closes
 * it with EndTx. Download reads results back by starting a download, fetching it as a zip through
 * Transfer and mapping entry paths to their text. Some tests query or seed the database directly
 * through the fixture's Sql method to find object IDs or to set up state before the calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Web.Services.Protocols;
using VaultLib;
using Xunit;

/// <summary>
/// Check-ins, downloads, check-out lists, labels and blame, through the started site.
/// </summary>
[Collection("server")]
public partial class VaultServiceTxTests
{
	/// <summary>
	/// Started site shared by the tests of the server collection; it hands out admin clients,
	/// repositories, users and raw SQL access.
	/// </summary>
	private readonly ServerFixture _server;

	public VaultServiceTxTests(ServerFixture server)
	{
		_server = server;
	}

	/// <summary>
	/// Some refusals come back as a SOAP fault rather than as a returned status; this checks that
	/// the fault's message carries the expected code.
	/// </summary>
	private static void AssertFault(string strCode, Action a)
	{
		Assert.Contains(strCode, Assert.Throws<SoapException>(a).Message);
	}

	/// <summary>
	/// Commits the requests with the given contents (by request position); returns the new
	/// revision.
	/// </summary>
	private static long Commit(VaultServiceClient c, int nRepID, VaultRequestItem[] requests, params string[] contents)
	{
		// BeginTx takes the requests by ref, so each request's Response is filled in, and it hands
		// back the transaction ID that keys the uploads.
		string strTxID;
		Assert.Equal(0, c.BeginTx(nRepID, "test", ref requests, out strTxID));
		// Contents line up with requests by position: null skips a request such as a folder add,
		// and requests past the end of contents get nothing, as when a rename shares a transaction
		// with one check-in.
		for (int i = 0; i < contents.Length; i++)
		{
			if (contents[i] != null)
				c.Transfer("tx=" + strTxID + "&index=" + i, Encoding.UTF8.GetBytes(contents[i]));
		}
		VaultDateTime dt;
		long nRevision;
		VaultResponseItem[] responses;
		// The revision is returned only if EndTx gives 0 and every per-request status is 0, so a
		// failing request fails the test here rather than at a later assertion.
		Assert.Equal(0, c.EndTx(strTxID, 1, out dt, out nRevision, out responses));
		Assert.All(responses, r => Assert.Equal(0, r.Status));
		return nRevision;
	}

	/// <summary>
	/// The files under a path at a revision, downloaded on a new session (the admin's unless a
	/// user is given): their text by path.
	/// </summary>
	private Dictionary<string, string> Download(int nRepID, string strPath, long nRevision, VaultUser u = null)
	{
		// Opens a new session on each call, either the admin's or the given user's with the
		// password the tests log users in with.
		VaultServiceClient c = u == null ? _server.AdminClient() : Login(u.Login, "pw");
		VaultRequestGetFile[] requests = { new VaultRequestGetFile { ItemPath = strPath, Revision = nRevision } };
		string strDownloadID = null;
		Assert.Equal(0, c.BeginDownloadFiles(nRepID, ref requests, ref strDownloadID));
		// Transfer keyed by the download ID returns zip bytes; entry names are paths under the
		// requested item, so $ gives src/a.txt while $/a.txt gives a.txt.
		using (ZipArchive zip = new ZipArchive(new MemoryStream(c.Transfer("download=" + strDownloadID, null))))
			return zip.Entries.ToDictionary(e => e.FullName, e => new StreamReader(e.Open()).ReadToEnd());
	}

	private static VaultRequestItem Add(string strPath, bool bFolder = false)
	{
		// The cast gives both branches of the conditional a common type.
		return bFolder ? (VaultRequestItem)new VaultRequestAddFolder { ItemPath = strPath } : new VaultRequestAddFile { ItemPath = strPath };
	}

	private VaultServiceClient Login(string strLogin, string strPassword)
	{
		VaultServiceClient c = new VaultServiceClient(_server.BaseUrl + "VaultService.asmx");
		string strToken = null;
		// The token comes back by ref and is copied into the client's auth value so that later
		// calls on this client carry the session.
		Assert.Equal(0, c.Login("h", false, strLogin, strPassword, null, ref strToken));
		c.VaultAuthValue.Token = strToken;
		return c;
	}

	private VaultUser AddUser()
	{
		return _server.AddUser("tx");
	}

	/// <summary>
	/// Gives a user read/write access to a repository.
	/// </summary>
	private void Allow(int nRepID, VaultUser u)
	{
		Assert.Equal(0, _server.AdminServiceClient().AddRepositoryAccess(nRepID, u.UserID, false, VaultRepositoryAccess.ReadWrite));
	}

	[Fact]
	public void CheckInsChangeTheTreeAndTheDownloadedFiles()
	{
		VaultServiceClient c = _server.AdminClient();
		int nRepID = _server.AddRepository("Tx");
		// Index 0 is the folder and gets no content; a, b and d get one short text each.
		long nRev1 = Commit(c, nRepID, new[] { Add("$/src", true), Add("$/src/a.txt"), Add("$/src/b.txt"), Add("$/src/d.txt") }, null, "a1", "b1", "d1");
		// One transaction checks in a, renames b to c, adds a folder, moves c by its new name and
		// deletes d; only request 0 carries content.
		long nRev2 = Commit(c, nRepID, new VaultRequestItem[] {
			new VaultRequestCheckIn { ItemPath = "$/src/a.txt" },
			new VaultRequestRename { ItemPath = "$/src/b.txt", NewName = "c.txt" },
			Add("$/doc", true),
			new VaultRequestMove { ItemPath = "$/src/c.txt", DestFolderPath = "$/doc" },
			new VaultRequestDelete { ItemPath = "$/src/d.txt" } }, "a2");
		Assert.True(nRev2 > nRev1);
		VaultRepositoryInfo ri;
		c.GetRepositoryInfo(nRepID, out ri);
		// The repository's latest revision is the one the second commit returned.
		Assert.Equal(nRev2, ri.RevID);

		// Revision 0 gives the head tree: b's old text now sits at doc/c.txt and d is gone.
		Assert.Equal(new Dictionary<string, string> { { "src/a.txt", "a2" }, { "doc/c.txt", "b1" } }, Download(nRepID, "$", 0));
		// An older revision still yields the tree and texts as they were before the second commit.
		Assert.Equal(new Dictionary<string, string> { { "src/a.txt", "a1" }, { "src/b.txt", "b1" }, { "src/d.txt", "d1" } }, Download(nRepID, "$/src", nRev1));

		VaultObjectVersionInfo[] versions = null;
		// The file's object ID is looked up by its current name in the database.
		long nFileID = Convert.ToInt64(_server.Sql("sgvault", "SELECT v.objid FROM fsobjectversions v JOIN fsobjects o ON o.objid = v.objid WHERE o.repid = @p0 AND v.name = 'c.txt'", nRepID));
		c.GetObjectVersionList(nFileID, 0, ref versions, false);
		// Two versions, with names b.txt then c.txt: the rename and move made in one transaction
		// gave the file a single new version.
		Assert.Equal(new[] { "b.txt", "c.txt" }, versions.Select(v => v.Name));
	}

	[Fact]
	public void TransactionsOnMissingItemsOrWithoutRightsAreRefused()
	{
		VaultServiceClient c = _server.AdminClient();
		int nRepID = _server.AddRepository("TxRefused");
		Commit(c, nRepID, new[] { Add("$/a.txt") }, "a");

		VaultRequestItem[] requests = { new VaultRequestCheckIn { ItemPath = "$/nope.txt" } };
		string strTxID;
		// A path that does not exist is refused at BeginTx itself, and the same status is set on
		// the request's own response.
		Assert.Equal(1013, c.BeginTx(nRepID, "", ref requests, out strTxID));
		Assert.Equal(1013, requests[0].Response.Status);

		// Applied in order, a request on an item an earlier one removed fails the whole
		// transaction, and the tree stays.
		requests = new VaultRequestItem[] { new VaultRequestDelete { ItemPath = "$/a.txt" }, new VaultRequestRename { ItemPath = "$/a.txt", NewName = "b.txt" } };
		// BeginTx accepts both requests, since $/a.txt exists when they are checked; the conflict
		// shows only when EndTx applies them in order.
		Assert.Equal(0, c.BeginTx(nRepID, "", ref requests, out strTxID));
		VaultDateTime dt;
		long nRevision;
		VaultResponseItem[] responses;
		Assert.Equal(1013, c.EndTx(strTxID, 1, out dt, out nRevision, out responses));
		// The delete alone succeeds and the rename reports the failure.
		Assert.Equal(new[] { 0, 1013 }, responses.Select(r => r.Status));
		Assert.Equal("a", Download(nRepID, "$/a.txt", 0)["a.txt"]);
		// After an EndTx that failed, the transaction cannot be ended again: the repeat call
		// faults with 1301 instead of returning a status.
		AssertFault("1301", () => c.EndTx(strTxID, 1, out dt, out nRevision, out responses));

		VaultUser u = AddUser();
		// With read-only access, both BeginTx and BeginTxImport fault with 1012.
		Assert.Equal(0, _server.AdminServiceClient().AddRepositoryAccess(nRepID, u.UserID, false, VaultRepositoryAccess.ReadOnly));
		VaultServiceClient user = Login(u.Login, "pw");
		requests = new VaultRequestItem[] { new VaultRequestCheckIn { ItemPath = "$/a.txt" } };
		AssertFault("1012", () => user.BeginTx(nRepID, "", ref requests, out strTxID));
		AssertFault("1012", () => user.BeginTxImport(nRepID, VaultDateTime.Now, u.UserID, "", ref requests, out strTxID));
	}

	[Fact]
	public void ImportedTransactionKeepsItsDateAndUser()
	{
		VaultServiceClient c = _server.AdminClient();
		int nRepID = _server.AddRepository("TxImport");
		VaultUser u = AddUser();
		VaultRequestItem[] requests = { Add("$/old.txt") };
		string strTxID;
		// The import names the date and the user the transaction is recorded with, instead of the
		// caller and the time of the call.
		Assert.Equal(0, c.BeginTxImport(nRepID, new VaultDateTime(new DateTime(2001, 2, 3), VaultDateTime.LocalKind), u.UserID, "imported", ref requests, out strTxID));
		VaultDateTime dt;
		long nRevision;
		VaultResponseItem[] responses;
		Assert.Equal(0, c.EndTx(strTxID, 1, out dt, out nRevision, out responses));
		// EndTx hands back the given date, not the time of the call.
		Assert.Equal(new DateTime(2001, 2, 3), dt.ToDateTime());
		// The revision number serves as the transaction's ID in the table, whose row holds the
		// imported user's login and the given date.
		Assert.Equal(u.Login, _server.Sql("sgvault", "SELECT userlogin FROM transactions WHERE txid = @p0 AND txdate = '2001-02-03'", nRevision));
	}

	[Fact]
	public void FolderStructureIsGivenAtAVersionOfTheFolder()
	{
		VaultServiceClient c = _server.AdminClient();
		int nRepID = _server.AddRepository("TxFolder");
		Commit(c, nRepID, new[] { Add("$/src", true), Add("$/src/a.txt") }, null, "a");
		// The folder is renamed and a file is added under its new name in the same transaction.
		Commit(c, nRepID, new VaultRequestItem[] { new VaultRequestRename { ItemPath = "$/src", NewName = "lib" }, Add("$/lib/b.txt") }, null, "b");

		VaultFolderDelta d = null;
		// Asked by path with object ID 0 and version 0, the call returns the folder as it is now,
		// at version 2 after the two commits that touched it.
		Assert.Equal(0, c.GetFolderStructure(nRepID, "$/lib", 0, 0, false, ref d));
		Assert.Equal(new[] { "a.txt", "b.txt" }, d.Files.Select(f => f.Name).OrderBy(n => n));
		Assert.Equal(2, d.Version);
		VaultFolderDelta old = null;
		// Asked by object ID at version 1, the folder comes back with its old name and only the
		// file it had then.
		Assert.Equal(0, c.GetFolderStructure(nRepID, null, d.ObjID, 1, false, ref old));
		Assert.Equal("src", old.Name);
		Assert.Equal(new[] { "a.txt" }, old.Files.Select(f => f.Name));
		// With the flag set, the same version comes back under the folder's current name.
		Assert.Equal(0, c.GetFolderStructure(nRepID, null, d.ObjID, 1, true, ref old));
		Assert.Equal("lib", old.Name);
		// A file path faults with 1013 here, the same code a missing item gets.
		AssertFault("1013", () => c.GetFolderStructure(nRepID, "$/lib/a.txt", 0, 0, false, ref old));
	}

	[Fact]
	public void CheckOutListFollowsRenamesAndReleases()
	{
		VaultServiceClient c = _server.AdminClient();
		int nRepID = _server.AddRepository("TxCheckOut");
		Commit(c, nRepID, new[] { Add("$/x", true), Add("$/x/f.txt") }, null, "f");
		long nFileID = Convert.ToInt64(_server.Sql("sgvault", "SELECT v.objid FROM fsobjectversions v JOIN fsobjects o ON o.objid = v.objid WHERE o.repid = @p0 AND v.name = 'f.txt'", nRepID));
		// The check-out is seeded straight into the database: the row carries list revision 1, and
		// the repository's check-out revision is raised to 1 to match.
		_server.Sql("sgvault", "UPDATE repositories SET checkoutrevision = 1 WHERE repid = @p0", nRepID);
		_server.Sql("sgvault", "INSERT INTO checkouts (repid, objid, userid, userlogin, hostname, reppath, localpath, listrevision) VALUES (@p0, @p1, 1, 'admin', 'testhost', '$/x/f.txt', '/w/x/f.txt', 1)",
			nRepID, nFileID);

		// Starting from list revision 0 with an empty lock date makes the first call report a full
		// refresh and bring the revision up to 1.
		long nListRevision = 0;
		VaultDateTime dtLock = VaultDate.EmptyDate();
		bool bRefresh;
		VaultCheckOutItem[] items;
		VaultCheckOutRelease[] releases;
		Assert.Equal(0, c.GetCheckOutListChanges(nRepID, ref nListRevision, ref dtLock, out bRefresh, out items, out releases));
		Assert.True(bRefresh);
		Assert.Equal(1, nListRevision);
		Assert.Equal("$/x/f.txt", Assert.Single(Assert.Single(items).CheckOutUsers).RepPath);

		// A rename with no content; the check-out is expected to follow the file.
		Commit(c, nRepID, new VaultRequestItem[] { new VaultRequestRename { ItemPath = "$/x/f.txt", NewName = "g.txt" } });
		Assert.Equal(0, c.GetCheckOutListChanges(nRepID, ref nListRevision, ref dtLock, out bRefresh, out items, out releases));
		Assert.False(bRefresh);
		// The entry now carries the renamed repository path and a local path renamed the same way,
		// and a release for the file ID comes with it.
		VaultCheckOutUser moved = Assert.Single(Assert.Single(items).CheckOutUsers);
		Assert.Equal("$/x/g.txt", moved.RepPath);
		Assert.Equal("/w/x/g.txt", moved.LocalPath);
		Assert.Equal(nFileID, Assert.Single(releases).FileID);

		// Checking the file in ends the admin's check-out.
		Commit(c, nRepID, new VaultRequestItem[] { new VaultRequestCheckIn { ItemPath = "$/x/g.txt" } }, "g");
		Assert.Equal(0, c.GetCheckOutListChanges(nRepID, ref nListRevision, ref dtLock, out bRefresh, out items, out releases));
		// items may come back null when nothing is checked out, hence the empty fallback.
		Assert.Empty(items ?? new VaultCheckOutItem[0]);
		Assert.Equal("admin", Assert.Single(releases).Name);
	}

	[Fact]
	public void LabelsAreAddedByTheAdminAndTheirCommentChanged()
	{
		VaultServiceClient c = _server.AdminClient();
		int nRepID = _server.AddRepository("TxLabel");
		Commit(c, nRepID, new[] { Add("$/a.txt") }, "a");
		// The only folder in the new repository is its root, and the label is set on that root's
		// object ID.
		long nRootID = Convert.ToInt64(_server.Sql("sgvault", "SELECT objid FROM fsobjects WHERE repid = @p0 AND isfolder", nRepID));
		VaultUser u = AddUser();

		VaultLabelItem label = new VaultLabelItem { Name = "v1", Comment = "first", ObjID = nRootID };
		// The label is recorded under the given user, and its new ID comes back through the ref
		// argument.
		Assert.Equal(0, c.AddLabelImport(nRepID, ref label, u.UserID));
		Assert.True(label.LabelID > 0);
		Assert.Equal(2L, _server.Sql("sgvault", "SELECT count(*) FROM labelitems WHERE labelid = @p0", label.LabelID));
		Assert.Equal(u.Login, _server.Sql("sgvault", "SELECT userlogin FROM labels WHERE labelid = @p0", label.LabelID));
		// A second label whose name differs only in case is refused with status 1015.
		VaultLabelItem dup = new VaultLabelItem { Name = "V1", ObjID = nRootID };
		Assert.Equal(1015, c.AddLabelImport(nRepID, ref dup, u.UserID));

		Assert.Equal(0, c.UpdateLabelComment(nRepID, label.LabelID, "changed"));
		Assert.Equal("changed", _server.Sql("sgvault", "SELECT comment FROM labels WHERE labelid = @p0", label.LabelID));
		// An unknown label ID faults with 1013.
		AssertFault("1013", () => c.UpdateLabelComment(nRepID, label.LabelID + 1000, "x"));
		// A non-admin session faults with 1012, even when it passes its own user ID.
		AssertFault("1012", () => Login(u.Login, "pw").AddLabelImport(nRepID, ref dup, u.UserID));
	}

	[Fact]
	public void BlameNamesTheVersionThatLastChangedEachLine()
	{
		VaultServiceClient c = _server.AdminClient();
		int nRepID = _server.AddRepository("TxBlame");
		// Version 1 has three lines, and version 2 changes only the second.
		Commit(c, nRepID, new[] { Add("$/a.txt") }, "one\ntwo\nthree");
		Commit(c, nRepID, new VaultRequestItem[] { new VaultRequestCheckIn { ItemPath = "$/a.txt" } }, "one\nTWO\nthree");

		VaultBlameRegionResponse blame = null;
		Assert.Equal(0, c.BlameRegion(nRepID, "$/a.txt", 0, 1, 3, ref blame));
		Assert.Equal(new[] { "1-1:1", "2-2:2", "3-3:1" }, blame.Regions.Select(r => r.StartLine + "-" + r.EndLine + ":" + r.Version));
		Assert.Equal(0, c.BlameRegion(nRepID, "$/a.txt", 1, 2, 0, ref blame));
		Assert.Equal("2-3:1", Assert.Single(blame.Regions.Select(r => r.StartLine + "-" + r.EndLine + ":" + r.Version)));
		// A call with 4 where the first call had its start line is refused with status 1007.
		Assert.Equal(1007, c.BlameRegion(nRepID, "$/a.txt", 0, 4, 3, ref blame));
	}
}
