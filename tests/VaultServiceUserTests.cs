/*
 * Second part of the same test class, using its fixture and helpers to check how downloads end,
 * how check-outs by two users conflict and are undone, and how a user's options, notification
 * paths, email settings and history favorites are stored for that user. Tests log in a freshly
 * added user wherever a second session or a user's own data is needed.
 */
using System;
using System.Linq;
using System.Net;
using VaultLib;
using Xunit;

/// <summary>
/// Ended downloads, check-outs, user options and history favorites, through the started site.
/// </summary>
public partial class VaultServiceTxTests
{
	[Fact]
	public void DownloadEndsOnlyWithItsID()
	{
		VaultServiceClient c = _server.AdminClient();
		int nRepID = _server.AddRepository("TxEnd");
		Commit(c, nRepID, new[] { Add("$/a.txt") }, "a");
		VaultRequestGetFile[] requests = { new VaultRequestGetFile { ItemPath = "$/a.txt" } };
		string strDownloadID = null;
		Assert.Equal(0, c.BeginDownloadFiles(nRepID, ref requests, ref strDownloadID));

		// An ID that names no open download returns 1601 and leaves the real one open.
		Assert.Equal(1601, c.EndDownloadFiles("other"));
		Assert.Equal(0, c.EndDownloadFiles(strDownloadID));
		// Once ended, the ID is no longer known to EndDownloadFiles.
		Assert.Equal(1601, c.EndDownloadFiles(strDownloadID));
		// The transfer for the ended download is refused with HTTP 403, which HttpWebRequest
		// raises as a WebException.
		WebException e = Assert.Throws<WebException>(() => c.Transfer("download=" + strDownloadID, null));
		Assert.Equal(HttpStatusCode.Forbidden, ((HttpWebResponse)e.Response).StatusCode);
	}

	/// <summary>
	/// Checks out one path for the caller with the given type and a fixed local path and comment;
	/// the status is returned, while refusals arrive as faults.
	/// </summary>
	private static int CheckOut(VaultServiceClient c, int nRepID, string strPath, int nType)
	{
		VaultRequestCheckOut[] requests = { new VaultRequestCheckOut { ItemPath = strPath, CheckOutType = nType, LocalPath = "/w/a.txt", Comment = "mine" } };
		return c.CheckOutFiles(nRepID, ref requests);
	}

	[Fact]
	public void ExclusiveCheckOutKeepsOthersOutUntilUndone()
	{
		VaultServiceClient c = _server.AdminClient();
		int nRepID = _server.AddRepository("TxLock");
		Commit(c, nRepID, new[] { Add("$/a.txt") }, "a");
		VaultUser u = AddUser();
		VaultServiceClient other = Login(u.Login, "pw");

		// While the admin holds a type 2 check-out, the other user is refused with 1203 for either
		// type.
		Assert.Equal(0, CheckOut(c, nRepID, "$/a.txt", 2));
		AssertFault("1203", () => CheckOut(other, nRepID, "$/a.txt", 2));
		AssertFault("1203", () => CheckOut(other, nRepID, "$/a.txt", 1));
		// A missing path faults with 1013.
		AssertFault("1013", () => CheckOut(c, nRepID, "$/nope.txt", 1));

		VaultRequestUndoCheckOut[] undo = { new VaultRequestUndoCheckOut { ItemPath = "$/a.txt" } };
		// Undoing frees the file; both users can then hold type 1 check-outs at once, and type 2
		// is refused while they do.
		Assert.Equal(0, c.UndoCheckOut(nRepID, ref undo));
		Assert.Equal(0, CheckOut(other, nRepID, "$/a.txt", 1));
		Assert.Equal(0, CheckOut(c, nRepID, "$/a.txt", 1));
		AssertFault("1203", () => CheckOut(other, nRepID, "$/a.txt", 2));

		long nListRevision = 0;
		VaultDateTime dtLock = VaultDate.EmptyDate();
		bool bRefresh;
		VaultCheckOutItem[] items;
		VaultCheckOutRelease[] releases;
		// From list revision 0 the whole list comes back: one file with both users, each at lock
		// type 1 with its comment; ordinal sorting fixes the order.
		Assert.Equal(0, c.GetCheckOutListChanges(nRepID, ref nListRevision, ref dtLock, out bRefresh, out items, out releases));
		Assert.Equal(new[] { "admin:1:mine", u.Login + ":1:mine" },
			Assert.Single(items).CheckOutUsers.Select(x => x.Name + ":" + x.LockType + ":" + x.Comment).OrderBy(n => n, StringComparer.Ordinal));

		undo = new[] { new VaultRequestUndoCheckOut { ItemPath = "$/a.txt" } };
		Assert.Equal(0, other.UndoCheckOut(nRepID, ref undo));
		// Called from the revision the previous call left, the list reports the other user's undo
		// as a release under their login.
		Assert.Equal(0, c.GetCheckOutListChanges(nRepID, ref nListRevision, ref dtLock, out bRefresh, out items, out releases));
		Assert.Equal(u.Login, Assert.Single(releases).Name);
	}

