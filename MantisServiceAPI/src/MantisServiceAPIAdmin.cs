using System;
using System.Collections.Generic;
using System.Linq;
using MantisLib;
using VaultLib;
using VaultServiceSQL;

namespace MantisServiceAPI
{
	/// <summary>
	/// Codes of the item feed's outcome.
	/// </summary>
	public enum ItemErrorCode
	{
		IEC_ERR_NoError = 0,
		IEC_ERR_LoginFailed = 1
	}

	/// <summary>
	/// The field values' lists, users' preferences and passwords, project groups, time units and
	/// the recently changed items.
	/// </summary>
	public static partial class MantisServiceAPI
	{
		#region Field values
		private static readonly Dictionary<Type, string> _fieldTables = new Dictionary<Type, string>
		{
			{ typeof(MantisItemType), "itemtypes" }, { typeof(MantisPriority), "priorities" },
			{ typeof(MantisPlatform), "platforms" }, { typeof(MantisStatus), "statuses" }
		};

		private static readonly Dictionary<string, string> _fieldColumns = new Dictionary<string, string>
		{
			{ "itemtypes", "typeid" }, { "priorities", "priorityid" }, { "platforms", "platformid" }, { "statuses", "statusid" }
		};

		/// <summary>
		/// Adds a type, priority, platform or status (with its meaning); its ID is the next one.
		/// </summary>
		public static int AddFieldValue(ItemFieldBase value)
		{
			string table = _fieldTables[value.GetType()];
			if (Convert.ToInt32(Scalar("SELECT count(*) FROM " + table + " WHERE lower(label) = lower(@p0)", value.Label)) > 0)
				return MantisStatusCode.FailDBNameConflict;
			MantisStatus status = value as MantisStatus;
			value.ID = Convert.ToInt32(Scalar("INSERT INTO " + table + " SELECT COALESCE(max(id), 0) + 1, @p0" + (status != null ? ", @p1" : "") +
				" FROM " + table + " RETURNING id", value.Label, status != null ? (int)status.StatusMeaning : 0));
			return MantisStatusCode.Success;
		}

		public static int ModifyFieldValue(ItemFieldBase value)
		{
			MantisStatus status = value as MantisStatus;
			return Changed(Execute("UPDATE " + _fieldTables[value.GetType()] + " SET label = @p1" + (status != null ? ", statusmeaning = @p2" : "") + " WHERE id = @p0",
				value.ID, value.Label, status != null ? (int)status.StatusMeaning : 0), MantisStatusCode.FailIDNotFound);
		}

		/// <summary>
		/// Deletes a value that no item has.
		/// </summary>
		public static int DeleteFieldValue(Type type, int nID)
		{
			string table = _fieldTables[type];
			if (Convert.ToInt32(Scalar("SELECT count(*) FROM items WHERE " + _fieldColumns[table] + " = @p0", nID)) > 0)
				return MantisStatusCode.FailDBDeleteSystemItem;
			return Changed(Execute("DELETE FROM " + table + " WHERE id = @p0", nID), MantisStatusCode.FailIDNotFound);
		}
		#endregion

		#region Time units
		private static Dictionary<int, KeyValuePair<string, int>> GetTimeUnits()
		{
			return Query("SELECT id, label, minutes FROM timeunits", r => new { ID = r.GetInt32(0), Unit = new KeyValuePair<string, int>(r.GetString(1), r.GetInt32(2)) })
				.ToDictionary(u => u.ID, u => u.Unit);
		}

		/// <summary>
		/// Minutes in a time unit, and its label.
		/// </summary>
		public static double ConvertMinutesToTimeUnits(long nMinutes, int nUnitID, bool bLabel, out string strLabel)
		{
			KeyValuePair<string, int> unit;
			if (!GetTimeUnits().TryGetValue(nUnitID, out unit))
				return ConvertMinutesToTimeUnits(nMinutes, bLabel, out strLabel);
			strLabel = bLabel ? unit.Key : string.Empty;
			return (double)nMinutes / unit.Value;
		}

		/// <summary>
		/// Minutes in hours.
		/// </summary>
		public static double ConvertMinutesToTimeUnits(long nMinutes, bool bLabel, out string strLabel)
		{
			strLabel = bLabel ? "Hours" : string.Empty;
			return nMinutes / 60.0;
		}
		#endregion

		#region Preferences and passwords
		public static string GetUserPref(int nUID, string strName)
		{
			return (string)Scalar("SELECT value FROM userprefs WHERE userid = @p0 AND name = @p1", nUID, strName);
		}

