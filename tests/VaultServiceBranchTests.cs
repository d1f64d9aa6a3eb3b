/*
 * Checks sharing and branching by committing request lists and then reading three views of the
 * result: file object IDs by path from the repository structure, downloaded contents, and the list
 * of branch points. Shared paths must map to one object ID. Branches, snapshots and adds by
 * reference make new object IDs, linked to their source through branch points. Every test starts
 * from its own BranchSource repository, and most end by checking which requests are refused and
 * with what code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VaultLib;
using Xunit;

/// <summary>
/// Shares, branches, snapshots, adds by reference and destroyed branches, through the started
/// site.
/// </summary>
public partial class VaultServiceTxTests
{
	/// <summary>
	/// The files of the repository's latest tree (GetRepositoryStructure; of its delta from a
	/// base revision), their object IDs by path.
	/// </summary>
	private static Dictionary<string, long> TreeFiles(VaultServiceClient c, int nRepID, long nBaseRevision = 0)
	{
		VaultDateTime dtSecurity = VaultDate.EmptyDate();
		long nRevision = 0;
		VaultRepositoryDelta rd = null;
		// A base revision of 0 gives the full tree; with a later base, only the changed items
		// appear, as the share test shows.
		Assert.Equal(0, c.GetRepositoryStructure(nRepID, nBaseRevision, -1, VaultDate.EmptyDate(), ref dtSecurity, ref nRevision, ref rd, false));
		Dictionary<string, long> files = new Dictionary<string, long>();
		// Walks the tree depth-first with an explicit stack, building each path from "$" plus /
		// and the names, e.g. $/src/a.txt. A shared file appears under each of its paths with the
		// same ObjID.
		Stack<KeyValuePair<string, VaultFolderDelta>> todo = new Stack<KeyValuePair<string, VaultFolderDelta>>();
		todo.Push(new KeyValuePair<string, VaultFolderDelta>("$", rd.Root));
		while (todo.Count > 0)
		{
			KeyValuePair<string, VaultFolderDelta> f = todo.Pop();
			foreach (VaultFileDelta file in f.Value.Files)
				files[f.Key + "/" + file.Name] = file.ObjID;
			foreach (VaultFolderDelta sub in f.Value.Folders)
				todo.Push(new KeyValuePair<string, VaultFolderDelta>(f.Key + "/" + sub.Name, sub));
		}
		return files;
	}

	private static VaultBranchPointInfo[] BranchPoints(VaultServiceClient c, int nRepID)
	{
		VaultBranchPointInfo[] points = null;
		Assert.Equal(0, c.ListAllBranchPoints(nRepID, ref points));
		return points;
	}

	/// <summary>
	/// A folder with two files, and a folder to share or branch them into.
	/// </summary>
	private int BranchSource(VaultServiceClient c, string strName)
	{
		int nRepID = _server.AddRepository(strName);
		// The contents a1 and b1 go to a.txt and b.txt, as later downloads show; the commit
		// comment is null.
		Commit(c, nRepID, new[] { Add("$/src", true), Add("$/src/a.txt"), Add("$/src/b.txt"), Add("$/other", true) }, null, "a1", "b1");
		return nRepID;
	}

	[Fact]
	public void ASharedItemIsOneObjectInBothFolders()
	{
		VaultServiceClient c = _server.AdminClient();
		int nRepID = BranchSource(c, "Share");
		// nBefore marks the state before the shares, so the delta since then holds only the three
		// new shared paths.
		long nBefore = Commit(c, nRepID, new VaultRequestItem[] { new VaultRequestCheckIn { ItemPath = "$/src/b.txt" } }, "b1");
		Commit(c, nRepID, new VaultRequestItem[] {
			new VaultRequestShare { ItemPath = "$/src/a.txt", DestFolderPath = "$/other" },
			new VaultRequestShare { ItemPath = "$/src", DestFolderPath = "$/other" } });
		Dictionary<string, long> tree = TreeFiles(c, nRepID);
		// Both paths of a shared file give the same object ID, including files reached through a
		// shared folder.
		Assert.Equal(tree["$/src/a.txt"], tree["$/other/a.txt"]);
		Assert.Equal(tree["$/src/b.txt"], tree["$/other/src/b.txt"]);
		Assert.Equal(new[] { "$/other/a.txt", "$/other/src/a.txt", "$/other/src/b.txt" }, TreeFiles(c, nRepID, nBefore).Keys.OrderBy(k => k));

		// A check-in through either place is a new version of both.
		Commit(c, nRepID, new VaultRequestItem[] { new VaultRequestCheckIn { ItemPath = "$/other/a.txt" } }, "a2");
		Commit(c, nRepID, new VaultRequestItem[] { new VaultRequestCheckIn { ItemPath = "$/other/src/b.txt" } }, "b2");
		Assert.Equal(new Dictionary<string, string> { { "src/a.txt", "a2" }, { "src/b.txt", "b2" }, { "other/a.txt", "a2" }, { "other/src/a.txt", "a2" }, { "other/src/b.txt", "b2" } },
			Download(nRepID, "$", 0));

		// Deleting one place leaves the other, the first place too.
		Commit(c, nRepID, new VaultRequestItem[] { new VaultRequestDelete { ItemPath = "$/src/a.txt" }, new VaultRequestDelete { ItemPath = "$/other/src" } });
		// Deleting $/other/src also removes the shared a.txt beneath it. src/b.txt stays,
		// reachable from $/src, and a.txt survives only in $/other.
		Assert.Equal(new Dictionary<string, string> { { "src/b.txt", "b2" }, { "other/a.txt", "a2" } }, Download(nRepID, "$", 0));
		Commit(c, nRepID, new VaultRequestItem[] { new VaultRequestCheckIn { ItemPath = "$/other/a.txt" } }, "a3");
		Assert.Equal("a3", Download(nRepID, "$/other/a.txt", 0)["other/a.txt"]);

		// A folder shared under itself, or into a folder holding the name, is refused.
		Assert.Equal(1007, TryCommit(c, nRepID, out _, new VaultRequestShare { ItemPath = "$/src", DestFolderPath = "$/src" }));
		Assert.Equal(1015, TryCommit(c, nRepID, out _, new VaultRequestShare { ItemPath = "$/other/a.txt", DestFolderPath = "$/other" }));
	}

	[Fact]
	public void ABranchIsACopyOfNewObjectsWithBranchPoints()
	{
		VaultServiceClient c = _server.AdminClient();
		int nRepID = BranchSource(c, "Branch");
		Commit(c, nRepID, new VaultRequestItem[] { new VaultRequestCheckIn { ItemPath = "$/src/a.txt" } }, "a2");
		// nRev, returned by the branching commit, is the TxID on every branch point that the
		// branch creates.
		long nRev = Commit(c, nRepID, new VaultRequestItem[] { new VaultRequestCopyBranch { ItemPath = "$/src", DestBranchPath = "$/other/rel" } });
		Commit(c, nRepID, new VaultRequestItem[] { new VaultRequestCheckIn { ItemPath = "$/other/rel/a.txt" } }, "a3");

		Dictionary<string, long> tree = TreeFiles(c, nRepID);
		Assert.NotEqual(tree["$/src/a.txt"], tree["$/other/rel/a.txt"]);
		Assert.Equal(new Dictionary<string, string> { { "src/a.txt", "a2" }, { "src/b.txt", "b1" }, { "other/rel/a.txt", "a3" }, { "other/rel/b.txt", "b1" } },
			Download(nRepID, "$", 0));
		VaultBranchPointInfo[] points = BranchPoints(c, nRepID);
		// There are three branch points: the folder rel and its two files.
		Assert.Equal(3, points.Length);
		Assert.All(points, p => Assert.Equal(nRev, p.TxID));
		VaultBranchPointInfo a = points.Single(p => p.ObjID == tree["$/other/rel/a.txt"]);
		Assert.Equal(tree["$/src/a.txt"], a.FromObjID);
		// a.txt was checked in once before the branch, so the branch starts from version 2 of its
		// source object.
		Assert.Equal(2, a.FromObjVersion);

		// A branch into itself, or onto a name taken, is refused.
		Assert.Equal(1007, TryCommit(c, nRepID, out _, new VaultRequestCopyBranch { ItemPath = "$/other", DestBranchPath = "$/other/rel/x" }));
		Assert.Equal(1015, TryCommit(c, nRepID, out _, new VaultRequestCopyBranch { ItemPath = "$/src", DestBranchPath = "$/other/rel" }));
	}

	[Fact]
	public void ABranchedShareBecomesItsOwnObject()
	{
		VaultServiceClient c = _server.AdminClient();
		int nRepID = BranchSource(c, "BranchShare");
		Commit(c, nRepID, new VaultRequestItem[] { new VaultRequestShare { ItemPath = "$/src/a.txt", DestFolderPath = "$/other" } });
		// VaultRequestBranch on the shared path gives $/other/a.txt an object of its own, so the
		// later a2 check-in at $/src leaves it at a1.
		Commit(c, nRepID, new VaultRequestItem[] { new VaultRequestBranch { ItemPath = "$/other/a.txt" } });
		Commit(c, nRepID, new VaultRequestItem[] { new VaultRequestCheckIn { ItemPath = "$/src/a.txt" } }, "a2");

		Dictionary<string, long> tree = TreeFiles(c, nRepID);
		Assert.NotEqual(tree["$/src/a.txt"], tree["$/other/a.txt"]);
		Assert.Equal("a1", Download(nRepID, "$/other/a.txt", 0)["other/a.txt"]);
		Assert.Equal(tree["$/src/a.txt"], BranchPoints(c, nRepID).Single(p => p.ObjID == tree["$/other/a.txt"]).FromObjID);
		// An item that is not shared is not branched in its place.
		Assert.Equal(1007, TryCommit(c, nRepID, out _, new VaultRequestBranch { ItemPath = "$/src/b.txt" }));
	}

	[Fact]
	public void ASnapshotIsABranchOfTheFolderAsItStood()
	{
		VaultServiceClient c = _server.AdminClient();
		int nRepID = BranchSource(c, "Snapshot");
		// The label pins src in its first state, before a2, b3 and the new c.txt.
		VaultLabelItem label = new VaultLabelItem { Name = "Rel", ObjID = FolderID(nRepID, "src") };
		Assert.Equal(0, c.AddLabel(nRepID, ref label));
		long nRev = Commit(c, nRepID, new VaultRequestItem[] { new VaultRequestCheckIn { ItemPath = "$/src/a.txt" } }, "a2");
		Commit(c, nRepID, new VaultRequestItem[] { new VaultRequestCheckIn { ItemPath = "$/src/b.txt" }, Add("$/src/c.txt") }, "b3", "c3");

		Commit(c, nRepID, new VaultRequestItem[] {
			new VaultRequestSnapshot { ItemPath = "$/src", SnapshotPath = "$/other/rel", LabelID = label.LabelID },
			new VaultRequestSnapshot { ItemPath = "$/src", SnapshotPath = "$/other/r2", Revision = nRev } });
		// The label snapshot has a1 and b1 and no c.txt; the revision snapshot, taken at nRev, has
		// a2 but still b1.
		Assert.Equal(new Dictionary<string, string> { { "other/rel/a.txt", "a1" }, { "other/rel/b.txt", "b1" } }, Download(nRepID, "$/other/rel", 0));
		Assert.Equal(new Dictionary<string, string> { { "other/r2/a.txt", "a2" }, { "other/r2/b.txt", "b1" } }, Download(nRepID, "$/other/r2", 0));
		// Each snapshot adds three branch points, a folder and two files, hence six.
		Assert.Equal(6, BranchPoints(c, nRepID).Length);
	}

	private long FolderID(int nRepID, string strName)
	{
		// Finds a folder by name among the repository's object versions; Sql gives back one value,
		// so the name must pick out a single folder.
		return Convert.ToInt64(_server.Sql("sgvault", "SELECT objid FROM fsobjectversions WHERE name = @p1 AND objid IN (SELECT objid FROM fsobjects WHERE repid = @p0)", nRepID, strName));
	}

	[Fact]
	public void AFileAddedByReferenceHasTheContentOfTheVersion()
	{
		VaultServiceClient c = _server.AdminClient();
		int nRepID = BranchSource(c, "ByRef");
		long nFileID = TreeFiles(c, nRepID)["$/src/a.txt"];
		Commit(c, nRepID, new VaultRequestItem[] { new VaultRequestCheckIn { ItemPath = "$/src/a.txt" } }, "a2");
		Commit(c, nRepID, new VaultRequestItem[] { new VaultRequestDelete { ItemPath = "$/src/a.txt" } });

		// a.txt is deleted and at version 2, yet version 1 of its object can still be added by
		// reference at a new path.
		Commit(c, nRepID, new VaultRequestItem[] { new VaultRequestAddFileByReference { ItemPath = "$/other/a1.txt", ObjID = nFileID, ObjVersion = 1 } });
		Assert.Equal("a1", Download(nRepID, "$/other/a1.txt", 0)["other/a1.txt"]);
		VaultBranchPointInfo p = BranchPoints(c, nRepID).Single();
		Assert.Equal(new[] { nFileID, 1 }, new[] { p.FromObjID, p.FromObjVersion });
		Assert.Equal(TreeFiles(c, nRepID)["$/other/a1.txt"], p.ObjID);
		// The object has no version 9, so the add faults with 1013.
		Assert.Equal(1013, TryCommit(c, nRepID, out _, new VaultRequestAddFileByReference { ItemPath = "$/other/x.txt", ObjID = nFileID, ObjVersion = 9 }));
	}

	[Fact]
	public void DestroyingABranchDeletesItAndItsBranchPoints()
	{
		VaultServiceClient c = _server.AdminClient();
		int nRepID = BranchSource(c, "Destroy");
		Commit(c, nRepID, new VaultRequestItem[] { new VaultRequestCopyBranch { ItemPath = "$/src", DestBranchPath = "$/rel" } });
		// $/src is the source of the branch, not a branch, so destroying it is refused with 1007.
		Assert.Equal(1007, TryCommit(c, nRepID, out _, new VaultRequestDelete { ItemPath = "$/src", Type = VaultRequestType.DestroyBranch }));

		Commit(c, nRepID, new VaultRequestItem[] { new VaultRequestDelete { ItemPath = "$/rel", Type = VaultRequestType.DestroyBranch } });
		Assert.Empty(BranchPoints(c, nRepID));
		// After $/rel is destroyed, no branch points remain, and the tree holds only the source
		// files.
		Assert.Equal(new[] { "$/src/a.txt", "$/src/b.txt" }, TreeFiles(c, nRepID).Keys.OrderBy(k => k));
	}
}
