using System;
using System.Web.Services;
using System.Web.Services.Protocols;

namespace VaultPluginClientLib.VaultIndexService
{
	/// <summary>
	/// A SOAP client of the index service, which indexes repositories for finding text in
	/// their files.
	/// </summary>
	[WebServiceBinding(Name = "VaultIndexServiceSoap", Namespace = VaultIndexService.Ns)]
	public class VaultIndexService : SoapHttpClientProtocol
	{
		public const string Ns = "http://www.dorlaren.com/schemas/vault";

		/// <summary>
		/// Asks the service to turn the indexing of repositories on, suspend it or turn it off
		/// (and purge what it holds), for the login whose session ID securityToken is; 0 when
		/// it takes the changes.
		/// </summary>
		[SoapDocumentMethod(Ns + "/ChangeRepositoryIndexState", RequestNamespace = Ns, ResponseNamespace = Ns)]
		public int ChangeRepositoryIndexState(Guid securityToken, RepositoryIndexStateChange[] changes)
		{
			return (int)Invoke("ChangeRepositoryIndexState", new object[] { securityToken, changes })[0];
		}
	}
}
