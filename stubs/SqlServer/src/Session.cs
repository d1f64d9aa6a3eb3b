// Part of the stand-in SQL Server (stubs/SqlServer). The SQL side of a session: splits each
// batch into statements, translates the T-SQL shapes the installer uses and runs everything else
// on PostgreSQL as it is.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Npgsql;

partial class Session
{
	const RegexOptions RO = RegexOptions.IgnoreCase | RegexOptions.Singleline;
	const string Name = @"(\[[^\]]+\]|[^\s\[\],;()=]+)";    // a database or login name
	const string Id = @"(?:\[[^\]]+\]|[\w#$]+)";             // one part of a dotted name
	const string Str1 = @"N?'(?:[^']|'')*'";
	static readonly Regex Special = new Regex(@"^(IF\b|(CREATE|DROP|ALTER)\s+(DATABASE|LOGIN)\b|EXEC(UTE)?\b)", RO);
	static readonly Regex Dollar = new Regex(@"\G\$([A-Za-z_]\w*)?\$"), ElseNext = new Regex(@"\G;\s*ELSE\b", RO);
	static readonly Regex ThreePart = new Regex(@"(?<![\w.$\]""])(" + Id + @")\s*\.\s*(?:\[?(?:dbo|sys)\]?)?\s*\.\s*(?=[\[\w""])", RO);
	static readonly Regex TwoPart = new Regex(@"(?<![\w.$\]""])\[?dbo\]?\s*\.\s*(?=[\[\w""])", RO);
	static readonly Regex Bracket = new Regex(@"(?<![\w\])])\[([^\[\]]+)\]");
	static readonly string[] Collations = { "SQL_Latin1_General_CP1_CI_AS", "SQL_Latin1_General_CP1_CS_AS", "Latin1_General_CI_AS", "Latin1_General_CS_AS" };

	string curDb;
	NpgsqlConnection conn;
	List<Prm> prm = new List<Prm>();

	static Match R(string s, string rx) => Regex.Match(s, rx, RO);
	static string Nm(string x) { x = x.Trim(); return x.StartsWith("[") && x.EndsWith("]") ? x.Substring(1, x.Length - 2) : x; }
	static string Db(string x) => Nm(x).ToLowerInvariant();
	static string Quoted(string db) => "\"" + (Program.Prefix + db).Replace("\"", "\"\"") + "\"";

	// Which characters are code (not inside a string, quoted name, comment or dollar quote).
	static bool[] Mask(string s)
	{
		var mk = new bool[s.Length];
		char At(int k) => k < s.Length ? s[k] : '\0';
		for (int i = 0; i < s.Length;)
		{
			char c = s[i];
			int e = -1;
			if (c == '\'' || c == '"')
			{
				e = i + 1;
				while (e < s.Length) { if (s[e] != c) e++; else if (At(e + 1) == c) e += 2; else break; }
				e++;
			}
			else if (c == '-' && At(i + 1) == '-')
			{
				e = s.IndexOf('\n', i);
				if (e < 0) e = s.Length;
			}
			else if (c == '/' && At(i + 1) == '*')
			{
				int depth = 0;
				e = i;
				do
				{
					if (s[e] == '/' && At(e + 1) == '*') { depth++; e += 2; }
					else if (s[e] == '*' && At(e + 1) == '/') { depth--; e += 2; }
					else e++;
				} while (depth > 0 && e < s.Length);
			}
			else if (c == '$' && (i == 0 || !IsW(s[i - 1])))
			{
				var m = Dollar.Match(s, i);
				if (m.Success) { int k = s.IndexOf(m.Value, i + m.Length, StringComparison.Ordinal); e = k < 0 ? s.Length : k + m.Length; }
			}
			if (e < 0) mk[i++] = true;
			else i = Math.Min(e, s.Length);
		}
		return mk;
	}

	static bool IsW(char c) => char.IsLetterOrDigit(c) || c == '_' || c == '$' || c == '@' || c == '#';

