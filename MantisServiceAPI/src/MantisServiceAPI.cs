/*
 * Runs the tracker's data access as static helpers. Each helper opens its own connection, named in
 * the configuration, runs parameterized SQL and maps rows to the library's objects. Tracker data
 * lives in the sgdragnet database. Users, sessions and groups are read from the sgmaster database,
 * and public-access checks combine both. The lazily created cache is the one shared state: it
 * supplies the SQL command timeout, the log manager and the custom labels. Most public methods
 * return a MantisStatusCode and hand data back through out parameters.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Common;
using System.Resources;
using System.Web;
using MantisLib;
using VaultLib;
using VaultServiceSQL;

namespace MantisServiceAPI
{
	/// <summary>
	/// The work item tracker's data layer, on the sgdragnet database; its users and sessions are
	/// the version control server's (sgmaster). Methods return a MantisStatusCode.
	/// </summary>
	public static partial class MantisServiceAPI
	{
		/// <summary>
		/// Besides loading strings, this private readonly manager is the lock object that guards
		/// creation of the cache.
		/// </summary>
		private static readonly ResourceManager _strings = new ResourceManager("MantisServiceAPI.StringResources.MantisStrings", typeof(MantisServiceAPI).Assembly);
		/// <summary>
		/// Created on the first call to GetMantisServiceAPICache and then shared by every caller of
		/// this class.
		/// </summary>
		private static MantisServiceAPICache _cache;

		#region Site
		/// <summary>
		/// The site's cache, kept as the application's "MSAPICache" too.
		/// </summary>
		public static MantisServiceAPICache GetMantisServiceAPICache()
		{
			// Locking keeps two concurrent first calls from each building their own cache.
			lock (_strings)
			{
				if (_cache == null)
					_cache = new MantisServiceAPICache();
				// Outside a web request there is no HttpContext, so only the static field holds
				// the cache; inside one, every call stores it in the application state again.
				if (HttpContext.Current != null)
					HttpContext.Current.Application["MSAPICache"] = _cache;
				return _cache;
			}
		}

		public static string GetResourceString(string strName)
		{
			// ResourceManager.GetString returns null when the name has no entry.
			return _strings.GetString(strName);
		}

		public static DNLogLevel LookupLogLevelByString(string strLevel)
		{
			DNLogLevel level;
			// Parsing ignores case and also accepts numbers, so "verbose" and "5" both give
			// Verbose; anything unparsable falls back to None.
			return Enum.TryParse(strLevel, true, out level) ? level : DNLogLevel.None;
		}

		public static DNLogArchiveType LookupLogArchiveTypeByString(string strType)
		{
			DNLogArchiveType type;
			// An unrecognised value falls back to Archive, which keeps the previous log by
			// renaming it.
			return Enum.TryParse(strType, true, out type) ? type : DNLogArchiveType.Archive;
		}

		public static void LogMessage(DNLogEntryType type, string strMessage)
		{
			DNLogManager_File log = GetMantisServiceAPICache().LogManager;
			// When the cache holds no log manager, the message is silently dropped.
			if (log != null)
				log.EnqueLogEntry(new DNLogEntry { Type = type, Misc = strMessage });
		}
		#endregion

		#region Database
		private static VaultSqlConn OpenConn(string strName)
		{
			// The name must have an entry under connectionStrings; the cache's timeout is
			// appended, e.g. a timeout of 30 adds ";Command Timeout=30".
			return new VaultSqlConn(ConfigurationManager.ConnectionStrings[strName].ConnectionString +
				";Command Timeout=" + GetMantisServiceAPICache().SqlCommandTimeout);
		}

		private static VaultSqlConn Dragnet()
		{
			return OpenConn("sgdragnet");
		}

		/// <summary>
		/// Calls read once per row and closes the reader before returning, so the whole result is
		/// in memory while the connection is still open.
		/// </summary>
		private static List<T> ReadList<T>(VaultSqlConn conn, string strSql, Func<DbDataReader, T> read, params object[] values)
		{
			List<T> list = new List<T>();
			using (DbDataReader r = conn.ExecuteReader(strSql, values))
			{
				while (r.Read())
					list.Add(read(r));
			}
			return list;
		}

		private static List<T> Query<T>(string strSql, Func<DbDataReader, T> read, params object[] values)
		{
			// Every Query, Execute and Scalar call opens and disposes a separate sgdragnet
			// connection, so consecutive calls do not share a transaction.
			using (VaultSqlConn conn = Dragnet())
				return ReadList(conn, strSql, read, values);
		}

		private static int Execute(string strSql, params object[] values)
		{
			using (VaultSqlConn conn = Dragnet())
				return conn.ExecuteNonQuery(strSql, values);
		}

		private static object Scalar(string strSql, params object[] values)
		{
			// The raw value is returned; callers pass count(*) and RETURNING results through
			// Convert.ToInt32.
			using (VaultSqlConn conn = Dragnet())
				return conn.ExecuteScalar(strSql, values);
		}

		/// <summary>
		/// Success when a row changed, else notFound.
		/// </summary>
		private static int Changed(int nRows, int notFound)
		{
			// For example, an UPDATE that matched 0 rows yields the caller's not-found code.
			return nRows > 0 ? MantisStatusCode.Success : notFound;
		}

		private static DateTime GetDate(DbDataReader r, int i)
		{
			// A NULL date column becomes MantisDate.EmptyDate; DbDate does the reverse, turning an
			// empty date into a database NULL.
			return r.IsDBNull(i) ? MantisDate.EmptyDate() : r.GetDateTime(i);
		}

		private static object DbDate(DateTime dt)
		{
			return MantisDate.IsEmptyDate(dt) ? (object)DBNull.Value : dt;
		}
		#endregion

		#region Users and sessions
		/// <summary>
		/// The user of an open session of the version control server (its ID, or the token that
		/// begins with it); 0 when there is none.
		/// </summary>
		public static int CheckAuth(string strSessionID, out string strLogin)
		{
			strLogin = string.Empty;
			Guid sessionID;
			// Accepts a bare 36-character GUID, or a longer token whose first 36 characters parse
			// as one; anything shorter, null or unparsable means no user.
			if (strSessionID == null || strSessionID.Length < 36 || !Guid.TryParse(strSessionID.Substring(0, 36), out sessionID))
				return 0;
			using (VaultSqlConn conn = OpenConn("sgmaster"))
			{
				int nUID = VaultSqlMaster.GetSessionUserID(conn, sessionID);
				// An ID of 0 means the server has no open session for this GUID.
				if (nUID == 0)
					return 0;
				strLogin = GetUserLogins(conn)[nUID];
				return nUID;
			}
		}

		/// <summary>
		/// Opens a session of the version control server for the user; strAuthTicket is its token.
		/// </summary>
		public static int Login(string strLogin, string strPassword, string strHostName, out string strAuthTicket, out int nUID)
		{
			strAuthTicket = string.Empty;
			nUID = 0;
			using (VaultSqlConn conn = OpenConn("sgmaster"))
			{
				string strHash;
				VaultUser user = VaultSqlMaster.GetUser(conn, strLogin, out strHash);
				if (user == null)
					return MantisStatusCode.FailInvalidUser;
				// The checks run in this order, so an inactive user who gives a wrong password
				// gets FailIncorrectPassword, not FailInactiveUser.
				if (strHash != VaultPasswordHash.Compute(strPassword))
					return MantisStatusCode.FailIncorrectPassword;
				if (!user.isActive)
					return MantisStatusCode.FailInactiveUser;
				// A fresh random GUID becomes the session stored with the host name, and the
				// returned token is built from it.
				Guid sessionID = Guid.NewGuid();
				VaultSqlMaster.OpenSession(conn, sessionID, user.UserID, strHostName);
				strAuthTicket = VaultToken.Create(sessionID);
				nUID = user.UserID;
			}
			// Logging happens only after the sgmaster connection has been disposed, and only on
			// success.
			LogMessage(DNLogEntryType.Information, "Login of " + strLogin);
			return MantisStatusCode.Success;
		}

		private static Dictionary<int, string> GetUserLogins(VaultSqlConn conn)
		{
			Dictionary<int, string> logins = new Dictionary<int, string>();
			foreach (VaultUser u in VaultSqlMaster.GetUsers(conn))
				logins[u.UserID] = u.Login;
			return logins;
		}

		private static Dictionary<int, string> GetUserLogins()
		{
			using (VaultSqlConn conn = OpenConn("sgmaster"))
				return GetUserLogins(conn);
		}

		/// <summary>
		/// The active users.
		/// </summary>
		public static int ListUsers(int nPID, out MantisUserColl users)
		{
			users = new MantisUserColl();
			using (VaultSqlConn conn = OpenConn("sgmaster"))
			{
				foreach (VaultUser u in VaultSqlMaster.GetUsers(conn))
				{
					if (u.isActive)
						users.Add(new MantisUser(u.UserID, u.Login) { Name = u.Name });
				}
			}
			return MantisStatusCode.Success;
		}

		/// <summary>
		/// The groups of the project, and the global ones.
		/// </summary>
		public static int ListGroups(int nPID, out MantisGroupColl groups)
		{
			groups = new MantisGroupColl();
			using (VaultSqlConn conn = OpenConn("sgmaster"))
			{
				foreach (VaultGroupDetails g in VaultSqlAdmin.GetGroups(conn))
				{
					// Keeps global groups (owner 0) and groups owned by this project with type
					// 'P'. For nPID 7, a group owned 'P'/7 is kept, while 'P'/3 or any other
					// nonzero owner type is skipped.
					if (g.OwnerID != 0 && (g.OwnerType != 'P' || g.OwnerID != nPID))
						continue;
					MantisGroup mg = new MantisGroup { ID = g.GroupID, Name = g.Name, Description = g.Description, ProjectID = g.OwnerID };
					foreach (VaultUser u in g.GroupMembers)
						mg.Members.Add(new MantisUser(u.UserID, u.Login));
					groups.Add(mg);
				}
			}
			return MantisStatusCode.Success;
		}

		public static int ListPublicGroups(int nPID, out MantisGroupColl groups)
		{
			MantisGroupColl all;
			// The status is ignored. Filtering this list means a publicgroups row naming a group
			// outside the project or global set is not returned.
			ListGroups(nPID, out all);
			List<int> ids = Query("SELECT groupid FROM publicgroups WHERE projectid = @p0", r => r.GetInt32(0), nPID);
			groups = new MantisGroupColl();
			foreach (MantisGroup g in all)
			{
				if (ids.Contains(g.ID))
					groups.Add(g);
			}
			return MantisStatusCode.Success;
		}

		public static int ModifyPublicGroups(int nPID, MantisGroupColl groups)
		{
			// Replaces the whole set: the old rows are deleted, then one row is inserted per
			// group, each statement on its own connection. An empty collection clears the
			// project's public groups.
			Execute("DELETE FROM publicgroups WHERE projectid = @p0", nPID);
			foreach (MantisGroup g in groups)
				Execute("INSERT INTO publicgroups (projectid, groupid) VALUES (@p0, @p1)", nPID, g.ID);
			return MantisStatusCode.Success;
		}

		/// <summary>
		/// The projects in one of whose public groups the user is.
		/// </summary>
		public static List<int> ListPublicAccessProjects(int nUID)
		{
			List<int> groups;
			using (VaultSqlConn conn = OpenConn("sgmaster"))
				groups = ReadList(conn, "SELECT groupid FROM groupmembers WHERE userid = @p0", r => r.GetInt32(0), nUID);
			// Each publicgroups row maps to its project when the user belongs to its group, and to
			// 0 otherwise; zeros are then removed. A user in two public groups of project 5 gets 5
			// twice.
			return Query("SELECT projectid, groupid FROM publicgroups", r => groups.Contains(r.GetInt32(1)) ? r.GetInt32(0) : 0).FindAll(p => p != 0);
		}
		#endregion

		#region Projects
		/// <summary>
		/// The column order matches ReadProject's indices, and the trailing space lets WHERE or
		/// ORDER BY be appended directly.
		/// </summary>
		private const string ProjectColumns = "SELECT projectid, name, description, active, allowpublicitems FROM projects ";

		private static MantisProject ReadProject(DbDataReader r)
		{
			// The name column fills both Label and Name.
			return new MantisProject { ID = r.GetInt32(0), Label = r.GetString(1), Name = r.GetString(1), Description = r.GetString(2),
				Active = r.GetBoolean(3), AllowPublicItems = r.GetBoolean(4) };
		}

		public static int ListProjects(int nUID, out MantisProjectColl projects)
		{
			projects = new MantisProjectColl();
			foreach (MantisProject p in Query(ProjectColumns + "ORDER BY name", ReadProject))
				projects.Add(p);
			return MantisStatusCode.Success;
		}

		public static int ListProject(int nUID, int nPID, out MantisProject project)
		{
			List<MantisProject> l = Query(ProjectColumns + "WHERE projectid = @p0", ReadProject, nPID);
			// Only the first row is used; with no row the project is null and the result is
			// FailProjectIDNotFound.
			project = l.Count > 0 ? l[0] : null;
			return project != null ? MantisStatusCode.Success : MantisStatusCode.FailProjectIDNotFound;
		}

		public static int AddProject(MantisProject p)
		{
			// Names are compared case-insensitively, so "Web" conflicts with an existing "web".
			if (Convert.ToInt32(Scalar("SELECT count(*) FROM projects WHERE lower(name) = lower(@p0)", p.Name)) > 0)
				return MantisStatusCode.FailDBNameConflict;
			// RETURNING hands back the new ID, which is written into the caller's object; a null
			// description is stored as empty.
			p.ID = Convert.ToInt32(Scalar("INSERT INTO projects (name, description, active, allowpublicitems) VALUES (@p0, @p1, @p2, @p3) RETURNING projectid",
				p.Name, p.Description ?? string.Empty, p.Active, p.AllowPublicItems));
			return MantisStatusCode.Success;
		}

		public static int ModifyProject(MantisProject p)
		{
			// Parameter @p0 is the ID, and the remaining values follow in SET order.
			return Changed(Execute("UPDATE projects SET name = @p1, description = @p2, active = @p3, allowpublicitems = @p4 WHERE projectid = @p0",
				p.ID, p.Name, p.Description ?? string.Empty, p.Active, p.AllowPublicItems), MantisStatusCode.FailProjectIDNotFound);
		}

		public static int DeleteProject(int nPID)
		{
			return Changed(Execute("DELETE FROM projects WHERE projectid = @p0", nPID), MantisStatusCode.FailProjectIDNotFound);
		}
		#endregion

		#region Milestones and categories
		private const string MilestoneColumns = "SELECT milestoneid, name, description, goaldate, projectid, active FROM milestones ";

		private static MantisMilestone ReadMilestone(DbDataReader r)
		{
			return new MantisMilestone(r.GetInt32(0), r.GetString(1), r.GetString(2), r.GetDateTime(3), r.GetInt32(4)) { Active = r.GetBoolean(5) };
		}

		public static int ListMilestones(int nPID, out MantisMilestoneColl milestones)
		{
			milestones = new MantisMilestoneColl();
			foreach (MantisMilestone m in Query(MilestoneColumns + "WHERE projectid = @p0 ORDER BY goaldate, name", ReadMilestone, nPID))
				milestones.Add(m);
			return MantisStatusCode.Success;
		}

		public static int GetMilestone(int nPID, int nMID, out MantisMilestone milestone)
		{
			List<MantisMilestone> l = Query(MilestoneColumns + "WHERE projectid = @p0 AND milestoneid = @p1", ReadMilestone, nPID, nMID);
			milestone = l.Count > 0 ? l[0] : null;
			return milestone != null ? MantisStatusCode.Success : MantisStatusCode.FailIDNotFound;
		}

		public static int AddMilestone(MantisMilestone m)
		{
			// The milestone's Label is stored as its name; the description column is not written
			// here.
			m.ID = Convert.ToInt32(Scalar("INSERT INTO milestones (projectid, name, goaldate, active) VALUES (@p0, @p1, @p2, @p3) RETURNING milestoneid",
				m.ProjectID, m.Label, m.GoalDate, m.Active));
			return MantisStatusCode.Success;
		}

		public static int ModifyMilestone(MantisMilestone m)
		{
			return Changed(Execute("UPDATE milestones SET name = @p2, goaldate = @p3, active = @p4 WHERE milestoneid = @p0 AND projectid = @p1",
				m.ID, m.ProjectID, m.Label, m.GoalDate, m.Active), MantisStatusCode.FailIDNotFound);
		}

		/// <summary>
		/// Refused while open items are in the milestone.
		/// </summary>
		public static int DeleteMilestone(int nPID, int nMID)
		{
			// The open status IDs are passed as one array parameter and matched with ANY, so a
			// count above zero blocks the delete.
			if (Convert.ToInt32(Scalar("SELECT count(*) FROM items WHERE milestoneid = @p0 AND statusid = ANY(@p1)", nMID, GetOpenStatusIDs())) > 0)
				return MantisStatusCode.FailMilestonesAssignedToOpenItems;
			// Affecting no row, because the ID is absent or belongs to another project, yields
			// FailMilestoneNotInProject.
			return Changed(Execute("DELETE FROM milestones WHERE projectid = @p0 AND milestoneid = @p1", nPID, nMID), MantisStatusCode.FailMilestoneNotInProject);
		}

		private const string CategoryColumns = "SELECT categoryid, projectid, label, defaultassigneeuid, defaultresolveruid, description FROM categories ";

		private static MantisCategory ReadCategory(DbDataReader r)
		{
			// Only the default assignee and resolver IDs are read; their login texts are left
			// empty.
			return new MantisCategory(r.GetInt32(0), r.GetInt32(1), r.GetString(2), r.GetInt32(3), string.Empty, r.GetInt32(4), string.Empty, r.GetString(5));
		}

		public static int ListCategories(int nPID, out MantisCategoryColl categories)
		{
			categories = new MantisCategoryColl();
			foreach (MantisCategory c in Query(CategoryColumns + "WHERE projectid = @p0 ORDER BY label", ReadCategory, nPID))
				categories.Add(c);
			return MantisStatusCode.Success;
		}

		public static int GetCategory(int nPID, int nCID, out MantisCategory category)
		{
			List<MantisCategory> l = Query(CategoryColumns + "WHERE projectid = @p0 AND categoryid = @p1", ReadCategory, nPID, nCID);
			category = l.Count > 0 ? l[0] : null;
			return category != null ? MantisStatusCode.Success : MantisStatusCode.FailIDNotFound;
		}

		public static int AddCategory(MantisCategory c)
		{
			// Only the project and label are inserted; the other columns take their database
			// defaults.
			c.ID = Convert.ToInt32(Scalar("INSERT INTO categories (projectid, label) VALUES (@p0, @p1) RETURNING categoryid", c.ProjectID, c.Label));
			return MantisStatusCode.Success;
		}

		public static int ModifyCategory(MantisCategory c)
		{
			return Changed(Execute("UPDATE categories SET label = @p2 WHERE categoryid = @p0 AND projectid = @p1", c.ID, c.ProjectID, c.Label),
				MantisStatusCode.FailIDNotFound);
		}

		public static int DeleteCategory(int nPID, int nCID)
		{
			return Changed(Execute("DELETE FROM categories WHERE projectid = @p0 AND categoryid = @p1", nPID, nCID), MantisStatusCode.FailIDNotFound);
		}
		#endregion

		#region Field values
		private static List<T> ReadFields<T>(string strTable) where T : ItemFieldBase, new()
		{
			// The table name is concatenated into the SQL, and every caller here passes a fixed
			// name; the label fills both Label and Name.
			return Query("SELECT id, label FROM " + strTable + " ORDER BY id", r => new T { ID = r.GetInt32(0), Label = r.GetString(1), Name = r.GetString(1) });
		}

		public static int ListItemTypes(out MantisItemTypeColl coll)
		{
			coll = new MantisItemTypeColl();
			foreach (MantisItemType t in ReadFields<MantisItemType>("itemtypes"))
				coll.Add(t);
			return MantisStatusCode.Success;
		}

		public static int ListItemPriorities(out MantisPriorityColl coll)
		{
			coll = new MantisPriorityColl();
			foreach (MantisPriority t in ReadFields<MantisPriority>("priorities"))
				coll.Add(t);
			return MantisStatusCode.Success;
		}

		public static int ListPlatforms(out MantisPlatformColl coll)
		{
			coll = new MantisPlatformColl();
			foreach (MantisPlatform t in ReadFields<MantisPlatform>("platforms"))
				coll.Add(t);
			return MantisStatusCode.Success;
		}

		public static int ListItemStatusValues(out MantisStatusColl coll)
		{
			coll = new MantisStatusColl();
			foreach (MantisStatus s in Query("SELECT id, label, statusmeaning FROM statuses ORDER BY id",
				r => new MantisStatus(r.GetString(1)) { ID = r.GetInt32(0), Name = r.GetString(1), StatusMeaning = (ItemStatusType)r.GetInt32(2) }))
				coll.Add(s);
			return MantisStatusCode.Success;
		}

		/// <summary>
		/// The statuses that mean an item is open.
		/// </summary>
		public static int[] GetOpenStatusIDs()
		{
			// Used by DeleteMilestone to decide whether a milestone still holds open items.
			return Query("SELECT id FROM statuses WHERE statusmeaning = @p0 ORDER BY id", r => r.GetInt32(0), (int)ItemStatusType.Open).ToArray();
		}

		public static int ListTimeUnits(out MantisTimeUnit[] units)
		{
			units = ReadFields<MantisTimeUnit>("timeunits").ToArray();
			return MantisStatusCode.Success;
		}

		public static int ListTimeLogTypes(out MantisTimeLogType[] types)
		{
			types = ReadFields<MantisTimeLogType>("timelogtypes").ToArray();
			return MantisStatusCode.Success;
		}

		public static void ListCustomLabels(MantisCustomLabelColl labels)
		{
			// Appends to the collection it is given without clearing it, so rows are added after
			// any labels already present.
			foreach (MantisCustomLabel l in Query("SELECT id, label, requiredfield, usewithexternalsubmission FROM customlabels ORDER BY id",
				r => new MantisCustomLabel(r.GetInt32(0), r.GetString(1), r.GetBoolean(2), r.GetBoolean(3))))
				labels.Add(l);
		}

		/// <summary>
		/// The custom field labels the site started with.
		/// </summary>
		public static void ListCustomLabels(out MantisCustomLabelColl labels)
		{
			// Unlike the overload above, this reads the cache's labels rather than querying the
			// database.
			labels = GetMantisServiceAPICache().CustomLabels;
		}
		#endregion
	}
}
