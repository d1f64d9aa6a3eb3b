using System;
using System.Collections.Generic;
using System.Data.Common;
using VaultLib;

namespace VaultServiceSQL
{
	/// <summary>
	/// Queries of the master database: users and sessions.
	/// </summary>
	public sealed class VaultSqlMaster
	{
		private VaultSqlMaster() {}

		internal const string UserColumns = "userid, login, name, email, active";

		internal static VaultUser ReadUser(DbDataReader r)
		{
			VaultUser u = new VaultUser();
			u.UserID = r.GetInt32(0);
			u.Login = r.GetString(1);
			u.Name = r.GetString(2);
			u.Email = r.GetString(3);
			u.isActive = r.GetBoolean(4);
			return u;
		}

		/// <summary>
		/// The user with that login (ignoring case) and his password hash, or null.
		/// </summary>
		public static VaultUser GetUser(VaultSqlConn conn, string strLogin, out string strPasswordHash)
		{
			strPasswordHash = null;
			using (DbDataReader r = conn.ExecuteReader("SELECT " + UserColumns + ", password FROM users WHERE lower(login) = lower(@p0)", strLogin))
			{
				if (!r.Read())
					return null;
				strPasswordHash = r.GetString(5);
				return ReadUser(r);
			}
		}

		public static List<VaultUser> GetUsers(VaultSqlConn conn)
		{
			List<VaultUser> users = new List<VaultUser>();
			using (DbDataReader r = conn.ExecuteReader("SELECT " + UserColumns + " FROM users ORDER BY login"))
			{
				while (r.Read())
					users.Add(ReadUser(r));
			}
			return users;
		}

		public static void OpenSession(VaultSqlConn conn, Guid sessionID, int nUserID, string strHostname)
		{
			conn.ExecuteNonQuery("INSERT INTO sessions (sessionid, userid, hostname) VALUES (@p0, @p1, @p2)", sessionID, nUserID, strHostname ?? string.Empty);
		}

		public static void CloseSession(VaultSqlConn conn, Guid sessionID)
		{
			conn.ExecuteNonQuery("UPDATE sessions SET logouttime = now() WHERE sessionid = @p0 AND logouttime IS NULL", sessionID);
		}
	}
}
