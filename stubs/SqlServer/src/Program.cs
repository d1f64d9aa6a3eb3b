// A stand-in SQL Server: a small TDS 7.4 server (no TLS) for System.Data.SqlClient that runs
// each batch on PostgreSQL through Npgsql, translating a few T-SQL statement shapes (Session.cs).
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Npgsql;

static class Program
{
	public static string Host, User, Password, SaPassword, Prefix;
	public static int Port, SqlPort;

	static string Env(string name, string def)
	{
		var v = Environment.GetEnvironmentVariable(name);
		return string.IsNullOrEmpty(v) ? def : v;
	}

	// A connection to the PostgreSQL database that keeps SQL Server database db (no prefix when raw).
	public static NpgsqlConnection Open(string db, bool raw = false)
	{
		var b = new NpgsqlConnectionStringBuilder
		{
			Host = Host,
			Port = Port,
			Username = User,
			Password = Password,
			Database = raw ? db : Prefix + db,
			Pooling = false,
			CommandTimeout = 0
		};
		var c = new NpgsqlConnection(b.ConnectionString);
		c.Open();
		return c;
	}

	static void Run(NpgsqlConnection c, string sql, object p = null)
	{
		using (var cmd = new NpgsqlCommand(sql, c))
		{
			if (p != null) cmd.Parameters.AddWithValue("p0", p);
			cmd.ExecuteNonQuery();
		}
	}

	static void Catalogue()
	{
		using (var c = Open("postgres", true))
		using (var cmd = new NpgsqlCommand("SELECT count(*) FROM pg_database WHERE datname = @p0", c))
		{
			cmd.Parameters.AddWithValue("p0", Prefix + "master");
			if ((long)cmd.ExecuteScalar() == 0)
				try { Run(c, "CREATE DATABASE \"" + Prefix + "master\""); }
				catch (PostgresException e) when (e.SqlState == "42P04") { }
		}
		string pre = Prefix.Replace("'", "''");
		using (var c = Open("master"))
		{
			Run(c, @"CREATE TABLE IF NOT EXISTS syslogins (sid serial PRIMARY KEY, name varchar(128) NOT NULL, password text, dbname varchar(128));
CREATE UNIQUE INDEX IF NOT EXISTS syslogins_name ON syslogins ((lower(name)));
CREATE TABLE IF NOT EXISTS sysdbusers (dbname varchar(128) NOT NULL, name varchar(128) NOT NULL, rolename varchar(128));
CREATE UNIQUE INDEX IF NOT EXISTS sysdbusers_name ON sysdbusers ((lower(dbname)), (lower(name)));
CREATE TABLE IF NOT EXISTS sysdboptions (dbname varchar(128) PRIMARY KEY, trustworthy boolean NOT NULL DEFAULT false);
CREATE OR REPLACE VIEW sysdatabases AS SELECT substr(datname, " + (Prefix.Length + 1) + @")::varchar(128) AS name
  FROM pg_database WHERE NOT datistemplate AND starts_with(datname, '" + pre + @"');
CREATE OR REPLACE VIEW databases AS SELECT d.name, coalesce(o.trustworthy, false) AS is_trustworthy_on
  FROM sysdatabases d LEFT JOIN sysdboptions o ON o.dbname = d.name;");
			// The sa login's password is set from VAULT_SQL_SA_PASSWORD at every start, replacing
			// whatever was stored, while SQL Server keeps sa's password as it was last changed.
			Run(c, @"INSERT INTO syslogins (name, password, dbname) VALUES ('sa', @p0, 'master')
ON CONFLICT ((lower(name))) DO UPDATE SET password = EXCLUDED.password", SaPassword);
		}
	}

	static void Main()
	{
		SqlPort = int.Parse(Env("VAULT_SQL_PORT", "14330"));
		Host = Env("VAULT_DB_HOST", "127.0.0.1");
		Port = int.Parse(Env("VAULT_DB_PORT", "5432"));
		User = Env("VAULT_DB_USER", "sgvaultuser");
		Password = Env("VAULT_DB_PASSWORD", "sgvaultpw");
		SaPassword = Env("VAULT_SQL_SA_PASSWORD", "sapw");
		Prefix = Environment.GetEnvironmentVariable("VAULT_SQL_DB_PREFIX") ?? "";
		Catalogue();
		// This stub accepts connections only on the loopback address, whereas SQL Server's TCP
		// listener by default takes them on all of the machine's addresses.
		var listener = new TcpListener(IPAddress.Loopback, SqlPort);
		listener.Start();
		Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + SqlPort + " (PostgreSQL " + Host + ":" + Port
			+ (Prefix != "" ? ", database prefix " + Prefix : "") + ")");
		while (true)
		{
			var client = listener.AcceptTcpClient();
			new Thread(() => new Session(client).Run()) { IsBackground = true }.Start();
		}
	}
}
