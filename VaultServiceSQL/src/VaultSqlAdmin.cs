using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Common;
using VaultLib;

namespace VaultServiceSQL
{
	/// <summary>
	/// Queries of the master database that administer the server: users, groups, who may reach
	/// a repository and the rights on its folders, settings, serial numbers and plug-ins.
	/// </summary>
	public sealed class VaultSqlAdmin
	{
		private VaultSqlAdmin() {}

		/// <summary>
		/// Opens a connection to the master database, for work of the data layer on it.
		/// </summary>
		internal static VaultSqlConn OpenMaster()
		{
			return new VaultSqlConn(ConfigurationManager.ConnectionStrings["sgmaster"].ConnectionString);
		}

		private static bool Exists(VaultSqlConn conn, string strSql, params object[] values)
		{
			return conn.ExecuteScalar(strSql, values) != null;
		}

		#region Users
		/// <summary>
		/// Adds a user and sets its UserID; false when the login is taken.
		/// </summary>
		public static bool AddUser(VaultSqlConn conn, VaultUser u)
		{
			if (Exists(conn, "SELECT userid FROM users WHERE lower(login) = lower(@p0)", u.Login))
				return false;
			u.UserID = Convert.ToInt32(conn.ExecuteScalar("INSERT INTO users (login, name, email, password, active) VALUES (@p0, @p1, @p2, @p3, @p4) RETURNING userid",
				u.Login, u.Name ?? string.Empty, u.Email ?? string.Empty, VaultPasswordHash.Compute(u.Password ?? string.Empty), u.isActive));
			return true;
		}

		/// <summary>
		/// Changes a user, and his password when one is given: ObjectNotFound, DuplicateName or Success.
		/// </summary>
		public static int EditUser(VaultSqlConn conn, VaultUser u)
		{
			if (Exists(conn, "SELECT userid FROM users WHERE lower(login) = lower(@p0) AND userid <> @p1", u.Login, u.UserID))
				return VaultClientException.DuplicateName;
			int n = conn.ExecuteNonQuery("UPDATE users SET login = @p1, name = @p2, email = @p3, active = @p4 WHERE userid = @p0",
				u.UserID, u.Login, u.Name ?? string.Empty, u.Email ?? string.Empty, u.isActive);
			if (n > 0 && !string.IsNullOrEmpty(u.Password))
				VaultSqlMaster.SetPassword(conn, u.UserID, u.Password);
			return n > 0 ? VaultClientException.Success : VaultClientException.ObjectNotFound;
		}

		/// <summary>
		/// The users who may reach the repository, themselves or (bIncludeGroups) through
		/// a group.
		/// </summary>
		public static List<VaultUser> GetRepositoryUsers(VaultSqlConn conn, int nRepID, bool bActiveOnly, bool bIncludeGroups)
		{
			List<VaultUser> users = new List<VaultUser>();
			using (DbDataReader r = conn.ExecuteReader(
				"SELECT " + VaultSqlMaster.UserColumns + " FROM users WHERE (NOT @p1 OR active) AND userid IN (" +
				"SELECT id FROM repositoryaccess WHERE repid = @p0 AND NOT isgroup AND accesslevel > 0 UNION " +
				"SELECT m.userid FROM repositoryaccess a JOIN groupmembers m ON m.groupid = a.id WHERE @p2 AND a.repid = @p0 AND a.isgroup AND a.accesslevel > 0) ORDER BY login",
				nRepID, bActiveOnly, bIncludeGroups))
			{
				while (r.Read())
					users.Add(VaultSqlMaster.ReadUser(r));
			}
			return users;
		}

		/// <summary>
		/// The repositories a user may reach, himself or through a group.
		/// </summary>
		public static List<int> GetUserRepositoryIDs(VaultSqlConn conn, int nUserID)
		{
			return ReadInts(conn, "SELECT repid FROM repositoryaccess WHERE NOT isgroup AND id = @p0 AND accesslevel > 0 UNION " +
				"SELECT a.repid FROM repositoryaccess a JOIN groupmembers m ON m.groupid = a.id WHERE a.isgroup AND m.userid = @p0 AND a.accesslevel > 0", nUserID);
		}

