using System.Collections.Generic;
using VaultLib;
using VaultServiceBase;

namespace VaultServiceSQL
{
	/// <summary>
	/// A user's rights in the folders of a repository; the service's callers that hold none
	/// pass null, and the lists are then given unfiltered. With the repository's security on,
	/// the rights on a path are those of the nearest folder at or above it that holds rights
	/// for the user or his groups (his own before his groups'); with none set, or with the
	/// security off, he has them all.
	/// </summary>
	public class VaultUserSecurityRights
	{
		private readonly int _nUserID;
		private readonly bool _bIsAdmin;
		/// <summary>
		/// The rights set on folders (by lower-case path) for the user, and for his groups.
		/// </summary>
		private readonly Dictionary<string, int> _own = new Dictionary<string, int>(), _groups = new Dictionary<string, int>();

		public VaultUserSecurityRights(int nUserID, bool bIsAdmin)
		{
			_nUserID = nUserID;
			_bIsAdmin = bIsAdmin;
		}

		public int LoadPermissions(VaultSqlConn conn, VaultRepository vr)
		{
			_own.Clear();
			_groups.Clear();
			if (_bIsAdmin || vr == null || !vr.SecurityEnabled)
				return VaultClientException.Success;
			try
			{
				using (VaultSqlConn master = VaultSqlAdmin.OpenMaster())
				{
					foreach (VaultFolderRightsItem i in VaultSqlAdmin.GetRightsOfUser(master, vr.RepID, _nUserID))
					{
						Dictionary<string, int> rights = i.IsGroup ? _groups : _own;
						string strPath = VaultServiceSQLSystem.MakeCheckedPath(i.Path).ToLowerInvariant();
						int nRights;
						rights.TryGetValue(strPath, out nRights);
						rights[strPath] = nRights | i.Rights;
					}
				}
			}
			catch (VaultDbException e)
			{
				return e.StatusCode;
			}
			return VaultClientException.Success;
		}

		/// <summary>
		/// The rights (SecurityConfig bits) on the item at a path.
		/// </summary>
		public int GetRights(string strPath)
		{
			int nRights;
			for (string p = VaultServiceSQLSystem.MakeCheckedPath(strPath ?? "").ToLowerInvariant(); p.Length > 0; p = p.Substring(0, System.Math.Max(p.LastIndexOf('/'), 0)))
			{
				if (_own.TryGetValue(p, out nRights) || _groups.TryGetValue(p, out nRights))
					return nRights;
			}
			return SecurityConfig.ALL_RIGHTS;
		}
	}

	/// <summary>
	/// The rights a user may hold on a folder, as bits of the rights that AddRights stores.
	/// </summary>
	public sealed class SecurityConfig
	{
		public const int VIEW_RIGHT = 1;
		public const int ALL_RIGHTS = ~0;

		private SecurityConfig() {}
	}
}
