using System;
using System.Net;
using System.Web.Services;
using System.Web.Services.Protocols;
using VaultLib;

/// <summary>
/// A SOAP client of the started VaultService.asmx, for the web methods the tests call.
/// </summary>
[WebServiceBinding(Name = "VaultServiceSoap", Namespace = "http://www.dorlaren.com/schemas/vault")]
public class VaultServiceClient : SoapHttpClientProtocol
{
	private const string Ns = "http://www.dorlaren.com/schemas/vault";
	public VaultAuth VaultAuthValue = new VaultAuth();

	public VaultServiceClient(string strUrl)
	{
		Url = strUrl;
		CookieContainer = new CookieContainer();
	}

	[SoapDocumentMethod(Ns + "/ValidateServiceVersions", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int[] ValidateServiceVersions(int[] clientSupportedVersions)
	{
		return (int[])Invoke("ValidateServiceVersions", new object[] { clientSupportedVersions })[0];
	}

	[SoapDocumentMethod(Ns + "/GetVersionInfo", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public void GetVersionInfo(ref VaultServiceVersionBase vsv)
	{
		vsv = (VaultServiceVersionBase)Invoke("GetVersionInfo", new object[] { vsv })[0];
	}

	[SoapDocumentMethod(Ns + "/Login", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int Login(string strHostname, bool bUseFullFiles, string username, string strEncryptedPassword, string strRMKey, ref string strAuthToken)
	{
		object[] r = Invoke("Login", new object[] { strHostname, bUseFullFiles, username, strEncryptedPassword, strRMKey, strAuthToken });
		strAuthToken = (string)r[1];
		return (int)r[0];
	}

	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/Logout", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int Logout()
	{
		return (int)Invoke("Logout", new object[0])[0];
	}

	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/GetRepositories", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int GetRepositories(ref VaultRepositoryInfo[] reps)
	{
		object[] r = Invoke("GetRepositories", new object[] { reps });
		reps = (VaultRepositoryInfo[])r[1];
		return (int)r[0];
	}

	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/GetRepositoryInfo", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int GetRepositoryInfo(int nRepID, out VaultRepositoryInfo rep)
	{
		object[] r = Invoke("GetRepositoryInfo", new object[] { nRepID });
		rep = (VaultRepositoryInfo)r[1];
		return (int)r[0];
	}

	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/GetUserList", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int GetUserList(ref VaultUser[] vUsers)
	{
		object[] r = Invoke("GetUserList", new object[] { vUsers });
		vUsers = (VaultUser[])r[1];
		return (int)r[0];
	}

	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/GetRepositoryStructure", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int GetRepositoryStructure(int nRepID, long nBaseRevision, long nTargetRevision, VaultDateTime dtLastClientSecurityCheck,
		ref VaultDateTime dtLatestServerSecurityCheck, ref long nReturnTargetRevision, ref VaultRepositoryDelta rd, bool bUseDBDeltaOnCacheMiss)
	{
		object[] r = Invoke("GetRepositoryStructure", new object[] { nRepID, nBaseRevision, nTargetRevision, dtLastClientSecurityCheck,
			dtLatestServerSecurityCheck, nReturnTargetRevision, rd, bUseDBDeltaOnCacheMiss });
		dtLatestServerSecurityCheck = (VaultDateTime)r[1];
		nReturnTargetRevision = (long)r[2];
		rd = (VaultRepositoryDelta)r[3];
		return (int)r[0];
	}

	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/GetObjectVersionList", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int GetObjectVersionList(long nObjID, long nStartVersion, ref VaultObjectVersionInfo[] versions, bool bGetExtendedProps)
	{
		object[] r = Invoke("GetObjectVersionList", new object[] { nObjID, nStartVersion, versions, bGetExtendedProps });
		versions = (VaultObjectVersionInfo[])r[1];
		return (int)r[0];
	}

	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/ListAllBranchPoints", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int ListAllBranchPoints(int repid, ref VaultBranchPointInfo[] points)
	{
		object[] r = Invoke("ListAllBranchPoints", new object[] { repid, points });
		points = (VaultBranchPointInfo[])r[1];
		return (int)r[0];
	}
}
