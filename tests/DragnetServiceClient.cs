/*
 * SOAP clients that the tests use to call two ASMX services of the started server through
 * SoapHttpClientProtocol.Invoke. Each wrapper passes its web method's name and its in or ref
 * arguments in order, then unpacks the object array that Invoke returns. Element 0 is the method's
 * return value, and the out and ref parameters follow from element 1 in declaration order. Methods
 * marked SoapHeader("Auth") send the Auth field as a header, so callers fill Auth first. The
 * second client takes a cookie container from its caller, so it runs in a session that other code
 * opened.
 */
using System.Net;
using System.Web.Services;
using System.Web.Services.Protocols;
using MantisLib;

/// <summary>
/// A SOAP client of the started DragnetWebService.asmx, for the web methods the tests call; its
/// header carries the version control server's session (VaultSessionID) or a tracker ticket.
/// </summary>
[WebServiceBinding(Name = "DragnetWebServiceSoap", Namespace = Ns)]
public class DragnetServiceClient : SoapHttpClientProtocol
{
	/// <summary>
	/// Ns is the XML namespace of every request and response and the prefix of each SOAPAction (Ns
	/// + "/" + method name); renaming a web method means changing both the attribute and the string
	/// passed to Call.
	/// </summary>
	private const string Ns = "http://www.dorlaren.com/schemas/dragnet";
	/// <summary>
	/// Serialized as the SOAP header of every method marked SoapHeader("Auth"); a call made before
	/// its fields are set sends the object's default values.
	/// </summary>
	public Mantis.VaultAuth Auth = new Mantis.VaultAuth();

	/// <summary>
	/// A fresh CookieContainer lets the client keep the cookies the service sets; without one,
	/// session cookies would be dropped between calls.
	/// </summary>
	public DragnetServiceClient(string strUrl)
	{
		Url = strUrl;
		CookieContainer = new CookieContainer();
	}

	/// <summary>
	/// Invoke looks up the SOAP description by the name it is given, so strMethod must be the name
	/// of a method of this class that carries SoapDocumentMethod; out parameters are not passed in,
	/// only in and ref values.
	/// </summary>
	private object[] Call(string strMethod, params object[] args)
	{
		return Invoke(strMethod, args);
	}

