/*
 * Exercises the Vault admin SOAP service end to end against a running server shared through the
 * "server" xUnit collection fixture, which also gives direct SQL access to the sgvault and
 * sgmaster databases. Each test takes an admin-service client from the fixture and builds its own
 * users, repositories and groups with GUID-based names, so tests can share one database. The tests
 * check both return codes and the SOAP faults raised on bad input. Some tests seed rows with raw
 * SQL and then read them back through the service. The helpers assert success as they go, so a
 * failing setup step fails the test at that step.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Web.Services.Protocols;
using VaultLib;
using Xunit;

/// <summary>
/// Tests in one xUnit collection run one at a time and share one ServerFixture instance, so state
/// that one test leaves in the server is seen by the next.
/// </summary>
[Collection("server")]
public class VaultAdminServiceTests
{
	private readonly ServerFixture _server;

	public VaultAdminServiceTests(ServerFixture server)
	{
		_server = server;
	}

	/// <summary>
	/// Appends the first 12 hex digits of a fresh GUID (format N has no dashes), so Unique("u") is
	/// 13 characters long; later tests use case variants of such names to probe uniqueness checks.
	/// </summary>
	private static string Unique(string strPrefix)
	{
		return strPrefix + Guid.NewGuid().ToString("N").Substring(0, 12);
	}

	/// <summary>
	/// Assert.Throws demands exactly SoapException, not a subclass, and the code is matched as a
	/// substring of the fault message rather than as a parsed value.
	/// </summary>
	private static void AssertFault(string strCode, Action a)
	{
		Assert.Contains(strCode, Assert.Throws<SoapException>(a).Message);
	}

	/// <summary>
	/// The server writes the new UserID back through the ref parameter. Checking that it exceeds 1
	/// keeps a new user distinct from user 1, the login admin used by the raw SQL further down.
	/// </summary>
	private VaultUser AddUser(VaultAdminServiceClient c, string strPassword)
	{
		VaultUser u = new VaultUser { Login = Unique("u"), Name = "User", Email = "u@example.org", Password = strPassword };
		Assert.Equal(0, c.AddUser(ref u));
		Assert.True(u.UserID > 1);
		return u;
	}

	/// <summary>
	/// AddRepository returns no ID, so the ID is found by exact name in the full repository list;
	/// if the name is missing, Array.Find yields null and reading RepID throws
	/// NullReferenceException.
	/// </summary>
	private int AddRepository(VaultAdminServiceClient c, string strName)
	{
		Assert.Equal(0, c.AddRepository(strName, false));
		VaultRepositoryInfo[] reps = null;
		c.GetRepositories(ref reps);
		return Array.Find(reps, r => r.RepName == strName).RepID;
	}

	[Fact]
	public void AdminLoginKeysAndConnectString()
	{
		VaultAdminServiceClient c = _server.AdminServiceClient();
		// Major is seeded with -1 so the assertion proves that the reply overwrote the ref
		// argument.
		VaultServiceVersionBase v = new VaultServiceVersionBase { Major = -1 };
		c.GetVersionInfo(ref v);
		Assert.True(v.Major >= 0);

		byte[] modulus = null, exponent = null;
		Assert.Equal(0, c.GetPublicKey(ref modulus, ref exponent));
		// A 128-byte modulus is a 1024-bit RSA key.
		Assert.Equal(128, modulus.Length);

		string strKey = null;
		Assert.Equal(0, c.GetRSAKey(ref strKey));
		byte[] buf = null;
		// The server encrypts the connect string with the key passed in. The result is split into
		// 128-byte blocks, each a full RSA ciphertext for a 1024-bit key, decrypted with PKCS#1
		// v1.5 padding (the false argument) and joined. The buffer length must be a multiple of
		// 128, or the ArraySegment constructor throws.
		Assert.Equal(0, c.GetConnectString(strKey, ref buf));
		using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
		{
			rsa.FromXmlString(strKey);
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < buf.Length; i += 128)
				sb.Append(Encoding.UTF8.GetString(rsa.Decrypt(System.Linq.Enumerable.ToArray(new ArraySegment<byte>(buf, i, 128)), false)));
			Assert.Contains("Database=sgvault", sb.ToString());
		}

		// A user who is not the admin may not log in here; a session without a login is refused.
		VaultUser u = AddUser(c, "pw1");
		// This second client is built from the URL alone, with no session; its failed login leaves
		// it without a token.
		VaultAdminServiceClient other = new VaultAdminServiceClient(_server.BaseUrl + "VaultAdminService.asmx");
		string strToken = null;
		AssertFault("1012", () => other.Login("h", false, u.Login, "pw1", null, ref strToken));
		VaultUser[] users = null;
		Assert.Throws<SoapException>(() => other.ListUsers(ref users));

		// Logout returns 0, yet c keeps its old token, and the next call on it is refused with
		// 1002.
		Assert.Equal(0, c.Logout());
		AssertFault("1002", () => c.ListUsers(ref users));
	}

	[Fact]
	public void UsersAreAddedEditedAndListed()
	{
		VaultAdminServiceClient c = _server.AdminServiceClient();
		VaultUser u = AddUser(c, "secret");
		VaultServiceClient vs = new VaultServiceClient(_server.BaseUrl + "VaultService.asmx");
		string strToken = null;
		// Logging in through the version control service proves the new password works before the
		// account is changed below.
		Assert.Equal(0, vs.Login("h", false, u.Login, "secret", null, ref strToken));

		// Only the case of the login differs, yet the add faults with 1015, so logins are compared
		// without regard to case.
		VaultUser dup = new VaultUser { Login = u.Login.ToUpper(), Password = "x" };
		AssertFault("1015", () => c.AddUser(ref dup));

		u.Name = "Renamed";
		u.isActive = false;
		// EditUser is sent with Password null together with the new name and the inactive flag;
		// the listing below reads the changes back.
		u.Password = null;
		Assert.Equal(0, c.EditUser(u));
		VaultUser[] users = null;
		Assert.Equal(0, c.ListUsers(ref users));
		VaultUser listed = Array.Find(users, x => x.UserID == u.UserID);
		Assert.Equal("Renamed", listed.Name);
		Assert.False(listed.isActive);
		// With the account now inactive, the earlier credentials no longer log in and the fault
		// carries 1003.
		AssertFault("1003", () => vs.Login("h", false, u.Login, "secret", null, ref strToken));

		int nRepID = AddRepository(c, Unique("UserReps"));
		VaultRepositoryInfo[] reps;
		// A user with no repository access gets null rather than an empty array; after one
		// ReadOnly grant, exactly that repository is listed.
		Assert.Equal(0, c.GetUserRepositoriesAccessList(u.UserID, out reps));
		Assert.Null(reps);
		Assert.Equal(0, c.AddRepositoryAccess(nRepID, u.UserID, false, VaultRepositoryAccess.ReadOnly));
		Assert.Equal(0, c.GetUserRepositoriesAccessList(u.UserID, out reps));
		Assert.Equal(nRepID, Assert.Single(reps).RepID);
	}

	[Fact]
	public void GroupsHoldMembersAndAreSharedWithRepositories()
	{
		VaultAdminServiceClient c = _server.AdminServiceClient();
		VaultUser u = AddUser(c, "pw");
		int nOwner = AddRepository(c, Unique("Owner"));
		int nShared = AddRepository(c, Unique("Shared"));
		int nOther = AddRepository(c, Unique("Other"));
		string strName = Unique("g");
		// The share targets nShared. The first AddGroup argument, nOwner, comes back below as
		// owner type 'R' with the repository's name.
		VaultGroupShare share = new VaultGroupShare { ShareType = 'R', ShareID = nShared, SharePermission = VaultGroupSharePermission.ReadOnly };
		Assert.Equal(0, c.AddGroup(nOwner, strName, "desc", new VaultUser[] { u }, new VaultGroupShare[] { share }));
		// Group names clash regardless of case, even with different members and shares.
		AssertFault("1015", () => c.AddGroup(nOwner, strName.ToUpper(), "", new VaultUser[0], new VaultGroupShare[0]));

		VaultGroup[] groups = null;
		Assert.Equal(0, c.ListGroups(ref groups));
		int nGroupID = Array.Find(groups, g => g.Name == strName).GroupID;

		VaultGroupDetails gd;
		Assert.Equal(0, c.GetGroupDetails(nGroupID, out gd));
		Assert.Equal(u.UserID, Assert.Single(gd.GroupMembers).UserID);
		Assert.Equal('R', gd.OwnerType);
		Assert.StartsWith("Owner", gd.OwnerName);

		VaultGroupSummary[] forRep = null;
		Assert.Equal(0, c.ListGroupsForRepository(nShared, ref forRep));
		Assert.Equal(VaultGroupSharePermission.ReadOnly, Array.Find(forRep, g => g.GroupID == nGroupID).Permission);
		// A repository the group is not shared with may answer with null, hence the empty-array
		// fallback.
		Assert.Equal(0, c.ListGroupsForRepository(nOther, ref forRep));
		Assert.DoesNotContain(forRep ?? new VaultGroupSummary[0], g => g.GroupID == nGroupID);

		gd.Name = strName + "x";
		// EditGroup takes the whole details object back, so emptying GroupMembers removes the only
		// member; a null list on reload also counts as empty.
		gd.GroupMembers = new VaultUser[0];
		Assert.Equal(0, c.EditGroup(gd));
		Assert.Equal(0, c.GetGroupDetails(nGroupID, out gd));
		Assert.Equal(strName + "x", gd.Name);
		Assert.Empty(gd.GroupMembers ?? new VaultUser[0]);

		// Once the group is deleted, both reading it and deleting it again fault with 1013.
		Assert.Equal(0, c.DeleteGroup(nGroupID));
		AssertFault("1013", () => c.GetGroupDetails(nGroupID, out gd));
		AssertFault("1013", () => c.DeleteGroup(nGroupID));
	}

	[Fact]
	public void RepositoriesAreAddedEditedOpenedAndDeleted()
	{
		VaultAdminServiceClient c = _server.AdminServiceClient();
		string strName = Unique("Rep");
		int nRepID = AddRepository(c, strName);
		// Repository names also clash regardless of case.
		AssertFault("1015", () => c.AddRepository(strName.ToLower(), true));

		Assert.Equal(0, c.EditRepository(nRepID, strName + "2", false));
		Assert.Equal(0, c.SetRepositoryOptions(new VaultRepositoryOptions { RepID = nRepID, SecurityEnabled = true }));
		VaultRepositoryInfo ri = null;
		Assert.Equal(0, c.GetRepositoryProperties(nRepID, ref ri));
		Assert.Equal(strName + "2", ri.RepName);
		Assert.True(ri.SecurityEnabled);

		// Access through a group reaches its members.
		VaultUser direct = AddUser(c, "pw"), member = AddUser(c, "pw");
		string strGroup = Unique("g");
		Assert.Equal(0, c.AddGroup(0, strGroup, "", new VaultUser[] { member }, new VaultGroupShare[0]));
		VaultGroup[] groups = null;
		c.ListGroups(ref groups);
		int nGroupID = Array.Find(groups, g => g.Name == strGroup).GroupID;
		Assert.Equal(0, c.AddRepositoryAccess(nRepID, direct.UserID, false, VaultRepositoryAccess.ReadWrite));
		// Access is granted to a group when the third argument is true. Asked with true,
		// GetRepositoryUserAccessList then lists the group's member alongside the user granted
		// directly.
		Assert.Equal(0, c.AddRepositoryAccess(nRepID, nGroupID, true, VaultRepositoryAccess.ReadOnly));
		VaultUser[] users;
		Assert.Equal(0, c.GetRepositoryUserAccessList(nRepID, true, out users));
		Assert.Contains(users, x => x.UserID == direct.UserID);
		Assert.Contains(users, x => x.UserID == member.UserID);
		Assert.Equal(0, c.RemoveRepositoryAccess(nRepID, direct.UserID, false));
		// Removing the same grant a second time faults with 1013.
		AssertFault("1013", () => c.RemoveRepositoryAccess(nRepID, direct.UserID, false));
		c.GetRepositoryUserAccessList(nRepID, true, out users);
		Assert.DoesNotContain(users, x => x.UserID == direct.UserID);

		Assert.Equal(0, c.DeleteRepository(nRepID));
		// A deleted repository is reported with 1014, and its file-system object rows are gone;
		// Sql yields null when the query returns no row.
		AssertFault("1014", () => c.GetRepositoryProperties(nRepID, ref ri));
		Assert.Null(_server.Sql("sgvault", "SELECT objid FROM fsobjects WHERE repid = @p0", nRepID));
	}

	[Fact]
	public void RightsAreSetInheritedCopiedAndRemoved()
	{
		VaultAdminServiceClient c = _server.AdminServiceClient();
		int nRepID = AddRepository(c, Unique("Rights"));
		VaultUser a = AddUser(c, "pw"), b = AddUser(c, "pw");
		string strGroup = Unique("g");
		Assert.Equal(0, c.AddGroup(0, strGroup, "", new VaultUser[0], new VaultGroupShare[0]));
		VaultGroup[] groups = null;
		c.ListGroups(ref groups);
		int nGroupID = Array.Find(groups, g => g.Name == strGroup).GroupID;

		// Rights 3 go to user a directly on $/sub, and rights 1 go to the group on the root $;
		// both are added in one call.
		VaultFolderRightsItem onSub = new VaultFolderRightsItem { RepID = nRepID, Path = "$/sub", ID = a.UserID, Rights = 3 };
		VaultFolderRightsItem onRoot = new VaultFolderRightsItem { RepID = nRepID, Path = "$", ID = nGroupID, IsGroup = true, Rights = 1 };
		Assert.Equal(0, c.AddRights(new VaultFolderRightsItem[] { onSub, onRoot }));

		VaultFolderRightsItem[] rights = null;
		// Listing $/sub gives two entries: a's own right, not inherited, and the group's right
		// from $, marked inherited. User entries carry the login as Name.
		Assert.Equal(0, c.ListRightsByFolder(nRepID, "$/sub", ref rights));
		Assert.Equal(2, rights.Length);
		Assert.False(Array.Find(rights, r => r.ID == a.UserID).Inherited);
		Assert.True(Array.Find(rights, r => r.IsGroup).Inherited);
		Assert.Equal(a.Login, Array.Find(rights, r => r.ID == a.UserID).Name);

		Assert.Equal(0, c.ListRightsByGroup(nGroupID, ref rights));
		Assert.Equal("$", Assert.Single(rights).Path);
		Assert.Equal(0, c.CopyRights(a.UserID, b.UserID));
		Assert.Equal(0, c.ListRightsByUser(b.UserID, ref rights));
		Assert.Equal(3, Assert.Single(rights).Rights);

		Assert.Equal(0, c.RemoveRights(new VaultFolderRightsItem[] { onSub }));
		c.ListRightsByUser(a.UserID, ref rights);
		// Here an empty array, not null, is expected after the last right goes, and removing the
		// same right again faults with 1013.
		Assert.Empty(rights);
		AssertFault("1013", () => c.RemoveRights(new VaultFolderRightsItem[] { onSub }));
	}

	[Fact]
	public void ServerSettingsAreKept()
	{
		VaultAdminServiceClient c = _server.AdminServiceClient();
		// MaxRequestLength travels as a string and must come back as the same text.
		Assert.Equal(0, c.SetServerOptions(new VaultServerOptions { MaxRequestLength = "8192", StrictCheckoutListFiltering = true }));
		VaultServerOptions so = null;
		Assert.Equal(0, c.ListServerOptions(ref so));
		Assert.Equal("8192", so.MaxRequestLength);
		Assert.True(so.StrictCheckoutListFiltering);

		// The send time is 06:30 local on a 1900 date; comparing Ticks checks that the whole date
		// and time come back unchanged, though not its Kind.
		VaultServerEmailOptions eo = new VaultServerEmailOptions { SMTPServer = "mail.example.org", SMTPPort = 587, SMTPUseSSL = true,
			DigestSendTime = new VaultDateTime(new DateTime(1900, 1, 1, 6, 30, 0), VaultDateTime.LocalKind) };
		Assert.Equal(0, c.SetServerEmailOptions(eo));
		VaultServerEmailOptions back = null;
		Assert.Equal(0, c.ListServerEmailOptions(ref back));
		Assert.Equal("mail.example.org", back.SMTPServer);
		Assert.Equal(587, back.SMTPPort);
		Assert.Equal(eo.DigestSendTime.Ticks, back.DigestSendTime.Ticks);

		string strDir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Unique("dir"));
		// The temp directory is new: the call with true returns false, and the call with false
		// returns true. Directory.Delete throws if no such directory exists, so the test also
		// needs the directory to be on this machine afterwards.
		Assert.False(c.CheckDirectory(strDir, true));
		Assert.True(c.CheckDirectory(strDir, false));
		System.IO.Directory.Delete(strDir);
	}

	[Fact]
	public void BackupIsRestoredAndDeleted()
	{
		VaultAdminServiceClient c = _server.AdminServiceClient();
		int nKept = AddRepository(c, Unique("Kept"));
		string strFile = Unique("backup") + ".txt";
		VaultBackup b = new VaultBackup { FileName = strFile, Description = "before" };
		// CreateBackup takes the backup by ref; the same object is passed to DeleteBackup at the
		// end.
		Assert.Equal(0, c.CreateBackup(ref b));
		VaultBackup[] backups = null;
		Assert.Equal(0, c.ListBackups(ref backups));
		Assert.Equal("before", Array.Find(backups, x => x.FileName == strFile).Description);

		int nLater = AddRepository(c, Unique("Later"));
		// Between the backup and the restore, one repository is added and the backed-up one
		// deleted, so the restore must bring nKept back and drop nLater.
		Assert.Equal(0, c.DeleteRepository(nKept));
		Assert.Equal(0, c.Restore(new VaultRestore { FileName = strFile }));
		VaultRepositoryInfo ri = null;
		Assert.Equal(0, c.GetRepositoryProperties(nKept, ref ri));
		AssertFault("1014", () => c.GetRepositoryProperties(nLater, ref ri));
		// After the restore, a new repository still gets an ID above nKept.
		Assert.True(AddRepository(c, Unique("After")) > nKept);

		Assert.Equal(0, c.DeleteBackup(b));
		c.ListBackups(ref backups);
		Assert.DoesNotContain(backups ?? new VaultBackup[0], x => x.FileName == strFile);
		// Once the backup is deleted, restoring from its file name faults with 1013.
		AssertFault("1013", () => c.Restore(new VaultRestore { FileName = strFile }));
	}

	[Fact]
	public void FolderExportReadsHistoryAndLabelsArePromoted()
	{
		VaultAdminServiceClient c = _server.AdminServiceClient();
		int nRepID = AddRepository(c, Unique("Export"));
		// The root folder of the new repository and the transaction that created it are read
		// straight from the database, since the service offers no call for them.
		long nRootID = Convert.ToInt64(_server.Sql("sgvault", "SELECT objid FROM fsobjects WHERE repid = @p0", nRepID));
		long nTx1 = Convert.ToInt64(_server.Sql("sgvault", "SELECT txid FROM transactions WHERE repid = @p0", nRepID));
		// Revision 2 adds the folder "a"; revision 3 renames it "b".
		long nTx2 = Convert.ToInt64(_server.Sql("sgvault", "INSERT INTO transactions (repid, revision, userid, userlogin) VALUES (@p0, 2, 1, 'admin') RETURNING txid", nRepID));
		// Version 1 of the folder is valid from revision 2 up to 3, and version 2 from revision 3
		// with no end; both have the root as parent. The repository's revision is then raised to
		// 3, so the seeded history counts as current.
		long nObjID = Convert.ToInt64(_server.Sql("sgvault", "INSERT INTO fsobjects (repid, isfolder) VALUES (@p0, true) RETURNING objid", nRepID));
		long nVer1 = Convert.ToInt64(_server.Sql("sgvault", "INSERT INTO fsobjectversions (objid, version, parentobjid, name, txid, fromrevision, torevision) VALUES (@p0, 1, @p1, 'a', @p2, 2, 3) RETURNING objverid", nObjID, nRootID, nTx2));
		long nTx3 = Convert.ToInt64(_server.Sql("sgvault", "INSERT INTO transactions (repid, revision, userid, userlogin) VALUES (@p0, 3, 1, 'admin') RETURNING txid", nRepID));
		long nVer2 = Convert.ToInt64(_server.Sql("sgvault", "INSERT INTO fsobjectversions (objid, version, parentobjid, name, txid, fromrevision) VALUES (@p0, 2, @p1, 'b', @p2, 3) RETURNING objverid", nObjID, nRootID, nTx3));
		_server.Sql("sgvault", "UPDATE repositories SET revision = 3 WHERE repid = @p0", nRepID);

		long[] objIDs;
		VaultFolderExportTxInfo[] txs;
		string[][] branches;
		// Exporting the root as of tx 2 gives the root and the folder, with the transactions up to
		// tx 2 in order; for the folder alone as of tx 3, it gives tx 2 and tx 3.
		Assert.Equal(0, c.GetInfoForFolderExport(nRepID, nTx2, nRootID, false, out objIDs, out txs, out branches));
		Assert.Equal(new long[] { nRootID, nObjID }, objIDs);
		Assert.Equal(new long[] { nTx1, nTx2 }, Array.ConvertAll(txs, t => t.TxID));
		Assert.Equal(0, c.GetInfoForIndirectFoldersExport(nRepID, nTx3, new long[] { nObjID }, out txs, out branches));
		Assert.Equal(new long[] { nTx2, nTx3 }, Array.ConvertAll(txs, t => t.TxID));
		// A transaction ID of -1 faults with 1013.
		AssertFault("1013", () => c.GetInfoForFolderExport(nRepID, -1, nRootID, false, out objIDs, out txs, out branches));

		VaultRepositoryDelta rd;
		// The delta from revision 2 to 3 shows the folder under its newer name, b.
		Assert.Equal(0, c.GetRepositoryDeltaForFolderExport(nRepID, 2, 3, out rd));
		Assert.Equal("b", Assert.Single(rd.Root.Folders).Name);

		int nTxUserID;
		string strLogin, strComment;
		VaultTxDetailHistoryItem[] items;
		Assert.Equal(0, c.GetTxItemDetailForFolderExport(nRepID, nTx3, out nTxUserID, out strLogin, out strComment, out items));
		Assert.Equal("admin", strLogin);
		Assert.Equal("$/b", Assert.Single(items).ItemPath);

		VaultFolderDelta[] parents;
		// Version 2 of the folder at tx 3 has one parent, the root, given as $.
		Assert.Equal(0, c.GetParentPathsFromFolderEntriesByObjVerID(nRepID, nVer2, nTx3, out parents));
		Assert.Equal("$", Assert.Single(parents).FullPath);

		// A label on the root holds "a" at version 1; promoting it moves the item to version 2.
		long nLabelID = Convert.ToInt64(_server.Sql("sgvault", "INSERT INTO labels (repid, objid, objverid, name, userid, userlogin, revision) " +
			"SELECT repid, objid, (SELECT objverid FROM fsobjectversions WHERE objid = @p1), 'L1', 1, 'admin', 1 FROM fsobjects WHERE objid = @p1 RETURNING labelid", nRepID, nRootID));
		// The label row is built by a SELECT on the root's fsobjects row, and its objverid
		// subquery needs the root to have a single version. The label item pins the folder at
		// nVer1.
		_server.Sql("sgvault", "INSERT INTO labelitems (labelid, objid, objverid) VALUES (@p0, @p1, @p2)", nLabelID, nObjID, nVer1);
		long nRows, nRowsRecursive;
		string strToken;
		// Querying the label at $/b finds the one label item when the sixth argument is true and
		// none when it is false; the recursive count stays 0.
		Assert.Equal(0, c.BeginLabelQueryForFolderExport(nRepID, 0, "$/b", 0, true, true, 0, 0, out nRows, out nRowsRecursive, out strToken));
		Assert.Equal(1, nRows);
		Assert.Equal(0, nRowsRecursive);
		Assert.Equal(0, c.BeginLabelQueryForFolderExport(nRepID, 0, "$/b", 0, true, false, 0, 0, out nRows, out nRowsRecursive, out strToken));
		Assert.Equal(0, nRows);

		VaultDateTime dtLastChange = VaultDate.EmptyDate();
		int nIdxFailed;
		string strConflict;
		VaultLabelPromotionItem bad = new VaultLabelPromotionItem { ObjID = nObjID, ObjVerID = -1 };
		VaultLabelPromotionItem good = new VaultLabelPromotionItem { ObjID = nObjID, ObjVerID = nVer2 };
		// The batch fails on its second item (index 1, ObjVerID -1) with 1013, and the promotion
		// list below stays empty, so the valid first item was not kept either.
		Assert.Equal(1013, c.PromoteLabelItemsForFolderImport(nRepID, "$", nLabelID, "L1", new VaultLabelPromotionItem[] { good, bad }, ref dtLastChange, out nIdxFailed, out strConflict));
		Assert.Equal(1, nIdxFailed);
		VaultLabelPromotion[] promotions;
		Assert.Equal(0, c.GetLabelPromotionsForFolderExport(nRepID, nLabelID, out promotions));
		Assert.Empty(promotions);
		Assert.Equal(0, c.PromoteLabelItemsForFolderImport(nRepID, "$", nLabelID, "L1", new VaultLabelPromotionItem[] { good }, ref dtLastChange, out nIdxFailed, out strConflict));
		Assert.Equal(0, c.GetLabelPromotionsForFolderExport(nRepID, nLabelID, out promotions));
		// Sent alone, the valid item records one promotion of the folder, from version 1 to
		// version 2.
		Assert.Equal(nVer1, Assert.Single(promotions).FromObjVerID);
		Assert.Equal(nVer2, promotions[0].ToObjVerID);
	}

	[Fact]
	public void PluginsIntegrationsAndExternalSources()
	{
		VaultAdminServiceClient c = _server.AdminServiceClient();
		string strURL = "http://localhost/" + Unique("plugin");
		// The triggers include ulong.MaxValue to cover the full unsigned range; registering the
		// same URL and name again faults with 1015 whatever the triggers.
		Assert.Equal(0, c.RegisterPluginNotification(strURL, "p", new ulong[] { 1, ulong.MaxValue }));
		AssertFault("1015", () => c.RegisterPluginNotification(strURL, "p", new ulong[0]));
		Assert.Equal(0, c.SetPluginNotificationTriggers(strURL, "p", new ulong[] { 2 }));
		// The new triggers replace the old ones, and the sgmaster row holds them as the text 2.
		Assert.Equal("2", _server.Sql("sgmaster", "SELECT triggerevents FROM pluginnotifications WHERE callbackurl = @p0", strURL));
		Assert.Equal(0, c.UnregisterPluginNotification(strURL, "p"));
		AssertFault("1013", () => c.UnregisterPluginNotification(strURL, "p"));

		int nRepID = AddRepository(c, Unique("Integ"));
		int nIntegID = 0;
		bool bSuccess = false;
		Assert.Equal(0, c.AddIntegration(1, nRepID, "conn", true, false, ref nIntegID));
		Assert.Equal(0, c.EditIntegration(nIntegID, "conn2", false, true, ref bSuccess));
		Assert.True(bSuccess);
		// A user who is not the admin, in a session of the version control service, is refused.
		VaultServiceClient vs = new VaultServiceClient(_server.BaseUrl + "VaultService.asmx");
		string strToken = null;
		Assert.Equal(0, vs.Login("h", false, AddUser(c, "pw").Login, "pw", null, ref strToken));
		// The admin-service client reuses the version control session's cookies and token, so the
		// calls below run as that non-admin user, and each is refused with 1012.
		VaultAdminServiceClient other = new VaultAdminServiceClient(_server.BaseUrl + "VaultAdminService.asmx") { CookieContainer = vs.CookieContainer };
		other.VaultAuthValue.Token = strToken;
		AssertFault("1012", () => other.AddIntegration(1, nRepID, "conn", true, false, ref nIntegID));
		AssertFault("1012", () => other.EditIntegration(nIntegID, "conn3", true, false, ref bSuccess));
		AssertFault("1012", () => other.DeleteIntegration(nIntegID, ref bSuccess));
		Assert.Equal(0, c.DeleteIntegration(nIntegID, ref bSuccess));
		// A second delete faults with 1013, and an add with repository ID -1 faults with 1014.
		AssertFault("1013", () => c.DeleteIntegration(nIntegID, ref bSuccess));
		AssertFault("1014", () => c.AddIntegration(1, -1, "conn", true, false, ref nIntegID));

		VaultExternalSource src = new VaultExternalSource { Name = "tracker" };
		// AddExternalSource writes the new ID back. Called again after the rename, it returns 0,
		// and the row under src.ID then holds tracker2.
		Assert.Equal(0, c.AddExternalSource(ref src));
		Assert.True(src.ID > 0);
		src.Name = "tracker2";
		Assert.Equal(0, c.AddExternalSource(ref src));
		Assert.Equal("tracker2", _server.Sql("sgvault", "SELECT name FROM externalsources WHERE sourceid = @p0", src.ID));
	}

	[Fact]
	public void AdminUndoesAnotherUsersCheckOut()
	{
		VaultAdminServiceClient c = _server.AdminServiceClient();
		VaultUser u = AddUser(c, "pw");
		int nRepID = AddRepository(c, Unique("Undo"));
		long nRootID = Convert.ToInt64(_server.Sql("sgvault", "SELECT objid FROM fsobjects WHERE repid = @p0", nRepID));
		// The check-out is seeded directly for user u on the root at host h, so the admin undoes a
		// check-out it does not own.
		_server.Sql("sgvault", "INSERT INTO checkouts (repid, objid, userid, hostname) VALUES (@p0, @p1, @p2, 'h')", nRepID, nRootID, u.UserID);

		VaultRequestUndoCheckOut[] requests = { new VaultRequestUndoCheckOut { ItemPath = "$", Hostname = "h" } };
		Assert.Equal(0, c.UndoCheckOut(nRepID, ref requests));
		Assert.Equal(0, requests[0].Response.Status);
		Assert.Null(_server.Sql("sgvault", "SELECT objid FROM checkouts WHERE objid = @p0", nRootID));
		// The call itself still returns 0 when nothing is checked out; the failure shows only in
		// the status of the request, 1013.
		Assert.Equal(0, c.UndoCheckOut(nRepID, ref requests));
		Assert.Equal(1013, requests[0].Response.Status);
	}

	[Fact]
	public void SerialNumbersAreNeverAccepted()
	{
		VaultAdminServiceClient c = _server.AdminServiceClient();
		// Adding any serial number faults with 1016, and deleting one that was never added faults
		// with 1013.
		AssertFault("1016", () => c.AddSerialNum("ABCD-1234"));
		AssertFault("1013", () => c.DeleteSerialNum("ABCD-1234"));
	}
}