	// The first code position from 'from' on, outside parentheses opened after 'from', where hit holds.
	static int Find(string s, bool[] mk, int from, Func<int, bool> hit)
	{
		for (int i = from, d = 0; i < s.Length; i++)
		{
			if (!mk[i]) continue;
			if (d == 0 && hit(i)) return i;
			if (s[i] == '(') d++;
			else if (s[i] == ')') d--;
		}
		return -1;
	}

	static List<string> Split(string s, char sep)
	{
		var mk = Mask(s);
		var r = new List<string>();
		for (int at = 0; ;)
		{
			int i = Find(s, mk, at, k => s[k] == sep && !(sep == ';' && ElseNext.IsMatch(s, k)));
			r.Add(s.Substring(at, (i < 0 ? s.Length : i) - at));
			if (i < 0) return r;
			at = i + 1;
		}
	}

	// The statement without leading blanks and comments.
	static string Head(string s)
	{
		var mk = Mask(s);
		int i = 0;
		while (i < s.Length && (!mk[i] || char.IsWhiteSpace(s[i]))) i++;
		return s.Substring(i).Trim();
	}

	void Batch(string sql, List<Prm> ps)
	{
		prm = ps;
		var pend = new StringBuilder();
		string pendDb = null;
		void RunPending() { if (pend.Length > 0) { var t = pend.ToString(); pend.Clear(); Pg(pendDb, t); } }
		try
		{
			// Statements are told apart only by semicolons outside strings and comments, and a
			// semicolon before ELSE does not split. SQL Server needs no semicolon between
			// statements, so two unseparated statements reach PostgreSQL as one here.
			var q = Split(sql, ';');
			for (int i = 0; i < q.Count; i++)
			{
				string s = Head(q[i]);
				if (s == "") continue;
				var m = R(s, @"^USE\s+" + Name + @"\s*(.*)$");
				if (m.Success)
				{
					RunPending();
					Use(m.Groups[1].Value);
					if (m.Groups[2].Value.Trim() != "") q.Insert(i + 1, m.Groups[2].Value);
				}
				else if (Special.IsMatch(s))
				{
					RunPending();
					Exec(s);
				}
				else
				{
					// Apart from database prefixes, brackets, N before strings and three
					// functions, the T-SQL text goes to PostgreSQL unchanged, so syntax PostgreSQL
					// lacks fails here though SQL Server accepts it.
					var (db, t) = Translate(s);
					if (pend.Length > 0 && db != pendDb) RunPending();
					pend.Append(t).Append("\n;\n");
					pendDb = db;
				}
			}
			RunPending();
		}
		catch (SqlError e)
		{
			// Any error ends the whole batch here, while SQL Server carries on after many
			// statement-level errors.
			Error(e.Number, e.Message, e.Class); Done(2, 0, 0);
		}
		catch (PostgresException e)
		{
			Error(50000, e.MessageText); Done(2, 0, 0);
		}
		catch (Exception e)
		{
			Error(50000, e.Message); Done(2, 0, 0);
		}
		w.Flush();
		if (lastDone < 0 || buf.Position != lastDone + 12) Done(0, 0, 0); // the response ends with a DONE
	}

	static NpgsqlConnection OpenDb(string db)
	{
		try { return Program.Open(db); }
		catch (PostgresException e) when (e.SqlState == "53300")
		{
			throw new SqlError(924, "Database '" + db + "' is already open and can only have one user at a time.", 14);
		}
	}

	NpgsqlConnection Live()
	{
		if (conn.FullState != ConnectionState.Open) { conn.Dispose(); conn = OpenDb(curDb); }
		return conn;
	}

	// Runs f on database db (null: the current one), on a connection of its own if db is another one.
	T On<T>(string db, Func<NpgsqlConnection, T> f)
	{
		if (db == null || db == curDb) return f(Live());
		if (!DbExists(db)) throw new SqlError(911, "Database '" + db + "' does not exist. Make sure that the name is entered correctly.");
		using (var c = OpenDb(db)) return f(c);
	}

