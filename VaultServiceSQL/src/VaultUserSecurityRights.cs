using VaultLib;
using VaultServiceBase;

namespace VaultServiceSQL
{
	/// <summary>
	/// A user's rights in the folders of a repository; the service's callers that hold none
	/// pass null, and the lists are then given unfiltered. Rights on folders are kept by the
	/// admin service but not yet applied to what users read: loading them finds none to apply.
	/// </summary>
	public class VaultUserSecurityRights
	{
		public VaultUserSecurityRights(int nUserID, bool bIsAdmin)
		{
		}

		public int LoadPermissions(VaultSqlConn conn, VaultRepository vr)
		{
			return VaultClientException.Success;
		}
	}

	/// <summary>
	/// The rights a user may hold on a folder.
	/// </summary>
	public sealed class SecurityConfig
	{
		public const int VIEW_RIGHT = 1;

		private SecurityConfig() {}
	}
}
