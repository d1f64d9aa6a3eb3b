/*
 * SOAP clients for the server's admin service and for the tracker's service, each call built on
 * SoapHttpClientProtocol.Invoke. Each method passes its input and ref arguments to Invoke in
 * parameter order and unpacks the returned array: element 0 is the int status, and the later
 * elements are the ref and out values in order. Methods marked with SoapHeader send the instance's
 * VaultAuthValue, so that header must be filled before they are called. VaultConnection fills it
 * after a successful login, putting the token in the admin header's Token or in the tracker
 * header's VaultSessionID.
 */
using System.Web.Services;
using System.Web.Services.Protocols;
using VaultLib;

// Proxies that VaultConnection names and doesn't call yet.
namespace VaultClientNetLib.VersionedVaultService {}
namespace VaultClientNetLib.ServerManager {}
namespace VaultClientNetLib.VaultPlugin {}
namespace VaultClientNetLib.VaultService {}

namespace VaultClientNetLib.ServerAdmin
{
	/// <summary>
	/// A client of VaultAdminService.asmx: an admin's login and the repositories.
	/// </summary>
	[WebServiceBinding(Name = "VaultAdminServiceSoap", Namespace = Ns)]
	public class VaultAdminService : SoapHttpClientProtocol
	{
		/// <summary>
		/// Names the binding and prefixes each SOAP action; requests and responses use it as their
		/// XML namespace.
		/// </summary>
		private const string Ns = "http://www.dorlaren.com/schemas/vault";
		/// <summary>
		/// Login has no SoapHeader mark and does not send this header; GetRepositories does.
		/// </summary>
		public VaultAuth VaultAuthValue = new VaultAuth();

		[SoapDocumentMethod(Ns + "/Login", RequestNamespace = Ns, ResponseNamespace = Ns)]
		public int Login(string strHostname, bool bUseFullFiles, string username, string strEncryptedPassword, string strRMKey, ref string strAuthToken)
		{
			object[] r = Invoke("Login", new object[] { strHostname, bUseFullFiles, username, strEncryptedPassword, strRMKey, strAuthToken });
			// The server's return value is r[0]; the ref token it sends back is r[1], which
			// replaces the caller's value.
			strAuthToken = (string)r[1];
			return (int)r[0];
		}

		[SoapHeader("VaultAuthValue")]
		[SoapDocumentMethod(Ns + "/GetRepositories", RequestNamespace = Ns, ResponseNamespace = Ns)]
		public int GetRepositories(ref VaultRepositoryInfo[] reps)
		{
			object[] r = Invoke("GetRepositories", new object[] { reps });
			reps = (VaultRepositoryInfo[])r[1];
			return (int)r[0];
		}
	}
}

namespace VaultClientNetLib.DragnetService
{
	/// <summary>
	/// The tracker's header: the session of the version control server.
	/// </summary>
	[System.Xml.Serialization.XmlType(Namespace = "http://www.dorlaren.com/schemas/dragnet")]
	[System.Xml.Serialization.XmlRoot(Namespace = "http://www.dorlaren.com/schemas/dragnet", IsNullable = false)]
	public class VaultAuth : SoapHeader
	{
		/// <summary>
		/// Holds the login token; VaultConnection sets this field and leaves Token unset.
		/// </summary>
		public string VaultSessionID;
		public string Token;
	}

	/// <summary>
	/// A client of the tracker's DragnetWebService.asmx.
	/// </summary>
	[WebServiceBinding(Name = "DragnetWebServiceSoap", Namespace = Ns)]
	public class DragnetWebService : SoapHttpClientProtocol
	{
		private const string Ns = "http://www.dorlaren.com/schemas/dragnet";
		public VaultAuth VaultAuthValue = new VaultAuth();

		[SoapHeader("VaultAuthValue")]
		[SoapDocumentMethod(Ns + "/DeleteQuery", RequestNamespace = Ns, ResponseNamespace = Ns)]
		public int DeleteQuery(int qid)
		{
			return (int)Invoke("DeleteQuery", new object[] { qid })[0];
		}

		[SoapHeader("VaultAuthValue")]
		[SoapDocumentMethod(Ns + "/ListOpenItems", RequestNamespace = Ns, ResponseNamespace = Ns)]
		public int ListOpenItems(int pid, bool bSendDetails, out MantisLib.MantisItemExpanded[] meiColl, out MantisLib.CloudColl clouds)
		{
			// Out parameters are not sent; they come back after the status, in declaration order.
			object[] r = Invoke("ListOpenItems", new object[] { pid, bSendDetails });
			meiColl = (MantisLib.MantisItemExpanded[])r[1];
			clouds = (MantisLib.CloudColl)r[2];
			return (int)r[0];
		}

		[SoapHeader("VaultAuthValue")]
		[SoapDocumentMethod(Ns + "/ListMyOpenItems", RequestNamespace = Ns, ResponseNamespace = Ns)]
		public int ListMyOpenItems(int pid, bool bSendDetails, out MantisLib.MantisItemExpanded[] meiColl, out MantisLib.CloudColl clouds)
		{
			object[] r = Invoke("ListMyOpenItems", new object[] { pid, bSendDetails });
			meiColl = (MantisLib.MantisItemExpanded[])r[1];
			clouds = (MantisLib.CloudColl)r[2];
			return (int)r[0];
		}

		[SoapHeader("VaultAuthValue")]
		[SoapDocumentMethod(Ns + "/GetLoggedInUserID", RequestNamespace = Ns, ResponseNamespace = Ns)]
		public int GetLoggedInUserID()
		{
			// Sends no arguments; only the header goes with the request.
			return (int)Invoke("GetLoggedInUserID", new object[0])[0];
		}
	}
}
