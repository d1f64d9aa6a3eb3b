/*
 * Checks, through a running server, how repository access and per-folder rights decide what a
 * logged-in user sees. SecuredRepository builds the common setup: an admin-made repository with
 * three files, a label at its root, and a user with access who has a rights entry on $/secret.
 * GroupOf adds a group holding that user, so group access and group rights can be tested against
 * the user's own. Tree and FilePaths flatten the structure the server returns into file paths,
 * which the tests compare with the admin's view, downloads, label structures, folder structures
 * and shelveset details.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VaultLib;
using Xunit;

/// <summary>
/// Who may reach a repository, and the folder rights that leave out what a user may not view,
/// through the started site.
/// </summary>
public partial class VaultServiceTxTests
{
	/// <summary>
	/// The paths of the files in a folder delta and the folders under it.
	/// </summary>
	private static IEnumerable<string> FilePaths(VaultFolderDelta f)
	{
		// Recurses depth first, so a folder's own files come before those of its subfolders, each
		// kept in the order the delta lists them; for $/open holding a.txt and sub/b.txt this
		// gives $/open/a.txt, then $/open/sub/b.txt.
		return f.Files.Select(x => f.FullPath + "/" + x.Name).Concat(f.Folders.SelectMany(FilePaths));
	}

	/// <summary>
	/// The paths of the files in a repository's latest tree as the client sees it.
	/// </summary>
	private static string[] Tree(VaultServiceClient c, int nRepID)
	{
		VaultDateTime dt = VaultDate.EmptyDate();
		long nRevision = 0;
		VaultRepositoryDelta rd = null;
		// A refused user makes this call throw rather than return a status, which is why the tests
		// wrap Tree in AssertFault to check the fault number.
		Assert.Equal(0, c.GetRepositoryStructure(nRepID, 0, 0, VaultDate.EmptyDate(), ref dt, ref nRevision, ref rd, false));
		return FilePaths(rd.Root).ToArray();
	}

	/// <summary>
	/// A repository with security on, made by the admin, holding $/open/a.txt, $/secret/s.txt
	/// and $/secret/open/h.txt, labeled "Rel" at its root; a user with read/write access to it
	/// who may not view $/secret.
	/// </summary>
	private int SecuredRepository(out VaultUser u, out long nLabelID)
	{
		VaultAdminServiceClient adm = _server.AdminServiceClient();
		// The GUID suffix keeps the name unique on the shared server, so the lookup by name below
		// finds only this repository.
		string strName = "TxSecured" + Guid.NewGuid().ToString("N");
		Assert.Equal(0, adm.AddRepository(strName, true));
		VaultRepositoryInfo[] reps = null;
		adm.GetRepositories(ref reps);
		// Array.Find gives null when no name matches, and reading RepID then throws and ends the
		// test.
		int nRepID = Array.Find(reps, r => r.RepName == strName).RepID;
		VaultServiceClient c = _server.AdminClient();
		Commit(c, nRepID, new[] { Add("$/open", true), Add("$/open/a.txt"), Add("$/secret", true), Add("$/secret/s.txt"), Add("$/secret/open", true), Add("$/secret/open/h.txt") }, null, "a", null, "s", null, "h");
		VaultDateTime dt = VaultDate.EmptyDate();
		long nRevision = 0;
		VaultRepositoryDelta rd = null;
		// Read again only to get the root's ObjID, which the label is attached to; the status of
		// this call is not checked.
		c.GetRepositoryStructure(nRepID, 0, 0, VaultDate.EmptyDate(), ref dt, ref nRevision, ref rd, false);
		VaultLabelItem label = new VaultLabelItem { Name = "Rel", ObjID = rd.Root.ObjID };
		Assert.Equal(0, c.AddLabel(nRepID, ref label));
		nLabelID = label.LabelID;
		// The user gets repository access before the rights entry is added; the tests show that
		// Rights 0 on $/secret hides it and its subfolder $/secret/open from him.
		u = AddUser();
		Allow(nRepID, u);
		Assert.Equal(0, adm.AddRights(new[] { new VaultFolderRightsItem { RepID = nRepID, Path = "$/secret", ID = u.UserID, Rights = 0 } }));
		return nRepID;
	}

	/// <summary>
	/// A new group whose member is the user; gives its ID.
	/// </summary>
	private int GroupOf(VaultUser u)
	{
		VaultAdminServiceClient adm = _server.AdminServiceClient();
		string strGroup = "g" + Guid.NewGuid().ToString("N");
		// The user is the only member and there are no shares; AddGroup's result gives no ID, so
		// the ID is found by listing groups and matching the unique name.
		Assert.Equal(0, adm.AddGroup(0, strGroup, "", new[] { u }, new VaultGroupShare[0]));
		VaultGroup[] groups = null;
		adm.ListGroups(ref groups);
		return Array.Find(groups, g => g.Name == strGroup).GroupID;
	}

	[Fact]
	public void AUserWithoutAccessToARepositoryIsRefusedUnlessHisGroupHasIt()
	{
		VaultServiceClient admin = _server.AdminClient();
		int nRepID = _server.AddRepository("TxAccess");
		Commit(admin, nRepID, new[] { Add("$/a.txt") }, "a");
		VaultUser u = AddUser();
		VaultServiceClient c = Login(u.Login, "pw");

		// The user exists but has no access to this repository yet: the tree faults, the download
		// is refused with status 1012 instead of a fault, and BeginTx faults.
		AssertFault("1012", () => Tree(c, nRepID));
		VaultRequestGetFile[] downloads = { new VaultRequestGetFile { ItemPath = "$/a.txt" } };
		string strDownloadID = null;
		Assert.Equal(1012, c.BeginDownloadFiles(nRepID, ref downloads, ref strDownloadID));
		VaultRequestItem[] requests = { new VaultRequestCheckIn { ItemPath = "$/a.txt" } };
		string strTxID;
		AssertFault("1012", () => c.BeginTx(nRepID, "", ref requests, out strTxID));

		// Read-only access given to a group holding the user is enough; no access entry names the
		// user himself.
		Assert.Equal(0, _server.AdminServiceClient().AddRepositoryAccess(nRepID, GroupOf(u), true, VaultRepositoryAccess.ReadOnly));
		Assert.Equal(new[] { "$/a.txt" }, Tree(c, nRepID));
		Assert.Equal("a", Download(nRepID, "$/a.txt", 0, u)["a.txt"]);
	}

	[Fact]
	public void FoldersAUserMayNotViewAreLeftOutOfTheTreeDownloadsAndLabelsAndTheirRightsFollowThem()
	{
		VaultUser u;
		long nLabelID;
		int nRepID = SecuredRepository(out u, out nLabelID);
		VaultServiceClient c = Login(u.Login, "pw"), admin = _server.AdminClient();

		// The admin is not filtered and sees all three files, which the user's view is measured
		// against.
		Assert.Equal(new[] { "$/open/a.txt", "$/secret/s.txt", "$/secret/open/h.txt" }, Tree(admin, nRepID));
		Assert.Equal(new[] { "$/open/a.txt" }, Tree(c, nRepID));
		Assert.Equal(new Dictionary<string, string> { { "open/a.txt", "a" } }, Download(nRepID, "$", 0, u));
		VaultRequestGetFile[] downloads = { new VaultRequestGetFile { ItemPath = "$/secret/s.txt" } };
		string strDownloadID = null;
		// A file under the folder he may not view gives 1013, a different number from the 1012 of
		// a repository he cannot reach at all.
		Assert.Equal(1013, c.BeginDownloadFiles(nRepID, ref downloads, ref strDownloadID));

		string strLabel = null;
		string[] paths, objPaths;
		long nRootID;
		VaultDateTime dt;
		VaultRepositoryDelta rd;
		VaultFileDelta fd;
		// The label made at the root is filtered the same way as the live tree.
		Assert.Equal(0, c.GetLabelStructure(nRepID, "$", ref nLabelID, ref strLabel, "", out paths, out objPaths, out nRootID, out dt, out rd, out fd));
		Assert.Equal(new[] { "$/open/a.txt" }, FilePaths(rd.Root));

		// Renamed, then moved, the folder keeps its rights.
		Commit(admin, nRepID, new VaultRequestItem[] { new VaultRequestRename { ItemPath = "$/secret", NewName = "hidden" } });
		Assert.Equal(new[] { "$/open/a.txt" }, Tree(c, nRepID));
		// Moving $/hidden under $/open, which he may view, does not reveal it: the rights entry
		// follows the folder, not its old path.
		Commit(admin, nRepID, new VaultRequestItem[] { new VaultRequestMove { ItemPath = "$/hidden", DestFolderPath = "$/open" } });
		Assert.Equal(new[] { "$/open/a.txt", "$/open/hidden/s.txt", "$/open/hidden/open/h.txt" }, Tree(admin, nRepID));
		Assert.Equal(new[] { "$/open/a.txt" }, Tree(c, nRepID));
		VaultFolderDelta folder = null;
		Assert.Equal(0, c.GetFolderStructure(nRepID, "$/open", 0, 0, false, ref folder));
		Assert.Equal(new[] { "$/open/a.txt" }, FilePaths(folder));
		// Asking for the hidden folder directly faults rather than returning an empty folder.
		AssertFault("1013", () => c.GetFolderStructure(nRepID, "$/open/hidden", 0, 0, false, ref folder));
		VaultFolderRightsItem[] rights = null;
		Assert.Equal(0, _server.AdminServiceClient().ListRightsByFolder(nRepID, "$/open/hidden", ref rights));
		// Of the rights listed for the moved folder, exactly one is set on it rather than
		// inherited, and it is the user's.
		Assert.Equal(u.UserID, Assert.Single(rights, r => !r.Inherited).ID);

		// Each item is decided by its own path: a folder he may view under one he may not is
		// reached through it, without its other files.
		Assert.Equal(0, _server.AdminServiceClient().AddRights(new[] { new VaultFolderRightsItem { RepID = nRepID, Path = "$/open/hidden/open", ID = u.UserID, Rights = 1 } }));
		// Rights 1 on $/open/hidden/open make h.txt visible, while s.txt, which sits directly in
		// $/open/hidden, stays out.
		Assert.Equal(new[] { "$/open/a.txt", "$/open/hidden/open/h.txt" }, Tree(c, nRepID));
		Assert.Equal(new Dictionary<string, string> { { "open/a.txt", "a" }, { "open/hidden/open/h.txt", "h" } }, Download(nRepID, "$", 0, u));
		Assert.Equal("h", Download(nRepID, "$/open/hidden/open/h.txt", 0, u)["open/hidden/open/h.txt"]);
		Assert.Equal(0, c.GetLabelStructure(nRepID, "$", ref nLabelID, ref strLabel, "", out paths, out objPaths, out nRootID, out dt, out rd, out fd));
		// The label keeps the paths it had when it was made, $/secret/open/h.txt, yet is filtered
		// by the rights as they are now.
		Assert.Equal(new[] { "$/open/a.txt", "$/secret/open/h.txt" }, FilePaths(rd.Root));
		// Now that a folder under it may be viewed, $/open/hidden itself can be read, holding only
		// that folder's file.
		Assert.Equal(0, c.GetFolderStructure(nRepID, "$/open/hidden", 0, 0, false, ref folder));
		Assert.Equal(new[] { "$/open/hidden/open/h.txt" }, FilePaths(folder));

		// Removing his repository access brings the fault back even though folder rights would let
		// him view files.
		Assert.Equal(0, _server.AdminServiceClient().RemoveRepositoryAccess(nRepID, u.UserID, false));
		AssertFault("1012", () => Tree(c, nRepID));
	}

	[Fact]
	public void TheNearestFolderWithRightsForTheUserDecidesHisOwnBeforeHisGroupsWhileSecurityIsOn()
	{
		VaultUser u;
		long nLabelID;
		int nRepID = SecuredRepository(out u, out nLabelID);
		Commit(_server.AdminClient(), nRepID, new[] { Add("$/open/sub", true), Add("$/open/sub/b.txt"), Add("$/c.txt") }, null, "b", "c");
		VaultAdminServiceClient adm = _server.AdminServiceClient();
		int nGroupID = GroupOf(u);
		// For $/open/sub/b.txt the nearest entry is his own Rights 1 on $/open, so it shows; for
		// $/c.txt only the group's Rights 0 at $ applies, so it is hidden; on $/secret his own
		// Rights 0 from SecuredRepository outweighs the group's Rights 1 on the same folder.
		Assert.Equal(0, adm.AddRights(new[] {
			new VaultFolderRightsItem { RepID = nRepID, Path = "$", ID = nGroupID, IsGroup = true, Rights = 0 },
			new VaultFolderRightsItem { RepID = nRepID, Path = "$/open", ID = u.UserID, Rights = 1 },
			new VaultFolderRightsItem { RepID = nRepID, Path = "$/secret", ID = nGroupID, IsGroup = true, Rights = 1 } }));

		VaultServiceClient c = Login(u.Login, "pw");
		Assert.Equal(new[] { "$/open/a.txt", "$/open/sub/b.txt" }, Tree(c, nRepID));

		// With security turned off the rights entries are ignored and every file shows, root files
		// first.
		Assert.Equal(0, adm.SetRepositoryOptions(new VaultRepositoryOptions { RepID = nRepID, SecurityEnabled = false }));
		Assert.Equal(new[] { "$/c.txt", "$/open/a.txt", "$/open/sub/b.txt", "$/secret/s.txt", "$/secret/open/h.txt" }, Tree(c, nRepID));
	}

	[Fact]
	public void ShelveSetDetailsLeaveOutTheItemsAUserMayNotView()
	{
		VaultUser u;
		long nLabelID;
		int nRepID = SecuredRepository(out u, out nLabelID);
		VaultServiceClient admin = _server.AdminClient();
		string strShelveID;
		// One of the two shelved items lies under $/secret, which the user may not view.
		Assert.Equal(0, admin.BeginSaveShelveSet(new ShelvesetDetails { Name = "wip", RepositoryId = nRepID,
			Items = new[] { ShelveItem("$/open/a.txt", 5, null), ShelveItem("$/secret/s.txt", 5, null) } }, false, out strShelveID));
		long nSSID;
		Assert.Equal(0, admin.EndSaveShelveSet(strShelveID, out nSSID));

		ShelvesetDetails details = null;
		// The creator ID 1 is the admin's, the creator of this shelveset, as
		// UsersAreListedWithoutPasswords checks.
		Assert.Equal(0, Login(u.Login, "pw").GetShelveSetDetails(1, nRepID, "wip", ref details));
		Assert.Equal("$/open/a.txt", Assert.Single(details.Items).RepositoryPath);
		// The flag tells the caller that items were left out, since the list alone does not show
		// it.
		Assert.True(details.ContentsPartiallyBlocked);
	}
}