		/// <summary>
		/// The highest access to a repository a user is given, himself or through a group; null
		/// when none is set for him.
		/// </summary>
		public static int? GetRepositoryAccessLevel(VaultSqlConn conn, int nRepID, int nUserID)
		{
			object o = conn.ExecuteScalar("SELECT max(accesslevel) FROM (SELECT accesslevel FROM repositoryaccess WHERE repid = @p0 AND NOT isgroup AND id = @p1 UNION ALL " +
				"SELECT a.accesslevel FROM repositoryaccess a JOIN groupmembers m ON m.groupid = a.id WHERE a.repid = @p0 AND a.isgroup AND m.userid = @p1) levels", nRepID, nUserID);
			return o is int ? (int?)o : null;
		}

		private static List<int> ReadInts(VaultSqlConn conn, string strSql, params object[] values)
		{
			List<int> ids = new List<int>();
			using (DbDataReader r = conn.ExecuteReader(strSql, values))
			{
				while (r.Read())
					ids.Add(r.GetInt32(0));
			}
			return ids;
		}

		public static void SetRepositoryAccess(VaultSqlConn conn, int nRepID, int nID, bool bIsGroup, int nAccessLevel)
		{
			conn.ExecuteNonQuery("INSERT INTO repositoryaccess (repid, id, isgroup, accesslevel) VALUES (@p0, @p1, @p2, @p3) " +
				"ON CONFLICT (repid, id, isgroup) DO UPDATE SET accesslevel = @p3", nRepID, nID, bIsGroup, nAccessLevel);
		}

		public static bool RemoveRepositoryAccess(VaultSqlConn conn, int nRepID, int nID, bool bIsGroup)
		{
			return conn.ExecuteNonQuery("DELETE FROM repositoryaccess WHERE repid = @p0 AND id = @p1 AND isgroup = @p2", nRepID, nID, bIsGroup) > 0;
		}

		/// <summary>
		/// Forgets the access and rights of a repository that is gone.
		/// </summary>
		public static void DeleteRepository(VaultSqlConn conn, int nRepID)
		{
			conn.ExecuteNonQuery("DELETE FROM repositoryaccess WHERE repid = @p0", nRepID);
			conn.ExecuteNonQuery("DELETE FROM folderrights WHERE repid = @p0", nRepID);
		}
		#endregion

		#region Groups
		private static VaultUser[] GetGroupMembers(VaultSqlConn conn, int nGroupID)
		{
			List<VaultUser> users = new List<VaultUser>();
			using (DbDataReader r = conn.ExecuteReader("SELECT u.userid, u.login, u.name FROM users u JOIN groupmembers m ON m.userid = u.userid WHERE m.groupid = @p0 ORDER BY u.login", nGroupID))
			{
				while (r.Read())
				{
					VaultUser u = new VaultUser();
					u.UserID = r.GetInt32(0);
					u.Login = r.GetString(1);
					u.Name = r.GetString(2);
					users.Add(u);
				}
			}
			return users.ToArray();
		}

		private static VaultGroupShare[] GetGroupShares(VaultSqlConn conn, int nGroupID)
		{
			List<VaultGroupShare> shares = new List<VaultGroupShare>();
			using (DbDataReader r = conn.ExecuteReader("SELECT sharetype, shareid, permission FROM groupshares WHERE groupid = @p0", nGroupID))
			{
				while (r.Read())
				{
					VaultGroupShare s = new VaultGroupShare();
					s.ShareType = r.GetString(0)[0];
					s.ShareID = r.GetInt32(1);
					s.SharePermission = (VaultGroupSharePermission)r.GetInt32(2);
					shares.Add(s);
				}
			}
			return shares.ToArray();
		}