	/// <summary>
	/// The only call without the Auth header: r[0] is the status code and r[1] the ticket that the
	/// out parameter gets.
	/// </summary>
	[SoapDocumentMethod(Ns + "/LoginPlainText", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int LoginPlainText(string strLogin, string strPassword, out string strAuthTicket)
	{ object[] r = Call("LoginPlainText", strLogin, strPassword); strAuthTicket = (string)r[1]; return (int)r[0]; }

	/// <summary>
	/// The session checks return their value directly as element 0, with no status code.
	/// </summary>
	[SoapHeader("Auth"), SoapDocumentMethod(Ns + "/CheckLoggedIn", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public bool CheckLoggedIn() { return (bool)Call("CheckLoggedIn")[0]; }

	[SoapHeader("Auth"), SoapDocumentMethod(Ns + "/GetLoggedInUserID", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int GetLoggedInUserID() { return (int)Call("GetLoggedInUserID")[0]; }

	/// <summary>
	/// Like the other list calls, r[0] is the status code and r[1] the list that fills the out
	/// array.
	/// </summary>
	[SoapHeader("Auth"), SoapDocumentMethod(Ns + "/ListProjects", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int ListProjects(out MantisProject[] mProjects) { object[] r = Call("ListProjects"); mProjects = (MantisProject[])r[1]; return (int)r[0]; }

	[SoapHeader("Auth"), SoapDocumentMethod(Ns + "/GetProject", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int GetProject(int nPID, out MantisProject mProject) { object[] r = Call("GetProject", nPID); mProject = (MantisProject)r[1]; return (int)r[0]; }

	/// <summary>
	/// Add, Modify and Delete calls return only the status code in element 0.
	/// </summary>
	[SoapHeader("Auth"), SoapDocumentMethod(Ns + "/AddProject", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int AddProject(MantisProject mProject) { return (int)Call("AddProject", mProject)[0]; }

	[SoapHeader("Auth"), SoapDocumentMethod(Ns + "/ModifyProject", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int ModifyProject(MantisProject mProject) { return (int)Call("ModifyProject", mProject)[0]; }

	[SoapHeader("Auth"), SoapDocumentMethod(Ns + "/DeleteProject", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int DeleteProject(int nPID) { return (int)Call("DeleteProject", nPID)[0]; }

	/// <summary>
	/// In a document-style call the request and reply elements are named after the C# parameters,
	/// so names such as pid and nPID must keep the service's spelling, even where they differ
	/// between methods.
	/// </summary>
	[SoapHeader("Auth"), SoapDocumentMethod(Ns + "/ListUsers", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int ListUsers(int pid, out MantisUser[] mUsers) { object[] r = Call("ListUsers", pid); mUsers = (MantisUser[])r[1]; return (int)r[0]; }

	[SoapHeader("Auth"), SoapDocumentMethod(Ns + "/ListMilestones", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int ListMilestones(int pid, out MantisMilestone[] mMilestones) { object[] r = Call("ListMilestones", pid); mMilestones = (MantisMilestone[])r[1]; return (int)r[0]; }

	/// <summary>
	/// Project id first, then milestone id; the arguments are sent in the order the method declares
	/// them.
	/// </summary>
	[SoapHeader("Auth"), SoapDocumentMethod(Ns + "/GetMilestone", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int GetMilestone(int nPID, int nMID, out MantisMilestone mMilestone) { object[] r = Call("GetMilestone", nPID, nMID); mMilestone = (MantisMilestone)r[1]; return (int)r[0]; }

	[SoapHeader("Auth"), SoapDocumentMethod(Ns + "/AddMilestone", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int AddMilestone(int nPID, MantisMilestone mMilestone) { return (int)Call("AddMilestone", nPID, mMilestone)[0]; }

	[SoapHeader("Auth"), SoapDocumentMethod(Ns + "/ModifyMilestone", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int ModifyMilestone(int nPID, MantisMilestone mMilestone) { return (int)Call("ModifyMilestone", nPID, mMilestone)[0]; }

	[SoapHeader("Auth"), SoapDocumentMethod(Ns + "/DeleteMilestone", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int DeleteMilestone(int pid, int mid) { return (int)Call("DeleteMilestone", pid, mid)[0]; }

	[SoapHeader("Auth"), SoapDocumentMethod(Ns + "/ListCategories", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int ListCategories(int pid, out MantisCategory[] mCategories) { object[] r = Call("ListCategories", pid); mCategories = (MantisCategory[])r[1]; return (int)r[0]; }

	[SoapHeader("Auth"), SoapDocumentMethod(Ns + "/GetCategory", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int GetCategory(int nPID, int nCID, out MantisCategory mCategory) { object[] r = Call("GetCategory", nPID, nCID); mCategory = (MantisCategory)r[1]; return (int)r[0]; }

	[SoapHeader("Auth"), SoapDocumentMethod(Ns + "/AddCategory", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int AddCategory(int nPID, MantisCategory mCategory) { return (int)Call("AddCategory", nPID, mCategory)[0]; }

	[SoapHeader("Auth"), SoapDocumentMethod(Ns + "/ModifyCategory", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int ModifyCategory(int nPID, MantisCategory mCategory) { return (int)Call("ModifyCategory", nPID, mCategory)[0]; }

	[SoapHeader("Auth"), SoapDocumentMethod(Ns + "/DeleteCategory", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int DeleteCategory(int pid, int cid) { return (int)Call("DeleteCategory", pid, cid)[0]; }

	[SoapHeader("Auth"), SoapDocumentMethod(Ns + "/ListStatusValues", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int ListStatusValues(out MantisStatus[] statusValues) { object[] r = Call("ListStatusValues"); statusValues = (MantisStatus[])r[1]; return (int)r[0]; }

	[SoapHeader("Auth"), SoapDocumentMethod(Ns + "/ListTypes", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int ListTypes(out MantisItemType[] types) { object[] r = Call("ListTypes"); types = (MantisItemType[])r[1]; return (int)r[0]; }

	[SoapHeader("Auth"), SoapDocumentMethod(Ns + "/ListPlatforms", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int ListPlatforms(out MantisPlatform[] platforms) { object[] r = Call("ListPlatforms"); platforms = (MantisPlatform[])r[1]; return (int)r[0]; }

	[SoapHeader("Auth"), SoapDocumentMethod(Ns + "/ListPriorities", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int ListPriorities(out MantisPriority[] priorities) { object[] r = Call("ListPriorities"); priorities = (MantisPriority[])r[1]; return (int)r[0]; }

	[SoapHeader("Auth"), SoapDocumentMethod(Ns + "/ListCustomLabels", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int ListCustomLabels(out MantisCustomLabel[] values) { object[] r = Call("ListCustomLabels"); values = (MantisCustomLabel[])r[1]; return (int)r[0]; }

	/// <summary>
	/// Two out arrays come back as r[1] and r[2], in declaration order.
	/// </summary>
	[SoapHeader("Auth"), SoapDocumentMethod(Ns + "/ListTimeUnitsAndTimeLogTypes", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int ListTimeUnitsAndTimeLogTypes(out MantisTimeUnit[] arTimeUnits, out MantisTimeLogType[] arTimeLogTypes)
	{ object[] r = Call("ListTimeUnitsAndTimeLogTypes"); arTimeUnits = (MantisTimeUnit[])r[1]; arTimeLogTypes = (MantisTimeLogType[])r[2]; return (int)r[0]; }

	/// <summary>
	/// The ref item is sent to the service, then replaced by the item the reply returns in r[1].
	/// </summary>
	[SoapHeader("Auth"), SoapDocumentMethod(Ns + "/AddItem2", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int AddItem2(ref MantisItem item) { object[] r = Call("AddItem2", item); item = (MantisItem)r[1]; return (int)r[0]; }

	[SoapHeader("Auth"), SoapDocumentMethod(Ns + "/ModifyItem", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int ModifyItem(MantisItem mItem) { return (int)Call("ModifyItem", mItem)[0]; }

	/// <summary>
	/// Takes the full-detail form of an item together with the comment to add.
	/// </summary>
	[SoapHeader("Auth"), SoapDocumentMethod(Ns + "/ModifyItemFromSCC", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int ModifyItemFromSCC(MantisItemFullDetail mItem, MantisItemComment comment) { return (int)Call("ModifyItemFromSCC", mItem, comment)[0]; }

	[SoapHeader("Auth"), SoapDocumentMethod(Ns + "/BatchModifyItems", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int BatchModifyItems(MantisItem[] items, MantisItemComment comment) { return (int)Call("BatchModifyItems", items, comment)[0]; }

	/// <summary>
	/// Returns an int array as element 0 rather than a status code with an out value; bResolve is
	/// sent as the third argument.
	/// </summary>
	[SoapHeader("Auth"), SoapDocumentMethod(Ns + "/UpdateItemsFromSCC", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int[] UpdateItemsFromSCC(int[] itemIDs, MantisItemComment comment, bool bResolve) { return (int[])Call("UpdateItemsFromSCC", itemIDs, comment, bResolve)[0]; }

	[SoapHeader("Auth"), SoapDocumentMethod(Ns + "/AddCheckinComments", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int[] AddCheckinComments(MantisItem[] mItems, MantisItemComment comment) { return (int[])Call("AddCheckinComments", mItems, comment)[0]; }

	/// <summary>
	/// The answer is the bool in element 0.
	/// </summary>
	[SoapHeader("Auth"), SoapDocumentMethod(Ns + "/IsItemIDValid", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public bool IsItemIDValid(int itemid) { return (bool)Call("IsItemIDValid", itemid)[0]; }

	[SoapHeader("Auth"), SoapDocumentMethod(Ns + "/ListItemForEdit", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int ListItemForEdit(int itemid, out MantisItem item) { object[] r = Call("ListItemForEdit", itemid); item = (MantisItem)r[1]; return (int)r[0]; }

	[SoapHeader("Auth"), SoapDocumentMethod(Ns + "/ListItemFullDetails", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int ListItemFullDetails(int itemID, out MantisItemFullDetail mItem) { object[] r = Call("ListItemFullDetails", itemID); mItem = (MantisItemFullDetail)r[1]; return (int)r[0]; }

	/// <summary>
	/// Items come back in r[1] and the clouds in r[2]; bSendDetails is passed as given.
	/// </summary>
	[SoapHeader("Auth"), SoapDocumentMethod(Ns + "/ListOpenItems", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int ListOpenItems(int pid, bool bSendDetails, out MantisItemExpanded[] meiColl, out CloudColl clouds)
	{ object[] r = Call("ListOpenItems", pid, bSendDetails); meiColl = (MantisItemExpanded[])r[1]; clouds = (CloudColl)r[2]; return (int)r[0]; }

	[SoapHeader("Auth"), SoapDocumentMethod(Ns + "/ListMyOpenItems", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int ListMyOpenItems(int pid, bool bSendDetails, out MantisItemExpanded[] meiColl, out CloudColl clouds)
	{ object[] r = Call("ListMyOpenItems", pid, bSendDetails); meiColl = (MantisItemExpanded[])r[1]; clouds = (CloudColl)r[2]; return (int)r[0]; }

	[SoapHeader("Auth"), SoapDocumentMethod(Ns + "/AddItemComment", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int AddItemComment(MantisItem item, MantisItemComment comment) { return (int)Call("AddItemComment", item, comment)[0]; }

	[SoapHeader("Auth"), SoapDocumentMethod(Ns + "/ModifyItemComment", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int ModifyItemComment(MantisItemComment comment) { return (int)Call("ModifyItemComment", comment)[0]; }

	[SoapHeader("Auth"), SoapDocumentMethod(Ns + "/DeleteItemComment", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int DeleteItemComment(int itemid, int commentid) { return (int)Call("DeleteItemComment", itemid, commentid)[0]; }

	[SoapHeader("Auth"), SoapDocumentMethod(Ns + "/ListAttachmentInfo", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int ListAttachmentInfo(int msgID, int attId, out MantisItemAttachmentFullDetail maifd)
	{ object[] r = Call("ListAttachmentInfo", msgID, attId); maifd = (MantisItemAttachmentFullDetail)r[1]; return (int)r[0]; }

	[SoapHeader("Auth"), SoapDocumentMethod(Ns + "/ListItemAudit", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int ListItemAudit(int itemid, out AuditTrail[] auditTrail) { object[] r = Call("ListItemAudit", itemid); auditTrail = (AuditTrail[])r[1]; return (int)r[0]; }

	[SoapHeader("Auth"), SoapDocumentMethod(Ns + "/QueryItems", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int QueryItems(MantisItemQueryFilter qf, bool sendDetails, out MantisItemExpanded[] items, out CloudColl clouds)
	{ object[] r = Call("QueryItems", qf, sendDetails); items = (MantisItemExpanded[])r[1]; clouds = (CloudColl)r[2]; return (int)r[0]; }

	/// <summary>
	/// sq is sent along with the name and filter, then replaced by the saved query from r[1].
	/// </summary>
	[SoapHeader("Auth"), SoapDocumentMethod(Ns + "/SaveQuery", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int SaveQuery(string name, MantisItemQueryFilter qf, ref SavedQuery sq) { object[] r = Call("SaveQuery", name, qf, sq); sq = (SavedQuery)r[1]; return (int)r[0]; }

	[SoapHeader("Auth"), SoapDocumentMethod(Ns + "/GetSavedQuery", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int GetSavedQuery(int qid, ref SavedQuery query) { object[] r = Call("GetSavedQuery", qid, query); query = (SavedQuery)r[1]; return (int)r[0]; }

	/// <summary>
	/// The array passed by ref goes into the request and is replaced by the one in the reply.
	/// </summary>
	[SoapHeader("Auth"), SoapDocumentMethod(Ns + "/ListSavedQueries", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int ListSavedQueries(int pid, ref SavedQuery[] queries) { object[] r = Call("ListSavedQueries", pid, queries); queries = (SavedQuery[])r[1]; return (int)r[0]; }

	[SoapHeader("Auth"), SoapDocumentMethod(Ns + "/ModifyQuery", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int ModifyQuery(SavedQuery sq) { return (int)Call("ModifyQuery", sq)[0]; }

	[SoapHeader("Auth"), SoapDocumentMethod(Ns + "/DeleteQuery", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int DeleteQuery(int qid) { return (int)Call("DeleteQuery", qid)[0]; }

	/// <summary>
	/// The ref query comes before the two out values, so r[1] is the query, r[2] the items and r[3]
	/// the clouds.
	/// </summary>
	[SoapHeader("Auth"), SoapDocumentMethod(Ns + "/RunSavedQuery", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int RunSavedQuery(int qid, bool sendDetails, ref SavedQuery sq, out MantisItemExpanded[] items, out CloudColl clouds)
	{ object[] r = Call("RunSavedQuery", qid, sendDetails, sq); sq = (SavedQuery)r[1]; items = (MantisItemExpanded[])r[2]; clouds = (CloudColl)r[3]; return (int)r[0]; }

	[SoapHeader("Auth"), SoapDocumentMethod(Ns + "/ListSummaries", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int ListSummaries(int pid, string summaryColumn, out MilestoneSummary[] summaries) { object[] r = Call("ListSummaries", pid, summaryColumn); summaries = (MilestoneSummary[])r[1]; return (int)r[0]; }

	[SoapHeader("Auth"), SoapDocumentMethod(Ns + "/ListAtAGlance", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int ListAtAGlance(int pid, out MilestoneAaG[] ataglance) { object[] r = Call("ListAtAGlance", pid); ataglance = (MilestoneAaG[])r[1]; return (int)r[0]; }

	/// <summary>
	/// The out value is a jagged array, one inner array of tag entries per group.
	/// </summary>
	[SoapHeader("Auth"), SoapDocumentMethod(Ns + "/GetOpenItemTags", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public int GetOpenItemTags(int projID, bool bOrderFlatAlpha, int pageBy, out CloudItem[][] cloudItems)
	{ object[] r = Call("GetOpenItemTags", projID, bOrderFlatAlpha, pageBy); cloudItems = (CloudItem[][])r[1]; return (int)r[0]; }
}

/// <summary>
/// A SOAP client of the started ScriptingWebServices.asmx; it shares the tracker's session cookie.
/// </summary>
[WebServiceBinding(Name = "ScriptingWebServicesSoap", Namespace = Ns)]
public class ScriptingServiceClient : SoapHttpClientProtocol
{
	/// <summary>
	/// This service has its own namespace, used the same way for SOAPActions and message elements.
	/// </summary>
	private const string Ns = "http://www.dorlaren.com/schemas/vaultproscript";

	/// <summary>
	/// The container is used as given, not copied, so this client sends whatever session cookies it
	/// holds and shares any new ones with the container's other users.
	/// </summary>
	public ScriptingServiceClient(string strUrl, CookieContainer cookies)
	{
		Url = strUrl;
		CookieContainer = cookies;
	}

	/// <summary>
	/// No Auth header is sent, so the session comes only from the shared cookies; contextKey is
	/// passed through unchanged.
	/// </summary>
	[SoapDocumentMethod(Ns + "/GetItemDetails", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public string GetItemDetails(string contextKey) { return (string)Invoke("GetItemDetails", new object[] { contextKey })[0]; }

	/// <summary>
	/// Arguments go in the order prefixText, count, contextKey, and the string array is element 0.
	/// </summary>
	[SoapDocumentMethod(Ns + "/GetAutoCompleteTags", RequestNamespace = Ns, ResponseNamespace = Ns)]
	public string[] GetAutoCompleteTags(string prefixText, int count, string contextKey)
	{ return (string[])Invoke("GetAutoCompleteTags", new object[] { prefixText, count, contextKey })[0]; }
}
