/*
 * Tests the less common transaction requests, such as pin and unpin, rollback, undelete,
 * obliterate and extended properties, each on a new repository through the admin client. TryCommit
 * runs a transaction expected to fail and returns EndTx's status with the per-request responses,
 * while Commit is used where the change must succeed. Version reads an item's current version from
 * its properties. Results are checked through downloads, version lists, deleted-object lists and
 * direct database queries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VaultLib;
using Xunit;

/// <summary>
/// Pins, rollbacks, undeletes, obliterations and extended properties in transactions, through
/// the started site.
/// </summary>
public partial class VaultServiceTxTests
{
	/// <summary>
	/// Begins and ends a transaction of requests without uploads; gives EndTx's status and the
	/// requests' responses.
	/// </summary>
	private static int TryCommit(VaultServiceClient c, int nRepID, out VaultResponseItem[] responses, params VaultRequestItem[] requests)
	{
		string strTxID;
		// BeginTx must accept the requests, so every refusal these tests look for comes from
		// EndTx.
		Assert.Equal(0, c.BeginTx(nRepID, "test", ref requests, out strTxID));
		VaultDateTime dt;
		long nRevision;
		return c.EndTx(strTxID, 1, out dt, out nRevision, out responses);
	}

	private static long Version(VaultServiceClient c, int nRepID, string strPath)
	{
		VaultObjectProperties p = null;
		Assert.Equal(0, c.GetObjectProperties(nRepID, strPath, 0, ref p));
		return p.Version;
	}

	[Fact]
	public void APinHoldsAnItemAtAVersionUntilItIsUnpinned()
	{
		VaultServiceClient c = _server.AdminClient();
		int nRepID = _server.AddRepository("TxPin");
		Commit(c, nRepID, new[] { Add("$/d", true), Add("$/d/a.txt"), Add("$/d/b.txt"), Add("$/e", true) }, null, "a1", "b1");
		// The share makes $/e/a.txt the same object as $/d/a.txt, so the pin below holds both
		// places.
		Commit(c, nRepID, new VaultRequestItem[] { new VaultRequestCheckIn { ItemPath = "$/d/a.txt" }, new VaultRequestShare { ItemPath = "$/d/a.txt", DestFolderPath = "$/e" } }, "a2");
		Commit(c, nRepID, new VaultRequestItem[] { new VaultRequestPin { ItemPath = "$/d/a.txt", Version = 1 }, new VaultRequestPin { ItemPath = "$/d/b.txt" } });
		// Pinning a.txt at version 1 makes both places give a1 although a2 is newer; b.txt, pinned
		// without a version, stays at b1.
		Assert.Equal(new Dictionary<string, string> { { "d/a.txt", "a1" }, { "d/b.txt", "b1" }, { "e/a.txt", "a1" } }, Download(nRepID, "$", 0));
		Assert.Equal(1, Version(c, nRepID, "$/e/a.txt"));

		// A pinned item (or a folder holding one) is neither changed nor removed, and the whole
		// transaction is refused.
		VaultResponseItem[] responses;
		foreach (VaultRequestItem req in new VaultRequestItem[] { new VaultRequestCheckIn { ItemPath = "$/d/b.txt" },
			new VaultRequestRename { ItemPath = "$/d/b.txt", NewName = "c.txt" }, new VaultRequestMove { ItemPath = "$/d/b.txt", DestFolderPath = "$" },
			new VaultRequestDelete { ItemPath = "$/d" }, new VaultRequestPin { ItemPath = "$/d/b.txt" } })
		{
			// Each offending request follows a harmless add: the whole transaction gets 1204, the
			// add's own response stays 0 and the offending one gets 1204. The delete of $/d is
			// refused because it holds pinned files, and pinning b.txt again is refused too.
			Assert.Equal(1204, TryCommit(c, nRepID, out responses, Add("$/new.txt"), req));
			Assert.Equal(new[] { 0, 1204 }, responses.Select(r => r.Status));
		}
		Assert.Equal(1007, TryCommit(c, nRepID, out responses, new VaultRequestPin { ItemPath = "$/d", Version = 9 }));
		// No refused transaction left $/new.txt behind; the top-level names are still only d and
		// e.
		Assert.Equal(new[] { "d", "e" }, Download(nRepID, "$", 0).Keys.Select(k => k.Split('/')[0]).Distinct());

		// An unpin through either place brings both back to the latest version.
		Commit(c, nRepID, new VaultRequestItem[] { new VaultRequestUnpin { ItemPath = "$/e/a.txt" } });
		Assert.Equal("a2", Download(nRepID, "$", 0)["e/a.txt"]);
		// Pinned again so the next transaction can unpin and check in the same file in one go.
		Commit(c, nRepID, new VaultRequestItem[] { new VaultRequestPin { ItemPath = "$/d/a.txt", Version = 1 } });
		Commit(c, nRepID, new VaultRequestItem[] { new VaultRequestUnpin { ItemPath = "$/d/a.txt" }, new VaultRequestUnpin { ItemPath = "$/d/b.txt" },
			new VaultRequestCheckIn { ItemPath = "$/d/a.txt" } }, null, null, "a3");
		Assert.Equal(new Dictionary<string, string> { { "d/a.txt", "a3" }, { "d/b.txt", "b1" } }, Download(nRepID, "$/d", 0));
		// Versions 1 to 3 hold a1, a2 and a3; being pinned in between did not add versions.
		Assert.Equal(3, Version(c, nRepID, "$/d/a.txt"));
		// Unpinning a file that is not pinned is refused.
		Assert.Equal(1007, TryCommit(c, nRepID, out responses, new VaultRequestUnpin { ItemPath = "$/d/a.txt" }));
	}

	[Fact]
	public void ARollbackChecksInTheContentOfAnEarlierVersion()
	{
		VaultServiceClient c = _server.AdminClient();
		int nRepID = _server.AddRepository("TxRollback");
		Commit(c, nRepID, new[] { Add("$/a.txt"), Add("$/b.txt") }, "a1", "b1");
		Commit(c, nRepID, new VaultRequestItem[] { new VaultRequestCheckIn { ItemPath = "$/a.txt" } }, "a2");
		Commit(c, nRepID, new VaultRequestItem[] { new VaultRequestCheckIn { ItemPath = "$/a.txt" } }, "a3");
		// The rollback adds a new version with the earlier content, so the history grows to four
		// versions and none is removed.
		Commit(c, nRepID, new VaultRequestItem[] { new VaultRequestRollback { ItemPath = "$/a.txt", Version = 1 } });

		Assert.Equal(new Dictionary<string, string> { { "a.txt", "a1" }, { "b.txt", "b1" } }, Download(nRepID, "$", 0));
		Assert.Equal(4, Version(c, nRepID, "$/a.txt"));
		VaultObjectVersionInfo[] versions = null;
		long nObjID = Convert.ToInt64(_server.Sql("sgvault", "SELECT v.objid FROM fsobjectversions v JOIN fsobjects o ON o.objid = v.objid WHERE o.repid = @p0 AND v.name = 'a.txt'", nRepID));
		c.GetObjectVersionList(nObjID, 0, ref versions, false);
		Assert.Equal(new long[] { 1, 2, 3, 4 }, versions.Select(v => v.Version));

		// Only an earlier version of a file is rolled back to.
		VaultResponseItem[] responses;
		// Version 4 is the current one and is refused; a folder gives 1013.
		Assert.Equal(1007, TryCommit(c, nRepID, out responses, new VaultRequestRollback { ItemPath = "$/a.txt", Version = 4 }));
		Assert.Equal(1013, TryCommit(c, nRepID, out responses, new VaultRequestRollback { ItemPath = "$", Version = 1 }));
	}

	[Fact]
	public void AnUndeletedFolderComesBackWithItsFilesAndHistory()
	{
		VaultServiceClient c = _server.AdminClient();
		int nRepID = _server.AddRepository("TxUndelete");
		Commit(c, nRepID, new[] { Add("$/docs", true), Add("$/docs/a.txt"), Add("$/docs/b.txt"), Add("$/gone.txt") }, null, "a", "b", "g");
		Commit(c, nRepID, new VaultRequestItem[] { new VaultRequestDelete { ItemPath = "$/docs" }, new VaultRequestDelete { ItemPath = "$/gone.txt" } });
		// The new $/gone.txt is a different object that takes the deleted file's name.
		Commit(c, nRepID, new[] { Add("$/gone.txt") }, "new");

		// A name taken since the delete is refused.
		VaultResponseItem[] responses;
		// The deleted $/gone.txt cannot come back while the new one holds its name.
		Assert.Equal(1015, TryCommit(c, nRepID, out responses, new VaultRequestUndelete { ItemPath = "$/gone.txt" }));
		// The undeleted folder can be changed in the same transaction that brings it back.
		Commit(c, nRepID, new VaultRequestItem[] { new VaultRequestUndelete { ItemPath = "$/docs" }, new VaultRequestCheckIn { ItemPath = "$/docs/a.txt" } }, null, "a2");

		Assert.Equal(new Dictionary<string, string> { { "docs/a.txt", "a2" }, { "docs/b.txt", "b" }, { "gone.txt", "new" } }, Download(nRepID, "$", 0));
		// Version 2, not 1: the file's history from before the delete came back with it.
		Assert.Equal(2, Version(c, nRepID, "$/docs/a.txt"));
		VaultDeletedObject[] deleted = null;
		Assert.Equal(0, c.ListDeletedObjects(nRepID, "$", true, ref deleted));
		// Only the original $/gone.txt is still listed as deleted.
		Assert.Equal(new[] { "$/gone.txt" }, deleted.Select(d => d.FullPath));
		// Once undeleted, $/docs is no longer deleted, and undeleting it again gives 1013.
		Assert.Equal(1013, TryCommit(c, nRepID, out responses, new VaultRequestUndelete { ItemPath = "$/docs" }));
	}

	[Fact]
	public void AnObliteratedObjectLeavesTheDatabases()
	{
		VaultServiceClient c = _server.AdminClient();
		int nRepID = _server.AddRepository("TxObliterate");
		Commit(c, nRepID, new[] { Add("$/old", true), Add("$/old/a.txt"), Add("$/b.txt"), Add("$/was", true), Add("$/was/m.txt"), Add("$/lib", true) }, null, "a", "b", null, "m");
		// Moving m.txt out leaves a live file whose history stands in $/was, and the branch makes
		// $/lib the source of $/lib2.
		Commit(c, nRepID, new VaultRequestItem[] { new VaultRequestMove { ItemPath = "$/was/m.txt", DestFolderPath = "$" },
			new VaultRequestCopyBranch { ItemPath = "$/lib", DestBranchPath = "$/lib2" } });
		Commit(c, nRepID, new VaultRequestItem[] { new VaultRequestDelete { ItemPath = "$/old" }, new VaultRequestDelete { ItemPath = "$/was" },
			new VaultRequestDelete { ItemPath = "$/lib" } });

		// Only a deleted object is obliterated, and not a folder that a live object's history
		// stands in, nor the source of a branch.
		VaultResponseItem[] responses;
		// $/b.txt is not deleted; $/was holds m.txt's history; $/lib is the source of $/lib2,
		// which the response names.
		Assert.Equal(1007, TryCommit(c, nRepID, out responses, new VaultRequestObliterate { ItemPath = "$/b.txt" }));
		Assert.Equal(1007, TryCommit(c, nRepID, out responses, new VaultRequestObliterate { ItemPath = "$/was" }));
		Assert.Equal(1007, TryCommit(c, nRepID, out responses, new VaultRequestObliterate { ItemPath = "$/lib" }));
		Assert.Equal(new[] { "$/lib2" }, ((VaultResponseObliterate)responses[0]).BranchedConflicts);
		Assert.Equal(0, TryCommit(c, nRepID, out responses, new VaultRequestObliterate { ItemPath = "$/old" }));
		// A folder is obliterated with what it holds, and the response names each removed object.
		Assert.Equal(new[] { "$/old", "$/old/a.txt" }, ((VaultResponseObliterate)responses[0]).ObliteratedObjects);

		VaultDeletedObject[] deleted = null;
		Assert.Equal(0, c.ListDeletedObjects(nRepID, "$", true, ref deleted));
		// The refused objects are still listed as deleted and can still be undeleted.
		Assert.Equal(new[] { "$/lib", "$/was" }, deleted.Select(d => d.FullPath).OrderBy(d => d));
		// No version rows for old or a.txt are left in this repository.
		Assert.Equal(0L, Convert.ToInt64(_server.Sql("sgvault", "SELECT count(*) FROM fsobjectversions v JOIN fsobjects o ON o.objid = v.objid WHERE o.repid = @p0 AND v.name IN ('old', 'a.txt')", nRepID)));
		Assert.Equal(new Dictionary<string, string> { { "b.txt", "b" }, { "m.txt", "m" } }, Download(nRepID, "$", 0));
	}

	[Fact]
	public void ExtendedPropertiesStandFromTheVersionTheyAreSetAt()
	{
		VaultServiceClient c = _server.AdminClient();
		int nRepID = _server.AddRepository("TxExt");
		Commit(c, nRepID, new[] { Add("$/a.txt"), Add("$/b.txt") }, "a1", "b1");
		Commit(c, nRepID, new VaultRequestItem[] { new VaultRequestCheckIn { ItemPath = "$/a.txt" },
			new VaultRequestChangeExtProperty { ItemPath = "$/a.txt", Names = new[] { "owner", "state" }, Values = new[] { "ann", "draft" } } }, "a2");
		Commit(c, nRepID, new VaultRequestItem[] { new VaultRequestCheckIn { ItemPath = "$/a.txt" },
			new VaultRequestChangeExtProperty { ItemPath = "$/a.txt", Names = new[] { "state" }, Values = new[] { "final" } } }, "a3");

		string[][] ext = null;
		// The latest version keeps owner from version 2 and takes state from version 3; a change
		// sets only the names it carries.
		Assert.Equal(0, c.GetExtObjectProperties(nRepID, "$/a.txt", 0, ref ext));
		Assert.Equal("owner=ann,state=final", string.Join(",", ext[0].Zip(ext[1], (n, v) => n + "=" + v)));
		// ObjVerID picks version 2, where state was still draft.
		Assert.Equal(0, c.GetExtObjectProperties(nRepID, "$/a.txt", ObjVerID(nRepID, "a.txt", 2), ref ext));
		Assert.Equal("owner=ann,state=draft", string.Join(",", ext[0].Zip(ext[1], (n, v) => n + "=" + v)));
		Assert.Equal(0, c.GetExtObjectProperties(nRepID, "$/a.txt", ObjVerID(nRepID, "a.txt", 1), ref ext));
		// Version 1 came before any property was set, and b.txt never had any.
		Assert.Empty(ext[0]);
		Assert.Equal(0, c.GetExtObjectProperties(nRepID, "$/b.txt", 0, ref ext));
		Assert.Empty(ext[0]);

		// A property of an object's own is not changed here.
		VaultResponseItem[] responses;
		Assert.Equal(1007, TryCommit(c, nRepID, out responses, new VaultRequestChangeProperty { ItemPath = "$/a.txt" }));
	}
}
