/*
 * Runs the setup program end to end and checks what it leaves in the SQL server, PostgreSQL, the
 * IIS configuration and the logs. Each instance takes its own port from a shared counter, its own
 * temporary folder with three site folders, and a database prefix built from the port, which keeps
 * each instance's servers and databases apart. Setup builds the environment and command line for
 * scripts/setup.sh; for the shown form it waits for the log's end marker and clicks the window so
 * the program exits. Sql, Databases and ServerAcceptsAdmin then inspect the result. Cleanup runs
 * both in the constructor and in Dispose.
 */
using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Threading;
using VaultLib;
using VaultServiceSQL;
using Xunit;

/// <summary>
/// The setup program's jobs, each run as its user runs it (scripts/setup.sh, under Xvfb), on an
/// own instance of the stand-in SQL Server whose databases have an own prefix in PostgreSQL, an
/// own registry, IIS configuration and copies of the sites' folders. They run after the servers'
/// start, which creates the database role that they share.
/// </summary>
[Collection("server")]
public class SetupFormTests : IDisposable
{
	/// <summary>
	/// Shared by all instances; Interlocked.Increment gives each a distinct port, so the first is
	/// 14341 and its prefix "setup14341_".
	/// </summary>
	private static int _nextPort = 14340;
	private readonly int _port = Interlocked.Increment(ref _nextPort);
	/// <summary>
	/// Eight hex characters of a new GUID give each instance its own folder name.
	/// </summary>
	private readonly string _dir = Path.Combine(Path.GetTempPath(), "setup" + Guid.NewGuid().ToString("N").Substring(0, 8));
	private readonly string _strPgConn;
	private string Prefix { get { return "setup" + _port + "_"; } }

	public SetupFormTests()
	{
		Directory.CreateDirectory(_dir);
		foreach (string site in new string[] { "VaultService", "VaultPro", "VaultIndexService" })
		{
			Directory.CreateDirectory(Path.Combine(_dir, site));
			// Each site folder gets a minimal Web.config with one connection string named sgvault,
			// so the folders setup is pointed to hold a config file.
			File.WriteAllText(Path.Combine(_dir, site, "Web.config"), "<configuration><connectionStrings><add name=\"sgvault\" connectionString=\"Database=sgvault\" /></connectionStrings></configuration>");
		}
		// Sources the shared settings and echoes them as a PostgreSQL connection string; Trim
		// drops echo's trailing newline, and the database name is appended at each use.
		_strPgConn = Run(". scripts/settings.env; echo \"Host=$VAULT_DB_HOST;Port=$VAULT_DB_PORT;Username=$VAULT_DB_USER;Password=$VAULT_DB_PASSWORD\"", out int _).Trim();
		// Running Cleanup first removes a server or databases left by an earlier run that used the
		// same port.
		Cleanup();
	}

	public void Dispose()
	{
		Cleanup();
		Directory.Delete(_dir, true);
	}

	private void Cleanup()
	{
		// Stops the SQL server whose pid file matches this port, then drops the six prefixed
		// PostgreSQL databases WITH (FORCE) so open connections don't block the drop; errors are
		// silenced and the final true makes the command end with success even when nothing
		// existed.
		Run(string.Format("f=run/sqlserver-{0}.pid; [ -f $f ] && kill $(cat $f) && sleep 1; rm -f $f; for d in master sgmaster sgvault sgdragnet sgvaultindex sgnotify; do " +
			"runuser -u postgres -- psql -qc \"DROP DATABASE IF EXISTS {1}$d WITH (FORCE)\" 2>/dev/null; done; true", _port, Prefix), out int _);
	}

	private static string Run(string strCommand, out int nExitCode)
	{
		// The command is wrapped in single quotes for bash -c, so each quote inside becomes '\'':
		// echo 'x' is run as bash -c 'echo '\''x'\'''.
		ProcessStartInfo psi = new ProcessStartInfo("bash", "-c '" + strCommand.Replace("'", "'\\''") + "'");
		psi.WorkingDirectory = ServerFixture.Root;
		psi.UseShellExecute = false;
		psi.RedirectStandardOutput = true;
		using (Process p = Process.Start(psi))
		{
			// Output is read to the end before WaitForExit, so a full pipe can't hold the child;
			// standard error is not captured.
			string strOut = p.StandardOutput.ReadToEnd();
			p.WaitForExit();
			nExitCode = p.ExitCode;
			return strOut;
		}
	}