	static List<object[]> Rows(NpgsqlConnection c, string sql, params object[] a)
	{
		using (var cmd = new NpgsqlCommand(sql, c))
		{
			for (int i = 0; i < a.Length; i++) cmd.Parameters.AddWithValue("p" + i, a[i] ?? DBNull.Value);
			var l = new List<object[]>();
			using (var r = cmd.ExecuteReader())
				while (r.Read())
				{
					var v = new object[r.FieldCount];
					r.GetValues(v);
					l.Add(v.Select(x => x is DBNull ? null : x).ToArray());
				}
			return l;
		}
	}

	List<object[]> M(string sql, params object[] a) => On("master", c => Rows(c, sql, a));
	static bool DbExists(NpgsqlConnection c, string db) => Rows(c, "SELECT 1 FROM pg_database WHERE datname = @p0", Program.Prefix + db).Count > 0;
	bool DbExists(string db) => DbExists(Live(), db);

	NpgsqlCommand Cmd(NpgsqlConnection c, string sql)
	{
		var cmd = new NpgsqlCommand(sql, c);
		foreach (var p in prm) cmd.Parameters.Add(new NpgsqlParameter(p.Name, p.Type) { Value = p.Value ?? DBNull.Value });
		return cmd;
	}

	// Runs SQL on PostgreSQL and sends its result sets and row counts.
	void Pg(string db, string sql) => On(db, c =>
	{
		using (var cmd = Cmd(c, sql))
		{
			using (var r = cmd.ExecuteReader())
				do { if (r.FieldCount > 0) Result(r); } while (r.NextResult());
			foreach (var st in cmd.Statements)
				if (st.StatementType == Npgsql.StatementType.Insert || st.StatementType == Npgsql.StatementType.Update
					|| st.StatementType == Npgsql.StatementType.Delete || st.StatementType == Npgsql.StatementType.CreateTableAs)
					Done(0x10, 0xC3, (long)st.Rows);
		}
		return 0;
	});

	// Rule 5 and the functions: the database the statement names (null: current) and its PostgreSQL text.
	(string, string) Translate(string s)
	{
		// DB_NAME() becomes the current name in lower case, as Db gives every name, where SQL
		// Server returns the name as created; DB_NAME with an argument is left as written.
		s = Regex.Replace(s, @"\bDB_NAME\s*\(\s*\)", "'" + curDb.Replace("'", "''") + "'", RO);
		// Any existing database reports the first collation, whatever it was created with, unlike
		// SQL Server, which reports the database's own.
		s = Regex.Replace(s, @"\bDATABASEPROPERTYEX\s*\(\s*N?'([^']*)'\s*,\s*N?'Collation'\s*\)",
			m => DbExists(Db(m.Groups[1].Value)) ? "'" + Collations[0] + "'" : "NULL::text", RO);
		// Only the four names in Collations are listed, while SQL Server lists all it supports.
		s = Regex.Replace(s, @"(?:::|\bsys\.)\s*fn_helpcollations\s*\(\s*\)",
			"(VALUES " + string.Join(", ", Collations.Select(x => "('" + x + "')")) + ") AS fn_helpcollations(name)", RO);
		var mk = Mask(s);
		var sb = new StringBuilder();
		string db = null;
		for (int i = 0, j; i < s.Length; i = j)
		{
			for (j = i; j < s.Length && mk[j] == mk[i]; j++) { }
			string seg = s.Substring(i, j - i);
			if (mk[i])
			{
				if (j < s.Length && s[j] == '\'') seg = Regex.Replace(seg, @"(?<![\w$])[Nn]$", "");
				// Every prefix is removed but only the first database named is kept, so the whole
				// statement runs there, unlike SQL Server, where one statement may reach several
				// databases.
				seg = ThreePart.Replace(seg, m => { db = db ?? Db(m.Groups[1].Value); return ""; });
				seg = TwoPart.Replace(seg, "");
				seg = Bracket.Replace(seg, m => Regex.IsMatch(m.Groups[1].Value, @"^[A-Za-z_][\w$]*$") ? m.Groups[1].Value
					: "\"" + m.Groups[1].Value.Replace("\"", "\"\"") + "\"");
			}
			sb.Append(seg);
		}
		return (db == curDb ? null : db, sb.ToString());
	}

