/*
 * Wraps the service's SOAP web methods as typed C# calls for the tests, and adds one plain HTTP
 * helper for file content. Each web method packs its in and ref arguments, in declaration order,
 * into an object array for SoapHttpClientProtocol.Invoke. It then unpacks the array Invoke
 * returns: for methods with a return value, slot 0 holds that value and slots 1 onward hold the
 * ref and out values in declaration order. All methods except ValidateServiceVersions,
 * GetVersionInfo, Login, Ping and GetRepositoryStructureDelta send the VaultAuthValue field as a
 * SOAP header. One CookieContainer, made in the constructor, carries the server's cookies across
 * every SOAP call and is shared with Transfer, so file transfers run in the same cookie session.
 */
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
	/// <summary>
	/// Used twice in every SoapDocumentMethod attribute: as the XML namespace of the request and
	/// response elements, and as the prefix of the SOAPAction, which becomes Ns, a slash and the
	/// web method name. It must equal the namespace in the WebServiceBinding attribute above and
	/// the one the service declares, or the actions and element names sent will not be the ones the
	/// service expects.
	/// </summary>
	private const string Ns = "http://www.dorlaren.com/schemas/vault";
	/// <summary>
	/// Must stay public because SoapHeaderAttribute names it by string and the protocol reads it by
	/// reflection at call time. Whatever it holds when a marked method is called is serialized into
	/// that request's header. The header direction is the default In, so replies never write back
	/// into it. It starts as an instance rather than null, so marked methods always have a header
	/// object to send.
	/// </summary>
	public VaultAuth VaultAuthValue = new VaultAuth();

	public VaultServiceClient(string strUrl)
	{
		// The address must point at VaultService.asmx itself, because Transfer builds the file
		// transfer address by replacing that file name within this string.
		Url = strUrl;
		// Without a container, SoapHttpClientProtocol keeps no cookies between calls, so a cookie
		// set by one reply would not be sent with the next. Transfer passes this same instance to
		// its WebClient, so both paths share it.
		CookieContainer = new CookieContainer();
	}

	[SoapDocumentMethod(Ns + "/ValidateServiceVersions", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int[] ValidateServiceVersions(int[] clientSupportedVersions)
	{
		// With no ref or out parameters, the returned array has just slot 0, the server's int[]
		// answer. That answer is cast directly with no copy or check.
		return (int[])Invoke("ValidateServiceVersions", new object[] { clientSupportedVersions })[0];
	}

	[SoapDocumentMethod(Ns + "/GetVersionInfo", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public void GetVersionInfo(ref VaultServiceVersionBase vsv)
	{
		// GetVersionInfo is void, so slot 0 is not a return value but the ref parameter vsv as the
		// server sent it back. The caller's reference is replaced with a new object rather than
		// having the old one filled in.
		vsv = (VaultServiceVersionBase)Invoke("GetVersionInfo", new object[] { vsv })[0];
	}

	[SoapDocumentMethod(Ns + "/Login", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int Login(string strHostname, bool bUseFullFiles, string username, string strEncryptedPassword, string strRMKey, ref string strAuthToken)
	{
		// Invoke maps array entries to SOAP elements by position, so the order must match the
		// parameter list. strAuthToken is ref, so its current value is sent as well as read back.
		object[] r = Invoke("Login", new object[] { strHostname, bUseFullFiles, username, strEncryptedPassword, strRMKey, strAuthToken });
		// r[1] is the first and only ref value. The int status is in r[0].
		strAuthToken = (string)r[1];
		return (int)r[0];
	}

	/// <summary>
	/// Sends the header but no body values, so Invoke gets an empty array. Every method marked this
	/// way sends whatever VaultAuthValue holds at the moment of the call.
	/// </summary>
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
		// reps is ref, so its current content, possibly null, goes out in the request. The array
		// the server returns then replaces it from r[1].
		object[] r = Invoke("GetRepositories", new object[] { reps });
		reps = (VaultRepositoryInfo[])r[1];
		return (int)r[0];
	}

	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/GetRepositoryInfo", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int GetRepositoryInfo(int nRepID, out VaultRepositoryInfo rep)
	{
		// rep is out, so unlike a ref parameter it is left out of the request array; only nRepID
		// is sent. The reply still puts it in r[1].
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
		// Three ref parameters, dtLatestServerSecurityCheck, nReturnTargetRevision and rd, are
		// sent along with the five in parameters, in declaration order.
		object[] r = Invoke("GetRepositoryStructure", new object[] { nRepID, nBaseRevision, nTargetRevision, dtLastClientSecurityCheck,
			dtLatestServerSecurityCheck, nReturnTargetRevision, rd, bUseDBDeltaOnCacheMiss });
		// The reply comes back as r = [status, dtLatestServerSecurityCheck, nReturnTargetRevision,
		// rd], so the slots 1 to 3 follow the ref parameters in the order they are declared.
		dtLatestServerSecurityCheck = (VaultDateTime)r[1];
		// Unboxing is exact in C#, so this cast works only because the reply holds a boxed long.
		// Changing the parameter to int without changing the cast would throw
		// InvalidCastException.
		nReturnTargetRevision = (long)r[2];
		rd = (VaultRepositoryDelta)r[3];
		return (int)r[0];
	}

	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/GetObjectVersionList", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int GetObjectVersionList(long nObjID, long nStartVersion, ref VaultObjectVersionInfo[] versions, bool bGetExtendedProps)
	{
		// versions is the only ref parameter, so it is r[1]. The bool that follows it in the
		// signature is sent but not returned.
		object[] r = Invoke("GetObjectVersionList", new object[] { nObjID, nStartVersion, versions, bGetExtendedProps });
		versions = (VaultObjectVersionInfo[])r[1];
		return (int)r[0];
	}

	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/ListAllBranchPoints", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int ListAllBranchPoints(int repid, ref VaultBranchPointInfo[] points)
	{
		// points goes out as its current value and is replaced by r[1].
		object[] r = Invoke("ListAllBranchPoints", new object[] { repid, points });
		points = (VaultBranchPointInfo[])r[1];
		return (int)r[0];
	}
	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/BeginTx", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int BeginTx(int nRepID, string strComment, ref VaultRequestItem[] requests, out string strTxID)
	{
		// Three values are sent; the out strTxID is not. The reply holds the updated requests in
		// r[1] and the transaction id string in r[2], which is the string EndTx takes as its first
		// argument.
		object[] r = Invoke("BeginTx", new object[] { nRepID, strComment, requests });
		requests = (VaultRequestItem[])r[1];
		strTxID = (string)r[2];
		return (int)r[0];
	}

	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/BeginTxImport", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int BeginTxImport(int nRepID, VaultDateTime dtBeginTx, int nTxUserID, string strComment, ref VaultRequestItem[] requests, out string strTxID)
	{
		// Same layout as BeginTx with two extra in values, dtBeginTx and nTxUserID, placed in
		// declaration order ahead of strComment.
		object[] r = Invoke("BeginTxImport", new object[] { nRepID, dtBeginTx, nTxUserID, strComment, requests });
		requests = (VaultRequestItem[])r[1];
		strTxID = (string)r[2];
		return (int)r[0];
	}

	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/EndTx", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int EndTx(string strTxID, int nTxAction, out VaultDateTime dtTxBegin, out long nNewRevision, out VaultResponseItem[] responses)
	{
		// Only the id and action go out. Three out values come back in r[1] to r[3], in the order
		// dtTxBegin, nNewRevision, responses.
		object[] r = Invoke("EndTx", new object[] { strTxID, nTxAction });
		dtTxBegin = (VaultDateTime)r[1];
		nNewRevision = (long)r[2];
		responses = (VaultResponseItem[])r[3];
		return (int)r[0];
	}

	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/GetFolderStructure", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int GetFolderStructure(int nRepID, string strItemPath, long nObjID, long nObjVersion, bool bWithCurrentName, ref VaultFolderDelta vfTreeBranchDelta)
	{
		object[] r = Invoke("GetFolderStructure", new object[] { nRepID, strItemPath, nObjID, nObjVersion, bWithCurrentName, vfTreeBranchDelta });
		vfTreeBranchDelta = (VaultFolderDelta)r[1];
		return (int)r[0];
	}

	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/GetCheckOutListChanges", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int GetCheckOutListChanges(int nRepID, ref long nCheckoutListRevision, ref VaultDateTime dtLastLockDate, out bool bRefreshList,
		out VaultCheckOutItem[] coList, out VaultCheckOutRelease[] coRelList)
	{
		// Two ref values are sent and three out values are not, giving a reply of six slots: r[1]
		// and r[2] for the refs, then r[3] to r[5] for bRefreshList, coList and coRelList.
		object[] r = Invoke("GetCheckOutListChanges", new object[] { nRepID, nCheckoutListRevision, dtLastLockDate });
		nCheckoutListRevision = (long)r[1];
		dtLastLockDate = (VaultDateTime)r[2];
		bRefreshList = (bool)r[3];
		coList = (VaultCheckOutItem[])r[4];
		coRelList = (VaultCheckOutRelease[])r[5];
		return (int)r[0];
	}

	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/BeginDownloadFiles", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int BeginDownloadFiles(int nRepID, ref VaultRequestGetFile[] requests, ref string strDownloadID)
	{
		// strDownloadID is ref, so it is both sent and replaced from r[2]. The resulting id is the
		// kind of string EndDownloadFiles accepts.
		object[] r = Invoke("BeginDownloadFiles", new object[] { nRepID, requests, strDownloadID });
		requests = (VaultRequestGetFile[])r[1];
		strDownloadID = (string)r[2];
		return (int)r[0];
	}

	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/AddLabelImport", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int AddLabelImport(int nRepID, ref VaultLabelItem vLabel, int nTxUserID)
	{
		// vLabel is replaced from r[1]; nTxUserID, an in value after it, is sent but not read
		// back.
		object[] r = Invoke("AddLabelImport", new object[] { nRepID, vLabel, nTxUserID });
		vLabel = (VaultLabelItem)r[1];
		return (int)r[0];
	}

	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/UpdateLabelComment", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int UpdateLabelComment(int nRepID, long nLabelID, string newComment)
	{
		// Returns only the status, so slot 0 is read directly from the result of Invoke.
		return (int)Invoke("UpdateLabelComment", new object[] { nRepID, nLabelID, newComment })[0];
	}

	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/BlameRegion", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int BlameRegion(int nRepID, string path, long version, int startLineNumber, int endLineNumber, ref VaultBlameRegionResponse response)
	{
		// response is the last parameter and the only ref one, so it lands in r[1].
		object[] r = Invoke("BlameRegion", new object[] { nRepID, path, version, startLineNumber, endLineNumber, response });
		response = (VaultBlameRegionResponse)r[1];
		return (int)r[0];
	}

	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/EndDownloadFiles", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int EndDownloadFiles(string strDownloadID)
	{
		// Takes the download id a Begin call produced and returns only a status.
		return (int)Invoke("EndDownloadFiles", new object[] { strDownloadID })[0];
	}

	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/CheckOutFiles", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int CheckOutFiles(int nRepID, ref VaultRequestCheckOut[] vrcoCheckouts)
	{
		// The checkout requests array is sent and then replaced by the server's version from r[1].
		object[] r = Invoke("CheckOutFiles", new object[] { nRepID, vrcoCheckouts });
		vrcoCheckouts = (VaultRequestCheckOut[])r[1];
		return (int)r[0];
	}

	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/UndoCheckOut", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int UndoCheckOut(int nRepID, ref VaultRequestUndoCheckOut[] requests)
	{
		// requests is replaced from r[1] after the call.
		object[] r = Invoke("UndoCheckOut", new object[] { nRepID, requests });
		requests = (VaultRequestUndoCheckOut[])r[1];
		return (int)r[0];
	}

	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/GetUserOptions", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int GetUserOptions(int nCategoryID, ref string[] names, ref string[] values)
	{
		// Both ref arrays are sent and read back, names from r[1] and values from r[2].
		object[] r = Invoke("GetUserOptions", new object[] { nCategoryID, names, values });
		names = (string[])r[1];
		values = (string[])r[2];
		return (int)r[0];
	}

	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/GetUserOptionsEx", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int GetUserOptionsEx(int nRepID, int nCategoryID, out string[] arNames, out string[] arValues, ref NotificationCriteriaOptions nco)
	{
		// arNames and arValues are out and come first, nco is ref and comes last. Only nco joins
		// the request, yet it is r[3] in the reply, after the two outs.
		object[] r = Invoke("GetUserOptionsEx", new object[] { nRepID, nCategoryID, nco });
		arNames = (string[])r[1];
		arValues = (string[])r[2];
		nco = (NotificationCriteriaOptions)r[3];
		return (int)r[0];
	}

	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/SetUserEmailOptions", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int SetUserEmailOptions(string emailAddress, bool includeDiffs)
	{
		return (int)Invoke("SetUserEmailOptions", new object[] { emailAddress, includeDiffs })[0];
	}

	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/GetUserEmailOptions", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int GetUserEmailOptions(ref string emailAddress, ref bool includeDiffs)
	{
		// Both ref values are sent with whatever the caller passed. includeDiffs must come back as
		// a boxed bool for the unboxing cast to succeed.
		object[] r = Invoke("GetUserEmailOptions", new object[] { emailAddress, includeDiffs });
		emailAddress = (string)r[1];
		includeDiffs = (bool)r[2];
		return (int)r[0];
	}

	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/GetHistoryFavorites", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int GetHistoryFavorites(ref VaultHistoryFavorite[] vhFavs, bool bSendDetails)
	{
		// The bool after the ref array is in only, so r[1] is the array.
		object[] r = Invoke("GetHistoryFavorites", new object[] { vhFavs, bSendDetails });
		vhFavs = (VaultHistoryFavorite[])r[1];
		return (int)r[0];
	}

	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/GetHistoryFavoriteItem", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int GetHistoryFavoriteItem(int nFavID, ref VaultHistoryFavorite vhFav)
	{
		// vhFav is sent and then replaced from r[1].
		object[] r = Invoke("GetHistoryFavoriteItem", new object[] { nFavID, vhFav });
		vhFav = (VaultHistoryFavorite)r[1];
		return (int)r[0];
	}

	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/AddHistoryFavorite", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int AddHistoryFavorite(VaultHistoryFavorite hfv)
	{
		// The favorite is sent as an in value; only the status comes back.
		return (int)Invoke("AddHistoryFavorite", new object[] { hfv })[0];
	}

	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/ModifyHistoryFavorite", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int ModifyHistoryFavorite(VaultHistoryFavorite hfv)
	{
		return (int)Invoke("ModifyHistoryFavorite", new object[] { hfv })[0];
	}

	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/DeleteHistoryFavorite", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int DeleteHistoryFavorite(int[] nFavIDs)
	{
		// The whole id array travels in one call.
		return (int)Invoke("DeleteHistoryFavorite", new object[] { nFavIDs })[0];
	}

	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/SetUserOptions", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int SetUserOptions(int nCategoryID, string[] names, string[] values)
	{
		// names and values go out as two separate arrays in the order given.
		return (int)Invoke("SetUserOptions", new object[] { nCategoryID, names, values })[0];
	}

	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/SetUserOptionsAndNotificationCriteria", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int SetUserOptionsAndNotificationCriteria(int nRepID, int nCategoryID, string[] names, string[] values, UpdateNotificationCriteriaOptions unco)
	{
		// Five in values, no ref or out values, so only slot 0 is read.
		return (int)Invoke("SetUserOptionsAndNotificationCriteria", new object[] { nRepID, nCategoryID, names, values, unco })[0];
	}

	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/ListDeletedObjects", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int ListDeletedObjects(int nRepID, string directoryPath, bool recursive, ref VaultDeletedObject[] deletedlist)
	{
		// deletedlist is the fourth parameter but the only ref one, so it is r[1].
		object[] r = Invoke("ListDeletedObjects", new object[] { nRepID, directoryPath, recursive, deletedlist });
		deletedlist = (VaultDeletedObject[])r[1];
		return (int)r[0];
	}

	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/AddLabel", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int AddLabel(int nRepID, ref VaultLabelItem vLabel)
	{
		// The server's copy of the label replaces vLabel.
		object[] r = Invoke("AddLabel", new object[] { nRepID, vLabel });
		vLabel = (VaultLabelItem)r[1];
		return (int)r[0];
	}

	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/DeleteLabel", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int DeleteLabel(int nRepID, long nLabelID, string strItemPath)
	{
		// Status only.
		return (int)Invoke("DeleteLabel", new object[] { nRepID, nLabelID, strItemPath })[0];
	}

	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/ReplaceLabel", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int ReplaceLabel(int nRepID, ref VaultReplaceLabelItem vLabel)
	{
		// vLabel is replaced from r[1].
		object[] r = Invoke("ReplaceLabel", new object[] { nRepID, vLabel });
		vLabel = (VaultReplaceLabelItem)r[1];
		return (int)r[0];
	}

	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/CopyLabelByName", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int CopyLabelByName(int nRepID, string nOldLabelName, string strItemPath, string strNewName, string strLabelComment, out VaultLabelResult lRes)
	{
		// lRes is out, so five values go out and r[1] holds the result object.
		object[] r = Invoke("CopyLabelByName", new object[] { nRepID, nOldLabelName, strItemPath, strNewName, strLabelComment });
		lRes = (VaultLabelResult)r[1];
		return (int)r[0];
	}

	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/CopyLabelByID", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int CopyLabelByID(int nRepID, long nOldLabelID, string strItemPath, string strNewName, string strLabelComment, out VaultLabelResult lRes)
	{
		// Same as CopyLabelByName except that the old label is given by a long id.
		object[] r = Invoke("CopyLabelByID", new object[] { nRepID, nOldLabelID, strItemPath, strNewName, strLabelComment });
		lRes = (VaultLabelResult)r[1];
		return (int)r[0];
	}

	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/BeginHistoryQuery", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int BeginHistoryQuery(VaultHistoryQueryRequest reqHQ, int nRowLimit, ref int nRowsRetrieved, ref string strQryToken)
	{
		// nRowsRetrieved and strQryToken are ref, so both go out with their current values and
		// return as r[1] and r[2]. The token string is what GetHistoryQueryItems and
		// EndHistoryQuery take as their first argument.
		object[] r = Invoke("BeginHistoryQuery", new object[] { reqHQ, nRowLimit, nRowsRetrieved, strQryToken });
		nRowsRetrieved = (int)r[1];
		strQryToken = (string)r[2];
		return (int)r[0];
	}

	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/BeginHistoryFavoriteQuery", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int BeginHistoryFavoriteQuery(ref VaultHistoryFavorite vhFav, int nRowLimit, ref int nRowsRetrieved, ref string strQryToken)
	{
		// vhFav is also ref here, so the reply shifts by one: r[1] is the favorite, r[2] the row
		// count, r[3] the token.
		object[] r = Invoke("BeginHistoryFavoriteQuery", new object[] { vhFav, nRowLimit, nRowsRetrieved, strQryToken });
		vhFav = (VaultHistoryFavorite)r[1];
		nRowsRetrieved = (int)r[2];
		strQryToken = (string)r[3];
		return (int)r[0];
	}

	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/GetHistoryQueryItems", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int GetHistoryQueryItems(string strQryToken, int nStart, int nEnd, ref VaultHistoryItem[] vhiItems)
	{
		// nStart and nEnd are sent as given; the items come back in r[1].
		object[] r = Invoke("GetHistoryQueryItems", new object[] { strQryToken, nStart, nEnd, vhiItems });
		vhiItems = (VaultHistoryItem[])r[1];
		return (int)r[0];
	}

	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/EndHistoryQuery", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int EndHistoryQuery(string strQryToken)
	{
		// Takes the token from a Begin history query call and returns only a status.
		return (int)Invoke("EndHistoryQuery", new object[] { strQryToken })[0];
	}

	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/BeginVersionHistoryQuery", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int BeginVersionHistoryQuery(int nRepID, int nRowLimit, long nStartVersion, VaultHistoryQueryRequest hqr, ref int nRowsRetrieved, ref string strQryToken)
	{
		// Four in values precede the two refs, which return as r[1] and r[2].
		object[] r = Invoke("BeginVersionHistoryQuery", new object[] { nRepID, nRowLimit, nStartVersion, hqr, nRowsRetrieved, strQryToken });
		nRowsRetrieved = (int)r[1];
		strQryToken = (string)r[2];
		return (int)r[0];
	}

	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/BeginVersionHistoryFavoriteQuery", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int BeginVersionHistoryFavoriteQuery(ref VaultHistoryFavorite hfav, int nRepID, int nRowLimit, long nStartVersion, ref int nRowsRetrieved, ref string strQryToken)
	{
		// hfav is the first parameter and ref, so it is r[1], ahead of the row count and token.
		object[] r = Invoke("BeginVersionHistoryFavoriteQuery", new object[] { hfav, nRepID, nRowLimit, nStartVersion, nRowsRetrieved, strQryToken });
		hfav = (VaultHistoryFavorite)r[1];
		nRowsRetrieved = (int)r[2];
		strQryToken = (string)r[3];
		return (int)r[0];
	}

	/// <summary>
	/// Sent without the auth header, so it can be called before any session header is set.
	/// </summary>
	[SoapDocumentMethod(Ns + "/Ping", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int Ping()
	{
		return (int)Invoke("Ping", new object[0])[0];
	}

	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/ValidateSession", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int ValidateSession()
	{
		// Unlike Ping, this carries the header, so its status reflects whatever VaultAuthValue
		// holds.
		return (int)Invoke("ValidateSession", new object[0])[0];
	}

	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/BeginLabelQuery", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int BeginLabelQuery(int nRepID, string strItemPath, long nObjID, bool bGetRecursive, bool bGetInherited, ushort nObjTypeFlags, long nRowLimit,
		out long nRowsRetrieved, out long nRowsRetrievedRecursive, out string strQryToken)
	{
		// The three outs are not sent. nObjTypeFlags goes out as a ushort and nRowLimit as a long.
		// Both returned counts are boxed longs.
		object[] r = Invoke("BeginLabelQuery", new object[] { nRepID, strItemPath, nObjID, bGetRecursive, bGetInherited, nObjTypeFlags, nRowLimit });
		nRowsRetrieved = (long)r[1];
		nRowsRetrievedRecursive = (long)r[2];
		strQryToken = (string)r[3];
		return (int)r[0];
	}

	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/GetLabelQueryItems", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int GetLabelQueryItems(string strQryToken, int nQueryResultSet, long nBegin, long nEnd, out VaultLabelItemX[] vliItems)
	{
		// vliItems is out and comes back in r[1].
		object[] r = Invoke("GetLabelQueryItems", new object[] { strQryToken, nQueryResultSet, nBegin, nEnd });
		vliItems = (VaultLabelItemX[])r[1];
		return (int)r[0];
	}

	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/EndLabelQuery", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int EndLabelQuery(string strQryToken)
	{
		// Status only.
		return (int)Invoke("EndLabelQuery", new object[] { strQryToken })[0];
	}

	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/GetLabelStructure", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int GetLabelStructure(int nRepID, string strItemPath, ref long nLabelID, ref string strLabel, string strLabelSubPath, out string[] arLabelPaths,
		out string[] arObjLabelPaths, out long nRootID, out VaultDateTime dtLastModified, out VaultRepositoryDelta rd, out VaultFileDelta fd)
	{
		// Only nRepID, strItemPath, the two refs and strLabelSubPath are sent, in declaration
		// order. The reply has nine slots: r[1] and r[2] for the refs nLabelID and strLabel, then
		// r[3] to r[8] for the six outs in order.
		object[] r = Invoke("GetLabelStructure", new object[] { nRepID, strItemPath, nLabelID, strLabel, strLabelSubPath });
		nLabelID = (long)r[1];
		strLabel = (string)r[2];
		arLabelPaths = (string[])r[3];
		arObjLabelPaths = (string[])r[4];
		nRootID = (long)r[5];
		dtLastModified = (VaultDateTime)r[6];
		rd = (VaultRepositoryDelta)r[7];
		fd = (VaultFileDelta)r[8];
		return (int)r[0];
	}

	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/BeginDownloadLabelFiles", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int BeginDownloadLabelFiles(int nRepID, string strPathToLabelItem, long nLabelID, ref VaultRequestGetFile[] requests, ref string strDownloadID)
	{
		// Same shape as BeginDownloadFiles with two more in values first. The requests and
		// download id come back in r[1] and r[2].
		object[] r = Invoke("BeginDownloadLabelFiles", new object[] { nRepID, strPathToLabelItem, nLabelID, requests, strDownloadID });
		requests = (VaultRequestGetFile[])r[1];
		strDownloadID = (string)r[2];
		return (int)r[0];
	}

	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/PromoteLabelItems", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int PromoteLabelItems(int nRepID, string strItemPath, long nLabelID, string strLabelName, VaultLabelPromotionItem[] vlpi,
		ref VaultDateTime dtLastChange, out int nIdxFailed, out string strRootPathConflict)
	{
		// dtLastChange is the only ref value and is sent. The outs nIdxFailed and
		// strRootPathConflict follow it in r[2] and r[3].
		object[] r = Invoke("PromoteLabelItems", new object[] { nRepID, strItemPath, nLabelID, strLabelName, vlpi, dtLastChange });
		dtLastChange = (VaultDateTime)r[1];
		nIdxFailed = (int)r[2];
		strRootPathConflict = (string)r[3];
		return (int)r[0];
	}

	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/ImportPromoteLabelItems", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int ImportPromoteLabelItems(int nRepID, string strItemPath, long nLabelID, string strLabelName, VaultLabelPromotionItem[] vlpi,
		VaultDateTime labelDate, ref VaultDateTime dtLastChange, out int nIdxFailed)
	{
		// Like PromoteLabelItems, but with an extra in date and one fewer out value.
		object[] r = Invoke("ImportPromoteLabelItems", new object[] { nRepID, strItemPath, nLabelID, strLabelName, vlpi, labelDate, dtLastChange });
		dtLastChange = (VaultDateTime)r[1];
		nIdxFailed = (int)r[2];
		return (int)r[0];
	}

	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/BeginMergeBranchesHistoryQuery", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int BeginMergeBranchesHistoryQuery(VaultMergeBranchesHistoryQueryRequest mbhqr, long nRowLimit, out long nVersionRowsRetrieved,
		out string strVersionQryToken, out long nGenesisVersion, out long nLabelsRowsRetrieved, out string strLabelQryToken, out MergeMarker[] arMergeMarkers)
	{
		// Only the request object and the row limit are sent. Six out values come back in r[1] to
		// r[6], mixing long counts, token strings and the merge marker array.
		object[] r = Invoke("BeginMergeBranchesHistoryQuery", new object[] { mbhqr, nRowLimit });
		nVersionRowsRetrieved = (long)r[1];
		strVersionQryToken = (string)r[2];
		nGenesisVersion = (long)r[3];
		nLabelsRowsRetrieved = (long)r[4];
		strLabelQryToken = (string)r[5];
		arMergeMarkers = (MergeMarker[])r[6];
		return (int)r[0];
	}

	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/GetObjVerIDTreeRevOrigin", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int GetObjVerIDTreeRevOrigin(int nRepID, long[] nObjVerIDs, ref long[] nOriginTreeRevIDs)
	{
		// nOriginTreeRevIDs is ref, so whatever array is passed goes out and is replaced by r[1].
		object[] r = Invoke("GetObjVerIDTreeRevOrigin", new object[] { nRepID, nObjVerIDs, nOriginTreeRevIDs });
		nOriginTreeRevIDs = (long[])r[1];
		return (int)r[0];
	}

	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/GetFolderEntries", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int GetFolderEntries(int nRepID, long nID, long nVersion, out VaultFolderDelta vfdFolder)
	{
		// vfdFolder is out, so only the three ids are sent.
		object[] r = Invoke("GetFolderEntries", new object[] { nRepID, nID, nVersion });
		vfdFolder = (VaultFolderDelta)r[1];
		return (int)r[0];
	}

	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/ListSerialNums", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int ListSerialNums(ref string[] SNs)
	{
		// SNs is sent and replaced.
		object[] r = Invoke("ListSerialNums", new object[] { SNs });
		SNs = (string[])r[1];
		return (int)r[0];
	}

	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/ListOldSerialNums", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int ListOldSerialNums(ref string[] SNs)
	{
		// Same layout as ListSerialNums.
		object[] r = Invoke("ListOldSerialNums", new object[] { SNs });
		SNs = (string[])r[1];
		return (int)r[0];
	}

	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/FindVersionsByCRCs", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int FindVersionsByCRCs(int nRepID, ref VaultVersionByCRCRequest[] requests)
	{
		// The requests array is sent and returned in updated form.
		object[] r = Invoke("FindVersionsByCRCs", new object[] { nRepID, requests });
		requests = (VaultVersionByCRCRequest[])r[1];
		return (int)r[0];
	}

	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/Blame", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int Blame(int nRepID, string path, long startVersion, long endVersion, ref VaultBlameNode[] blames)
	{
		// blames is ref and comes back as r[1].
		object[] r = Invoke("Blame", new object[] { nRepID, path, startVersion, endVersion, blames });
		blames = (VaultBlameNode[])r[1];
		return (int)r[0];
	}

	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/SubscribeWatcher", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int SubscribeWatcher(int nRepID, string strPath, VaultWatcherType watcherType)
	{
		// Status only; watcherType is serialized as the enum it is.
		return (int)Invoke("SubscribeWatcher", new object[] { nRepID, strPath, watcherType })[0];
	}

	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/UnsubscribeWatcher", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int UnsubscribeWatcher(long objID, VaultWatcherType watcherType)
	{
		// Addresses the watcher by object id rather than by path.
		return (int)Invoke("UnsubscribeWatcher", new object[] { objID, watcherType })[0];
	}

	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/ListWatchers", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int ListWatchers(int nRepID, ref VaultWatcher[] watchers)
	{
		// watchers is replaced from r[1].
		object[] r = Invoke("ListWatchers", new object[] { nRepID, watchers });
		watchers = (VaultWatcher[])r[1];
		return (int)r[0];
	}

	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/GetPublicKey", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int GetPublicKey(ref byte[] publicKey, ref byte[] exponent)
	{
		// Both ref byte arrays are sent and replaced, publicKey from r[1] and exponent from r[2].
		object[] r = Invoke("GetPublicKey", new object[] { publicKey, exponent });
		publicKey = (byte[])r[1];
		exponent = (byte[])r[2];
		return (int)r[0];
	}

	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/BeginSaveShelveSet", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int BeginSaveShelveSet(ShelvesetDetails ss, bool bReplace, out string strShelveID)
	{
		// strShelveID is out and comes back in r[1]. EndSaveShelveSet takes that same string.
		object[] r = Invoke("BeginSaveShelveSet", new object[] { ss, bReplace });
		strShelveID = (string)r[1];
		return (int)r[0];
	}

	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/EndSaveShelveSet", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int EndSaveShelveSet(string strShelveID, out long ssid)
	{
		// ssid returns as a boxed long in r[1].
		object[] r = Invoke("EndSaveShelveSet", new object[] { strShelveID });
		ssid = (long)r[1];
		return (int)r[0];
	}

	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/DeleteShelveSet", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int DeleteShelveSet(int userid, int repid, string strShelveSetName)
	{
		// Status only.
		return (int)Invoke("DeleteShelveSet", new object[] { userid, repid, strShelveSetName })[0];
	}

	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/GetShelveSetList", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int GetShelveSetList(int userid, int repid, ref ShelvesetSummary[] ssSummaries)
	{
		// ssSummaries is replaced from r[1].
		object[] r = Invoke("GetShelveSetList", new object[] { userid, repid, ssSummaries });
		ssSummaries = (ShelvesetSummary[])r[1];
		return (int)r[0];
	}

	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/RenameShelveSet", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int RenameShelveSet(int userid, int repid, string strShelveSetName, string strNewName, ref ShelvesetSummary ssSummary)
	{
		// ssSummary is the only ref value, so it is r[1].
		object[] r = Invoke("RenameShelveSet", new object[] { userid, repid, strShelveSetName, strNewName, ssSummary });
		ssSummary = (ShelvesetSummary)r[1];
		return (int)r[0];
	}

	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/GetShelveSetDetails", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int GetShelveSetDetails(int userid, int repid, string strShelveSetName, ref ShelvesetDetails ssDetails)
	{
		// ssDetails is replaced from r[1].
		object[] r = Invoke("GetShelveSetDetails", new object[] { userid, repid, strShelveSetName, ssDetails });
		ssDetails = (ShelvesetDetails)r[1];
		return (int)r[0];
	}

	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/ChangePassword", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int ChangePassword(string strOldPass, string strNewPass)
	{
		// Both strings are sent as given in the request body.
		return (int)Invoke("ChangePassword", new object[] { strOldPass, strNewPass })[0];
	}

	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/UpdateTxComment", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int UpdateTxComment(int nRepID, long nTxID, long nObjVerID, string newComment)
	{
		// Status only.
		return (int)Invoke("UpdateTxComment", new object[] { nRepID, nTxID, nObjVerID, newComment })[0];
	}

	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/GetTxItemDetail", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int GetTxItemDetail(int nRepID, long nTxID, out int nTxUserID, out string strTxUserLogin, out string strChangeSetComment, out VaultTxDetailHistoryItem[] vtdhiItems)
	{
		// Two in values go out; four outs come back in r[1] to r[4].
		object[] r = Invoke("GetTxItemDetail", new object[] { nRepID, nTxID });
		nTxUserID = (int)r[1];
		strTxUserLogin = (string)r[2];
		strChangeSetComment = (string)r[3];
		vtdhiItems = (VaultTxDetailHistoryItem[])r[4];
		return (int)r[0];
	}

	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/GetTransactionDetail", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int GetTransactionDetail(int nRepID, long nTxID, out VaultDateTime dtTxBegin, out VaultDateTime dtTxEnd, out int nUserID, out string strLogin,
		out string strChangeSetComment, out VaultTxDetailHistoryItem[] vtdhiItems)
	{
		// Six outs come back in r[1] to r[6], in declaration order.
		object[] r = Invoke("GetTransactionDetail", new object[] { nRepID, nTxID });
		dtTxBegin = (VaultDateTime)r[1];
		dtTxEnd = (VaultDateTime)r[2];
		nUserID = (int)r[3];
		strLogin = (string)r[4];
		strChangeSetComment = (string)r[5];
		vtdhiItems = (VaultTxDetailHistoryItem[])r[6];
		return (int)r[0];
	}

	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/GetVersionHistoryQueryItems", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int GetVersionHistoryQueryItems(string strQryToken, int nStart, int nEnd, ref VaultTxHistoryItem[] vthiItems)
	{
		// vthiItems is replaced from r[1].
		object[] r = Invoke("GetVersionHistoryQueryItems", new object[] { strQryToken, nStart, nEnd, vthiItems });
		vthiItems = (VaultTxHistoryItem[])r[1];
		return (int)r[0];
	}

	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/EndVersionHistoryQuery", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int EndVersionHistoryQuery(string strQryToken)
	{
		// Status only.
		return (int)Invoke("EndVersionHistoryQuery", new object[] { strQryToken })[0];
	}

	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/CloakObject", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int CloakObject(int nRepID, string ItemPath)
	{
		// Status only.
		return (int)Invoke("CloakObject", new object[] { nRepID, ItemPath })[0];
	}

	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/UnCloakObject", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int UnCloakObject(int nRepID, string ItemPath)
	{
		// Status only.
		return (int)Invoke("UnCloakObject", new object[] { nRepID, ItemPath })[0];
	}

	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/ListCloakedObjects", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int ListCloakedObjects(int nRepID, ref string[][] CloakedObjectsArray)
	{
		// The jagged array goes out and is replaced by the server's version.
		object[] r = Invoke("ListCloakedObjects", new object[] { nRepID, CloakedObjectsArray });
		CloakedObjectsArray = (string[][])r[1];
		return (int)r[0];
	}

	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/GetRepositoryOptions", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int GetRepositoryOptions(ref VaultRepositoryOptions vOptions)
	{
		// vOptions is replaced from r[1].
		object[] r = Invoke("GetRepositoryOptions", new object[] { vOptions });
		vOptions = (VaultRepositoryOptions)r[1];
		return (int)r[0];
	}

	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/GetObjectProperties", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int GetObjectProperties(int nRepID, string strItemPath, long nObjVerID, ref VaultObjectProperties vProperties)
	{
		// vProperties is the only ref value, so it is r[1].
		object[] r = Invoke("GetObjectProperties", new object[] { nRepID, strItemPath, nObjVerID, vProperties });
		vProperties = (VaultObjectProperties)r[1];
		return (int)r[0];
	}

	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/GetExtObjectProperties", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int GetExtObjectProperties(int nRepID, string strItemPath, long nObjVerID, ref string[][] strNameValues)
	{
		// strNameValues comes back as a jagged array in r[1].
		object[] r = Invoke("GetExtObjectProperties", new object[] { nRepID, strItemPath, nObjVerID, strNameValues });
		strNameValues = (string[][])r[1];
		return (int)r[0];
	}

	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/BeginDownloadShelvedFiles", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int BeginDownloadShelvedFiles(int repid, long ssid, ref VaultRequestGetShelvedFile[] requests, ref string strDownloadID)
	{
		// requests in r[1] and the download id in r[2], as with the other Begin download calls.
		object[] r = Invoke("BeginDownloadShelvedFiles", new object[] { repid, ssid, requests, strDownloadID });
		requests = (VaultRequestGetShelvedFile[])r[1];
		strDownloadID = (string)r[2];
		return (int)r[0];
	}

	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/BeginDownloadExternalFiles", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int BeginDownloadExternalFiles(int repid, ref VaultRequestGetExternalFile[] requests, ref string strDownloadID)
	{
		// Same layout as BeginDownloadShelvedFiles but without the shelveset id.
		object[] r = Invoke("BeginDownloadExternalFiles", new object[] { repid, requests, strDownloadID });
		requests = (VaultRequestGetExternalFile[])r[1];
		strDownloadID = (string)r[2];
		return (int)r[0];
	}

	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/FindInFilesByFolder", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int FindInFilesByFolder(VaultPluginClient.FindInFilesByFolderQuery q, bool bUseExceptions, out VaultPluginClient.FindInFilesData[] arFifData)
	{
		// The query object and the bool go out; the result array is r[1].
		object[] r = Invoke("FindInFilesByFolder", new object[] { q, bUseExceptions });
		arFifData = (VaultPluginClient.FindInFilesData[])r[1];
		return (int)r[0];
	}

	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/FindInFilesByFileList", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int FindInFilesByFileList(VaultPluginClient.FindInFilesByFileListQuery q, bool bUseExceptions, out VaultPluginClient.FindInFilesData[] arFifData)
	{
		// Same layout as FindInFilesByFolder with a different query type.
		object[] r = Invoke("FindInFilesByFileList", new object[] { q, bUseExceptions });
		arFifData = (VaultPluginClient.FindInFilesData[])r[1];
		return (int)r[0];
	}

	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/SaveMergeMarker", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int SaveMergeMarker(int nRepID, long nSrcObjID, string strSrcItemPath, long nTgtObjID, string strTgtItemPath, long nStartVersion, long nEndVersion, out int nMergeMarkerID)
	{
		// Seven in values go out; the new marker id comes back as a boxed int in r[1].
		object[] r = Invoke("SaveMergeMarker", new object[] { nRepID, nSrcObjID, strSrcItemPath, nTgtObjID, strTgtItemPath, nStartVersion, nEndVersion });
		nMergeMarkerID = (int)r[1];
		return (int)r[0];
	}

	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/GetIntegrations", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int GetIntegrations(int nRepID, bool bGetActiveOnly, ref string[] integrations)
	{
		// integrations is replaced from r[1].
		object[] r = Invoke("GetIntegrations", new object[] { nRepID, bGetActiveOnly, integrations });
		integrations = (string[])r[1];
		return (int)r[0];
	}

	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/GetExternalProperties", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int GetExternalProperties(int nRepID, string path, out VaultItemExternInfo externInfo)
	{
		// externInfo is out, so only nRepID and path are sent.
		object[] r = Invoke("GetExternalProperties", new object[] { nRepID, path });
		externInfo = (VaultItemExternInfo)r[1];
		return (int)r[0];
	}

	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/GetPluginURLByName", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int GetPluginURLByName(string strPluginName, out string strURL)
	{
		// strURL comes back in r[1].
		object[] r = Invoke("GetPluginURLByName", new object[] { strPluginName });
		strURL = (string)r[1];
		return (int)r[0];
	}

	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/AuthenticateWithNotificationServer", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int AuthenticateWithNotificationServer(out int nAppNotifyEnabled, out string strNotifyServerURL, out string strAuthTicket)
	{
		// No body values are sent. Three outs return in r[1] to r[3].
		object[] r = Invoke("AuthenticateWithNotificationServer", new object[0]);
		nAppNotifyEnabled = (int)r[1];
		strNotifyServerURL = (string)r[2];
		strAuthTicket = (string)r[3];
		return (int)r[0];
	}

	[SoapHeader("VaultAuthValue")]
	[SoapDocumentMethod(Ns + "/GetNotificationCriteriaOptions", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int GetNotificationCriteriaOptions(int nRepID, out NotificationCriteriaOptions nco)
	{
		// nco comes back in r[1].
		object[] r = Invoke("GetNotificationCriteriaOptions", new object[] { nRepID });
		nco = (NotificationCriteriaOptions)r[1];
		return (int)r[0];
	}

	/// <summary>
	/// Carries no SOAP header; the Guid argument is sent in the body instead of relying on
	/// VaultAuthValue.
	/// </summary>
	[SoapDocumentMethod(Ns + "/GetRepositoryStructureDelta", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int GetRepositoryStructureDelta(Guid guidSecurityToken, int nRepID, long nBaseRevision, long nTargetRevision, out VaultRepositoryDelta rd)
	{
		// rd is out, so four values go out and the delta returns in r[1].
		object[] r = Invoke("GetRepositoryStructureDelta", new object[] { guidSecurityToken, nRepID, nBaseRevision, nTargetRevision });
		rd = (VaultRepositoryDelta)r[1];
		return (int)r[0];
	}

	/// <summary>
	/// Uploads the content of request nIndex of the open transaction or a shelveset item's
	/// file, or downloads a prepared download, through the site's VaultFileTransfer.aspx on this client's session.
	/// </summary>
	public byte[] Transfer(string strQuery, byte[] upload)
	{
		// A fresh WebClient is made and disposed on each call. Cookies outlive it because they
		// live in the shared container, not in the client.
		using (CookieWebClient wc = new CookieWebClient(CookieContainer))
		{
			// For an address ending in ".../VaultService.asmx" and strQuery "a=1", this gives
			// ".../VaultFileTransfer.aspx?a=1". Replace matches case-sensitively; if Url does not
			// contain the name, the string comes back unchanged and strQuery is never added.
			string strUrl = Url.Replace("VaultService.asmx", "VaultFileTransfer.aspx?" + strQuery);
			// A null upload makes a GET that returns the response body. Any non-null array, even
			// an empty one, makes UploadData send it as the body of a POST and returns the
			// response bytes. A non-success HTTP status surfaces as a WebException from either
			// call.
			return upload == null ? wc.DownloadData(strUrl) : wc.UploadData(strUrl, upload);
		}
	}

	/// <summary>
	/// WebClient exposes no cookie container of its own, so this subclass attaches one to each
	/// request it creates.
	/// </summary>
	private class CookieWebClient : WebClient
	{
		/// <summary>
		/// Holds the caller's CookieContainer reference, not a copy. Cookies set by transfer
		/// replies are therefore seen by later SOAP calls, and the reverse.
		/// </summary>
		private readonly CookieContainer _cookies;

		public CookieWebClient(CookieContainer cookies)
		{
			_cookies = cookies;
		}

		protected override WebRequest GetWebRequest(Uri address)
		{
			// The cast holds for http and https addresses, which produce HttpWebRequest. An
			// address with another scheme would throw InvalidCastException here.
			HttpWebRequest r = (HttpWebRequest)base.GetWebRequest(address);
			// Without this assignment WebClient would send no cookies, so the transfer request
			// would not carry the session the SOAP calls built up.
			r.CookieContainer = _cookies;
			return r;
		}
	}
}
