/*
 * Exposes SOAP web methods that check the caller's token and then forward the request to
 * VaultServiceAPI or VaultAdminServiceAPI: password changes, transaction comments and details,
 * paging and closing of history queries, cloaking, and reads of repository and object properties.
 * Every method runs the same sequence: VaultServiceSystem.ValidateToken checks the required
 * _authHdr header, a start message is logged, the work yields an int status, the outcome is logged
 * at Information for S_OK and at Error otherwise, and any status other than S_OK is thrown as a
 * VaultSoapException carrying that code. The "finished" message is logged only after a successful
 * status, so a start line with no matching finish marks a failed call. The two history-query
 * methods share one Hashtable of open queries, kept in session state under "HistoryQueries" and
 * keyed by query token.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Xml.Schema;
using System.Web;
using System.Web.Hosting;
using System.Web.Configuration;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Web.SessionState;
using System.Reflection;
using System.Collections.Generic;
using VaultServiceBase;
using VaultLib;
using VaultServiceAPILib;

namespace VaultService
{
	/// <summary>
	/// <para>The VaultService class provides methods used to communicate with a specific
	/// Janus server. The Vault web service is the means by which the Vault Client, 
	/// and custom applications access data and perform actions on the Vault Server. The web 
	/// methods in this class encapsulate the core functionality of Vault.</para>
	/// <para>Each Vault Server instance makes available a special set of administrative 
	/// web methods that interact directly with that server instance. In this documentation 
	/// these web methods are considered administrative; however, end users must possess a 
	/// valid Vault user account, as well as a valid Vault login session in order to successful 
	/// call these methods.</para>
	/// <para>The administrative web methods let developers perform advanced tasks like managing 
	/// repositories and users. However, these methods interact with the Janus server on which 
	/// they reside. For tasks that require access to multiple servers, the XxxAdminService 
	/// collection of classes provides a single web method to call the necessary administrative 
	/// web methods from multiple Vault Server instances.</para>
	/// </summary>
	public partial class VaultService : WebService
	{
		/// <summary>
		/// Changes the session user's password. The user ID and login come from the session, so
		/// only the old and new passwords are taken from the request.
		/// </summary>
		[WebMethod(EnableSession = true, Description = "Change a user's password")]		// do not localize
		[SoapHeaderAttribute("_authHdr", Direction = SoapHeaderDirection.In, Required = true)]
		public int ChangePassword(string strOldPass, string strNewPass)
		{
			string s = string.Empty;

			// The starting 1 never reaches the status check, because the API call either assigns
			// nRetVal or one of the catches below throws.
			int nRetVal = 1;
			
			// Inbound authentication.
			try
			{
				// Runs before anything else. A failed check is logged and rethrown with the
				// exception's message rather than its status code. Exceptions of any other type
				// from ValidateToken are not caught here.
				VaultServiceSystem.ValidateToken(_authHdr);
			}
			catch (VaultAuthException vae)
			{
				s = VaultServiceAPISystem.GetErrorString(vae.StatusCode);
				VaultServiceAPISystem.LogMessage(VaultLogEntryType.Error, s);
				throw new VaultSoapException(vae.Message);
			}

			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Information,
				"ASMX: " + MethodInfo.GetCurrentMethod().Name + " started.");				// do not localize

			try
			{
				// GetSessionUserID and GetLogin are read only after the token check has succeeded.
				nRetVal = VaultServiceAPI.ChangePassword(VaultServiceAPISystem.GetSessionUserID(),
					VaultServiceAPISystem.GetLogin(), strOldPass, strNewPass);
			}
			catch (VaultDbException vdbe)
			{
				// A database error becomes a SOAP fault carrying its status code. This catch must
				// stay ahead of the general catch, which would otherwise take the error and pass
				// on only its message.
				s = VaultServiceAPISystem.GetErrorString(vdbe.StatusCode);
				VaultServiceAPISystem.LogMessage(VaultLogEntryType.Error, s);
				throw new VaultSoapException(vdbe.StatusCode);
			}
			catch(Exception ex)
			{
				// Any other failure is logged with the full exception and surfaced with just its
				// message.
				VaultServiceAPISystem.LogException(ex);
				throw new VaultSoapException(ex.Message);
			}

			// The log text is this method's event name followed by the description of the returned
			// code, so success and failure each produce one line.
			s = VaultServiceAPISystem.GetLogEvent("ChangePassword") + VaultServiceAPISystem.GetErrorString(nRetVal);		// do not localize
			VaultServiceAPISystem.LogMessage((nRetVal == (int)VaultStatusCode.S_OK) ? VaultLogEntryType.Information : VaultLogEntryType.Error, s);

			// A status other than S_OK is thrown, not returned, so a normal return from this
			// method always carries S_OK.
			if (nRetVal != (int)VaultStatusCode.S_OK)
				throw new VaultSoapException(nRetVal);

			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Information,
				"ASMX: " + MethodInfo.GetCurrentMethod().Name + " finished.");				// do not localize

			return nRetVal;
			
		} //ChangePassword()


		/// <summary>
		/// Passes the repository, transaction, object version and new comment to
		/// VaultServiceAPI.UpdateTxComment, together with the session user's ID. There is no
		/// try/catch around that call, so an exception from it reaches the SOAP layer as thrown and
		/// without an error log line.
		/// </summary>
		[WebMethod(EnableSession = true, Description = "Update the comment for a given transaction or transaction item")]		// do not localize
		[SoapHeaderAttribute("_authHdr", Direction = SoapHeaderDirection.In, Required = true)]
		public int UpdateTxComment(int nRepID, long nTxID, long nObjVerID, string newComment)
		{
			string s = string.Empty;
			
			// Inbound authentication.
			try
			{
				VaultServiceSystem.ValidateToken(_authHdr);
			}
			catch (VaultAuthException vaex)
			{
				s = VaultServiceAPISystem.GetErrorString(vaex.StatusCode);
				VaultServiceAPISystem.LogMessage(VaultLogEntryType.Error, s);
				throw new VaultSoapException(vaex.Message);
			}

			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Information,
				"ASMX: " + MethodInfo.GetCurrentMethod().Name + " started.");				// do not localize

			int nUserID = VaultServiceAPISystem.GetSessionUserID();

			// The API takes the session user ID between nTxID and nObjVerID, which differs from
			// the order of this method's own parameters.
			int nRetVal = VaultServiceAPI.UpdateTxComment(
				nRepID, nTxID, nUserID, nObjVerID, newComment);

			s = VaultServiceAPISystem.GetLogEvent("UpdateTxComment") + VaultServiceAPISystem.GetErrorString(nRetVal);		// do not localize
			VaultServiceAPISystem.LogMessage((nRetVal == (int)VaultStatusCode.S_OK) ? VaultLogEntryType.Information : VaultLogEntryType.Error, s);

			if (nRetVal != (int)VaultStatusCode.S_OK)
				throw new VaultSoapException(nRetVal);

			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Information,
				"ASMX: " + MethodInfo.GetCurrentMethod().Name + " finished.");				// do not localize

			return nRetVal;
		}

		/// <summary>
		/// Returns the user and login recorded for transaction nTxID, its change set comment and
		/// its item list, all filled by the API through out arguments.
		/// </summary>
		[WebMethod(EnableSession = true, Description = "Get the detail about a repository's transaction")]		// do not localize
		[SoapHeaderAttribute("_authHdr", Direction = SoapHeaderDirection.In, Required = true)]
		public int GetTxItemDetail(
			int nRepID,
			long nTxID,
			out int nTxUserID,
			out string strTxUserLogin,
			out string strChangeSetComment,
			out VaultTxDetailHistoryItem[] vtdhiItems)
		{
			string s = string.Empty;

			// vtdhiItems is preset to null so it stays null after a failure or when no collection
			// comes back. The API call assigns the other out values itself.
			vtdhiItems = null;
			
			// Inbound authentication.
			try
			{
				VaultServiceSystem.ValidateToken(_authHdr);
			}
			catch (VaultAuthException vaex)
			{
				s = VaultServiceAPISystem.GetErrorString(vaex.StatusCode);
				VaultServiceAPISystem.LogMessage(VaultLogEntryType.Error, s);
				throw new VaultSoapException(vaex.Message);
			}

			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Information,
				"ASMX: " + MethodInfo.GetCurrentMethod().Name + " started.");				// do not localize

			int nUserID = VaultServiceAPISystem.GetSessionUserID();

			VaultTxDetailHistoryItemColl coll = null;
			VaultDateTime dtDateTime = VaultDate.EmptyDate();
			VaultDateTime dtDateTimeOriginal = VaultDate.EmptyDate();

			// The session user ID is the requester. nTxUserID and strTxUserLogin are outputs that
			// receive the transaction's own user.
			int nRetVal = VaultServiceAPI.GetTxItemDetail(nRepID, nUserID, nTxID, out dtDateTime, out dtDateTimeOriginal,
				out nTxUserID, out strTxUserLogin, out strChangeSetComment, out coll);

			// The collection is copied into a typed array only on success. S_OK with a null
			// collection leaves vtdhiItems null, so the caller gets an empty answer rather than an
			// error.
			if ((nRetVal == (int)VaultStatusCode.S_OK) && (coll != null))
				vtdhiItems = (VaultTxDetailHistoryItem[])coll.ToArray(typeof(VaultTxDetailHistoryItem));

			s = VaultServiceAPISystem.GetLogEvent("GetTxItemDetail") + VaultServiceAPISystem.GetErrorString(nRetVal);		// do not localize
			VaultServiceAPISystem.LogMessage((nRetVal == (int)VaultStatusCode.S_OK) ? VaultLogEntryType.Information : VaultLogEntryType.Error, s);

			if (nRetVal != (int)VaultStatusCode.S_OK)
				throw new VaultSoapException(nRetVal);

			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Information,
				"ASMX: " + MethodInfo.GetCurrentMethod().Name + " finished.");				// do not localize

			return nRetVal;

		} //GetTxItemDetail()

		/// <summary>
		/// Uses the same backend call as GetTxItemDetail, but also hands the transaction begin and
		/// end times back to the caller.
		/// </summary>
		[WebMethod(EnableSession = true, Description = "Get the detail about a repository's transaction")]		// do not localize
		[SoapHeaderAttribute("_authHdr", Direction = SoapHeaderDirection.In, Required = true)]
		public int GetTransactionDetail(
			int nRepID,
			long nTxID,
			out VaultDateTime dtTxBegin,
			out VaultDateTime dtTxEnd,
			out int nUserID,
			out string strLogin,
			out string strChangeSetComment,
			out VaultTxDetailHistoryItem[] vtdhiItems)
		{
			string s = string.Empty;

			// These defaults for every out value are overwritten by the API call below through its
			// own out arguments.
			nUserID = 0;
			strLogin = "";
			dtTxBegin = dtTxEnd = VaultDate.EmptyDate();
			strChangeSetComment = "";

			vtdhiItems = null;

			// Inbound authentication.
			try
			{
				VaultServiceSystem.ValidateToken(_authHdr);
			}
			catch (VaultAuthException vaex)
			{
				s = VaultServiceAPISystem.GetErrorString(vaex.StatusCode);
				VaultServiceAPISystem.LogMessage(VaultLogEntryType.Error, s);
				throw new VaultSoapException(vaex.Message);
			}

			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Information,
				"ASMX: " + MethodInfo.GetCurrentMethod().Name + " started.");				// do not localize

			int SessionUserID = VaultServiceAPISystem.GetSessionUserID();

			VaultTxDetailHistoryItemColl coll = null;

			// Here nUserID is an output that receives the transaction's user, while SessionUserID
			// carries the requester.
			int nRetVal = VaultServiceAPI.GetTxItemDetail(nRepID, SessionUserID, nTxID, out dtTxBegin, out dtTxEnd,
				out nUserID, out strLogin, out strChangeSetComment, out coll);

			if ((nRetVal == (int)VaultStatusCode.S_OK) && (coll != null))
				vtdhiItems = (VaultTxDetailHistoryItem[])coll.ToArray(typeof(VaultTxDetailHistoryItem));

			s = VaultServiceAPISystem.GetLogEvent("GetTxItemDetail") + VaultServiceAPISystem.GetErrorString(nRetVal);		// do not localize
			VaultServiceAPISystem.LogMessage((nRetVal == (int)VaultStatusCode.S_OK) ? VaultLogEntryType.Information : VaultLogEntryType.Error, s);

			if (nRetVal != (int)VaultStatusCode.S_OK)
				throw new VaultSoapException(nRetVal);

			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Information,
				"ASMX: " + MethodInfo.GetCurrentMethod().Name + " finished.");				// do not localize

			return nRetVal;

		} //GetTransactionDetail()

		/// <summary>
		/// Reads items nStart to nEnd from a history query opened earlier in this session and
		/// identified by strQryToken. The API fills vthiItems through ref.
		/// </summary>
		[WebMethod(EnableSession = true, Description = "Retrieve a range of items from an open version history query on the server")]		// do not localize
		[SoapHeaderAttribute("_authHdr", Direction = SoapHeaderDirection.In, Required = true)]
		public int GetVersionHistoryQueryItems(string strQryToken, int nStart, int nEnd, ref VaultTxHistoryItem[] vthiItems)
		{
			string s = string.Empty;

			// Inbound authentication.
			try
			{
				VaultServiceSystem.ValidateToken(_authHdr);
			}
			catch (VaultAuthException vaex)
			{
				s = VaultServiceAPISystem.GetErrorString(vaex.StatusCode);
				VaultServiceAPISystem.LogMessage(VaultLogEntryType.Error, s);
				// Unlike the methods above, an authentication failure here produces a fault
				// carrying the status code, not the message.
				throw new VaultSoapException(vaex.StatusCode);
			}

			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Information,
				"ASMX: " + MethodInfo.GetCurrentMethod().Name + " started.");				// do not localize

			int SessionUserID = VaultServiceAPISystem.GetSessionUserID();

			// The value 2300 stays unchanged when the session has no query table, the token is
			// null or empty, or no query is stored under the token. It then reaches the log and
			// the status check as is.
			int nRetVal = 2300;

			// Queries are kept in session state, so a token resolves only within the session that
			// opened the query.
			Hashtable tblQueries = (Hashtable)Session["HistoryQueries"];
			if ((tblQueries != null) && (strQryToken != null) && (strQryToken.Length > 0))
			{
				// The query is looked up and read while holding the table's lock, and
				// EndVersionHistoryQuery removes and disposes it under the same lock. A query
				// therefore cannot be disposed while items are being read from it.
				lock (tblQueries)
				{
					VaultIntHistoryQuery q = (VaultIntHistoryQuery)tblQueries[strQryToken];
					if (q != null)
					{
						nRetVal = VaultServiceAPI.GetVersionHistoryQueryItems(q, nStart, nEnd, ref vthiItems);
					}
				}
			}

			s = VaultServiceAPISystem.GetLogEvent("GetVersionHistoryQueryItems") + VaultServiceAPISystem.GetErrorString(nRetVal);		// do not localize
			VaultServiceAPISystem.LogMessage((nRetVal == (int)VaultStatusCode.S_OK) ? VaultLogEntryType.Information : VaultLogEntryType.Error, s);

			if (nRetVal != (int)VaultStatusCode.S_OK)
				throw new VaultSoapException(nRetVal);

			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Information,
				"ASMX: " + MethodInfo.GetCurrentMethod().Name + " finished.");				// do not localize

			return nRetVal;

		} //GetVersionHistoryQueryItems()

		/// <summary>
		/// Closes an open history query by removing it from the session table and disposing it.
		/// Ending the same token twice finds nothing the second time and leaves the starting code
		/// 2300.
		/// </summary>
		[WebMethod(EnableSession = true, Description = "Close a version history query on the server")]		// do not localize
		[SoapHeaderAttribute("_authHdr", Direction = SoapHeaderDirection.In, Required = true)]
		public int EndVersionHistoryQuery(string strQryToken)
		{
			string s = string.Empty;

			// Inbound authentication.
			try
			{
				VaultServiceSystem.ValidateToken(_authHdr);
			}
			catch (VaultAuthException vaex)
			{
				s = VaultServiceAPISystem.GetErrorString(vaex.StatusCode);
				VaultServiceAPISystem.LogMessage(VaultLogEntryType.Error, s);
				throw new VaultSoapException(vaex.StatusCode);
			}

			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Information,
				"ASMX: " + MethodInfo.GetCurrentMethod().Name + " started.");				// do not localize

			int SessionUserID = VaultServiceAPISystem.GetSessionUserID();

			int nRetVal = 2300;

			Hashtable tblQueries = (Hashtable)Session["HistoryQueries"];
			if ((tblQueries != null) && (strQryToken != null) && (strQryToken.Length > 0))
			{
				lock (tblQueries)
				{
					VaultIntHistoryQuery q = (VaultIntHistoryQuery)tblQueries[strQryToken];
					if (q != null)
					{
						nRetVal = (int)VaultStatusCode.S_OK;
						// The query is removed before it is disposed, and both steps happen under
						// the lock. After disposal, no other request on this table can find the
						// query.
						tblQueries.Remove(strQryToken);

						// The query is disposed of inside the lock.
						q.Dispose();
						q = null;
					}
				}
			}

			s = VaultServiceAPISystem.GetLogEvent("EndVersionHistoryQuery") + VaultServiceAPISystem.GetErrorString(nRetVal);		// do not localize
			VaultServiceAPISystem.LogMessage((nRetVal == (int)VaultStatusCode.S_OK) ? VaultLogEntryType.Information : VaultLogEntryType.Error, s);

			if (nRetVal != (int)VaultStatusCode.S_OK)
				throw new VaultSoapException(nRetVal);

			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Information,
				"ASMX: " + MethodInfo.GetCurrentMethod().Name + " finished.");				// do not localize

			return nRetVal;

		} //EndVersionHistoryQuery()

		#region Admin_methods

		/// <summary>
		/// Returns the session user's cloaked objects in repository nRepID as an array of string
		/// arrays, built from the name-value collection the API fills.
		/// </summary>
		[WebMethod(EnableSession = true, Description = "list all cloaked objects for a user in a repository.")]		// do not localize
		[SoapHeaderAttribute("_authHdr", Direction = SoapHeaderDirection.In, Required = true)]
		public int ListCloakedObjects(int nRepID, ref string[][] CloakedObjectsArray)
		{
			string s = string.Empty;
			// The value 1005 never reaches the status check, because the API call overwrites it or
			// the catch throws.
			int nRetVal = 1005;

			// Inbound authentication.
			try
			{
				VaultServiceSystem.ValidateToken(_authHdr);
			}
			catch (VaultAuthException vaex)
			{
				s = VaultServiceAPISystem.GetErrorString(vaex.StatusCode);
				VaultServiceAPISystem.LogMessage(VaultLogEntryType.Error, s);
				throw new VaultSoapException(vaex.StatusCode);
			}

			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Information,
				"ASMX: " + MethodInfo.GetCurrentMethod().Name + " started.");				// do not localize

			int nUserID = VaultServiceAPISystem.GetSessionUserID();



			try
			{
				VaultNameValueCollection coll = null;
				nRetVal = VaultServiceAPI.ListCloakedObjects(nRepID, nUserID, ref coll);
				// The collection is converted only for a result of 0. Otherwise
				// CloakedObjectsArray is left as the caller sent it.
				if (nRetVal == 0)
				{
					CloakedObjectsArray = coll.GetNameValuesArray();
				}
			}
			catch (Exception Exc)
			{
				// There is no separate VaultDbException branch here, so database errors also come
				// back with only their message.
				VaultServiceAPISystem.LogException(Exc);
				throw new VaultSoapException(Exc.Message);
			}

			s = VaultServiceAPISystem.GetLogEvent("ListCloakedObjects") + VaultServiceAPISystem.GetErrorString(nRetVal);		// do not localize
			VaultServiceAPISystem.LogMessage((nRetVal == (int)VaultStatusCode.S_OK) ? VaultLogEntryType.Information : VaultLogEntryType.Error, s);

			if (nRetVal != (int)VaultStatusCode.S_OK)
				throw new VaultSoapException(nRetVal);

			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Information,
				"ASMX: " + MethodInfo.GetCurrentMethod().Name + " finished.");				// do not localize

			return nRetVal;

		}

		/// <summary>
		/// Passes ItemPath and the session user's ID to VaultServiceAPI.CloakObject. The status
		/// that call returns alone decides success.
		/// </summary>
		[WebMethod(EnableSession = true, Description = "list all cloaked objects for a user in a repository.")]		// do not localize
		[SoapHeaderAttribute("_authHdr", Direction = SoapHeaderDirection.In, Required = true)]
		public int CloakObject(int nRepID, string ItemPath)
		{
			string s = string.Empty;
			int nRetVal = 1005;

			// Inbound authentication.
			try
			{
				VaultServiceSystem.ValidateToken(_authHdr);
			}
			catch (VaultAuthException vaex)
			{
				s = VaultServiceAPISystem.GetErrorString(vaex.StatusCode);
				VaultServiceAPISystem.LogMessage(VaultLogEntryType.Error, s);
				throw new VaultSoapException(vaex.StatusCode);
			}

			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Information,
				"ASMX: " + MethodInfo.GetCurrentMethod().Name + " started.");				// do not localize

			int nUserID = VaultServiceAPISystem.GetSessionUserID();


			try
			{
				nRetVal = VaultServiceAPI.CloakObject(nRepID, nUserID, ItemPath);
			}
			catch (Exception Exc)
			{
				VaultServiceAPISystem.LogException(Exc);
				throw new VaultSoapException(Exc.Message);
			}

			s = VaultServiceAPISystem.GetLogEvent("CloakObject") + VaultServiceAPISystem.GetErrorString(nRetVal);		// do not localize
			VaultServiceAPISystem.LogMessage((nRetVal == (int)VaultStatusCode.S_OK) ? VaultLogEntryType.Information : VaultLogEntryType.Error, s);

			if (nRetVal != (int)VaultStatusCode.S_OK)
				throw new VaultSoapException(nRetVal);

			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Information,
				"ASMX: " + MethodInfo.GetCurrentMethod().Name + " finished.");				// do not localize

			return nRetVal;
		}

		/// <summary>
		/// Follows the same flow as CloakObject, but calls VaultServiceAPI.UnCloakObject instead.
		/// </summary>
		[WebMethod(EnableSession = true, Description = "list all cloaked objects for a user in a repository.")]		// do not localize
		[SoapHeaderAttribute("_authHdr", Direction = SoapHeaderDirection.In, Required = true)]
		public int UnCloakObject(int nRepID, string ItemPath)
		{
			int nRetVal = 1005;
			string s = null;

			// Inbound authentication.
			try
			{
				VaultServiceSystem.ValidateToken(_authHdr);
			}
			catch (VaultAuthException vaex)
			{
				s = VaultServiceAPISystem.GetErrorString(vaex.StatusCode);
				VaultServiceAPISystem.LogMessage(VaultLogEntryType.Error, s);
				throw new VaultSoapException(vaex.StatusCode);
			}

			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Information,
				"ASMX: " + MethodInfo.GetCurrentMethod().Name + " started.");				// do not localize

			int nUserID = VaultServiceAPISystem.GetSessionUserID();



			try
			{
				nRetVal = VaultServiceAPI.UnCloakObject(nRepID, nUserID, ItemPath);
			}
			catch (Exception Exc)
			{
				VaultServiceAPISystem.LogException(Exc);
				throw new VaultSoapException(Exc.Message);
			}

			s = VaultServiceAPISystem.GetLogEvent("UnCloakObject") + VaultServiceAPISystem.GetErrorString(nRetVal);		// do not localize
			VaultServiceAPISystem.LogMessage((nRetVal == (int)VaultStatusCode.S_OK) ? VaultLogEntryType.Information : VaultLogEntryType.Error, s);

			if (nRetVal != (int)VaultStatusCode.S_OK)
				throw new VaultSoapException(nRetVal);

			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Information,
				"ASMX: " + MethodInfo.GetCurrentMethod().Name + " finished.");				// do not localize

			return nRetVal;
		}

		/// <summary>
		/// Fills the caller's options through ListRepositoryOptions. It then adds the server's
		/// maximum request length and any integration connections for vOptions.RepID. No session
		/// user ID is used.
		/// </summary>
		[WebMethod(EnableSession = true, Description = "Get Repository Options")]		// do not localize
		[SoapHeaderAttribute("_authHdr", Direction = SoapHeaderDirection.In, Required = true)]
		public int GetRepositoryOptions(ref VaultRepositoryOptions vOptions)
		{
			int nRetVal = 1;
			string s = null;

			// Inbound authentication.
			try
			{
				VaultServiceSystem.ValidateToken(_authHdr);
			}
			catch (VaultAuthException vae)
			{
				s = VaultServiceAPISystem.GetErrorString(vae.StatusCode);
				VaultServiceAPISystem.LogMessage(VaultLogEntryType.Error, s);
				throw new VaultSoapException(vae.StatusCode);
			}

			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Information,
				"ASMX: " + MethodInfo.GetCurrentMethod().Name + " started.");				// do not localize



			try
			{
				// Only this call's status decides success. The two steps below add to vOptions
				// without changing nRetVal.
				nRetVal = VaultAdminServiceAPI.ListRepositoryOptions(vOptions);


				// Get the maximum request length and populate it.
				HybridDictionary applicationState = (HybridDictionary)ApplicationState.Instance["AppServerSettings"];
				VaultServerOptions serverOptions = (VaultServerOptions)applicationState["ServerOptions"];
				// MaxRequestLength is multiplied by 1024. For example, a stored "4096" becomes
				// 4096 * 1024 = 4,194,304 bytes. The long arithmetic keeps large values from
				// overflowing int.
				vOptions.MaxRequestLengthBytes = (long.Parse(serverOptions.MaxRequestLength) * 1024);

				//Get the list of available integrations.
				List<string> lstIntegrations = null;
				// RepID is read after ListRepositoryOptions has run. Only a non-empty list changes
				// vOptions, so a null or empty list leaves IntegrationConnections as it was.
				VaultServiceAPI.GetIntegrations(vOptions.RepID, true, out lstIntegrations);
				if (lstIntegrations != null && lstIntegrations.Count > 0)
				{
					vOptions.IntegrationConnections = lstIntegrations.ToArray();
				}
			}
			catch (VaultDbException vdbe)
			{
				s = VaultServiceAPISystem.GetErrorString(vdbe.StatusCode);
				VaultServiceAPISystem.LogMessage(VaultLogEntryType.Error, s);
				throw new VaultSoapException(vdbe.StatusCode);
			}
			catch (Exception e)
			{
				VaultServiceAPISystem.LogException(e);
				throw new VaultSoapException(e.Message);
			}

			s = VaultServiceAPISystem.GetLogEvent("ListRepositoryOptions") + VaultServiceAPISystem.GetErrorString(nRetVal);		// do not localize
			VaultServiceAPISystem.LogMessage((nRetVal == (int)VaultStatusCode.S_OK) ? VaultLogEntryType.Information : VaultLogEntryType.Error, s);

			if (nRetVal != (int)VaultStatusCode.S_OK)
				throw new VaultSoapException(nRetVal);

			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Information,
				"ASMX: " + MethodInfo.GetCurrentMethod().Name + " finished.");				// do not localize

			return nRetVal;
		}

		/// <summary>
		/// Passes the session user, repository, item path and object version to
		/// VaultServiceAPI.GetObjectProperties, which fills vProperties through ref. Here the API
		/// takes the user ID before the repository ID, the reverse of the cloaking calls.
		/// </summary>
		[WebMethod(EnableSession = true, Description = "Get Folder/File Properties.")]		// do not localize
		[SoapHeaderAttribute("_authHdr", Direction = SoapHeaderDirection.In, Required = true)]
		public int GetObjectProperties(int nRepID, string strItemPath, long nObjVerID, ref VaultObjectProperties vProperties)
		{
			int nRetVal = 1;
			string s = null;

			// Inbound authentication.
			try
			{
				VaultServiceSystem.ValidateToken(_authHdr);
			}
			catch (VaultAuthException vae)
			{
				s = VaultServiceAPISystem.GetErrorString(vae.StatusCode);
				VaultServiceAPISystem.LogMessage(VaultLogEntryType.Error, s);
				throw new VaultSoapException(vae.StatusCode);
			}

			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Information,
				"ASMX: " + MethodInfo.GetCurrentMethod().Name + " started.");				// do not localize

			int nUserID = VaultServiceAPISystem.GetSessionUserID();



			try
			{
				nRetVal = VaultServiceAPI.GetObjectProperties(nUserID, nRepID, strItemPath, nObjVerID, ref vProperties);
			}
			catch (VaultDbException vdbe)
			{
				s = VaultServiceAPISystem.GetErrorString(vdbe.StatusCode);
				VaultServiceAPISystem.LogMessage(VaultLogEntryType.Error, s);
				throw new VaultSoapException(vdbe.StatusCode);
			}
			catch (Exception e)
			{
				VaultServiceAPISystem.LogException(e);
				throw new VaultSoapException(e.Message);
			}

			s = VaultServiceAPISystem.GetLogEvent("GetObjectProperties") + VaultServiceAPISystem.GetErrorString(nRetVal);		// do not localize
			VaultServiceAPISystem.LogMessage((nRetVal == (int)VaultStatusCode.S_OK) ? VaultLogEntryType.Information : VaultLogEntryType.Error, s);

			if (nRetVal != (int)VaultStatusCode.S_OK)
				throw new VaultSoapException(nRetVal);

			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Information,
				"ASMX: " + MethodInfo.GetCurrentMethod().Name + " finished.");				// do not localize

			return nRetVal;
		}

		/// <summary>
		/// Takes the same inputs as GetObjectProperties, but the result arrives as a name-value
		/// collection and is returned as an array of string arrays.
		/// </summary>
		[WebMethod(EnableSession = true, Description = "Get Extended Object Properties.")]		// do not localize
		[SoapHeaderAttribute("_authHdr", Direction = SoapHeaderDirection.In, Required = true)]
		public int GetExtObjectProperties(int nRepID, string strItemPath, long nObjVerID, ref String[][] strNameValues)
		{
			int nRetVal = 1;
			string s = null;
			VaultNameValueCollection coll = null;

			// Inbound authentication.
			try
			{
				VaultServiceSystem.ValidateToken(_authHdr);
			}
			catch (VaultAuthException vae)
			{
				s = VaultServiceAPISystem.GetErrorString(vae.StatusCode);
				VaultServiceAPISystem.LogMessage(VaultLogEntryType.Error, s);
				throw new VaultSoapException(vae.StatusCode);
			}

			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Information,
				"ASMX: " + MethodInfo.GetCurrentMethod().Name + " started.");				// do not localize

			int nUserID = VaultServiceAPISystem.GetSessionUserID();



			try
			{
				nRetVal = VaultServiceAPI.GetExtObjectProperties(nUserID, nRepID, strItemPath, nObjVerID, ref coll);
			}
			catch (VaultDbException vdbe)
			{
				s = VaultServiceAPISystem.GetErrorString(vdbe.StatusCode);
				VaultServiceAPISystem.LogMessage(VaultLogEntryType.Error, s);
				throw new VaultSoapException(vdbe.StatusCode);
			}
			catch (Exception e)
			{
				VaultServiceAPISystem.LogException(e);
				throw new VaultSoapException(e.Message);
			}

			// strNameValues is replaced only on S_OK with a non-null collection. Otherwise the
			// caller's value stays.
			if (nRetVal == (int)VaultStatusCode.S_OK && coll != null)
				strNameValues = coll.GetNameValuesArray();

			s = VaultServiceAPISystem.GetLogEvent("GetExtObjectProperties") + VaultServiceAPISystem.GetErrorString(nRetVal);		// do not localize
			VaultServiceAPISystem.LogMessage((nRetVal == (int)VaultStatusCode.S_OK) ? VaultLogEntryType.Information : VaultLogEntryType.Error, s);

			if (nRetVal != (int)VaultStatusCode.S_OK)
				throw new VaultSoapException(nRetVal);

			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Information,
				"ASMX: " + MethodInfo.GetCurrentMethod().Name + " finished.");				// do not localize

			return nRetVal;
		} //GetExtObjectProperties

		#endregion
	} //class VaultService
} //namespace VaultService