	void Use(string x)
	{
		string db = Db(x);
		if (!DbExists(db)) throw new SqlError(911, "Database '" + Nm(x) + "' does not exist. Make sure that the name is entered correctly.");
		if (db != curDb) { var c = OpenDb(db); conn.Dispose(); conn = c; }
		Env(1, db, curDb);
		curDb = db;
	}

	// One statement of a special shape (or, inside IF, any statement).
	void Exec(string s)
	{
		s = Head(s).TrimEnd(';', ' ', '\t', '\r', '\n');
		Match m;
		if ((m = R(s, @"^IF\s*(\(\s*)?(NOT\s+)?EXISTS\s*\(")).Success) If(s, m);
		else if ((m = R(s, @"^CREATE\s+DATABASE\s+" + Name)).Success) CreateDb(m.Groups[1].Value);
		else if ((m = R(s, @"^DROP\s+DATABASE\s+" + Name + @"\s*$")).Success) DropDb(m.Groups[1].Value);
		else if ((m = R(s, @"^ALTER\s+DATABASE\s+" + Name + @"\s+SET\s+(SINGLE_USER|MULTI_USER|TRUSTWORTHY\s+(ON|OFF))\b")).Success)
			AlterDb(m.Groups[1].Value, m.Groups[2].Value.Split(' ', '\t')[0].ToUpperInvariant(), m.Groups[3].Value.ToUpperInvariant() == "ON");
		else if ((m = R(s, @"^CREATE\s+LOGIN\s+" + Name + @"\s+(.*)$")).Success) CreateLogin(Nm(m.Groups[1].Value), m.Groups[2].Value);
		else if ((m = R(s, @"^ALTER\s+LOGIN\s+" + Name + @"\s+WITH\s+PASSWORD\s*=\s*(" + Str1 + @"|@\w+)")).Success)
		{
			if (M("UPDATE syslogins SET password = @p1 WHERE lower(name) = lower(@p0) RETURNING sid", Nm(m.Groups[1].Value), Str(m.Groups[2].Value)).Count == 0)
				throw new SqlError(15151, "Cannot alter the login '" + Nm(m.Groups[1].Value) + "', because it does not exist or you do not have permission.");
		}
		else if ((m = R(s, @"^EXEC(?:UTE)?\s+(?:(" + Id + @")\s*\.\s*" + Id + @"?\s*\.\s*|" + Id + @"\s*\.\s*)?(" + Id + @")(.*)$")).Success)
			Proc(m.Groups[1].Success ? Db(m.Groups[1].Value) : null, Nm(m.Groups[2].Value), Args(m.Groups[3].Value));
		else { var (db, t) = Translate(s); Pg(db, t); }
	}

	void If(string s, Match m)
	{
		var mk = Mask(s);
		int open = m.Index + m.Length - 1, close = Find(s, mk, open + 1, k => s[k] == ')');
		if (close < 0) throw new SqlError(102, "Incorrect syntax near 'EXISTS'.");
		int k0 = close + 1;
		if (m.Groups[1].Success) k0 = Find(s, mk, k0, k => s[k] == ')') + 1;
		if (k0 <= 0) throw new SqlError(102, "Incorrect syntax near ')'.");
		int e = Find(s, mk, k0, k => (k == 0 || !IsW(s[k - 1])) && string.Compare(s, k, "ELSE", 0, 4, true) == 0 && (k + 4 >= s.Length || !IsW(s[k + 4])));
		string then = e < 0 ? s.Substring(k0) : s.Substring(k0, e - k0), other = e < 0 ? null : s.Substring(e + 4);
		var (db, sel) = Translate(s.Substring(open + 1, close - open - 1));
		bool found = On(db, c => { using (var cmd = Cmd(c, "SELECT EXISTS (" + sel + "\n)")) return (bool)cmd.ExecuteScalar(); });
		if (m.Groups[2].Success) found = !found;
		string chosen = found ? then : other;
		if (chosen != null && Head(chosen).TrimEnd(';', ' ', '\r', '\n', '\t') != "") Exec(chosen);
	}

