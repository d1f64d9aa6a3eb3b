using VaultClientOperationsLib;
using VaultLib;

namespace VaultClientIntegrationLib
{
	/// <summary>
	/// Opens a client of a repository of the server for a program that works on it.
	/// </summary>
	public static class ServerLogin
	{
		/// <summary>
		/// A client logged in to the server (e.g. http://host:8380/VaultService) as the user, with
		/// the named repository active; a refused login or an unknown repository throws its status.
		/// </summary>
		public static ClientInstance Open(string strServerUrl, string strUser, string strPassword, string strRepository)
		{
			ClientInstance client = new ClientInstance();
			int nStatus = client.Login(strServerUrl, strUser, strPassword, strRepository);
			if (nStatus != VaultClientException.Success)
				throw new VaultClientException(nStatus);
			return client;
		}
	}
}
