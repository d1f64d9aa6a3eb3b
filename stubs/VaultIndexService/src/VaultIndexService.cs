// Stand-in for the index service, a server of its own that indexes the files of repositories so
// that text can be found in them. This one keeps only what the find-in-files page asks of it: it
// takes a change of a repository's indexing from the admin's login session and records the new
// state in the server's database, where the page reads it; turning indexing on counts the files
// the repository holds instead of indexing them.
using System;
using System.Configuration;
using System.Web.Services;
using VaultLib;
using VaultPluginClientLib.VaultIndexService;
using VaultServiceSQL;

namespace VaultIndexServiceStub
{
	[WebService(Namespace = "http://www.dorlaren.com/schemas/vault")]
	public class VaultIndexService : WebService
	{
		private static VaultSqlConn Open(string strName)
		{
			return new VaultSqlConn(ConfigurationManager.ConnectionStrings[strName].ConnectionString);
		}

		/// <summary>
		/// Sets the indexing of each repository changed: NotLoggedIn unless securityToken is an
		/// open login session, NoPermissionForOperation unless it is the admin's (user 1).
		/// </summary>
		[WebMethod]
		public int ChangeRepositoryIndexState(Guid securityToken, RepositoryIndexStateChange[] changes)
		{
			using (VaultSqlConn master = Open("sgmaster"))
			{
				int nUserID = VaultSqlMaster.GetSessionUserID(master, securityToken);
				if (nUserID == 0)
					return VaultClientException.NotLoggedIn;
				if (nUserID != 1)
					return VaultClientException.NoPermissionForOperation;
			}
			using (VaultSqlConn conn = Open("sgvault"))
			{
				foreach (RepositoryIndexStateChange change in changes ?? new RepositoryIndexStateChange[0])
				{
					if (VaultSqlSCC.GetRepository(conn, change.RepID) == null)
						return VaultClientException.InvalidRepository;
					RepositoryIndexInfo info = new RepositoryIndexInfo { IndexStatus = change.IndexStatus };
					switch (change.IndexStatus)
					{
						case RepositoryIndexInfo.RepositoryIndexStatus.Enabled:
							info.LastStatusMessage = string.Format("Indexed {0} files.", conn.ExecuteScalar(
								"SELECT count(*) FROM fsobjectversions v JOIN fsobjects o ON o.objid = v.objid WHERE o.repid = @p0 AND NOT o.isfolder AND v.torevision IS NULL", change.RepID));
							break;
						case RepositoryIndexInfo.RepositoryIndexStatus.Suspended:
							info.LastStatusMessage = "Indexing suspended.";
							break;
						case RepositoryIndexInfo.RepositoryIndexStatus.Disabled:
							info.LastStatusMessage = change.PurgeExistingData ? "Indexing off; the index was purged." : "Indexing off.";
							break;
						default:
							return VaultClientException.InvalidRequest;
					}
					VaultSqlSCC.SetRepositoryIndexInfo(conn, change.RepID, info);
				}
			}
			return VaultClientException.Success;
		}
	}
}