	void CreateDb(string x)
	{
		string db = Db(x);
		// Anything after the name, such as COLLATE or file options, is ignored.
		try { On("master", c => Rows(c, "CREATE DATABASE " + Quoted(db))); }
		catch (PostgresException e) when (e.SqlState == "42P04") { throw new SqlError(1801, "Database '" + Nm(x) + "' already exists. Choose a different database name."); }
		M("DELETE FROM sysdboptions WHERE dbname = @p0", db);
	}

	void DropDb(string x)
	{
		string db = Db(x);
		if (db == "master") throw new SqlError(3708, "Cannot drop the database 'master' because it is a system database.");
		if (db == curDb) throw new SqlError(3702, "Cannot drop database \"" + Nm(x) + "\" because it is currently in use.");
		if (!DbExists(db))
			throw new SqlError(3701, "Cannot drop the database '" + Nm(x) + "', because it does not exist or you do not have permission.");
		// WITH (FORCE) ends other connections to the database, where SQL Server refuses with error
		// 3702 while any session uses it.
		On("master", c => Rows(c, "DROP DATABASE " + Quoted(db) + " WITH (FORCE)"));
		M("DELETE FROM sysdbusers WHERE lower(dbname) = @p0", db);
		M("DELETE FROM sysdboptions WHERE dbname = @p0", db);
	}

	void AlterDb(string x, string opt, bool on)
	{
		string db = Db(x);
		if (!DbExists(db))
			throw new SqlError(5011, "User does not have permission to alter database '" + Nm(x) + "', the database does not exist, or the database is not in a state that allows access checks.");
		if (opt == "TRUSTWORTHY")
		{
			M("INSERT INTO sysdboptions (dbname, trustworthy) VALUES (@p0, @p1) ON CONFLICT (dbname) DO UPDATE SET trustworthy = EXCLUDED.trustworthy", db, on);
			return;
		}
		On("master", c =>
		{
			// Other connections of the same PostgreSQL user are ended at once and any WITH
			// ROLLBACK clause is ignored, whereas SQL Server without such a clause waits for them.
			if (opt == "SINGLE_USER")
				Rows(c, "SELECT pg_terminate_backend(pid) FROM pg_stat_activity WHERE datname = @p0 AND usename = current_user AND pid <> pg_backend_pid() AND pid <> @p1",
					Program.Prefix + db, conn.ProcessID);
			return Rows(c, "ALTER DATABASE " + Quoted(db) + " CONNECTION LIMIT " + (opt == "SINGLE_USER" ? "1" : "-1"));
		});
	}

	bool LoginExists(string n) => M("SELECT 1 FROM syslogins WHERE lower(name) = lower(@p0)", n).Count > 0;

	void CreateLogin(string n, string opts)
	{
		string dbn = "master";
		var m = R(opts, @"PASSWORD\s*=\s*(" + Str1 + @"|@\w+)");
		if (!m.Success) throw new SqlError(102, "Incorrect syntax near '" + n + "'.");
		string pw = Str(m.Groups[1].Value);
		var d = R(opts, @"DEFAULT_DATABASE\s*=\s*" + Name);
		if (d.Success) dbn = Db(d.Groups[1].Value);
		if (LoginExists(n)) throw new SqlError(15025, "The server principal '" + n + "' already exists.");
		M("INSERT INTO syslogins (name, password, dbname) VALUES (@p0, @p1, @p2)", n, pw, dbn);
	}

	void DropLogin(string n)
	{
		if (M("DELETE FROM syslogins WHERE lower(name) = lower(@p0) RETURNING sid", n ?? "").Count == 0)
			throw new SqlError(15007, "'" + n + "' is not a valid login or you do not have permission.");
	}