	/// <summary>
	/// Runs the program through scripts/setup.sh with the test's stand-ins and folders; returns
	/// its exit code, and its log.
	/// </summary>
	private int Setup(string strOptions, out string strLog)
	{
		// Points the program at this test's SQL port, database prefix, registry, IIS configuration
		// and temp folder, all under _dir.
		string strEnv = string.Format("VAULT_SQL_PORT={0} VAULT_SQL_DB_PREFIX={1} MONO_REGISTRY_PATH={2}/registry IIS_APPLICATIONHOST_CONFIG={2}/iis.config TMPDIR={2} ", _port, Prefix, _dir);
		string strSites = string.Format(" /vaultdir={0}/VaultService /vaultprodir={0}/VaultPro /indexdir={0}/VaultIndexService /webdavdir={0}", _dir);
		// Runs with /uninstall read VaultServerUninstall.log, all others VaultServerInstall.log,
		// both looked for in _dir.
		string strLogFile = Path.Combine(_dir, strOptions.Contains("/uninstall") ? "VaultServerUninstall.log" : "VaultServerInstall.log");
		string strSetup = strEnv + "scripts/setup.sh --no-build" + strSites + " " + strOptions;
		int nExitCode;
		if (strOptions.Contains("/silent"))
		{
			// A silent run ends on its own, so its exit code is read directly.
			Run(strSetup, out nExitCode);
		}
		else
		{
			// The shown form waits, when it is done, for its user to press its button.
			Run("rm -f " + _dir + "/rc; (" + strSetup + "; echo $? > " + _dir + "/rc) > /dev/null 2>&1 & " +
				"for i in $(seq 120); do grep -q \"ExitCode on exit\" " + strLogFile + " 2>/dev/null && break; sleep 1; done; " +
				"DISPLAY=${DISPLAY:-:77} xdotool search --name \"Server Configuration\" mousemove --window %1 534 342 click 1; " +
				"for i in $(seq 30); do [ -f " + _dir + "/rc ] && break; sleep 1; done; exit $(cat " + _dir + "/rc)", out nExitCode);
		}
		strLog = File.Exists(strLogFile) ? File.ReadAllText(strLogFile) : "";
		return nExitCode;
	}

	private SqlConnection Sql(string strUser, string strPassword)
	{
		// Pooling=false makes each call a fresh login, so a dropped login or wrong password shows
		// at Open instead of behind a reused connection.
		SqlConnection conn = new SqlConnection(string.Format("Data Source=127.0.0.1,{0};Initial Catalog=master;User ID={1};Password={2};Pooling=false", _port, strUser, strPassword));
		conn.Open();
		return conn;
	}

	private static object Scalar(SqlConnection conn, string strSql, string strName)
	{
		SqlCommand cmd = new SqlCommand(strSql, conn);
		if (strName != null)
			cmd.Parameters.AddWithValue("@name", strName);
		return cmd.ExecuteScalar();
	}

	private int Databases()
	{
		using (SqlConnection conn = Sql("sa", "sapw"))
		{
			int n = 0;
			// Counts the five vault databases by name: 5 means all were created, 0 means none
			// exist.
			foreach (string db in new string[] { "sgmaster", "sgvault", "sgdragnet", "sgvaultindex", "sgnotify" })
				n += Convert.ToInt32(Scalar(conn, "SELECT COUNT(*) FROM master.dbo.sysdatabases WHERE name = @name", db));
			return n;
		}
	}

	/// <summary>
	/// The server's own login check (the admin's row and its password hash) on the installed sgmaster.
	/// </summary>
	private bool ServerAcceptsAdmin(string strPassword)
	{
		// Reads the installed sgmaster straight through PostgreSQL under the test's prefix, not
		// through the SQL port.
		using (VaultSqlConn conn = new VaultSqlConn(_strPgConn + ";Database=" + Prefix + "sgmaster"))
		{
			VaultUser user = VaultSqlMaster.GetUser(conn, "admin", out string strHash);
			// False when there is no admin row or when the stored hash differs from the hash of
			// the given password.
			return user != null && strHash == VaultPasswordHash.Compute(strPassword);
		}
	}

