/*
 * Tests labels, history queries and deleted-object listings against a running server, each in a
 * repository of its own. Every test commits items through the Commit and Add helpers, reads object
 * ids straight from the sgvault database by SQL, and then checks the status code that a call
 * returns or the fault code that it raises. A history query is a token-based sequence: begin, read
 * row ranges, end. The token only works through the client that began it; another admin client
 * gets fault 2300.
 */
using System;
using System.Linq;
using VaultLib;
using Xunit;

/// <summary>
/// Labels of the user, history queries and deleted objects, through the started site.
/// </summary>
public partial class VaultServiceTxTests
{
	[Fact]
	public void LabelsAreAddedOnceAndDeletedThroughTheirItem()
	{
		VaultServiceClient c = _server.AdminClient();
		int nRepID = _server.AddRepository("TxUserLabel");
		Commit(c, nRepID, new[] { Add("$/a.txt") }, "a");
		// The label needs an object id. The only non-folder object in this repository is a.txt, so
		// the query yields one value.
		long nFileID = Convert.ToInt64(_server.Sql("sgvault", "SELECT objid FROM fsobjects WHERE repid = @p0 AND NOT isfolder", nRepID));

		VaultLabelItem label = new VaultLabelItem { Name = "rel", ObjID = nFileID };
		// Zero means success, and the ref argument comes back with the new LabelID filled in.
		Assert.Equal(0, c.AddLabel(nRepID, ref label));
		Assert.True(label.LabelID > 0);
		// Label names are compared without regard to case, so "REL" on the same object is refused
		// with 1015.
		VaultLabelItem dup = new VaultLabelItem { Name = "REL", ObjID = nFileID };
		Assert.Equal(1015, c.AddLabel(nRepID, ref dup));

		// A label is deleted through the path of the item it is on. The root path fails with 1013
		// even though the label exists, and a second delete through the right path also fails with
		// 1013 because the label is already gone.
		Assert.Equal(1013, c.DeleteLabel(nRepID, label.LabelID, "$"));
		Assert.Equal(0, c.DeleteLabel(nRepID, label.LabelID, "$/a.txt"));
		Assert.Equal(1013, c.DeleteLabel(nRepID, label.LabelID, "$/a.txt"));

		// As the service writes them, replacing and copying a label answer 2 and do nothing.
		VaultReplaceLabelItem replace = new VaultReplaceLabelItem { Name = "rel" };
		VaultLabelResult result;
		Assert.Equal(2, c.ReplaceLabel(nRepID, ref replace));
		Assert.Equal(2, c.CopyLabelByName(nRepID, "rel", "$/a.txt", "rel2", "", out result));
		Assert.Equal(2, c.CopyLabelByID(nRepID, label.LabelID, "$/a.txt", "rel2", "", out result));
		// A count of zero shows that the copies made no "rel2" and that the earlier delete removed
		// "rel".
		Assert.Equal(0L, _server.Sql("sgvault", "SELECT count(*) FROM labels WHERE repid = @p0", nRepID));
	}

