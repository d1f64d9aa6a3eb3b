using System;
using System.Collections.Generic;
using VaultLib;
using VaultServiceAPILib;

namespace VaultWebLib
{
	/// <summary>
	/// A row of a group page's grid: a repository (or project) and what the group may do there.
	/// </summary>
	public class GroupShareData
	{
		public int ID { get; set; }
		public string Name { get; set; }
		public VaultGroupSharePermission AccessLevel { get; set; }

		private static VaultGroupDetails Group(string strGroupID)
		{
			int nGroupID;
			VaultGroupDetails gd = null;
			if (int.TryParse(strGroupID, out nGroupID))
				VaultAdminServiceAPI.GetGroupDetails(nGroupID, out gd);
			return gd ?? new VaultGroupDetails { OwnerID = -1 };
		}

		/// <summary>
		/// Every repository, with the permission the group (gid; "new": owned by none and shared
		/// with none yet) is shared with, or that of its owner.
		/// </summary>
		public static List<GroupShareData> GetRepositoryShares(string gid)
		{
			VaultGroupDetails gd = Group(gid);
			VaultRepositoryInfoColl reps = null;
			int nStatus = VaultAdminServiceAPI.GetRepositories(0, ref reps);
			if (nStatus != VaultClientException.Success)
				throw new Exception(Helpers.ErrorMessage(nStatus));
			List<GroupShareData> rows = new List<GroupShareData>();
			foreach (VaultRepositoryInfo ri in reps)
				rows.Add(new GroupShareData { ID = ri.RepID, Name = ri.RepName, AccessLevel = gd.Permission('R', ri.RepID) });
			return rows;
		}

		/// <summary>
		/// The projects the group is shared with; the work item tracker keeps the others.
		/// </summary>
		public static List<GroupShareData> GetProjectShares(string gid)
		{
			List<GroupShareData> rows = new List<GroupShareData>();
			foreach (VaultGroupShare s in Group(gid).Shares)
			{
				if (s.ShareType == 'P')
					rows.Add(new GroupShareData { ID = s.ShareID, Name = Helpers.ProjectName(s.ShareID), AccessLevel = s.SharePermission });
			}
			return rows;
		}
	}
}