	[Fact]
	public void InstallCreatesTheDatabasesTheAccountAndTheSite()
	{
		Assert.Equal(0, Setup("/adminpw=first", out string strLog));
		Assert.Contains("successfully installed", strLog);
		Assert.Equal(5, Databases());
		// The account is a login with the admin password, and a user of the databases.
		using (SqlConnection conn = Sql("sgvaultuser", "first"))
		{
			// The login sgvaultuser, with the admin password, reads the sgvault schema version,
			// which shows both the login and its database access.
			Assert.Equal("6.0.0", Scalar(conn, "SELECT schemaversion FROM sgvault.dbo.tblschemaversions", null));
		}
		Assert.True(ServerAcceptsAdmin("first"));
		Assert.False(ServerAcceptsAdmin("second"));
		string strIis = File.ReadAllText(Path.Combine(_dir, "iis.config"));
		// Replace rewrites the attributes written in the other order, so the check passes
		// whichever order the configuration uses.
		Assert.Contains("path=\"/VaultService\" applicationPool=\"VaultAppPool\"", strIis.Replace("applicationPool=\"VaultAppPool\" path=\"/VaultService\"", "path=\"/VaultService\" applicationPool=\"VaultAppPool\""));
		Assert.Contains("name=\"VaultIndexAppPool\"", strIis);
	}

	[Fact]
	public void UpgradeKeepsTheDataAndChecksTheAdminPassword()
	{
		Assert.Equal(0, Setup("/silent /adminpw=first", out string _));
		// Setting the version back to 5.0.0 and adding a user named kept make the second run an
		// upgrade whose data must survive.
		using (VaultSqlConn conn = new VaultSqlConn(_strPgConn + ";Database=" + Prefix + "sgvault"))
			conn.ExecuteScalar("UPDATE tblschemaversions SET schemaversion = '5.0.0'");
		using (VaultSqlConn conn = new VaultSqlConn(_strPgConn + ";Database=" + Prefix + "sgmaster"))
			conn.ExecuteScalar("INSERT INTO users (login, name) VALUES ('kept', 'Kept')");
		Assert.Equal(0, Setup("/silent /upgrade=5.0 /adminpw=first", out string strLog));
		Assert.Contains("Passwords matched!", strLog);
		Assert.Contains("successfully upgraded", strLog);
		using (SqlConnection conn = Sql("sa", "sapw"))
		{
			Assert.Equal("6.0.0", Scalar(conn, "SELECT schemaversion FROM sgvault.dbo.tblschemaversions", null));
			// Compared as a long, so the count must arrive as a 64-bit value for the boxed values
			// to be equal.
			Assert.Equal(2L, Scalar(conn, "SELECT COUNT(*) FROM sgvault.dbo.tblupgradehistory", null));
		}
		using (VaultSqlConn conn = new VaultSqlConn(_strPgConn + ";Database=" + Prefix + "sgmaster"))
			Assert.NotNull(VaultSqlMaster.GetUser(conn, "kept", out string _));
		Assert.True(ServerAcceptsAdmin("first"));
	}

	[Fact]
	public void UninstallDropsTheDatabasesTheLoginAndTheApplications()
	{
		Assert.Equal(0, Setup("/silent /adminpw=first", out string _));
		Assert.Equal(0, Setup("/silent /uninstall /dropdb", out string strLog));
		Assert.Contains("successfully uninstalled", strLog);
		Assert.Equal(0, Databases());
		// After /dropdb the account's login is gone, so opening a connection as it throws.
		Assert.Throws<SqlException>(() => Sql("sgvaultuser", "first"));
		Assert.DoesNotContain("/VaultService", File.ReadAllText(Path.Combine(_dir, "iis.config")));
	}

	[Fact]
	public void ABadSqlServerPasswordOrAddressEndsWithCode200()
	{
		Assert.Equal(200, Setup("/silent /adminpw=first /sqlpw=wrong", out string strLog));
		Assert.Contains("Unable to connect to SQL Server 127.0.0.1," + _port + ": Login failed for user 'sa'.", strLog);
		Assert.Equal(200, Setup("/silent /adminpw=first /sqlserver=127.0.0.1,1", out strLog));
		Assert.Contains("Unable to connect to SQL Server 127.0.0.1,1:", strLog);
		Assert.Equal(0, Databases());
	}
}
