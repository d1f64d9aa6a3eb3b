// Part of the stand-in SQL Server (stubs/SqlServer). The TDS side of a session: packets,
// PRELOGIN, LOGIN7, RPC parameters and the response tokens.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using Npgsql;
using NpgsqlTypes;

class SqlError : Exception
{
	public readonly int Number;
	public readonly byte Class;
	public SqlError(int number, string message, byte cls = 16) : base(message) { Number = number; Class = cls; }
}

class Prm { public string Name; public object Value; public NpgsqlDbType Type; }

partial class Session
{
	static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 }; // SQL_Latin1_General_CP1_CI_AS
	readonly TcpClient client;
	readonly Stream net;
	int packetSize = 4096;
	MemoryStream buf = new MemoryStream();
	BinaryWriter w;
	long lastDone = -1;

	public Session(TcpClient c) { client = c; net = c.GetStream(); w = new BinaryWriter(buf); }

	static int U16(byte[] m, int p) => m[p] | m[p + 1] << 8;

	byte[] ReadFull(int n)
	{
		var b = new byte[n];
		for (int got = 0, k; got < n; got += k)
			if ((k = net.Read(b, got, n - got)) <= 0) return null;
		return b;
	}

	// One client message (all its packets); null at the end of the connection.
	byte[] ReadMessage(out byte type)
	{
		var msg = new MemoryStream();
		type = 0;
		while (true)
		{
			var h = ReadFull(8);
			if (h == null) return null;
			type = h[0];
			var body = ReadFull((h[2] << 8 | h[3]) - 8);
			if (body == null) return null;
			msg.Write(body, 0, body.Length);
			if ((h[1] & 1) != 0) return msg.ToArray();
		}
	}

	void Send(byte type, byte[] data)
	{
		int max = packetSize - 8, off = 0;
		byte id = 1;
		do
		{
			int n = Math.Min(max, data.Length - off);
			var p = new byte[n + 8];
			p[0] = type; p[1] = (byte)(off + n >= data.Length ? 1 : 0);
			p[2] = (byte)((n + 8) >> 8); p[3] = (byte)(n + 8); p[6] = id++;
			Array.Copy(data, off, p, 8, n);
			net.Write(p, 0, p.Length);
			off += n;
		} while (off < data.Length);
	}

	// Sends the buffered tokens as one response; the last DONE loses its DONE_MORE bit.
	void Flush()
	{
		if (lastDone >= 0) { var a = buf.GetBuffer(); a[lastDone] &= 0xFE; }
		Send(4, buf.ToArray());
		buf.SetLength(0); lastDone = -1;
	}

	void BVar(string s) { w.Write((byte)s.Length); w.Write(Encoding.Unicode.GetBytes(s)); }

	void Env(byte type, string nv, string ov)
	{
		w.Write((byte)0xE3); w.Write((ushort)(3 + 2 * nv.Length + 2 * ov.Length)); w.Write(type); BVar(nv); BVar(ov);
	}

	void Done(ushort status, ushort cmd, long count)
	{
		w.Write((byte)0xFD); w.Flush(); lastDone = buf.Position;
		w.Write((ushort)(status | 1)); w.Write(cmd); w.Write(count);
	}

	void Error(int number, string msg, byte cls = 16)
	{
		if (msg.Length > 4000) msg = msg.Substring(0, 4000);
		w.Write((byte)0xAA); w.Write((ushort)(4 + 1 + 1 + 2 + 2 * msg.Length + 1 + 16 + 1 + 4));
		w.Write(number); w.Write((byte)1); w.Write(cls);
		w.Write((ushort)msg.Length); w.Write(Encoding.Unicode.GetBytes(msg));
		// The server name is fixed, the procedure name empty and the line number always 1, where
		// SQL Server reports the line of the failing statement.
		BVar("VAULTSQL"); BVar(""); w.Write(1);
	}

	static byte[] Prelogin()
	{
		// VERSION 11.0, ENCRYPTION = not supported, INSTOPT, THREADID, MARS off.
		var opts = new[] { new byte[] { 11, 0, 0x0C, 0x38, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[4], new byte[] { 0 } };
		var m = new MemoryStream();
		int off = opts.Length * 5 + 1;
		for (int i = 0; i < opts.Length; i++)
		{
			m.Write(new[] { (byte)i, (byte)(off >> 8), (byte)off, (byte)0, (byte)opts[i].Length }, 0, 5);
			off += opts[i].Length;
		}
		m.WriteByte(0xFF);
		foreach (var o in opts) m.Write(o, 0, o.Length);
		return m.ToArray();
	}

	public void Run()
	{
		try
		{
			while (true)
			{
				var m = ReadMessage(out byte type);
				if (m == null) break;
				switch (type)
				{
					case 0x12: Send(4, Prelogin()); continue;
					case 0x10:
						bool ok = Login(m);
						Flush();
						if (!ok) return;
						continue;
					case 0x01:
						int h = BitConverter.ToInt32(m, 0);
						Batch(Encoding.Unicode.GetString(m, h, m.Length - h), new List<Prm>());
						break;
					case 0x03: Rpc(m); break;
					case 0x06: Done(0x20, 0, 0); break;
					// Only prelogin, login, SQL batch, RPC and attention requests are answered;
					// others, such as bulk load, get error 50000, though SQL Server supports them.
					default: Error(50000, "Unsupported TDS request type " + type + "."); Done(2, 0, 0); break;
				}
				Flush();
			}
		}
		catch (IOException)
		{
		}
		catch (Exception e)
		{
			Console.Error.WriteLine("session: " + e);
		}
		finally
		{
			conn?.Dispose();
			client.Close();
		}
	}

	bool Login(byte[] m)
	{
		string Str(int at) => Encoding.Unicode.GetString(m, U16(m, at), U16(m, at + 2) * 2);
		string user = Str(40), db = Str(68);
		var pw = new byte[U16(m, 46) * 2];
		for (int i = 0; i < pw.Length; i++)
		{
			int b = m[U16(m, 44) + i] ^ 0xA5;
			pw[i] = (byte)((b << 4 | b >> 4) & 0xFF);
		}
		int size = BitConverter.ToInt32(m, 8);
		try
		{
			using (var c = Program.Open("master"))
			{
				var row = Rows(c, "SELECT password, dbname FROM syslogins WHERE lower(name) = lower(@p0)", user).FirstOrDefault();
				if (row == null || row[0] == null || (string)row[0] != Encoding.Unicode.GetString(pw))
					throw new SqlError(18456, "Login failed for user '" + user + "'.", 14);
				string want = db != "" ? db : (string)row[1] ?? "master";
				db = Db(want);
				if (!DbExists(c, db))
					throw new SqlError(4060, "Cannot open database \"" + want + "\" requested by the login. The login failed.", 11);
			}
			conn = OpenDb(db); curDb = db;
		}
		catch (Exception e)
		{
			var se = e as SqlError ?? new SqlError(4060, e.Message, 20);
			Error(se.Number, se.Message, se.Class); Done(2, 0, 0);
			return false;
		}
		if (size >= 512 && size <= 32767) packetSize = size;
		Env(1, db, "master");
		w.Write((byte)0xE3); w.Write((ushort)8); w.Write((byte)7); w.Write((byte)5); w.Write(Collation); w.Write((byte)0);
		const string prog = "Microsoft SQL Server";
		w.Write((byte)0xAD); w.Write((ushort)(1 + 4 + 1 + 2 * prog.Length + 4)); w.Write((byte)1);
		w.Write(new byte[] { 0x74, 0, 0, 4 }); BVar(prog); w.Write(new byte[] { 11, 0, 0x0C, 0x38 });
		Env(4, packetSize.ToString(), "4096");
		Done(0, 0, 0);
		return true;
	}

	void Rpc(byte[] m)
	{
		int p = BitConverter.ToInt32(m, 0), nl = U16(m, p);
		p += 2;
		string proc;
		if (nl == 0xFFFF) { proc = U16(m, p) == 10 ? "sp_executesql" : "#" + U16(m, p); p += 2; }
		else { proc = Encoding.Unicode.GetString(m, p, nl * 2); p += nl * 2; }
		p += 2;
		var ps = new List<Prm>();
		try
		{
			while (p < m.Length && m[p] < 0x80)
			{
				int l = m[p++];
				string name = Encoding.Unicode.GetString(m, p, l * 2).TrimStart('@');
				// The status byte is skipped, so output parameters get no value back, unlike SQL
				// Server, which returns them.
				p += l * 2 + 1;
				var prm = ReadParam(m, ref p);
				prm.Name = name;
				ps.Add(prm);
			}
		}
		catch (SqlError e) { Error(e.Number, e.Message); Done(2, 0, 0); return; }
		// Only sp_executesql is run; its second parameter, the declaration list, is not read, and
		// each value keeps the type it arrived with. SQL Server runs any procedure called this
		// way.
		if (proc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase) && ps.Count > 0)
			Batch((string)ps[0].Value, ps.Skip(2).ToList());
		else
		{
			Error(50000, "Unsupported procedure " + proc + "."); Done(2, 0, 0);
		}
	}

	// A parameter of the types the client sends for the installer's values: integers, bits and
	// Unicode strings.
	static Prm ReadParam(byte[] m, ref int pp)
	{
		int p = pp;
		byte t = m[p++];
		int fixedLen = t == 0x30 || t == 0x32 ? 1 : t == 0x34 ? 2 : t == 0x38 ? 4 : t == 0x7F ? 8 : 0;
		if (fixedLen > 0) { t = (byte)(t == 0x32 ? 0x68 : 0x26); }
		else if (t == 0x26 || t == 0x68) fixedLen = -m[p++];
		byte[] Bytes(int n) { if (n < 0) return null; var b = new byte[n]; Array.Copy(m, p, b, 0, n); p += n; return b; }
		byte[] v;
		switch (t)
		{
			case 0x26:
			case 0x68:
				v = fixedLen > 0 ? Bytes(fixedLen) : Bytes(m[p++]);
				fixedLen = Math.Abs(fixedLen);
				break;
			case 0xE7:
			case 0xEF:
				{
					bool plp = U16(m, p) == 0xFFFF;
					p += 7;
					if (!plp) { int n = U16(m, p); p += 2; v = Bytes(n == 0xFFFF ? -1 : n); break; }
					if (BitConverter.ToInt64(m, p) == -1) { p += 8; v = null; break; }
					p += 8;
					var s = new MemoryStream();
					for (int n; (n = BitConverter.ToInt32(m, p)) != 0; p += n) { p += 4; s.Write(m, p, n); }
					p += 4;
					v = s.ToArray();
					break;
				}
			default: throw new SqlError(50000, "Unsupported parameter type 0x" + t.ToString("X2") + ".");
		}
		pp = p;
		var r = new Prm
		{
			Type = t == 0x26 ? (fixedLen == 8 ? NpgsqlDbType.Bigint : fixedLen == 4 ? NpgsqlDbType.Integer : NpgsqlDbType.Smallint)
			: t == 0x68 ? NpgsqlDbType.Boolean : NpgsqlDbType.Unknown
		};
		if (v == null || v.Length == 0 && t < 0x80) return r;
		if (t == 0x26)
			r.Value = v.Length == 8 ? BitConverter.ToInt64(v, 0) : v.Length == 4 ? BitConverter.ToInt32(v, 0) : v.Length == 2 ? BitConverter.ToInt16(v, 0) : (object)(short)v[0];
		else if (t == 0x68)
			r.Value = v[0] != 0;
		else
			r.Value = Encoding.Unicode.GetString(v);
		return r;
	}

	// One result set: COLMETADATA, ROWs and DONE with the row count.
	void Result(NpgsqlDataReader r)
	{
		int n = r.FieldCount;
		var kind = new int[n]; // INTN size, -1 bit, 0 nvarchar(max)
		w.Write((byte)0x81); w.Write((ushort)n);
		for (int i = 0; i < n; i++)
		{
			var ft = r.GetFieldType(i);
			// Columns other than integers and bits are sent as nvarchar(max) text, so dates,
			// decimals and the like reach the client as strings, unlike SQL Server, which sends
			// their own types.
			kind[i] = ft == typeof(int) ? 4 : ft == typeof(long) ? 8 : ft == typeof(short) ? 2 : ft == typeof(bool) ? -1 : 0;
			w.Write(0); w.Write((ushort)1);
			if (kind[i] > 0) { w.Write((byte)0x26); w.Write((byte)kind[i]); }
			else if (kind[i] < 0) { w.Write((byte)0x68); w.Write((byte)1); }
			else { w.Write((byte)0xE7); w.Write((ushort)0xFFFF); w.Write(Collation); }
			BVar(r.GetName(i));
		}
		long rows = 0;
		while (r.Read())
		{
			rows++;
			w.Write((byte)0xD1);
			for (int i = 0; i < n; i++)
			{
				object v = r.IsDBNull(i) ? null : r.GetValue(i);
				if (kind[i] != 0)
				{
					if (v == null) { w.Write((byte)0); continue; }
					w.Write((byte)Math.Abs(kind[i]));
					if (kind[i] == 8) w.Write(Convert.ToInt64(v));
					else if (kind[i] == 4) w.Write(Convert.ToInt32(v));
					else if (kind[i] == 2) w.Write(Convert.ToInt16(v));
					else w.Write((byte)((bool)v ? 1 : 0));
					continue;
				}
				if (v == null) { w.Write(-1L); continue; }
				var b = Encoding.Unicode.GetBytes(Convert.ToString(v, CultureInfo.InvariantCulture));
				w.Write((long)b.Length);
				if (b.Length > 0) { w.Write(b.Length); w.Write(b); }
				w.Write(0);
			}
		}
		Done(0x10, 0xC1, rows);
	}
}