		/// <summary>
		/// Writes the members and shares of a group over the ones it had.
		/// </summary>
		private static void SetMembersAndShares(VaultSqlConn conn, int nGroupID, VaultUser[] members, VaultGroupShare[] shares)
		{
			conn.ExecuteNonQuery("DELETE FROM groupmembers WHERE groupid = @p0", nGroupID);
			foreach (VaultUser u in members ?? new VaultUser[0])
				conn.ExecuteNonQuery("INSERT INTO groupmembers (groupid, userid) VALUES (@p0, @p1) ON CONFLICT DO NOTHING", nGroupID, u.UserID);
			conn.ExecuteNonQuery("DELETE FROM groupshares WHERE groupid = @p0", nGroupID);
			foreach (VaultGroupShare s in shares ?? new VaultGroupShare[0])
				conn.ExecuteNonQuery("INSERT INTO groupshares (groupid, sharetype, shareid, permission) VALUES (@p0, @p1, @p2, @p3) ON CONFLICT DO NOTHING",
					nGroupID, s.ShareType.ToString(), s.ShareID, (int)s.SharePermission);
		}

		/// <summary>
		/// Adds a group with its members and shares; 0 when the name is taken.
		/// </summary>
		public static int AddGroup(VaultSqlConn conn, char cOwnerType, int nOwnerID, string strName, string strDescription, VaultUser[] members, VaultGroupShare[] shares)
		{
			conn.BeginTransaction();
			if (Exists(conn, "SELECT groupid FROM groups WHERE lower(name) = lower(@p0)", strName))
			{
				conn.RollbackTransaction();
				return 0;
			}
			int nGroupID = Convert.ToInt32(conn.ExecuteScalar("INSERT INTO groups (name, description, ownertype, ownerid) VALUES (@p0, @p1, @p2, @p3) RETURNING groupid",
				strName, strDescription ?? string.Empty, cOwnerType.ToString(), nOwnerID));
			SetMembersAndShares(conn, nGroupID, members, shares);
			conn.CommitTransaction();
			return nGroupID;
		}

		/// <summary>
		/// Changes a group's name, description, members and shares: ObjectNotFound, DuplicateName or Success.
		/// </summary>
		public static int EditGroup(VaultSqlConn conn, VaultGroupDetails g)
		{
			if (Exists(conn, "SELECT groupid FROM groups WHERE lower(name) = lower(@p0) AND groupid <> @p1", g.Name, g.GroupID))
				return VaultClientException.DuplicateName;
			conn.BeginTransaction();
			if (conn.ExecuteNonQuery("UPDATE groups SET name = @p1, description = @p2 WHERE groupid = @p0", g.GroupID, g.Name, g.Description ?? string.Empty) == 0)
				return VaultClientException.ObjectNotFound;
			SetMembersAndShares(conn, g.GroupID, g.GroupMembers, g.Shares);
			conn.CommitTransaction();
			return VaultClientException.Success;
		}

		/// <summary>
		/// Deletes a group, with its access to repositories and its rights; false when there is none.
		/// </summary>
		public static bool DeleteGroup(VaultSqlConn conn, int nGroupID)
		{
			conn.ExecuteNonQuery("DELETE FROM repositoryaccess WHERE isgroup AND id = @p0", nGroupID);
			conn.ExecuteNonQuery("DELETE FROM folderrights WHERE isgroup AND id = @p0", nGroupID);
			return conn.ExecuteNonQuery("DELETE FROM groups WHERE groupid = @p0", nGroupID) > 0;
		}

		/// <summary>
		/// The group with its members and shares (OwnerName not set), or null.
		/// </summary>
		public static VaultGroupDetails GetGroupDetails(VaultSqlConn conn, int nGroupID)
		{
			VaultGroupDetails g = new VaultGroupDetails();
			using (DbDataReader r = conn.ExecuteReader("SELECT groupid, name, description, ownertype, ownerid FROM groups WHERE groupid = @p0", nGroupID))
			{
				if (!r.Read())
					return null;
				g.GroupID = r.GetInt32(0);
				g.Name = r.GetString(1);
				g.Description = r.GetString(2);
				g.OwnerType = r.GetString(3)[0];
				g.OwnerID = r.GetInt32(4);
			}
			g.GroupMembers = GetGroupMembers(conn, nGroupID);
			g.Shares = GetGroupShares(conn, nGroupID);
			return g;
		}

