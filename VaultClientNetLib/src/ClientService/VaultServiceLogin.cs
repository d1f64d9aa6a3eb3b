/*
 * Declares the SOAP calls for signing in and listing repositories. Login sends no auth header and
 * returns a token through its ref parameter, while GetRepositories carries VaultAuthValue.
 */
namespace VaultClientNetLib.ClientService
{
	using System.Web.Services.Protocols;
	using VaultLib;

	/// <summary>
	/// The login and the repositories, which VaultConnection calls.
	/// </summary>
	public partial class VaultService
	{
		[SoapDocumentMethod("http://www.dorlaren.com/schemas/vault/Login", RequestNamespace = "http://www.dorlaren.com/schemas/vault", ResponseNamespace = "http://www.dorlaren.com/schemas/vault")]
		public int Login(string strHostname, bool bUseFullFiles, string username, string strEncryptedPassword, string strRMKey, ref string strAuthToken)
		{
			object[] results = this.Invoke("Login", new object[] { strHostname, bUseFullFiles, username, strEncryptedPassword, strRMKey, strAuthToken });
			// The server's token replaces the caller's strAuthToken with the value at index 1.
			// Index 0 is the int return.
			strAuthToken = (string)results[1];
			return (int)results[0];
		}

		/// <summary>
		/// Sends VaultAuthValue as a SOAP header. The reps array goes out as passed and is then
		/// replaced by the server's array.
		/// </summary>
		[SoapHeader("VaultAuthValue")]
		[SoapDocumentMethod("http://www.dorlaren.com/schemas/vault/GetRepositories", RequestNamespace = "http://www.dorlaren.com/schemas/vault", ResponseNamespace = "http://www.dorlaren.com/schemas/vault")]
		public int GetRepositories(ref VaultRepositoryInfo[] reps)
		{
			object[] results = this.Invoke("GetRepositories", new object[] { reps });
			reps = (VaultRepositoryInfo[])results[1];
			return (int)results[0];
		}
	}
}