	// EXEC arguments: (name or null, value as written).
	static List<(string name, string val)> Args(string t)
	{
		var r = new List<(string, string)>();
		if (t.Trim() == "") return r;
		foreach (var a0 in Split(t, ','))
		{
			string a = Regex.Replace(a0.Trim(), @"\s+OUT(PUT)?$", "", RO);
			var m = R(a, @"^@(\w+)\s*=\s*(.*)$");
			r.Add(m.Success ? (m.Groups[1].Value, m.Groups[2].Value.Trim()) : (null, a));
		}
		return r;
	}

	static string Arg(List<(string name, string val)> a, int i, string name) =>
		a.FirstOrDefault(x => string.Equals(x.name, name, StringComparison.OrdinalIgnoreCase)).val ?? (i < a.Count && a[i].name == null ? a[i].val : null);

	// The value of an argument: a string literal, NULL, a parameter or a bare word.
	object Val(string t)
	{
		if (t == null) return null;
		t = t.Trim();
		if (t.StartsWith("@"))
		{
			var p = prm.FirstOrDefault(x => x.Name.Equals(t.Substring(1), StringComparison.OrdinalIgnoreCase));
			if (p == null) throw new SqlError(137, "Must declare the scalar variable \"" + t + "\".");
			return p.Value;
		}
		var m = R(t, @"^N?'((?:[^']|'')*)'$");
		if (m.Success) return m.Groups[1].Value.Replace("''", "'");
		return t.Equals("NULL", StringComparison.OrdinalIgnoreCase) ? null : Nm(t);
	}

	string Str(string t) => Val(t)?.ToString();

	static string SqlVal(string t)
	{
		if (t.StartsWith("@") || R(t, @"^(NULL|[-+]?\d+(\.\d+)?)$").Success) return t;
		var m = R(t, @"^N?('(?:[^']|'')*')$");
		return m.Success ? m.Groups[1].Value : "'" + Nm(t).Replace("'", "''") + "'";
	}

	void Proc(string db, string proc, List<(string name, string val)> a)
	{
		string udb = db ?? curDb, user;
		switch (proc.ToLowerInvariant())
		{
			case "sp_droplogin": DropLogin(Str(Arg(a, 0, "loginame"))); return;
			case "sp_grantlogin":
				M("INSERT INTO syslogins (name, password, dbname) VALUES (@p0, NULL, 'master') ON CONFLICT ((lower(name))) DO NOTHING", Str(Arg(a, 0, "loginame")));
				return;
			case "sp_grantdbaccess":
				string login = Str(Arg(a, 0, "loginame"));
				user = Str(Arg(a, 1, "name_in_db")) ?? login;
				if (login == null || !LoginExists(login)) throw new SqlError(15007, "'" + login + "' is not a valid login or you do not have permission.");
				if (M("SELECT 1 FROM sysdbusers WHERE lower(dbname) = lower(@p0) AND lower(name) = lower(@p1)", udb, user).Count > 0)
					throw new SqlError(15023, "User, group, or role '" + user + "' already exists in the current database.");
				M("INSERT INTO sysdbusers (dbname, name) VALUES (@p0, @p1)", udb, user);
				return;
			case "sp_addrolemember":
				user = Str(Arg(a, 1, "membername"));
				// Each user holds one role name, so adding a user to a second role replaces the
				// first, unlike SQL Server, where a user may belong to many roles.
				if (M("UPDATE sysdbusers SET rolename = @p2 WHERE lower(dbname) = lower(@p0) AND lower(name) = lower(@p1) RETURNING 1",
						udb, user ?? "", Str(Arg(a, 0, "rolename"))).Count == 0)
					throw new SqlError(15410, "User or role '" + user + "' does not exist in this database.");
				return;
			case "sp_revokedbaccess":
				user = Str(Arg(a, 0, "name_in_db"));
				if (M("DELETE FROM sysdbusers WHERE lower(dbname) = lower(@p0) AND lower(name) = lower(@p1) RETURNING 1", udb, user ?? "").Count == 0)
					throw new SqlError(15008, "User '" + user + "' does not exist in the current database.");
				return;
		}
		Pg(db, "CALL " + proc + "(" + string.Join(", ", a.Select(x => (x.name != null ? x.name + " => " : "") + SqlVal(x.val))) + ")");
	}
}
