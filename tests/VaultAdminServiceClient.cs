/*
 * Exposes the admin SOAP service as typed methods. Each method puts its in and ref arguments, in
 * declared order, into an object array and passes it to SoapHttpClientProtocol.Invoke under the
 * method's name. It then casts the returned array back: element 0 is the return value, and the
 * next elements are the ref and out parameters in declared order. Every method marked with
 * SoapHeader sends the public VaultAuthValue field as a header; GetVersionInfo and Login are the
 * only methods without it. Nothing here writes to that field after construction, so the caller
 * fills it before the header-marked calls.
 */
using System;
using System.Net;
using System.Web.Services;
using System.Web.Services.Protocols;
using VaultLib;

/// <summary>
/// A SOAP client of the started VaultAdminService.asmx, one method a web method.
/// </summary>
[WebServiceBinding(Name = "VaultAdminServiceSoap", Namespace = "http://www.dorlaren.com/schemas/vault")]
public class VaultAdminServiceClient : SoapHttpClientProtocol
{
	/// <summary>
	/// Used by the binding and by every SoapDocumentMethod. Each SOAP action is therefore this
	/// namespace, a slash and the method name, and the request and response elements share the
	/// namespace.
	/// </summary>
	private const string Ns = "http://www.dorlaren.com/schemas/vault";
	/// <summary>
	/// Public because SoapHeader names a public member of the proxy. It starts as a new VaultAuth,
	/// which the caller fills or replaces.
	/// </summary>
	public VaultAuth VaultAuthValue = new VaultAuth();

	/// <summary>
	/// Without a CookieContainer the protocol drops cookies between calls, so each client gets its
	/// own. Two clients do not share cookies.
	/// </summary>
	public VaultAdminServiceClient(string strUrl)
	{
		Url = strUrl;
		CookieContainer = new CookieContainer();
	}

