/*
 * Tests label queries, label structures and downloads, label promotions, merge-branch history,
 * version origins, folder entries and serial number lists against a running server.
 * LabeledRepository builds the shared starting point: the label "Rel" sits on folder $/d while
 * f.txt is at version 1, and f.txt then moves on to version 2. Each test calls it with its own
 * repository name. The merge test inserts a marker row directly into the database before querying.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using VaultLib;
using Xunit;

/// <summary>
/// Label queries, structures, downloads and promotions, merge history, folder entries and
/// serial numbers, through the started site.
/// </summary>
public partial class VaultServiceTxTests
{
	/// <summary>
	/// A repository whose folder $/d, holding f.txt "v1" and g.txt, is labeled "Rel" before
	/// f.txt is checked in as "v2"; gives the label's ID and the versions of f.txt.
	/// </summary>
	private long LabeledRepository(VaultServiceClient c, string strName, out int nRepID, out long nFileID, out long[] fileVersions)
	{
		nRepID = _server.AddRepository(strName);
		Commit(c, nRepID, new[] { Add("$/d", true), Add("$/d/f.txt"), Add("$/d/g.txt") }, null, "v1", "g");
		// The label is placed on the folder, not on the file. Its object id is found by the
		// folder's name within this repository.
		VaultLabelItem label = new VaultLabelItem { Name = "Rel", ObjID = Convert.ToInt64(_server.Sql("sgvault", "SELECT objid FROM fsobjectversions WHERE name = 'd' AND objid IN (SELECT objid FROM fsobjects WHERE repid = @p0)", nRepID)) };
		Assert.Equal(0, c.AddLabel(nRepID, ref label));
		// Checking in after labeling makes the labeled f.txt version 1, while the latest is
		// version 2.
		Commit(c, nRepID, new VaultRequestItem[] { new VaultRequestCheckIn { ItemPath = "$/d/f.txt" } }, "v2");
		nFileID = Convert.ToInt64(_server.Sql("sgvault", "SELECT objid FROM fsobjectversions WHERE name = 'f.txt' AND objid IN (SELECT objid FROM fsobjects WHERE repid = @p0)", nRepID));
		// An out parameter cannot be used inside a lambda, so the id is copied into a local first.
		long nID = nFileID;
		// Element 0 is the object version id of version 1 and element 1 that of version 2. The
		// version is passed as a long to match the column.
		fileVersions = new[] { 1, 2 }.Select(v => Convert.ToInt64(_server.Sql("sgvault", "SELECT objverid FROM fsobjectversions WHERE objid = @p0 AND version = @p1", nID, (long)v))).ToArray();
		return label.LabelID;
	}

	[Fact]
	public void LabelQueriesStructuresAndDownloadsGiveTheLabeledVersions()
	{
		VaultServiceClient c = _server.AdminClient();
		int nRepID;
		long nFileID;
		long[] versions;
		long nLabelID = LabeledRepository(c, "TxLabelQuery", out nRepID, out nFileID, out versions);

		long nRows, nRecursive;
		string strToken;
		// Asking about the file finds the label placed on its parent folder, so labels on
		// ancestors are counted.
		Assert.Equal(0, c.BeginLabelQuery(nRepID, "$/d/f.txt", 0, false, true, 0, 0, out nRows, out nRecursive, out strToken));
		Assert.Equal(1, nRows);
		VaultLabelItemX[] items;
		Assert.Equal(0, c.GetLabelQueryItems(strToken, 0, 0, 0, out items));
		Assert.Equal("Rel@$/d", items[0].Name + "@" + items[0].ItemPath);
		// Row index 1 lies past the single row, so the read faults with 1007.
		AssertFault("1007", () => c.GetLabelQueryItems(strToken, 1, 0, 0, out items));
		// Here a token used through another client faults with 1013, not with the 2300 that
		// history queries give. Ending the query twice also gives 1013.
		AssertFault("1013", () => _server.AdminClient().GetLabelQueryItems(strToken, 0, 0, 0, out items));
		Assert.Equal(0, c.EndLabelQuery(strToken));
		AssertFault("1013", () => c.EndLabelQuery(strToken));

		// Found by its name, the label gives the folder as it was labeled.
		long nID = 0;
		string strLabel = "REL";
		string[] paths, objPaths;
		long nRootID;
		VaultDateTime dt;
		VaultRepositoryDelta rd;
		VaultFileDelta fd;
		// With nID at 0, the label is found by the name "REL" regardless of case. The call writes
		// back the label's ID and its stored name "Rel". The files come back at the labeled
		// version 1.
		Assert.Equal(0, c.GetLabelStructure(nRepID, "$/d", ref nID, ref strLabel, "", out paths, out objPaths, out nRootID, out dt, out rd, out fd));
		Assert.Equal(nLabelID + "Rel", nID + strLabel);
		Assert.Equal(new[] { "f.txt:1", "g.txt:1" }, rd.Root.Files.Select(f => f.Name + ":" + f.Version));
		strLabel = "other";
		nID = 0;
		// An unknown label name faults with 1904.
		AssertFault("1904", () => c.GetLabelStructure(nRepID, "$/d", ref nID, ref strLabel, "", out paths, out objPaths, out nRootID, out dt, out rd, out fd));

		VaultRequestGetFile[] requests = {
			new VaultRequestGetFile { ItemPath = "$/d/f.txt", SearchItemPath = "$/d/f.txt" },
			new VaultRequestGetFile { ItemPath = "$/d/x.txt", SearchItemPath = "$/d/x.txt" } };
		string strDownloadID = null;
		Assert.Equal(0, c.BeginDownloadLabelFiles(nRepID, "$/d", nLabelID, ref requests, ref strDownloadID));
		// The call itself succeeds, while the missing x.txt gets status 1904 in its own response.
		Assert.Equal(new[] { 0, 1904 }, requests.Select(r => r.Response.Status));
		using (ZipArchive zip = new ZipArchive(new MemoryStream(c.Transfer("download=" + strDownloadID, null))))
			Assert.Equal("d/f.txt=v1", string.Join(",", zip.Entries.Select(e => e.FullName + "=" + new StreamReader(e.Open()).ReadToEnd())));
		// A second begin, with the download ID from the first still set, faults with 2100.
		AssertFault("2100", () => c.BeginDownloadLabelFiles(nRepID, "$/d", nLabelID, ref requests, ref strDownloadID));
	}

	[Fact]
	public void PromotionsMoveTheLabelsItemsAllOrNone()
	{
		VaultServiceClient c = _server.AdminClient();
		int nRepID;
		long nFileID;
		long[] versions;
		long nLabelID = LabeledRepository(c, "TxPromote", out nRepID, out nFileID, out versions);

		VaultDateTime dtLastChange = VaultDate.EmptyDate();
		int nIdxFailed;
		string strConflict;
		VaultLabelPromotionItem good = new VaultLabelPromotionItem { ObjID = nFileID, ObjVerID = versions[1] };
		VaultLabelPromotionItem bad = new VaultLabelPromotionItem { ObjID = nFileID, ObjVerID = -1 };
		// The object version id -1 makes the call return 1013, and nIdxFailed points at the bad
		// item, index 1 of the array.
		Assert.Equal(1013, c.ImportPromoteLabelItems(nRepID, "$/d", nLabelID, "Rel", new[] { good, bad }, VaultDate.EmptyDate(), ref dtLastChange, out nIdxFailed));
		Assert.Equal(1, nIdxFailed);
		Assert.Equal(0, c.PromoteLabelItems(nRepID, "$/d", nLabelID, "Rel", new[] { good }, ref dtLastChange, out nIdxFailed, out strConflict));

		long nID = nLabelID;
		string strLabel = null;
		string[] paths, objPaths;
		long nRootID;
		VaultDateTime dt;
		VaultRepositoryDelta rd;
		VaultFileDelta fd;
		// The label is read by its ID with a null name. For a file path, the result comes back as
		// a file delta, and the repository delta is null.
		Assert.Equal(0, c.GetLabelStructure(nRepID, "$/d/f.txt", ref nID, ref strLabel, "$/d/f.txt", out paths, out objPaths, out nRootID, out dt, out rd, out fd));
		// Version 2 shows that the promotion moved the label's f.txt from version 1 to version 2.
		Assert.Equal(2, fd.Version);
		Assert.Null(rd);
	}

	[Fact]
	public void MergeHistoryOriginsAndFolderEntriesOfAnItem()
	{
		VaultServiceClient c = _server.AdminClient();
		int nRepID;
		long nFileID;
		long[] versions;
		LabeledRepository(c, "TxMerge", out nRepID, out nFileID, out versions);
		// Every version row of f.txt names a parent, so LIMIT 1 is enough to give the folder's
		// object id.
		long nFolderID = Convert.ToInt64(_server.Sql("sgvault", "SELECT parentobjid FROM fsobjectversions WHERE objid = @p0 LIMIT 1", nFileID));
		// A merge marker is inserted directly into the database, from folder $/d over versions 1
		// to 2, so that the history query has one to return.
		_server.Sql("sgvault", "INSERT INTO mergemarkers (repid, srcobjid, srcitempath, tgtobjid, tgtitempath, userid, startversion, endversion) " +
			"VALUES (@p0, @p1, '$/d', @p2, '$/d/g.txt', 1, 1, 2)", nRepID, nFolderID, nFileID);

		VaultMergeBranchesHistoryQueryRequest q = new VaultMergeBranchesHistoryQueryRequest { RepID = nRepID, TopName = "$/d", BeginDate = VaultDate.EmptyDate(), EndDate = VaultDate.EmptyDate() };
		long nVersions, nGenesis, nLabels;
		string strVersionToken, strLabelToken;
		MergeMarker[] markers;
		Assert.Equal(0, c.BeginMergeBranchesHistoryQuery(q, 1, out nVersions, out strVersionToken, out nGenesis, out nLabels, out strLabelToken, out markers));
		// One version row, one label and the inserted marker come back.
		Assert.Equal("1,1,$/d/g.txt", string.Join(",", nVersions, nLabels, Assert.Single(markers).TgtItemPath));
		q.TargetName = "$/d";
		// With TargetName set and 0 as the second argument, two version rows are found and no
		// markers. The markers may be null, so null is treated as empty.
		Assert.Equal(0, c.BeginMergeBranchesHistoryQuery(q, 0, out nVersions, out strVersionToken, out nGenesis, out nLabels, out strLabelToken, out markers));
		Assert.Equal(2, nVersions);
		Assert.Empty(markers ?? new MergeMarker[0]);

		// The first version of f.txt came with $/d, in the revision the history starts at; its
		// second in the latest.
		long[] origins = null;
		VaultRepositoryInfo ri;
		// The latest revision of the repository is read from RevID. The call's return code is not
		// checked here.
		c.GetRepositoryInfo(nRepID, out ri);
		Assert.Equal(0, c.GetObjVerIDTreeRevOrigin(nRepID, versions, ref origins));
		// The origins come back in the same order as the object version ids passed in.
		Assert.Equal(new long[] { nGenesis, ri.RevID }, origins);
		// One unknown id, -1, makes the whole call fault with 1013.
		AssertFault("1013", () => c.GetObjVerIDTreeRevOrigin(nRepID, new[] { versions[0], -1L }, ref origins));

		VaultFolderDelta folder;
		// The folder is read by its object id and gives its full path and its files.
		Assert.Equal(0, c.GetFolderEntries(nRepID, nFolderID, 0, out folder));
		Assert.Equal("$/d:f.txt,g.txt", folder.FullPath + ":" + string.Join(",", folder.Files.Select(f => f.Name)));

		// Serial numbers are licence keys: none is ever added, so the lists stay empty.
		string[] serials = null, old = null;
		Assert.Equal(0, c.ListSerialNums(ref serials) + c.ListOldSerialNums(ref old));
		Assert.Empty(serials.Concat(old));
	}
}
