/*
 * Checks the basic service calls against the shared server fixture: version negotiation, login and
 * logout, listing and looking up repositories and users, the root of a new repository, and branch
 * points. Each test makes its own client or asks the fixture for an admin client. Refusals that
 * arrive as SOAP faults are matched by the status number in the fault message.
 */
using System;
using System.Web.Services.Protocols;
using VaultLib;
using Xunit;

/// <summary>
/// Classes in the "server" collection share one ServerFixture instance, and xUnit does not run them
/// in parallel with each other.
/// </summary>
[Collection("server")]
public class VaultServiceTests
{
	private readonly ServerFixture _server;

	public VaultServiceTests(ServerFixture server)
	{
		_server = server;
	}

	[Fact]
	public void ServerTellsItsVersions()
	{
		VaultServiceClient c = new VaultServiceClient(_server.BaseUrl + "VaultService.asmx");
		// The server hands back the offered versions it supports: of 7 and 1 only 1, and of 7
		// alone none.
		Assert.Equal(new int[] { 1 }, c.ValidateServiceVersions(new int[] { 7, 1 }));
		Assert.Empty(c.ValidateServiceVersions(new int[] { 7 }));
		// Major starts at -1 so the check below proves the call filled it in.
		VaultServiceVersionBase v = new VaultServiceVersionBase { Major = -1 };
		c.GetVersionInfo(ref v);
		Assert.True(v.Major >= 0);
	}

	[Fact]
	public void LoginTakesTheRightPasswordAndLogoutEndsTheSession()
	{
		VaultServiceClient c = new VaultServiceClient(_server.BaseUrl + "VaultService.asmx");
		string strToken = null;
		SoapException e = Assert.Throws<SoapException>(() => c.Login("h", false, "admin", "wrong" + _server.AdminPassword, null, ref strToken));
		Assert.Contains("1001", e.Message);

		// The login name is matched without regard to case.
		Assert.Equal(0, c.Login("h", false, "ADMIN", _server.AdminPassword, null, ref strToken));
		VaultRepositoryInfo[] reps = null;
		// Login alone does not authorize the client; the token must be set first.
		Assert.Throws<SoapException>(() => c.GetRepositories(ref reps));
		c.VaultAuthValue.Token = strToken;
		Assert.Equal(0, c.GetRepositories(ref reps));

		Assert.Equal(1, c.Ping());
		Assert.Equal(0, c.ValidateSession());
		Assert.Equal(0, c.Logout());
		// After logout the old token is refused with 1002 by every call.
		Assert.Contains("1002", Assert.Throws<SoapException>(() => c.GetRepositories(ref reps)).Message);
		Assert.Contains("1002", Assert.Throws<SoapException>(() => c.ValidateSession()).Message);
	}

	[Fact]
	public void RepositoriesAreListedAndLookedUp()
	{
		int nRepID = _server.AddRepository("List");
		VaultServiceClient c = _server.AdminClient();
		VaultRepositoryInfo[] reps = null;
		c.GetRepositories(ref reps);
		VaultRepositoryInfo ri = Array.Find(reps, r => r.RepID == nRepID);
		Assert.StartsWith("List", ri.RepName);
		// A new repository starts at revision 1.
		Assert.Equal(1, ri.RevID);

		VaultRepositoryInfo one;
		Assert.Equal(0, c.GetRepositoryInfo(nRepID, out one));
		Assert.Equal(ri.RepName, one.RepName);
		// An unknown repository ID faults with 1014.
		Assert.Contains("1014", Assert.Throws<SoapException>(() => c.GetRepositoryInfo(-5, out one)).Message);
	}

	[Fact]
	public void UsersAreListedWithoutPasswords()
	{
		VaultUser[] users = null;
		Assert.Equal(0, _server.AdminClient().GetUserList(ref users));
		VaultUser admin = Array.Find(users, u => u.UserID == 1);
		Assert.Equal("admin", admin.Login);
		Assert.Null(admin.Password);
	}

	[Fact]
	public void NewRepositoryHoldsItsRootFromRevisionOne()
	{
		int nRepID = _server.AddRepository("Tree");
		VaultServiceClient c = _server.AdminClient();
		VaultDateTime dtSec = VaultDate.EmptyDate();
		long nTarget = 0;
		VaultRepositoryDelta rd = null;
		// nTarget comes back as 1, the revision the new repository starts at.
		Assert.Equal(0, c.GetRepositoryStructure(nRepID, 0, -1, VaultDate.EmptyDate(), ref dtSec, ref nTarget, ref rd, false));
		Assert.Equal(1, nTarget);
		Assert.Equal("$", rd.Root.Name);
		Assert.Empty(rd.Root.Files);

		VaultObjectVersionInfo[] versions = null;
		Assert.Equal(0, c.GetObjectVersionList(rd.Root.ObjID, 0, ref versions, false));
		Assert.Equal("Created repository", Assert.Single(versions).Comment);
		Assert.Equal("admin", versions[0].UserLogin);

		// With 1 in place of 0 the root comes back null: nothing has changed since revision 1.
		Assert.Equal(0, c.GetRepositoryStructure(nRepID, 1, -1, VaultDate.EmptyDate(), ref dtSec, ref nTarget, ref rd, false));
		Assert.Null(rd.Root);
		Assert.Contains("1013", Assert.Throws<SoapException>(() => c.GetObjectVersionList(-1, 0, ref versions, false)).Message);
	}

	[Fact]
	public void BranchPointsAreListedForTheAdmin()
	{
		int nRepID = _server.AddRepository("Branches");
		VaultBranchPointInfo[] points = null;
		VaultServiceClient c = _server.AdminClient();
		Assert.Equal(0, c.ListAllBranchPoints(nRepID, ref points));
		// With no branch points the list may come back null, so null is treated as empty.
		Assert.Empty(points ?? new VaultBranchPointInfo[0]);
		Assert.Contains("1014", Assert.Throws<SoapException>(() => c.ListAllBranchPoints(-5, ref points)).Message);
	}
}