	[Fact]
	public void UserOptionsAndEmailOptionsAreSetAndReadBackAsTheUsersOwn()
	{
		VaultUser u = AddUser();
		VaultServiceClient c = Login(u.Login, "pw");
		int nRepID = _server.AddRepository("TxOptions");
		// Options are set per group number: b and a first, then a alone is replaced, so reading
		// back gives a and b with values 1 and 2, sorted by name.
		Assert.Equal(0, c.SetUserOptions(2, new[] { "b", "a" }, new[] { "2", "0" }));
		Assert.Equal(0, c.SetUserOptions(2, new[] { "a" }, new[] { "1" }));
		// The admin's option in the same group is kept apart and does not show in this user's
		// list.
		Assert.Equal(0, _server.AdminClient().SetUserOptions(2, new[] { "z" }, new[] { "9" }));
		// Names and values of different lengths fault with 1007.
		AssertFault("1007", () => c.SetUserOptions(2, new[] { "a", "b" }, new[] { "1" }));
		UpdateNotificationCriteriaOptions unco = new UpdateNotificationCriteriaOptions { Paths = new[] { "$/old" } };
		// Notification paths are kept per repository: the second call replaces them while option c
		// stays, and the call for another repository ID leaves this one's paths alone.
		Assert.Equal(0, c.SetUserOptionsAndNotificationCriteria(nRepID, 3, new[] { "c" }, new[] { "3" }, unco));
		unco.Paths = new[] { "$/src" };
		Assert.Equal(0, c.SetUserOptionsAndNotificationCriteria(nRepID, 3, new string[0], new string[0], unco));
		unco.Paths = new[] { "$/doc" };
		Assert.Equal(0, c.SetUserOptionsAndNotificationCriteria(nRepID + 1, 3, new string[0], new string[0], unco));

		string[] names = null, values = null;
		Assert.Equal(0, c.GetUserOptions(2, ref names, ref values));
		Assert.Equal(new[] { "a", "b" }, names);
		Assert.Equal(new[] { "1", "2" }, values);

		NotificationCriteriaOptions nco = new NotificationCriteriaOptions();
		// Read back for this repository, group 3 holds only c and the paths set last.
		Assert.Equal(0, c.GetUserOptionsEx(nRepID, 3, out names, out values, ref nco));
		Assert.Equal(new[] { "c" }, names);
		Assert.Equal(new[] { "$/src" }, nco.Paths);

		string strEmail = null;
		bool bDiffs = false;
		// The first address read is the one the fixture gave the user; after setting a new address
		// with diffs on, both values read back changed.
		Assert.Equal(0, c.GetUserEmailOptions(ref strEmail, ref bDiffs));
		Assert.Equal("u@example.org", strEmail);
		Assert.Equal(0, c.SetUserEmailOptions("new@example.org", true));
		Assert.Equal(0, c.GetUserEmailOptions(ref strEmail, ref bDiffs));
		Assert.Equal("new@example.org", strEmail);
		Assert.True(bDiffs);
	}

	[Fact]
	public void HistoryFavoritesAreAddedChangedAndDeleted()
	{
		VaultUser u = AddUser();
		VaultServiceClient c = Login(u.Login, "pw");
		VaultHistoryQueryRequest query = new VaultHistoryQueryRequest { RepID = 7, TopName = "$/src",
			BeginDate = new VaultDateTime(new DateTime(2020, 1, 2), VaultDateTime.LocalKind), EndDate = VaultDate.EmptyDate() };
		Assert.Equal(0, c.AddHistoryFavorite(new VaultHistoryFavorite { Name = "src", Query = query }));
		// This favorite has no query.
		Assert.Equal(0, c.AddHistoryFavorite(new VaultHistoryFavorite { Name = "all" }));

		VaultHistoryFavorite[] favs = null;
		// Without the flag, favorites come in the order added and without their queries; with it,
		// each query comes back with its top name and begin date.
		Assert.Equal(0, c.GetHistoryFavorites(ref favs, false));
		Assert.Equal(new[] { "src", "all" }, favs.Select(f => f.Name));
		Assert.All(favs, f => Assert.Null(f.Query));
		Assert.Equal(0, c.GetHistoryFavorites(ref favs, true));
		Assert.Equal("$/src", favs[0].Query.TopName);
		Assert.Equal(new DateTime(2020, 1, 2), favs[0].Query.BeginDate.ToDateTime());

		VaultHistoryFavorite fav = null;
		// A favorite is changed in place by its ID, both its name and its query.
		Assert.Equal(0, c.ModifyHistoryFavorite(new VaultHistoryFavorite { ID = favs[1].ID, Name = "doc", Query = new VaultHistoryQueryRequest { RepID = 7, TopName = "$/doc" } }));
		Assert.Equal(0, c.GetHistoryFavoriteItem(favs[1].ID, ref fav));
		Assert.Equal("doc:$/doc", fav.Name + ":" + fav.Query.TopName);
		// The admin faults with 1013 on a favorite that belongs to another user.
		AssertFault("1013", () => _server.AdminClient().ModifyHistoryFavorite(fav));

		// Deleting by ID leaves the other favorite, and looking up an unknown ID faults with 1013.
		Assert.Equal(0, c.DeleteHistoryFavorite(new[] { favs[0].ID }));
		Assert.Equal(0, c.GetHistoryFavorites(ref favs, false));
		Assert.Equal("doc", Assert.Single(favs).Name);
		AssertFault("1013", () => c.GetHistoryFavoriteItem(favs[0].ID + 1000, ref fav));
	}
}