		/// <summary>
		/// All groups, with the details that repositories need to tell what they may do with them.
		/// </summary>
		public static List<VaultGroupDetails> GetGroups(VaultSqlConn conn)
		{
			List<int> ids = ReadInts(conn, "SELECT groupid FROM groups ORDER BY name");
			return ids.ConvertAll(id => GetGroupDetails(conn, id));
		}
		#endregion

		#region Rights
		private const string RightsColumns = "SELECT f.repid, f.path, f.id, f.isgroup, COALESCE(CASE WHEN f.isgroup THEN g.name ELSE u.login END, ''), f.rights " +
			"FROM folderrights f LEFT JOIN users u ON u.userid = f.id AND NOT f.isgroup LEFT JOIN groups g ON g.groupid = f.id AND f.isgroup ";

		private static List<VaultFolderRightsItem> ReadRights(VaultSqlConn conn, string strWhere, params object[] values)
		{
			List<VaultFolderRightsItem> items = new List<VaultFolderRightsItem>();
			using (DbDataReader r = conn.ExecuteReader(RightsColumns + strWhere + " ORDER BY f.repid, f.path", values))
			{
				while (r.Read())
				{
					VaultFolderRightsItem i = new VaultFolderRightsItem();
					i.RepID = r.GetInt32(0);
					i.Path = r.GetString(1);
					i.ID = r.GetInt32(2);
					i.IsGroup = r.GetBoolean(3);
					i.Name = r.GetString(4);
					i.Rights = r.GetInt32(5);
					items.Add(i);
				}
			}
			return items;
		}

		public static void SetRights(VaultSqlConn conn, VaultFolderRightsItem i)
		{
			conn.ExecuteNonQuery("INSERT INTO folderrights (repid, path, id, isgroup, rights) VALUES (@p0, @p1, @p2, @p3, @p4) " +
				"ON CONFLICT (repid, lower(path), id, isgroup) DO UPDATE SET rights = @p4", i.RepID, i.Path, i.ID, i.IsGroup, i.Rights);
		}

		public static bool RemoveRights(VaultSqlConn conn, VaultFolderRightsItem i)
		{
			return conn.ExecuteNonQuery("DELETE FROM folderrights WHERE repid = @p0 AND lower(path) = lower(@p1) AND id = @p2 AND isgroup = @p3", i.RepID, i.Path, i.ID, i.IsGroup) > 0;
		}

		/// <summary>
		/// The rights set on a folder, and those set on the folders above it (marked Inherited).
		/// </summary>
		public static List<VaultFolderRightsItem> GetRightsByFolder(VaultSqlConn conn, int nRepID, string strPath, bool bInherited)
		{
			List<VaultFolderRightsItem> items = bInherited
				? ReadRights(conn, "WHERE f.repid = @p0 AND lower(@p1) LIKE lower(f.path) || '/%'", nRepID, strPath.TrimEnd('/'))
				: ReadRights(conn, "WHERE f.repid = @p0 AND lower(f.path) = lower(@p1)", nRepID, strPath.TrimEnd('/'));
			items.ForEach(i => i.Inherited = bInherited);
			return items;
		}

		/// <summary>
		/// The rights set on a repository's folders for a user and for the groups he is in.
		/// </summary>
		public static List<VaultFolderRightsItem> GetRightsOfUser(VaultSqlConn conn, int nRepID, int nUserID)
		{
			return ReadRights(conn, "WHERE f.repid = @p0 AND (NOT f.isgroup AND f.id = @p1 OR f.isgroup AND f.id IN (SELECT groupid FROM groupmembers WHERE userid = @p1))", nRepID, nUserID);
		}

		/// <summary>
		/// The rights set on the folders of a repository.
		/// </summary>
		public static List<VaultFolderRightsItem> GetRightsOfRepository(VaultSqlConn conn, int nRepID)
		{
			return ReadRights(conn, "WHERE f.repid = @p0", nRepID);
		}