	[Fact]
	public void HistoryQueriesFindTheVersionsAndTransactionsUnderTheirItem()
	{
		VaultServiceClient c = _server.AdminClient();
		int nRepID = _server.AddRepository("TxHistory");
		// The strings after the items are their contents, in the same order as the items; the
		// folder takes null.
		Commit(c, nRepID, new[] { Add("$/a", true), Add("$/a/x.txt"), Add("$/b.txt") }, null, "x1", "b");
		long nRevision = Commit(c, nRepID, new VaultRequestItem[] { new VaultRequestCheckIn { ItemPath = "$/a/x.txt" } }, "x2");
		Commit(c, nRepID, new VaultRequestItem[] { new VaultRequestCheckIn { ItemPath = "$/b.txt" } }, "b2");
		// With both dates empty, the query is not bounded by date.
		VaultHistoryQueryRequest query = new VaultHistoryQueryRequest { RepID = nRepID, TopName = "$/a", BeginDate = VaultDate.EmptyDate(), EndDate = VaultDate.EmptyDate() };

		int nRows = 0;
		string strToken = null;
		// A row limit of 2 caps nRows at 2, although the whole history of $/a has three rows (see
		// the favorite query below, which uses 0 and gets 3). The check-in of b.txt lies outside
		// $/a and is not counted.
		Assert.Equal(0, c.BeginHistoryQuery(query, 2, ref nRows, ref strToken));
		Assert.Equal(2, nRows);
		VaultHistoryItem[] items = null;
		// Both row indexes are inclusive, so 0 to 1 reads two items, newest version first.
		Assert.Equal(0, c.GetHistoryQueryItems(strToken, 0, 1, ref items));
		Assert.Equal(new[] { "$/a/x.txt:2", "$/a/x.txt:1" }, items.Select(i => i.Name + ":" + i.Version));
		// Row 2 lies past the two rows of the query, so the read faults with 1007.
		AssertFault("1007", () => c.GetHistoryQueryItems(strToken, 1, 2, ref items));
		AssertFault("2300", () => _server.AdminClient().GetHistoryQueryItems(strToken, 0, 0, ref items));
		Assert.Equal(0, c.EndHistoryQuery(strToken));
		AssertFault("2300", () => c.EndHistoryQuery(strToken));

		// A begin date an hour in the future leaves no matching rows.
		query.BeginDate = new VaultDateTime(DateTime.Now.AddHours(1), VaultDateTime.LocalKind);
		Assert.Equal(0, c.BeginHistoryQuery(query, 0, ref nRows, ref strToken));
		Assert.Equal(0, nRows);
		query.BeginDate = VaultDate.EmptyDate();
		query.TopName = "$/nope";
		// An unknown top path faults with 1013 rather than giving zero rows.
		AssertFault("1013", () => c.BeginHistoryQuery(query, 0, ref nRows, ref strToken));

		query.TopName = "$/a";
		Assert.Equal(0, c.AddHistoryFavorite(new VaultHistoryFavorite { Name = "a", Query = query }));
		VaultHistoryFavorite[] favs = null;
		Assert.Equal(0, c.GetHistoryFavorites(ref favs, false));
		VaultHistoryFavorite fav = new VaultHistoryFavorite { ID = favs.Last().ID };
		// Only the ID is set. The call fills in the stored name and runs the stored query, and
		// with a limit of 0 it gives all three rows of $/a.
		Assert.Equal(0, c.BeginHistoryFavoriteQuery(ref fav, 0, ref nRows, ref strToken));
		Assert.Equal("a", fav.Name);
		Assert.Equal(3, nRows);

		// With zero in both numeric arguments, two rows are found. Passing the number returned by
		// the x2 commit narrows the result to one row.
		Assert.Equal(0, c.BeginVersionHistoryQuery(nRepID, 0, 0, query, ref nRows, ref strToken));
		Assert.Equal(2, nRows);
		Assert.Equal(0, c.BeginVersionHistoryQuery(nRepID, 0, nRevision, query, ref nRows, ref strToken));
		Assert.Equal(1, nRows);
		fav = new VaultHistoryFavorite { ID = fav.ID };
		Assert.Equal(0, c.BeginVersionHistoryFavoriteQuery(ref fav, nRepID, 1, 0, ref nRows, ref strToken));
		Assert.Equal(1, nRows);
		// An ID that names no favorite faults with 1013.
		fav.ID += 1000;
		AssertFault("1013", () => c.BeginVersionHistoryFavoriteQuery(ref fav, nRepID, 0, 0, ref nRows, ref strToken));
	}

	[Fact]
	public void DeletedObjectsAreListedByTheFolderTheyLeft()
	{
		VaultServiceClient c = _server.AdminClient();
		int nRepID = _server.AddRepository("TxDeleted");
		// The three file contents are "f", "g" and "k".
		Commit(c, nRepID, new[] { Add("$/d", true), Add("$/d/f.txt"), Add("$/g.txt"), Add("$/k.txt") }, null, "f", "g", "k");
		// Two items are deleted and one is renamed. The rename does not count as a deletion in the
		// listings below.
		Commit(c, nRepID, new VaultRequestItem[] { new VaultRequestDelete { ItemPath = "$/d/f.txt" }, new VaultRequestDelete { ItemPath = "$/g.txt" },
			new VaultRequestRename { ItemPath = "$/k.txt", NewName = "m.txt" } });

		VaultDeletedObject[] deleted = null;
		// A non-recursive listing of $ gives only g.txt, along with the login that deleted it.
		Assert.Equal(0, c.ListDeletedObjects(nRepID, "$", false, ref deleted));
		Assert.Equal("$/g.txt:admin", Assert.Single(deleted).FullPath + ":" + deleted[0].UserLogin);
		Assert.Equal(0, c.ListDeletedObjects(nRepID, "$", true, ref deleted));
		// The recursive listing also reaches $/d/f.txt. Its order is not fixed, so the paths are
		// sorted ordinally before they are compared.
		Assert.Equal(new[] { "$/d/f.txt", "$/g.txt" }, deleted.Select(d => d.FullPath).OrderBy(p => p, StringComparer.Ordinal));
		// An existing file path, here the renamed k.txt, is refused with 1013 when it is given as
		// the folder to list.
		AssertFault("1013", () => c.ListDeletedObjects(nRepID, "$/m.txt", false, ref deleted));

		// The history of a folder names a deleted item by the path it had where it was deleted.
		int nRows = 0;
		string strToken = null;
		Assert.Equal(0, c.BeginHistoryQuery(new VaultHistoryQueryRequest { RepID = nRepID, TopName = "$/d", BeginDate = VaultDate.EmptyDate(), EndDate = VaultDate.EmptyDate() }, 0, ref nRows, ref strToken));
		VaultHistoryItem[] items = null;
		// A limit of 0 made nRows the total row count, so the range 0 to nRows - 1 reads every
		// row, newest first.
		Assert.Equal(0, c.GetHistoryQueryItems(strToken, 0, nRows - 1, ref items));
		Assert.Equal(new[] { "$/d/f.txt", "$/d" }, items.Select(i => i.Name));
	}
}