		public static void SetUserPref(int nUID, string strName, string strValue)
		{
			Execute("INSERT INTO userprefs (userid, name, value) VALUES (@p0, @p1, @p2) ON CONFLICT (userid, name) DO UPDATE SET value = @p2",
				nUID, strName, strValue ?? string.Empty);
		}

		/// <summary>
		/// Changes the user's password of the version control server, given the old one.
		/// </summary>
		public static int ModifyPassword(int nUID, string strOld, string strNew)
		{
			using (VaultSqlConn conn = OpenConn("sgmaster"))
			{
				string strHash;
				VaultUser user = VaultSqlMaster.GetUser(conn, GetUserLogins(conn)[nUID], out strHash);
				if (strHash != VaultPasswordHash.Compute(strOld))
					return MantisStatusCode.FailIncorrectPassword;
				VaultSqlMaster.SetPassword(conn, user.UserID, strNew);
			}
			return MantisStatusCode.Success;
		}
		#endregion

		#region Groups
		/// <summary>
		/// A group of the project (or a global one) with its members.
		/// </summary>
		public static int GetGroup(int nGID, out MantisGroup group)
		{
			group = null;
			using (VaultSqlConn conn = OpenConn("sgmaster"))
			{
				VaultGroupDetails g = VaultSqlAdmin.GetGroupDetails(conn, nGID);
				if (g == null)
					return MantisStatusCode.FailGroupIDNotFound;
				group = new MantisGroup { ID = g.GroupID, Name = g.Name, Description = g.Description, ProjectID = g.OwnerID };
				foreach (VaultUser u in g.GroupMembers)
					group.Members.Add(new MantisUser(u.UserID, u.Login));
			}
			return MantisStatusCode.Success;
		}

		private static VaultUser[] Members(MantisGroup g)
		{
			return g.Members.Cast<MantisUser>().Select(u => new VaultUser { UserID = u.ID, Login = u.Label }).ToArray();
		}

		/// <summary>
		/// Adds a group of the project (a global one for project 0).
		/// </summary>
		public static int AddGroup(MantisGroup g)
		{
			using (VaultSqlConn conn = OpenConn("sgmaster"))
			{
				if (VaultSqlAdmin.GetGroups(conn).Any(x => string.Equals(x.Name, g.Name, StringComparison.OrdinalIgnoreCase)))
					return MantisStatusCode.FailDBNameConflict;
				g.ID = VaultSqlAdmin.AddGroup(conn, g.ProjectID != 0 ? 'P' : 'R', g.ProjectID, g.Name, g.Description ?? string.Empty, Members(g), new VaultGroupShare[0]);
			}
			return MantisStatusCode.Success;
		}

		public static int ModifyGroup(MantisGroup g)
		{
			using (VaultSqlConn conn = OpenConn("sgmaster"))
			{
				VaultGroupDetails d = VaultSqlAdmin.GetGroupDetails(conn, g.ID);
				if (d == null)
					return MantisStatusCode.FailGroupIDNotFound;
				d.Name = g.Name;
				d.Description = g.Description ?? string.Empty;
				d.GroupMembers = Members(g);
				VaultSqlAdmin.EditGroup(conn, d);
			}
			return MantisStatusCode.Success;
		}

		public static int DeleteGroup(int nGID)
		{
			using (VaultSqlConn conn = OpenConn("sgmaster"))
				return VaultSqlAdmin.DeleteGroup(conn, nGID) ? MantisStatusCode.Success : MantisStatusCode.FailGroupIDNotFound;
		}
		#endregion

		#region Recent items
		/// <summary>
		/// The project's (0 or -1: all projects') items last added, modified or commented, latest first;
		/// with a user, only those that user added, modified or commented.
		/// </summary>
		public static MantisItemExpandedColl ListRecentItems(int nPID, string strWhenColumn, string strUserColumn, int nUID, int nCount)
		{
			Dictionary<int, string> logins = GetUserLogins();
			return new MantisItemExpandedColl(Query(ItemColumns + "WHERE (@p0 <= 0 OR i.projectid = @p0) AND i." + strWhenColumn + " IS NOT NULL " +
				"AND (@p1 = 0 OR i." + strUserColumn + " = @p1) ORDER BY i." + strWhenColumn + " DESC, iid DESC LIMIT @p2",
				r => ReadItem<MantisItemExpanded>(r, logins), nPID, nUID, nCount).ToArray());
		}
		#endregion
	}
}