	/// <summary>
	/// The method is void, so element 0 of the reply is the updated ref argument, not a status
	/// code. It has no header, so it can run before Login.
	/// </summary>
	[SoapDocumentMethod(Ns + "/GetVersionInfo", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public void GetVersionInfo(ref VaultServiceVersionBase vsv)
	{
		object[] r = Invoke("GetVersionInfo", new object[] { vsv });
		vsv = (VaultServiceVersionBase)r[0];
	}

	/// <summary>
	/// Sent without the auth header. The token passed in goes out as the sixth element. In the
	/// reply, element 1 replaces the token and element 0 is the int status.
	/// </summary>
	[SoapDocumentMethod(Ns + "/Login", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int Login(string strHostname, bool bUseFullFiles, string username, string strEncryptedPassword, string strRMKey, ref string strAuthToken)
	{
		object[] r = Invoke("Login", new object[] { strHostname, bUseFullFiles, username, strEncryptedPassword, strRMKey, strAuthToken });
		strAuthToken = (string)r[1];
		return (int)r[0];
	}

	/// <summary>
	/// The only header-marked call that returns a bool rather than an int status; it has no ref or
	/// out values.
	/// </summary>
	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/CheckDirectory", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public bool CheckDirectory(string strPath, bool bCreateIfNotPresent)
	{
		object[] r = Invoke("CheckDirectory", new object[] { strPath, bCreateIfNotPresent });
		return (bool)r[0];
	}

	/// <summary>
	/// The call takes nothing but the header, so the parameter array is empty.
	/// </summary>
	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/Logout", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int Logout()
	{
		object[] r = Invoke("Logout", new object[0]);
		return (int)r[0];
	}

	/// <summary>
	/// A ref array is both sent and received: whatever the caller passes goes out, and element 1 of
	/// the reply replaces it.
	/// </summary>
	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/GetRepositories", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int GetRepositories(ref VaultRepositoryInfo[] reps)
	{
		object[] r = Invoke("GetRepositories", new object[] { reps });
		reps = (VaultRepositoryInfo[])r[1];
		return (int)r[0];
	}

	/// <summary>
	/// The ref info goes out after the repository id, and the reply's element 1 replaces it.
	/// </summary>
	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/GetRepositoryProperties", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int GetRepositoryProperties(int nRepID, ref VaultRepositoryInfo vrInfo)
	{
		object[] r = Invoke("GetRepositoryProperties", new object[] { nRepID, vrInfo });
		vrInfo = (VaultRepositoryInfo)r[1];
		return (int)r[0];
	}

	/// <summary>
	/// AddRepository, EditRepository and DeleteRepository return only the status code in element 0.
	/// </summary>
	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/AddRepository", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int AddRepository(string strRepName, bool bSecEnabled)
	{
		object[] r = Invoke("AddRepository", new object[] { strRepName, bSecEnabled });
		return (int)r[0];
	}

	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/EditRepository", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int EditRepository(int nRepID, string strRepNameChange, bool bChangeFolderSecurity)
	{
		object[] r = Invoke("EditRepository", new object[] { nRepID, strRepNameChange, bChangeFolderSecurity });
		return (int)r[0];
	}

	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/DeleteRepository", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int DeleteRepository(int nRepID)
	{
		object[] r = Invoke("DeleteRepository", new object[] { nRepID });
		return (int)r[0];
	}

	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/AddRights", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int AddRights(VaultFolderRightsItem[] vRights)
	{
		object[] r = Invoke("AddRights", new object[] { vRights });
		return (int)r[0];
	}

	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/CopyRights", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int CopyRights(int nUserIDToCopyFrom, int nUserIDToCopyTo)
	{
		object[] r = Invoke("CopyRights", new object[] { nUserIDToCopyFrom, nUserIDToCopyTo });
		return (int)r[0];
	}

	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/RemoveRights", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int RemoveRights(VaultFolderRightsItem[] vRights)
	{
		object[] r = Invoke("RemoveRights", new object[] { vRights });
		return (int)r[0];
	}

	/// <summary>
	/// The three ListRights calls send their ref array last and take the filled array from element
	/// 1.
	/// </summary>
	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/ListRightsByFolder", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int ListRightsByFolder(int nRepID, string strPath, ref VaultFolderRightsItem[] vRights)
	{
		object[] r = Invoke("ListRightsByFolder", new object[] { nRepID, strPath, vRights });
		vRights = (VaultFolderRightsItem[])r[1];
		return (int)r[0];
	}

	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/ListRightsByUser", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int ListRightsByUser(int nUserIDToList, ref VaultFolderRightsItem[] vRights)
	{
		object[] r = Invoke("ListRightsByUser", new object[] { nUserIDToList, vRights });
		vRights = (VaultFolderRightsItem[])r[1];
		return (int)r[0];
	}

	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/ListRightsByGroup", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int ListRightsByGroup(int nGroupID, ref VaultFolderRightsItem[] vRights)
	{
		object[] r = Invoke("ListRightsByGroup", new object[] { nGroupID, vRights });
		vRights = (VaultFolderRightsItem[])r[1];
		return (int)r[0];
	}

	/// <summary>
	/// vUser is sent and also replaced by element 1, so the caller's variable points to the object
	/// from the reply.
	/// </summary>
	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/AddUser", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int AddUser(ref VaultUser vUser)
	{
		object[] r = Invoke("AddUser", new object[] { vUser });
		vUser = (VaultUser)r[1];
		return (int)r[0];
	}

	/// <summary>
	/// Returns only the status, so any change the server makes to vUser is not read back.
	/// </summary>
	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/EditUser", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int EditUser(VaultUser vUser)
	{
		object[] r = Invoke("EditUser", new object[] { vUser });
		return (int)r[0];
	}

	/// <summary>
	/// Like the other list calls, the ref array goes out with the request and element 1 replaces
	/// it.
	/// </summary>
	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/ListUsers", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int ListUsers(ref VaultUser[] vUsers)
	{
		object[] r = Invoke("ListUsers", new object[] { vUsers });
		vUsers = (VaultUser[])r[1];
		return (int)r[0];
	}

	/// <summary>
	/// The member list and shares are sent as given, and only the status comes back.
	/// </summary>
	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/AddGroup", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int AddGroup(int repid, string strName, string strDescription, VaultUser[] vGroupMembers, VaultGroupShare[] groupShares)
	{
		object[] r = Invoke("AddGroup", new object[] { repid, strName, strDescription, vGroupMembers, groupShares });
		return (int)r[0];
	}

	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/EditGroup", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int EditGroup(VaultGroupDetails vGroup)
	{
		object[] r = Invoke("EditGroup", new object[] { vGroup });
		return (int)r[0];
	}

	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/DeleteGroup", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int DeleteGroup(int nGroupID)
	{
		object[] r = Invoke("DeleteGroup", new object[] { nGroupID });
		return (int)r[0];
	}

	/// <summary>
	/// Out arguments are not put into the request array, so only groupid is sent; element 1 of the
	/// reply becomes vGroup.
	/// </summary>
	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/GetGroupDetails", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int GetGroupDetails(int groupid, out VaultGroupDetails vGroup)
	{
		object[] r = Invoke("GetGroupDetails", new object[] { groupid });
		vGroup = (VaultGroupDetails)r[1];
		return (int)r[0];
	}

	/// <summary>
	/// ListGroupsForRepository and ListGroups each send a ref array and read the groups back from
	/// element 1.
	/// </summary>
	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/ListGroupsForRepository", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int ListGroupsForRepository(int repid, ref VaultGroupSummary[] vGroups)
	{
		object[] r = Invoke("ListGroupsForRepository", new object[] { repid, vGroups });
		vGroups = (VaultGroupSummary[])r[1];
		return (int)r[0];
	}

	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/ListGroups", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int ListGroups(ref VaultGroup[] vGroups)
	{
		object[] r = Invoke("ListGroups", new object[] { vGroups });
		vGroups = (VaultGroup[])r[1];
		return (int)r[0];
	}

	/// <summary>
	/// The Set calls send an options object and return only the status. The List calls send a ref
	/// options object and replace it with element 1.
	/// </summary>
	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/SetRepositoryOptions", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int SetRepositoryOptions(VaultRepositoryOptions vOptions)
	{
		object[] r = Invoke("SetRepositoryOptions", new object[] { vOptions });
		return (int)r[0];
	}

	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/SetServerEmailOptions", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int SetServerEmailOptions(VaultServerEmailOptions vOptions)
	{
		object[] r = Invoke("SetServerEmailOptions", new object[] { vOptions });
		return (int)r[0];
	}

	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/ListServerEmailOptions", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int ListServerEmailOptions(ref VaultServerEmailOptions vOptions)
	{
		object[] r = Invoke("ListServerEmailOptions", new object[] { vOptions });
		vOptions = (VaultServerEmailOptions)r[1];
		return (int)r[0];
	}

	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/SetServerOptions", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int SetServerOptions(VaultServerOptions vOptions)
	{
		object[] r = Invoke("SetServerOptions", new object[] { vOptions });
		return (int)r[0];
	}

	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/ListServerOptions", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int ListServerOptions(ref VaultServerOptions vOptions)
	{
		object[] r = Invoke("ListServerOptions", new object[] { vOptions });
		vOptions = (VaultServerOptions)r[1];
		return (int)r[0];
	}

	/// <summary>
	/// ListBackups and CreateBackup replace their ref argument with element 1, while DeleteBackup
	/// only returns the status.
	/// </summary>
	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/ListBackups", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int ListBackups(ref VaultBackup[] vBackup)
	{
		object[] r = Invoke("ListBackups", new object[] { vBackup });
		vBackup = (VaultBackup[])r[1];
		return (int)r[0];
	}

	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/CreateBackup", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int CreateBackup(ref VaultBackup vBackup)
	{
		object[] r = Invoke("CreateBackup", new object[] { vBackup });
		vBackup = (VaultBackup)r[1];
		return (int)r[0];
	}

	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/DeleteBackup", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int DeleteBackup(VaultBackup vBackup)
	{
		object[] r = Invoke("DeleteBackup", new object[] { vBackup });
		return (int)r[0];
	}

	/// <summary>
	/// The ref string is sent, then replaced by element 1 of the reply.
	/// </summary>
	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/GetRSAKey", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int GetRSAKey(ref string strKey)
	{
		object[] r = Invoke("GetRSAKey", new object[] { strKey });
		strKey = (string)r[1];
		return (int)r[0];
	}

	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/Restore", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int Restore(VaultRestore vRestore)
	{
		object[] r = Invoke("Restore", new object[] { vRestore });
		return (int)r[0];
	}

	/// <summary>
	/// The requests array is sent after the repository id and replaced by element 1, so the caller
	/// sees the array the server returns.
	/// </summary>
	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/UndoCheckOut", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int UndoCheckOut(int nRepID, ref VaultRequestUndoCheckOut[] requests)
	{
		object[] r = Invoke("UndoCheckOut", new object[] { nRepID, requests });
		requests = (VaultRequestUndoCheckOut[])r[1];
		return (int)r[0];
	}

	/// <summary>
	/// Sends strKey and the ref buffer, and replaces the buffer with element 1.
	/// </summary>
	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/GetConnectString", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int GetConnectString(string strKey, ref byte[] bufBob)
	{
		object[] r = Invoke("GetConnectString", new object[] { strKey, bufBob });
		bufBob = (byte[])r[1];
		return (int)r[0];
	}

	/// <summary>
	/// AddSerialNum and DeleteSerialNum send only the number and return the status.
	/// </summary>
	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/AddSerialNum", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int AddSerialNum(string SN)
	{
		object[] r = Invoke("AddSerialNum", new object[] { SN });
		return (int)r[0];
	}

	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/DeleteSerialNum", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int DeleteSerialNum(string SN)
	{
		object[] r = Invoke("DeleteSerialNum", new object[] { SN });
		return (int)r[0];
	}

	/// <summary>
	/// The out array is not sent. Element 1 holds the users, after the status code in element 0.
	/// </summary>
	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/GetRepositoryUserAccessList", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int GetRepositoryUserAccessList(int nRepID, bool bActiveUsersOnly, out VaultUser[] vUsers)
	{
		object[] r = Invoke("GetRepositoryUserAccessList", new object[] { nRepID, bActiveUsersOnly });
		vUsers = (VaultUser[])r[1];
		return (int)r[0];
	}

	/// <summary>
	/// Only nUserID is sent; the out array of repositories comes from element 1.
	/// </summary>
	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/GetUserRepositoriesAccessList", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int GetUserRepositoriesAccessList(int nUserID, out VaultRepositoryInfo[] vriArray)
	{
		object[] r = Invoke("GetUserRepositoriesAccessList", new object[] { nUserID });
		vriArray = (VaultRepositoryInfo[])r[1];
		return (int)r[0];
	}

	/// <summary>
	/// The same id parameter carries a user or a group, and isGroup tells which one is meant.
	/// </summary>
	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/AddRepositoryAccess", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int AddRepositoryAccess(int nRepID, int nUserIDorGroupID, bool isGroup, VaultRepositoryAccess accessLevel)
	{
		object[] r = Invoke("AddRepositoryAccess", new object[] { nRepID, nUserIDorGroupID, isGroup, accessLevel });
		return (int)r[0];
	}

	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/RemoveRepositoryAccess", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int RemoveRepositoryAccess(int nRepID, int nUserIDorGroupID, bool isGroup)
	{
		object[] r = Invoke("RemoveRepositoryAccess", new object[] { nRepID, nUserIDorGroupID, isGroup });
		return (int)r[0];
	}

	/// <summary>
	/// The three plugin-notification calls send the callback URL and name, plus the trigger list
	/// where there is one, and return only the status.
	/// </summary>
	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/RegisterPluginNotification", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int RegisterPluginNotification(string strPluginServerCallbackURL, string strName, UInt64[] arTriggerEvents)
	{
		object[] r = Invoke("RegisterPluginNotification", new object[] { strPluginServerCallbackURL, strName, arTriggerEvents });
		return (int)r[0];
	}

	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/SetPluginNotificationTriggers", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int SetPluginNotificationTriggers(string strPluginServerCallbackURL, string strName, UInt64[] arTriggerEvents)
	{
		object[] r = Invoke("SetPluginNotificationTriggers", new object[] { strPluginServerCallbackURL, strName, arTriggerEvents });
		return (int)r[0];
	}

	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/UnregisterPluginNotification", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int UnregisterPluginNotification(string strPluginServerCallbackURL, string strName)
	{
		object[] r = Invoke("UnregisterPluginNotification", new object[] { strPluginServerCallbackURL, strName });
		return (int)r[0];
	}

	/// <summary>
	/// The source is sent and then replaced by element 1, the object from the reply.
	/// </summary>
	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/AddExternalSource", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int AddExternalSource(ref VaultExternalSource source)
	{
		object[] r = Invoke("AddExternalSource", new object[] { source });
		source = (VaultExternalSource)r[1];
		return (int)r[0];
	}

	/// <summary>
	/// Two ref arrays are sent, and they come back as elements 1 and 2 in declared order.
	/// </summary>
	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/GetPublicKey", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int GetPublicKey(ref byte[] publicKey, ref byte[] exponent)
	{
		object[] r = Invoke("GetPublicKey", new object[] { publicKey, exponent });
		publicKey = (byte[])r[1];
		exponent = (byte[])r[2];
		return (int)r[0];
	}

	/// <summary>
	/// Four in arguments are sent. The three out values are elements 1 to 3, in the order they are
	/// declared.
	/// </summary>
	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/GetInfoForFolderExport", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int GetInfoForFolderExport(int nRepID, long nTxID, long nFolderObjID, bool bGetDeletedItems, out long[] arObjIDs, out VaultFolderExportTxInfo[] arTxIDs, out string[][] arBranchObjIDsTxIDs)
	{
		object[] r = Invoke("GetInfoForFolderExport", new object[] { nRepID, nTxID, nFolderObjID, bGetDeletedItems });
		arObjIDs = (long[])r[1];
		arTxIDs = (VaultFolderExportTxInfo[])r[2];
		arBranchObjIDsTxIDs = (string[][])r[3];
		return (int)r[0];
	}

	/// <summary>
	/// Only the repository id and the two revisions are sent, and the delta is element 1.
	/// </summary>
	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/GetRepositoryDeltaForFolderExport", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int GetRepositoryDeltaForFolderExport(int nRepID, long nBaseRevision, long nTargetRevision, out VaultRepositoryDelta rd)
	{
		object[] r = Invoke("GetRepositoryDeltaForFolderExport", new object[] { nRepID, nBaseRevision, nTargetRevision });
		rd = (VaultRepositoryDelta)r[1];
		return (int)r[0];
	}

	/// <summary>
	/// The out promotions array is element 1, and only the repository and label ids are sent.
	/// </summary>
	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/GetLabelPromotionsForFolderExport", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int GetLabelPromotionsForFolderExport(int nRepID, long nLabelID, out VaultLabelPromotion[] vlpPromotions)
	{
		object[] r = Invoke("GetLabelPromotionsForFolderExport", new object[] { nRepID, nLabelID });
		vlpPromotions = (VaultLabelPromotion[])r[1];
		return (int)r[0];
	}

	/// <summary>
	/// Eight in arguments are sent. The two row counts and the query token come back as elements 1,
	/// 2 and 3.
	/// </summary>
	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/BeginLabelQueryForFolderExport", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int BeginLabelQueryForFolderExport(int nRepID, short nLabelTreeType, string strItemPath, long nObjID, bool bGetRecursive, bool bGetInherited, ushort nObjTypeFlags, long nRowLimit, out long nRowsRetrieved, out long nRowsRetrievedRecursive, out string strQryToken)
	{
		object[] r = Invoke("BeginLabelQueryForFolderExport", new object[] { nRepID, nLabelTreeType, strItemPath, nObjID, bGetRecursive, bGetInherited, nObjTypeFlags, nRowLimit });
		nRowsRetrieved = (long)r[1];
		nRowsRetrievedRecursive = (long)r[2];
		strQryToken = (string)r[3];
		return (int)r[0];
	}

	/// <summary>
	/// Ref and out parameters share one numbering in declared order. The ref dtLastChange is sent
	/// as the sixth argument and read back from element 1, before the two outs at 2 and 3.
	/// </summary>
	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/PromoteLabelItemsForFolderImport", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int PromoteLabelItemsForFolderImport(int nRepID, string strItemPath, long nLabelID, string strLabelName, VaultLabelPromotionItem[] vlpi, ref VaultDateTime dtLastChange, out int nIdxFailed, out string strRootPathConflict)
	{
		object[] r = Invoke("PromoteLabelItemsForFolderImport", new object[] { nRepID, strItemPath, nLabelID, strLabelName, vlpi, dtLastChange });
		dtLastChange = (VaultDateTime)r[1];
		nIdxFailed = (int)r[2];
		strRootPathConflict = (string)r[3];
		return (int)r[0];
	}

	/// <summary>
	/// The folder ids array is sent. The two out arrays are read from elements 1 and 2.
	/// </summary>
	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/GetInfoForIndirectFoldersExport", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int GetInfoForIndirectFoldersExport(int nRepID, long nTxID, long[] arFolderObjIDs, out VaultFolderExportTxInfo[] arTxIDs, out string[][] arBranchObjIDsTxIDs)
	{
		object[] r = Invoke("GetInfoForIndirectFoldersExport", new object[] { nRepID, nTxID, arFolderObjIDs });
		arTxIDs = (VaultFolderExportTxInfo[])r[1];
		arBranchObjIDsTxIDs = (string[][])r[2];
		return (int)r[0];
	}

	/// <summary>
	/// Sends the repository, object version and transaction ids, and takes the folder deltas from
	/// element 1.
	/// </summary>
	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/GetParentPathsFromFolderEntriesByObjVerID", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int GetParentPathsFromFolderEntriesByObjVerID(int nRepID, long nObjVerID, long nTxID, out VaultFolderDelta[] vfDeltas)
	{
		object[] r = Invoke("GetParentPathsFromFolderEntriesByObjVerID", new object[] { nRepID, nObjVerID, nTxID });
		vfDeltas = (VaultFolderDelta[])r[1];
		return (int)r[0];
	}

	/// <summary>
	/// Only two ids are sent. The four outs are read from elements 1 to 4 in declared order.
	/// </summary>
	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/GetTxItemDetailForFolderExport", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int GetTxItemDetailForFolderExport(int nRepID, long nTxID, out int nTxUserID, out string strTxUserLogin, out string strChangeSetComment, out VaultTxDetailHistoryItem[] vtdhiItems)
	{
		object[] r = Invoke("GetTxItemDetailForFolderExport", new object[] { nRepID, nTxID });
		nTxUserID = (int)r[1];
		strTxUserLogin = (string)r[2];
		strChangeSetComment = (string)r[3];
		vtdhiItems = (VaultTxDetailHistoryItem[])r[4];
		return (int)r[0];
	}

	/// <summary>
	/// nIntegID is a ref argument, so its current value goes out last and element 1 of the reply
	/// replaces it.
	/// </summary>
	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/AddIntegration", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int AddIntegration(int nTypeID, int nRepID, string strConnectString, bool bActive, bool bReadOnly, ref int nIntegID)
	{
		object[] r = Invoke("AddIntegration", new object[] { nTypeID, nRepID, strConnectString, bActive, bReadOnly, nIntegID });
		nIntegID = (int)r[1];
		return (int)r[0];
	}

	/// <summary>
	/// bSuccess is sent as the fifth argument and replaced by element 1. The int status in element
	/// 0 is returned separately.
	/// </summary>
	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/EditIntegration", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int EditIntegration(int nIntegrationID, string strConnectString, bool bActive, bool bReadOnly, ref bool bSuccess)
	{
		object[] r = Invoke("EditIntegration", new object[] { nIntegrationID, strConnectString, bActive, bReadOnly, bSuccess });
		bSuccess = (bool)r[1];
		return (int)r[0];
	}

	/// <summary>
	/// As in EditIntegration, bSuccess travels both ways, and the status code stays the return
	/// value.
	/// </summary>
	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/DeleteIntegration", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int DeleteIntegration(int nIntegrationID, ref bool bSuccess)
	{
		object[] r = Invoke("DeleteIntegration", new object[] { nIntegrationID, bSuccess });
		bSuccess = (bool)r[1];
		return (int)r[0];
	}
}