		/// <summary>
		/// Gives the rights set on a path of a repository to another path.
		/// </summary>
		public static void MoveRights(VaultSqlConn conn, int nRepID, string strOldPath, string strNewPath)
		{
			conn.ExecuteNonQuery("UPDATE folderrights SET path = @p2 WHERE repid = @p0 AND lower(path) = lower(@p1)", nRepID, strOldPath, strNewPath);
		}

		public static List<VaultFolderRightsItem> GetRightsByOwner(VaultSqlConn conn, int nID, bool bIsGroup)
		{
			return ReadRights(conn, "WHERE f.id = @p0 AND f.isgroup = @p1", nID, bIsGroup);
		}

		/// <summary>
		/// Gives a user the folder rights of another in place of his own.
		/// </summary>
		public static void CopyRights(VaultSqlConn conn, int nFromUserID, int nToUserID)
		{
			conn.BeginTransaction();
			conn.ExecuteNonQuery("DELETE FROM folderrights WHERE NOT isgroup AND id = @p0", nToUserID);
			conn.ExecuteNonQuery("INSERT INTO folderrights (repid, path, id, isgroup, rights) SELECT repid, path, @p1, false, rights FROM folderrights WHERE NOT isgroup AND id = @p0",
				nFromUserID, nToUserID);
			conn.CommitTransaction();
		}
		#endregion

		#region Settings, serial numbers, plug-ins
		/// <summary>
		/// A setting's text, or null.
		/// </summary>
		public static string GetServerOption(VaultSqlConn conn, string strName)
		{
			return conn.ExecuteScalar("SELECT value FROM serveroptions WHERE name = @p0", strName) as string;
		}

		public static void SetServerOption(VaultSqlConn conn, string strName, string strValue)
		{
			conn.ExecuteNonQuery("INSERT INTO serveroptions (name, value) VALUES (@p0, @p1) ON CONFLICT (name) DO UPDATE SET value = @p1", strName, strValue);
		}

		public static List<string> GetSerialNumbers(VaultSqlConn conn)
		{
			List<string> serials = new List<string>();
			using (DbDataReader r = conn.ExecuteReader("SELECT serialnumber FROM serialnumbers ORDER BY serialnumber"))
			{
				while (r.Read())
					serials.Add(r.GetString(0));
			}
			return serials;
		}

		public static bool DeleteSerialNumber(VaultSqlConn conn, string strSerial)
		{
			return conn.ExecuteNonQuery("DELETE FROM serialnumbers WHERE serialnumber = @p0", strSerial) > 0;
		}

		public static bool AddPluginNotification(VaultSqlConn conn, string strURL, string strName, string strTriggers)
		{
			return conn.ExecuteNonQuery("INSERT INTO pluginnotifications (callbackurl, name, triggerevents) VALUES (@p0, @p1, @p2) ON CONFLICT DO NOTHING", strURL, strName, strTriggers) > 0;
		}

		public static bool SetPluginNotificationTriggers(VaultSqlConn conn, string strURL, string strName, string strTriggers)
		{
			return conn.ExecuteNonQuery("UPDATE pluginnotifications SET triggerevents = @p2 WHERE callbackurl = @p0 AND name = @p1", strURL, strName, strTriggers) > 0;
		}

		/// <summary>
		/// The callback URL of the plug-in registered under a name, or null.
		/// </summary>
		public static string GetPluginURL(VaultSqlConn conn, string strName)
		{
			return conn.ExecuteScalar("SELECT callbackurl FROM pluginnotifications WHERE name = @p0 ORDER BY callbackurl LIMIT 1", strName) as string;
		}

		public static bool DeletePluginNotification(VaultSqlConn conn, string strURL, string strName)
		{
			return conn.ExecuteNonQuery("DELETE FROM pluginnotifications WHERE callbackurl = @p0 AND name = @p1", strURL, strName) > 0;
		}
		#endregion
	}
}
