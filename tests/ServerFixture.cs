using System;
using System.Diagnostics;
using System.IO;
using VaultLib;
using VaultServiceSQL;
using Xunit;

/// <summary>
/// Starts the servers once for the tests that use them, with the README's start script, and
/// reads the settings they were started with.
/// </summary>
public class ServerFixture
{
	public static readonly string Root = FindRoot();
	public readonly string BaseUrl;
	public readonly string TrackerUrl;
	public readonly string AdminPassword;
	public readonly string SmtpPort;
	public readonly string DavUrl;
	public readonly string DavRepository;
	private readonly string _strDbConn;

	public ServerFixture()
	{
		Run("scripts/start.sh --no-build");
		string[] s = Run(". scripts/settings.env; echo $VAULT_HTTP_PORT; echo $VAULT_ADMIN_PASSWORD; " +
			"echo \"Host=$VAULT_DB_HOST;Port=$VAULT_DB_PORT;Username=$VAULT_DB_USER;Password=$VAULT_DB_PASSWORD\"; echo $VAULT_SMTP_PORT; echo $VAULT_DAV_REPOSITORY").Split('\n');
		BaseUrl = "http://127.0.0.1:" + s[0] + "/VaultService/";
		TrackerUrl = "http://127.0.0.1:" + s[0] + "/VaultPro/";
		AdminPassword = s[1];
		_strDbConn = s[2];
		SmtpPort = s[3];
		DavUrl = "http://127.0.0.1:" + s[0] + "/telrara/";
		DavRepository = s[4];
	}

	/// <summary>
	/// A client of VaultService.asmx, logged in as the admin.
	/// </summary>
	public VaultServiceClient AdminClient()
	{
		VaultServiceClient c = new VaultServiceClient(BaseUrl + "VaultService.asmx");
		string strToken = null;
		c.Login("testhost", false, "admin", AdminPassword, null, ref strToken);
		c.VaultAuthValue.Token = strToken;
		return c;
	}

	/// <summary>
	/// A client of the tracker's DragnetWebService.asmx, on a session of the version control
	/// server (the admin's unless a login is given).
	/// </summary>
	public DragnetServiceClient TrackerClient(string strLogin = "admin", string strPassword = null)
	{
		VaultServiceClient vs = new VaultServiceClient(BaseUrl + "VaultService.asmx");
		string strToken = null;
		vs.Login("testhost", false, strLogin, strPassword ?? AdminPassword, null, ref strToken);
		DragnetServiceClient c = new DragnetServiceClient(TrackerUrl + "DragnetWebService.asmx");
		c.Auth.VaultSessionID = strToken;
		return c;
	}

	/// <summary>
	/// A client of VaultAdminService.asmx, logged in as the admin.
	/// </summary>
	public VaultAdminServiceClient AdminServiceClient()
	{
		VaultAdminServiceClient c = new VaultAdminServiceClient(BaseUrl + "VaultAdminService.asmx");
		string strToken = null;
		c.Login("testhost", false, "admin", AdminPassword, null, ref strToken);
		c.VaultAuthValue.Token = strToken;
		return c;
	}

	/// <summary>
	/// Adds a user of a new login with the password "pw".
	/// </summary>
	public VaultUser AddUser(string strPrefix)
	{
		VaultUser u = new VaultUser { Login = strPrefix + Guid.NewGuid().ToString("N").Substring(0, 12), Name = "User", Email = "u@example.org", Password = "pw" };
		Assert.Equal(0, AdminServiceClient().AddUser(ref u));
		return u;
	}

	/// <summary>
	/// Runs a query on a database (sgmaster, sgvault) and gives its first value.
	/// </summary>
	public object Sql(string strDb, string strSql, params object[] values)
	{
		using (VaultSqlConn conn = new VaultSqlConn(_strDbConn + ";Database=" + strDb))
			return conn.ExecuteScalar(strSql, values);
	}

	/// <summary>
	/// Creates a repository of a new name through the server's data layer.
	/// </summary>
	public int AddRepository(string strPrefix)
	{
		using (VaultSqlConn conn = new VaultSqlConn(_strDbConn + ";Database=sgvault"))
			return VaultSqlSCC.AddRepository(conn, strPrefix + Guid.NewGuid().ToString("N"), false, 1, "admin");
	}

	/// <summary>
	/// The repository that the WebDAV site shows, created when missing.
	/// </summary>
	public int DavRepositoryID()
	{
		using (VaultSqlConn conn = new VaultSqlConn(_strDbConn + ";Database=sgvault"))
		{
			object id = conn.ExecuteScalar("SELECT repid FROM repositories WHERE name = @p0", DavRepository);
			return id != null ? Convert.ToInt32(id) : VaultSqlSCC.AddRepository(conn, DavRepository, false, 1, "admin");
		}
	}

	private static string Run(string strCommand)
	{
		ProcessStartInfo psi = new ProcessStartInfo("bash", "-c \"" + strCommand.Replace("\"", "\\\"").Replace("$", "\\$") + "\"");
		psi.WorkingDirectory = Root;
		psi.UseShellExecute = false;
		psi.RedirectStandardOutput = true;
		using (Process p = Process.Start(psi))
		{
			string strOut = p.StandardOutput.ReadToEnd();
			p.WaitForExit();
			if (p.ExitCode != 0)
				throw new Exception(strCommand + " failed: " + strOut);
			return strOut.Trim();
		}
	}

	private static string FindRoot()
	{
		string d = AppDomain.CurrentDomain.BaseDirectory;
		while (!File.Exists(Path.Combine(d, "VaultSuite.slnx")))
			d = Path.GetDirectoryName(d);
		return d;
	}
}

[CollectionDefinition("server")]
public class ServerCollection : ICollectionFixture<ServerFixture> {}
