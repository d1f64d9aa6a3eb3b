/*
 * Runs the master database's queries on users, login sessions, per-user options, notification
 * paths and history favorites, each as a static method on a VaultSqlConn the caller opens and
 * disposes. UserColumns and ReadUser share one column order, and both are used here and by
 * VaultSqlAdmin's user queries. A session counts as open from OpenSession until CloseSession
 * stamps its logout time, and GetSessionUserID only finds open sessions. History favorite queries
 * are kept as XML, written by QueryXml and read back by GetHistoryFavorites with the same
 * serializer. Nothing here opens a transaction, so a caller that needs several calls to succeed or
 * fail together must begin one on the connection.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Xml.Serialization;
using VaultLib;

namespace VaultServiceSQL
{
	/// <summary>
	/// Queries of the master database: users, their sessions, options and history favorites.
	/// </summary>
	public sealed class VaultSqlMaster
	{
		private VaultSqlMaster() {}

		/// <summary>
		/// ReadUser reads these columns by position 0 to 4, so their order must match it; GetUser
		/// appends password as column 5.
		/// </summary>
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
			// The logouttime IS NULL test keeps the first logout time, so closing a session twice
			// changes nothing.
			conn.ExecuteNonQuery("UPDATE sessions SET logouttime = now() WHERE sessionid = @p0 AND logouttime IS NULL", sessionID);
		}

		/// <summary>
		/// The user of an open session, or 0.
		/// </summary>
		public static int GetSessionUserID(VaultSqlConn conn, Guid sessionID)
		{
			object o = conn.ExecuteScalar("SELECT userid FROM sessions WHERE sessionid = @p0 AND logouttime IS NULL", sessionID);
			// An unknown or closed session yields no row, so ExecuteScalar returns null and the
			// result is 0.
			return o == null ? 0 : Convert.ToInt32(o);
		}

		public static void SetPassword(VaultSqlConn conn, int nUserID, string strPassword)
		{
			// The hash from VaultPasswordHash.Compute is stored, as AddUser does, so the hash
			// GetUser returns is of the same kind for every user.
			conn.ExecuteNonQuery("UPDATE users SET password = @p1 WHERE userid = @p0", nUserID, VaultPasswordHash.Compute(strPassword));
		}

		public static VaultUserOptions GetUserOptions(VaultSqlConn conn, int nUserID, int nCategoryID)
		{
			List<string> names = new List<string>(), values = new List<string>();
			using (DbDataReader r = conn.ExecuteReader("SELECT name, value FROM useroptions WHERE userid = @p0 AND categoryid = @p1 ORDER BY name", nUserID, nCategoryID))
			{
				while (r.Read())
				{
					names.Add(r.GetString(0));
					values.Add(r.GetString(1));
				}
			}
			// The two arrays run in parallel: the name and the value of one option share an index,
			// in name order.
			return new VaultUserOptions { nameList = names.ToArray(), valueList = values.ToArray() };
		}

		public static string[] GetNotificationPaths(VaultSqlConn conn, int nUserID, int nRepID)
		{
			List<string> paths = new List<string>();
			using (DbDataReader r = conn.ExecuteReader("SELECT path FROM notificationcriteria WHERE userid = @p0 AND repid = @p1 ORDER BY path", nUserID, nRepID))
			{
				while (r.Read())
					paths.Add(r.GetString(0));
			}
			return paths.ToArray();
		}

		public static void SetUserOption(VaultSqlConn conn, int nUserID, int nCategoryID, string strName, string strValue)
		{
			// A second call with the same user, category and name replaces the value instead of
			// adding a row; a null value is stored as an empty string.
			conn.ExecuteNonQuery("INSERT INTO useroptions (userid, categoryid, name, value) VALUES (@p0, @p1, @p2, @p3) " +
				"ON CONFLICT (userid, categoryid, name) DO UPDATE SET value = EXCLUDED.value", nUserID, nCategoryID, strName, strValue ?? "");
		}

		/// <summary>
		/// Keeps the paths as the only ones of the repository that the user is told of.
		/// </summary>
		public static void SetNotificationPaths(VaultSqlConn conn, int nUserID, int nRepID, string[] paths)
		{
			// Deleting first and then inserting makes the given array the whole set, so an empty
			// array leaves the user with no paths for that repository.
			conn.ExecuteNonQuery("DELETE FROM notificationcriteria WHERE userid = @p0 AND repid = @p1", nUserID, nRepID);
			foreach (string strPath in paths)
				conn.ExecuteNonQuery("INSERT INTO notificationcriteria (userid, repid, path) VALUES (@p0, @p1, @p2)", nUserID, nRepID, strPath);
		}

		public static bool SetUserEmailOptions(VaultSqlConn conn, int nUserID, string strEmail, bool bIncludeDiffs)
		{
			// The result is false when no user has that ID.
			return conn.ExecuteNonQuery("UPDATE users SET email = @p1, includediffs = @p2 WHERE userid = @p0", nUserID, strEmail ?? "", bIncludeDiffs) > 0;
		}

		public static bool GetUserEmailOptions(VaultSqlConn conn, int nUserID, out string strEmail, out bool bIncludeDiffs)
		{
			strEmail = null;
			bIncludeDiffs = false;
			using (DbDataReader r = conn.ExecuteReader("SELECT email, includediffs FROM users WHERE userid = @p0", nUserID))
			{
				if (!r.Read())
					return false;
				strEmail = r.GetString(0);
				bIncludeDiffs = r.GetBoolean(1);
				return true;
			}
		}

		/// <summary>
		/// QueryXml writes and GetHistoryFavorites reads with this one serializer, so the stored
		/// XML always names the same root type.
		/// </summary>
		private static readonly XmlSerializer _querySerializer = new XmlSerializer(typeof(VaultHistoryQueryRequest));

		private static string QueryXml(VaultHistoryQueryRequest query)
		{
			// A null query is passed on as null, which Command sends as DBNull, and
			// GetHistoryFavorites then leaves Query unset.
			if (query == null)
				return null;
			StringWriter w = new StringWriter();
			_querySerializer.Serialize(w, query);
			return w.ToString();
		}

		/// <summary>
		/// The history favorites of a user (0: any), or the one of ID nFavID (0: all); their
		/// queries with bDetails only.
		/// </summary>
		public static List<VaultHistoryFavorite> GetHistoryFavorites(VaultSqlConn conn, int nUserID, int nFavID, bool bDetails)
		{
			List<VaultHistoryFavorite> favs = new List<VaultHistoryFavorite>();
			// A 0 switches its filter off: (5, 0) gives every favorite of user 5, and (0, 12)
			// gives favorite 12 whoever owns it.
			using (DbDataReader r = conn.ExecuteReader("SELECT favid, name, query FROM historyfavorites WHERE (@p0 = 0 OR userid = @p0) AND (@p1 = 0 OR favid = @p1) ORDER BY favid",
				nUserID, nFavID))
			{
				while (r.Read())
				{
					VaultHistoryFavorite fav = new VaultHistoryFavorite { ID = r.GetInt32(0), Name = r.GetString(1) };
					if (bDetails && !r.IsDBNull(2))
						fav.Query = (VaultHistoryQueryRequest)_querySerializer.Deserialize(new StringReader(r.GetString(2)));
					favs.Add(fav);
				}
			}
			return favs;
		}

		public static int AddHistoryFavorite(VaultSqlConn conn, int nUserID, VaultHistoryFavorite fav)
		{
			return Convert.ToInt32(conn.ExecuteScalar("INSERT INTO historyfavorites (userid, name, query) VALUES (@p0, @p1, @p2) RETURNING favid",
				nUserID, fav.Name ?? "", QueryXml(fav.Query)));
		}

		public static bool ModifyHistoryFavorite(VaultSqlConn conn, int nUserID, VaultHistoryFavorite fav)
		{
			// The userid test means a user can only change his own favorite; it returns false when
			// the ID is missing or belongs to someone else.
			return conn.ExecuteNonQuery("UPDATE historyfavorites SET name = @p2, query = @p3 WHERE favid = @p0 AND userid = @p1",
				fav.ID, nUserID, fav.Name ?? "", QueryXml(fav.Query)) > 0;
		}

		public static int DeleteHistoryFavorites(VaultSqlConn conn, int[] favIDs)
		{
			// The int array is sent as one parameter, and ANY matches each element; a null array
			// becomes empty and deletes nothing, and the count of deleted rows is returned.
			return conn.ExecuteNonQuery("DELETE FROM historyfavorites WHERE favid = ANY(@p0)", favIDs ?? new int[0]);
		}
	}
}
