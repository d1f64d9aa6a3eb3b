/*
 * Tests shelvesets, blame, finding versions by CRC, watcher subscriptions and login with an
 * encrypted password against the running server, each on its own new repository or user.
 * ShelveItem builds the items the shelve tests save, and its known contents let the tests compare
 * what comes back. Where a result is kept only in the database, the tests read it through
 * _server.Sql.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using VaultLib;
using Xunit;

/// <summary>
/// Shelvesets, blame, versions by CRC, watchers and the server's public key, through the
/// started site.
/// </summary>
public partial class VaultServiceTxTests
{
	private static ShelvesetItem ShelveItem(string strPath, int nType, string strToken)
	{
		// The name is the text after the last '/', e.g. $/d/new/b.txt gives b.txt; with no '/'
		// LastIndexOf gives -1 and the whole path is kept. The contents are the UTF-8 bytes of
		// "change of " plus the path.
		return new ShelvesetItem { Name = strPath.Substring(strPath.LastIndexOf('/') + 1), RepositoryPath = strPath, Details = "", Type = nType, Comment = "",
			ModifiedDate = new VaultDateTime(DateTime.UtcNow, VaultDateTime.LocalKind), SerializedContents = Encoding.UTF8.GetBytes("change of " + strPath), FileToken = strToken };
	}

	[Fact]
	public void ShelveSetsKeepTheirItemsAndUploadedFiles()
	{
		VaultUser u = AddUser();
		VaultServiceClient c = Login(u.Login, "pw");
		int nRepID = _server.AddRepository("TxShelve");
		Allow(nRepID, u);
		Commit(c, nRepID, new[] { Add("$/d", true), Add("$/d/a.txt") }, null, "a");

		ShelvesetDetails ss = new ShelvesetDetails { Name = "wip", RepositoryId = nRepID,
			Items = new[] { ShelveItem("$/d/a.txt", 3, "t1"), ShelveItem("$/d/new/b.txt", 0, "t2"), ShelveItem("$/d/c.txt", 5, null) } };
		string strShelveID;
		Assert.Equal(0, c.BeginSaveShelveSet(ss, false, out strShelveID));
		// A second begin with the same details while the first is still open faults with 1311.
		AssertFault("1311", () => c.BeginSaveShelveSet(ss, false, out strShelveID));
		// Uploads go by token between begin and end; t1 and t2 belong to the first two items,
		// while the third has no token and so no upload.
		c.Transfer("shelve=" + strShelveID + "&token=t1", Encoding.UTF8.GetBytes("a shelved"));
		c.Transfer("shelve=" + strShelveID + "&token=t2", Encoding.UTF8.GetBytes("b new"));
		long nSSID;
		Assert.Equal(0, c.EndSaveShelveSet(strShelveID, out nSSID));
		// The stored contents are joined in item order; the third item has none, so coalesce turns
		// it into an empty string and the result ends with '|'.
		Assert.Equal("a shelved|b new|", _server.Sql("sgvault", "SELECT string_agg(coalesce(convert_from(content, 'UTF8'), ''), '|' ORDER BY idx) FROM shelvesetitems WHERE shelvesetid = @p0", nSSID));

		ShelvesetSummary[] list = null;
		Assert.Equal(0, c.GetShelveSetList(0, nRepID, ref list));
		// $/d is the deepest folder holding $/d/a.txt, $/d/new/b.txt and $/d/c.txt.
		Assert.Equal("wip@$/d", Assert.Single(list).Name + "@" + list[0].CommonAncestorPath);
		ShelvesetSummary[] others = null;
		// The admin gets null here, not an empty array: the user's shelveset is not in his list.
		Assert.Equal(0, _server.AdminClient().GetShelveSetList(0, nRepID, ref others));
		Assert.Null(others);
		ShelvesetDetails details = null;
		// The name is matched without regard to case, so "WIP" finds "wip".
		Assert.Equal(0, c.GetShelveSetDetails(list[0].CreatorId, nRepID, "WIP", ref details));
		Assert.Equal(new[] { "$/d/a.txt:3:change of $/d/a.txt", "$/d/new/b.txt:0:change of $/d/new/b.txt", "$/d/c.txt:5:change of $/d/c.txt" },
			details.Items.Select(i => i.RepositoryPath + ":" + i.Type + ":" + Encoding.UTF8.GetString(i.SerializedContents)));

		// The name is taken unless replacing; an added item without its file is refused.
		AssertFault("1015", () => c.BeginSaveShelveSet(new ShelvesetDetails { Name = "Wip", RepositoryId = nRepID }, false, out strShelveID));
		Assert.Equal(0, c.BeginSaveShelveSet(new ShelvesetDetails { Name = "other", RepositoryId = nRepID, Items = new[] { ShelveItem("$/d/x.txt", 0, "t3") } }, false, out strShelveID));
		// The begin is accepted; the item whose token t3 was never uploaded is only refused when
		// the shelveset is ended.
		Assert.Equal(1007, c.EndSaveShelveSet(strShelveID, out nSSID));

		ShelvesetSummary renamed = null;
		Assert.Equal(0, c.RenameShelveSet(0, nRepID, "wip", "feature", ref renamed));
		Assert.Equal("feature", renamed.Name);
		Assert.Equal(0, c.DeleteShelveSet(0, nRepID, "feature"));
		// Once deleted, the name is gone and a second delete gives 1013.
		Assert.Equal(1013, c.DeleteShelveSet(0, nRepID, "feature"));
		list = null;
		Assert.Equal(0, c.GetShelveSetList(0, nRepID, ref list));
		Assert.Null(list);
	}

	[Fact]
	public void BlameGivesEachLineTheVersionAndUserThatMadeIt()
	{
		VaultUser u = AddUser();
		int nRepID = _server.AddRepository("TxBlameUsers");
		Allow(nRepID, u);
		Commit(_server.AdminClient(), nRepID, new[] { Add("$/a.txt") }, "one\ntwo\nthree");
		// The second version changes line two and adds a fourth line with a trailing newline.
		Commit(Login(u.Login, "pw"), nRepID, new VaultRequestItem[] { new VaultRequestCheckIn { ItemPath = "$/a.txt" } }, "one\nTWO\nthree\nfour\n");

		VaultServiceClient c = _server.AdminClient();
		VaultBlameNode[] blames = null;
		Assert.Equal(0, c.Blame(nRepID, "$/a.txt", 0, 0, ref blames));
		// Unchanged lines keep version 1 and the admin; changed and added lines go to version 2
		// and the user.
		Assert.Equal(new[] { "one:1:admin", "TWO:2:" + u.Login, "three:1:admin", "four:2:" + u.Login }, blames.Select(b => b.Line + ":" + b.Version + ":" + b.UserLogin));
		VaultBlameRegionResponse regions = null;
		Assert.Equal(0, c.BlameRegion(nRepID, "$/a.txt", 0, 1, 0, ref regions));
		Assert.Equal(new[] { "1-1:1", "2-2:2", "3-3:1", "4-4:2" }, regions.Regions.Select(r => r.StartLine + "-" + r.EndLine + ":" + r.Version));
		// On this four-line file, 5 in that place is refused with status 1007.
		Assert.Equal(1007, c.BlameRegion(nRepID, "$/a.txt", 0, 5, 0, ref regions));
		Assert.Equal(0, c.Blame(nRepID, "$/a.txt", 2, 0, ref blames));
		Assert.All(blames, b => Assert.Equal(2, b.Version));
		// With 1 as the last argument, three lines come back, as many as the first version's
		// content holds; 3, past the two versions, faults with 1013.
		Assert.Equal(0, c.Blame(nRepID, "$/a.txt", 0, 1, ref blames));
		Assert.Equal(3, blames.Length);
		AssertFault("1013", () => c.Blame(nRepID, "$/a.txt", 0, 3, ref blames));
	}

	[Fact]
	public void FindVersionsByCRCsFindsTheVersionWithThatContent()
	{
		VaultServiceClient c = _server.AdminClient();
		int nRepID = _server.AddRepository("TxCRC");
		Commit(c, nRepID, new[] { Add("$/a.txt") }, "first");
		Commit(c, nRepID, new VaultRequestItem[] { new VaultRequestCheckIn { ItemPath = "$/a.txt" } }, "second");
		// The object is found by name, limited to this repository's objects, so other tests' a.txt
		// files do not match.
		long nObjID = Convert.ToInt64(_server.Sql("sgvault", "SELECT objid FROM fsobjectversions WHERE name = 'a.txt' AND objid IN (SELECT objid FROM fsobjects WHERE repid = @p0)", nRepID));

		VaultVersionByCRCRequest[] requests = {
			new VaultVersionByCRCRequest { ObjID = nObjID, CRC = new FileCRC32().GetCRC(Encoding.UTF8.GetBytes("first")) },
			new VaultVersionByCRCRequest { ObjID = nObjID, CRC = 12345 } };
		Assert.Equal(0, c.FindVersionsByCRCs(nRepID, ref requests));
		Assert.Equal(1, requests[0].Version);
		Assert.Equal(_server.Sql("sgvault", "SELECT objverid FROM fsobjectversions WHERE objid = @p0 AND version = 1", nObjID), requests[0].ObjVerID);
		// The unmatched request is left with ObjVerID 0 rather than failing the whole call.
		Assert.Equal(0, requests[1].ObjVerID);
	}

	[Fact]
	public void WatchersAreKeptPerUserUntilUnsubscribed()
	{
		VaultUser u = AddUser();
		VaultServiceClient c = Login(u.Login, "pw");
		int nRepID = _server.AddRepository("TxWatch");
		Allow(nRepID, u);
		Commit(c, nRepID, new[] { Add("$/d", true), Add("$/d/a.txt") }, null, "a");

		Assert.Equal(0, c.SubscribeWatcher(nRepID, "$/d/a.txt", VaultWatcherType.CheckIns));
		Assert.Equal(0, c.SubscribeWatcher(nRepID, "$/d", VaultWatcherType.CheckOuts));
		// Subscribing twice to the same path and type is accepted and leaves a single entry.
		Assert.Equal(0, c.SubscribeWatcher(nRepID, "$/d", VaultWatcherType.CheckOuts));
		AssertFault("1013", () => c.SubscribeWatcher(nRepID, "$/none", VaultWatcherType.CheckIns));
		VaultWatcher[] watchers = null;
		Assert.Equal(0, c.ListWatchers(nRepID, ref watchers));
		// One entry per path and type, ordered by path.
		Assert.Equal(new[] { "$/d:CheckOuts", "$/d/a.txt:CheckIns" }, watchers.Select(w => w.Path + ":" + w.Type));
		VaultWatcher[] others = null;
		// Watchers belong to the user who subscribed; the admin has none here.
		Assert.Equal(0, _server.AdminClient().ListWatchers(nRepID, ref others));
		Assert.Empty(others);

		// After the ordering above, watchers[1] is a.txt's check-in watcher.
		Assert.Equal(0, c.UnsubscribeWatcher(watchers[1].ObjID, VaultWatcherType.CheckIns));
		AssertFault("1013", () => c.UnsubscribeWatcher(watchers[1].ObjID, VaultWatcherType.CheckIns));
		Assert.Equal(0, c.ListWatchers(nRepID, ref watchers));
		Assert.Equal("$/d", Assert.Single(watchers).Path);
	}

	[Fact]
	public void APasswordEncryptedWithThePublicKeyLogsIn()
	{
		VaultUser u = AddUser();
		VaultServiceClient c = new VaultServiceClient(_server.BaseUrl + "VaultService.asmx");
		byte[] modulus = null, exponent = null;
		Assert.Equal(0, c.GetPublicKey(ref modulus, ref exponent));
		using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
		{
			// Only the modulus and exponent from the server are imported, which is all that
			// encrypting needs.
			rsa.ImportParameters(new RSAParameters { Modulus = modulus, Exponent = exponent });
			string strToken = null;
			// The password goes as base64 of the RSA ciphertext, with false selecting PKCS#1 v1.5
			// padding; the base64 modulus comes next, where a plain-text login passes null.
			Assert.Equal(0, c.Login("h", false, u.Login, Convert.ToBase64String(rsa.Encrypt(Encoding.UTF8.GetBytes("pw"), false)), Convert.ToBase64String(modulus), ref strToken));
			// The token has to be set on the client's auth header before calls that need a
			// session.
			c.VaultAuthValue.Token = strToken;
			Assert.Equal(0, c.ValidateSession());
		}
	}
}
