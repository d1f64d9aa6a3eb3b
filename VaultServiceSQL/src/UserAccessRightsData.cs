using System.Collections.Generic;
using System.Configuration;
using VaultLib;
using VaultServiceSQL;

namespace VaultServiceSQLLib
{
	/// <summary>
	/// The rows of the page that shows a user's rights: his access to each repository (Name), his
	/// rights on folders, and the project groups he is in. Read from the site's databases.
	/// </summary>
	public class UserAccessRightsData
	{
		public string Name { get; set; }
		public string Path { get; set; }
		public string Access { get; set; }

		private static VaultSqlConn Open(string strName)
		{
			return new VaultSqlConn(ConfigurationManager.ConnectionStrings[strName].ConnectionString);
		}

		private static Dictionary<int, string> RepositoryNames()
		{
			Dictionary<int, string> names = new Dictionary<int, string>();
			using (VaultSqlConn conn = Open("sgvault"))
				VaultSqlSCC.GetRepositories(conn).ForEach(r => names[r.RepID] = r.RepName);
			return names;
		}

		/// <summary>
		/// Each repository with the user's access to it (himself or through a group; a user
		/// with none set has NoAccess), in the order of the sort expression ("Name" or
		/// "Access", with " DESC" from the last).
		/// </summary>
		public static List<UserAccessRightsData> GetRepositories(int uid, string sort)
		{
			List<UserAccessRightsData> rows = new List<UserAccessRightsData>();
			Dictionary<int, string> names = RepositoryNames();
			using (VaultSqlConn conn = Open("sgmaster"))
			{
				foreach (KeyValuePair<int, string> rep in names)
				{
					int? level = VaultSqlAdmin.GetRepositoryAccessLevel(conn, rep.Key, uid);
					rows.Add(new UserAccessRightsData { Name = rep.Value, Path = "$", Access = ((VaultRepositoryAccess)level.GetValueOrDefault()).ToString() });
				}
			}
			string[] order = (sort ?? "").Split(' ');
			rows.Sort((a, b) => order[0] == "Access" ? string.Compare(a.Access, b.Access) : string.Compare(a.Name, b.Name, true));
			if (order.Length > 1 && order[1] == "DESC")
				rows.Reverse();
			return rows;
		}

		public static List<UserAccessRightsData> GetFolders(int uid)
		{
			Dictionary<int, string> names = RepositoryNames();
			using (VaultSqlConn conn = Open("sgmaster"))
				return VaultSqlAdmin.GetRightsByOwner(conn, uid, false).ConvertAll(i => new UserAccessRightsData {
					Name = names.ContainsKey(i.RepID) ? names[i.RepID] : i.RepID.ToString(), Path = i.Path, Access = i.Rights.ToString() });
		}

		/// <summary>
		/// The groups of projects the user is in, each as its project's ID (Name) and the group's
		/// name (Path).
		/// </summary>
		public static List<UserAccessRightsData> GetProjects(int uid)
		{
			List<UserAccessRightsData> rows = new List<UserAccessRightsData>();
			using (VaultSqlConn conn = Open("sgmaster"))
			{
				foreach (VaultGroupDetails g in VaultSqlAdmin.GetGroups(conn))
				{
					if (g.OwnerType == 'P' && System.Array.Exists(g.GroupMembers, m => m.UserID == uid))
						rows.Add(new UserAccessRightsData { Name = g.OwnerID.ToString(), Path = g.Name, Access = "Member" });
				}
			}
			return rows;
		}
	}
}
