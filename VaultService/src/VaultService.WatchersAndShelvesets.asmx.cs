using System;
using System.Collections;
using System.ComponentModel;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;
using System.Reflection;

using VaultLib;

using VaultServiceAPILib;
using System.IO;
using VaultServiceSQL;
using VaultServiceBase;
using System.Web.SessionState;

namespace VaultService
{
    /// <summary>
    /// Summary description for VaultService
    /// </summary>
	public partial class VaultService : System.Web.Services.WebService
	{
		/// <summary>
		/// Retrieves versions that match the supplied crc's
		/// </summary>
		/// <param name="nRepID">repository</param>
		/// <param name="requests"></param>
		/// <returns></returns>

		[SoapHeader("_authHdr", Direction = SoapHeaderDirection.In, Required = true)]
		[WebMethod(EnableSession = true, Description = "Get a folder's entry list")]
		public int FindVersionsByCRCs(int nRepID, ref VaultLib.VaultVersionByCRCRequest[] requests)
		{
			string strLog = null;
			// 1005 is only a starting value; every path that returns overwrites it with the API
			// result.
			int nResult = 1005;


			// See whether we have a valid token
			try
			{
				// Every web method except GetPublicKey checks the token first; a failed check is
				// logged and sent back as a SOAP fault carrying the auth status code, before any
				// work is done.
				VaultServiceSystem.ValidateToken(_authHdr);
			}
			catch (VaultAuthException ex)
			{
				strLog = VaultServiceAPISystem.GetErrorString(ex.StatusCode);
				VaultServiceAPISystem.LogMessage(VaultLogEntryType.Error, strLog);
				throw new VaultServiceAPILib.VaultSoapException(ex.StatusCode);
			}
			VaultServiceAPILib.VaultServiceAPISystem.LogMessage(VaultLogEntryType.Attempt, "ASMX: " + MethodBase.GetCurrentMethod().Name + " started.");

			// get login info
			int userID = VaultServiceAPISystem.GetSessionUserID();

			// requests is passed by ref so the matching versions are written back into the
			// caller's array and serialized in the SOAP response.
			nResult = VaultServiceAPILib.VaultServiceAPI.FindVersionsByCRCs(userID, nRepID, ref requests);

			// log event if necessary
			strLog = VaultServiceAPILib.VaultServiceAPISystem.GetLogEvent(MethodBase.GetCurrentMethod().Name) + VaultServiceAPILib.VaultServiceAPISystem.GetErrorString(nResult);
			// Every call logs its result once; a non-OK result is logged as an error and then
			// thrown, so the "finished" line is only written on success.
			VaultServiceAPILib.VaultServiceAPISystem.LogMessage((nResult == VaultLib.SoapErrors.OK) ? VaultLogEntryType.Attempt : VaultLogEntryType.Error, strLog);

			if (nResult != VaultLib.SoapErrors.OK)
				throw new VaultServiceAPILib.VaultSoapException(nResult);

			VaultServiceAPILib.VaultServiceAPISystem.LogMessage(VaultLogEntryType.Attempt, "ASMX: " + MethodBase.GetCurrentMethod().Name + " finished.");

			return (nResult);
		}

		/// <summary>
		/// Retrieve generates a file view where each line is marked with the 
		/// version in which it was added. 
		/// </summary>
		/// <param name="nRepID">repository</param>
		/// <param name="path">path of file</param>
		/// <param name="startVersion">first version - 1 in which the uses has a change</param>
		/// <param name="endVersion">last version - any line added after this will be counted as a pre-existing line</param>
		/// <param name="blames">nodes containing files</param>
		/// <returns></returns>
		[SoapHeader("_authHdr", Direction = SoapHeaderDirection.In, Required = true)]
		[WebMethod(EnableSession=true, Description="Generate a view of the file which marks the changes with the version in which they first appeard.")]
		public int Blame(int nRepID, string path, long startVersion, long endVersion , ref VaultLib.VaultBlameNode[] blames)
		{
			string strLog = null;
			int nResult = 1005;

			// See whether we have a valid token
			try
			{
				VaultServiceSystem.ValidateToken(_authHdr);
			}
			catch (VaultAuthException ex)
			{
				strLog = VaultServiceAPISystem.GetErrorString(ex.StatusCode);
				VaultServiceAPISystem.LogMessage(VaultLogEntryType.Error, strLog);
				throw new VaultServiceAPILib.VaultSoapException(ex.StatusCode);
			}
			VaultServiceAPILib.VaultServiceAPISystem.LogMessage(VaultLogEntryType.Attempt, "ASMX: " + MethodBase.GetCurrentMethod().Name + " started.");

			// get login info
			int userID = VaultServiceAPISystem.GetSessionUserID();

			// The API fills an untyped list; it is copied into the typed array only on success, so
			// on failure blames keeps whatever the caller sent.
			ArrayList list = new ArrayList();
			try
			{
				// startVersion and endVersion are passed by ref, so the API may change them; those
				// changes are not returned to the SOAP caller, because they are not ref parameters
				// of this web method.
				nResult = VaultServiceAPILib.VaultServiceAPI.Blame(nRepID, userID, path, ref startVersion, ref endVersion, ref list);
			}
			catch (Exception ex)
			{
				VaultServiceAPILib.VaultServiceAPISystem.LogException(ex);
				// Unexpected exceptions are logged and rethrown as they are, not turned into a
				// VaultSoapException with a result code.
				throw;
			}
			if (nResult == VaultLib.SoapErrors.OK)
			{

				blames = (VaultBlameNode[])list.ToArray(typeof(VaultBlameNode));
			}

			// log event if necessary
			strLog = VaultServiceAPILib.VaultServiceAPISystem.GetLogEvent(MethodBase.GetCurrentMethod().Name) + VaultServiceAPILib.VaultServiceAPISystem.GetErrorString(nResult);
			VaultServiceAPILib.VaultServiceAPISystem.LogMessage((nResult == VaultLib.SoapErrors.OK) ? VaultLogEntryType.Attempt : VaultLogEntryType.Error, strLog);


			if (nResult != VaultLib.SoapErrors.OK)
				throw new VaultServiceAPILib.VaultSoapException(nResult);

			VaultServiceAPILib.VaultServiceAPISystem.LogMessage(VaultLogEntryType.Attempt, "ASMX: " + MethodBase.GetCurrentMethod().Name + " finished.");

			return (nResult);
		}


		/// <summary>
		/// Create a watcher on a path
		/// </summary>
		/// <param name="nRepID">The repository</param>
		/// <param name="strPath">the path</param>
		/// <param name="watcherType">the watcher type</param>
		/// <returns></returns>
		[SoapHeader("_authHdr", Direction = SoapHeaderDirection.In, Required = true)]
		[WebMethod(EnableSession = true, Description = "Subscribe to watch changes to an item.")]
		public int SubscribeWatcher(int nRepID, string strPath, VaultWatcherType watcherType)
		{
			string strLog = null;
			int nResult = 1005;

			// See whether we have a valid token
			try
			{
				VaultServiceSystem.ValidateToken(_authHdr);
			}
			catch (VaultAuthException ex)
			{
				strLog = VaultServiceAPISystem.GetErrorString(ex.StatusCode);
				VaultServiceAPISystem.LogMessage(VaultLogEntryType.Error, strLog);
				throw new VaultServiceAPILib.VaultSoapException(ex.StatusCode);
			}
			VaultServiceAPILib.VaultServiceAPISystem.LogMessage(VaultLogEntryType.Attempt, "ASMX: " + MethodBase.GetCurrentMethod().Name + " started.");

			// get login info
			int nUserID = VaultServiceAPILib.VaultServiceAPISystem.GetSessionUserID();

			// The user comes from the server session, not from the request, so a caller can only
			// subscribe watchers for itself.
			nResult = VaultServiceAPILib.VaultServiceAPI.SubscribeWatcher(nRepID, nUserID, strPath, watcherType);

			//log event if necessary
			strLog = MethodBase.GetCurrentMethod().Name + " returned " + VaultServiceAPILib.VaultServiceAPISystem.GetErrorString(nResult);
			VaultServiceAPILib.VaultServiceAPISystem.LogMessage((nResult == VaultLib.SoapErrors.OK) ? VaultLogEntryType.Attempt : VaultLogEntryType.Error, strLog);

			if (nResult != VaultLib.SoapErrors.OK)
				throw new VaultServiceAPILib.VaultSoapException(nResult);

			VaultServiceAPILib.VaultServiceAPISystem.LogMessage(VaultLogEntryType.Attempt, "ASMX: " + MethodBase.GetCurrentMethod().Name + " finished.");


			return (nResult);
		}

		/// <summary>
		/// Deletes a Watcher
		/// </summary>
		/// <param name="objID">the object</param>
		/// <param name="watcherType">Watcher being deleted</param>
		/// <returns></returns>
		[SoapHeader("_authHdr", Direction = SoapHeaderDirection.In, Required = true)]
		[WebMethod(EnableSession = true, Description = "Subscribe to watch changes to an item.")]
		public int UnsubscribeWatcher(Int64 objID, VaultWatcherType watcherType)
		{
			string strLog = null;
			int nResult = 1005;

			// See whether we have a valid token
			try
			{
				VaultServiceSystem.ValidateToken(_authHdr);
			}
			catch (VaultAuthException ex)
			{
				strLog = VaultServiceAPISystem.GetErrorString(ex.StatusCode);
				VaultServiceAPISystem.LogMessage(VaultLogEntryType.Error, strLog);
				throw new VaultServiceAPILib.VaultSoapException(ex.StatusCode);
			}
			VaultServiceAPILib.VaultServiceAPISystem.LogMessage(VaultLogEntryType.Attempt, "ASMX: " + MethodBase.GetCurrentMethod().Name + " started.");

			// get login info
			int nUserID = VaultServiceAPILib.VaultServiceAPISystem.GetSessionUserID();

			// UnsubscribeWatcher takes the user first and the object second, unlike
			// SubscribeWatcher's repository-first order.
			nResult = VaultServiceAPILib.VaultServiceAPI.UnsubscribeWatcher(nUserID, objID, watcherType);

			//log event if necessary
			strLog = MethodBase.GetCurrentMethod().Name + " returned " + VaultServiceAPILib.VaultServiceAPISystem.GetErrorString(nResult);
			VaultServiceAPILib.VaultServiceAPISystem.LogMessage((nResult == VaultLib.SoapErrors.OK) ? VaultLogEntryType.Attempt : VaultLogEntryType.Error, strLog);

			if (nResult != VaultLib.SoapErrors.OK)
				throw new VaultServiceAPILib.VaultSoapException(nResult);

			VaultServiceAPILib.VaultServiceAPISystem.LogMessage(VaultLogEntryType.Attempt, "ASMX: " + MethodBase.GetCurrentMethod().Name + " finished.");

			return (nResult);
		}

		/// <summary>
		/// Gets a list of watchers
		/// </summary>
		/// <param name="nRepID">the repository</param>
		/// <param name="watchers">watchers in the list</param>
		[SoapHeader("_authHdr", Direction = SoapHeaderDirection.In, Required = true)]
		[WebMethod(EnableSession = true, Description = "List watchers for a repository.")]
		public int ListWatchers(int nRepID, ref VaultWatcher[] watchers)
		{
			string strLog = null;
			int nResult = 1005;

			// See whether we have a valid token
			try
			{
				VaultServiceSystem.ValidateToken(_authHdr);
			}
			catch (VaultAuthException ex)
			{
				strLog = VaultServiceAPISystem.GetErrorString(ex.StatusCode);
				VaultServiceAPISystem.LogMessage(VaultLogEntryType.Error, strLog);
				throw new VaultServiceAPILib.VaultSoapException(ex.StatusCode);
			}
			VaultServiceAPILib.VaultServiceAPISystem.LogMessage(VaultLogEntryType.Attempt, "ASMX: " + MethodBase.GetCurrentMethod().Name + " started.");

			// get login info
			int nUserID = VaultServiceAPILib.VaultServiceAPISystem.GetSessionUserID();

			nResult = VaultServiceAPILib.VaultServiceAPI.ListWatchers(nRepID, nUserID, ref watchers);

			//log event if necessary
			strLog = MethodBase.GetCurrentMethod().Name + " returned " + VaultServiceAPILib.VaultServiceAPISystem.GetErrorString(nResult);
			VaultServiceAPILib.VaultServiceAPISystem.LogMessage((nResult == VaultLib.SoapErrors.OK) ? VaultLogEntryType.Attempt : VaultLogEntryType.Error, strLog);

			if (nResult != VaultLib.SoapErrors.OK)
				throw new VaultServiceAPILib.VaultSoapException(nResult);

			VaultServiceAPILib.VaultServiceAPISystem.LogMessage(VaultLogEntryType.Attempt, "ASMX: " + MethodBase.GetCurrentMethod().Name + " finished.");

			return (nResult);
		}

		/// <summary>
		/// Gets the public key for the server.
		/// </summary>
		/// <param name="publicKey"></param>
		/// <param name="exponent"></param>
		/// <returns></returns>
		[SoapHeader("_authHdr", Direction = SoapHeaderDirection.In, Required = true)]
		[WebMethod(EnableSession = true, Description = "Get the public key for the server.")]
		public int GetPublicKey(ref byte[] publicKey, ref byte[] exponent)
		{
			// note that this is a session-less call.
			return VaultServiceAPISystem.GetPublicKey(ref publicKey, ref exponent);
		}


		///---------------------------Shelve Stuff-------------------------///

		/// <summary>
		/// Creates a new version of the files in a ShelveSet
		/// </summary>
		/// <param name="ss">Details of the ShelveSet</param>
		/// <param name="bReplace">Whether an existing ShelveSet may be replaced</param>
		/// <param name="strShelveID">The ID of the shelve session that was begun</param>
		/// <returns>
		/// Returns zero if success and VaultLib.SoapErrors.* error code otherwise.
		/// </returns>
		[SoapHeader("_authHdr", Direction = SoapHeaderDirection.In, Required = true)]
		[WebMethod(EnableSession = true, Description = "Add a new shelve set or update an existing one")]
		public int BeginSaveShelveSet(ShelvesetDetails ss, bool bReplace, out string strShelveID)
		{
			string strLog = null;
			int nResult = 1005;
			strShelveID = null;

			// See whether we have a valid token
			try
			{
				VaultServiceSystem.ValidateToken(_authHdr);
			}
			catch (VaultAuthException ex)
			{
				strLog = VaultServiceAPISystem.GetErrorString(ex.StatusCode);
				VaultServiceAPISystem.LogMessage(VaultLogEntryType.Error, strLog);
				throw new VaultServiceAPILib.VaultSoapException(ex.StatusCode);
			}

			VaultServiceAPILib.VaultServiceAPISystem.LogMessage(VaultLogEntryType.Attempt, "ASMX: " + MethodBase.GetCurrentMethod().Name + " started.");
			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Attempt, string.Format("{0} beginning shelve operation", System.Reflection.MethodInfo.GetCurrentMethod().Name));
			try
			{
				// Only checks that login info is present; the value is not used. Without it the
				// call fails with 1011 before any shelve session is created.
				VaultLoginInfo lInfo = VaultLoginInfo.Current;
			}
			catch (NoLoginInfoException)
			{
				nResult = 1011;
				strLog = VaultServiceAPISystem.GetErrorString(nResult);
				VaultServiceAPISystem.LogMessage(VaultLogEntryType.Error, strLog);
				throw new VaultSoapException(nResult);
			}

			// The in-progress shelve session lives in the ASP.NET session under "SessionShelve";
			// only one may be open per session, so a second begin fails with 1311 until
			// EndSaveShelveSet removes it.
			VaultIntShelve sSess = (VaultIntShelve)Session["SessionShelve"];
			if (sSess == null)
			{
				try
				{
					// On success sSess carries the new session's ID, which the client must pass to
					// EndSaveShelveSet.
					nResult = VaultServiceAPILib.VaultServiceAPI.BeginSaveShelveSet(ss, bReplace, out sSess);
					if (nResult == VaultLib.SoapErrors.OK)
					{
						Session["SessionShelve"] = sSess;
						strShelveID = sSess.ShelveSessionID;
					}
					else
					{
						// A non-OK result is thrown here so the catch below logs it as a critical
						// error, and the finally logs the result code as well.
						throw new VaultSoapException(nResult);
					}
				}
				catch (Exception ex)
				{
					strLog = MethodBase.GetCurrentMethod().Name + " returned: " + string.Format("Critical Error!\n{0}\n{1}", ex.Message, ex.StackTrace);
					VaultServiceAPISystem.LogMessage(VaultLogEntryType.Error, strLog);
					throw;
				}
				finally
				{
					// nResult is still 1005 if BeginSaveShelveSet itself threw, so that exception
					// is logged as an error with that code.
					VaultLogEntryType leType = (nResult == VaultLib.SoapErrors.OK) ? VaultLogEntryType.Attempt : VaultLogEntryType.Error;
					strLog = MethodBase.GetCurrentMethod().Name + " returned: " + VaultServiceAPILib.VaultServiceAPISystem.GetErrorString(nResult);
					VaultServiceAPISystem.LogMessage(leType, strLog);
				}
			}
			else
			{
				nResult = 1311;
				strLog = VaultServiceAPILib.VaultServiceAPISystem.GetErrorString(nResult);
				VaultServiceAPILib.VaultServiceAPISystem.LogMessage(VaultLogEntryType.Error, strLog);
				throw new VaultSoapException(nResult);
			}

			strLog = MethodBase.GetCurrentMethod().Name + " returned: " + VaultServiceAPILib.VaultServiceAPISystem.GetErrorString(nResult);
			VaultServiceAPILib.VaultServiceAPISystem.LogMessage((nResult == VaultLib.SoapErrors.OK) ? VaultLogEntryType.Attempt : VaultLogEntryType.Error, strLog);

			VaultServiceAPILib.VaultServiceAPISystem.LogMessage(VaultLogEntryType.Attempt, "ASMX: " + MethodBase.GetCurrentMethod().Name + " finished.");

			return (nResult);
		}


		/// <summary>
		/// End the shelve save operation that was begun with a call to BeginSaveShelveSet
		/// </summary>
		/// <param name="strShelveID">Shelve ID that was given out by BeginSaveShelveSet</param>
		/// <returns>
		/// Returns zero if success and VaultLib.SoapErrors.* error code otherwise.
		/// </returns>
		[WebMethod(EnableSession = true, Description = "Add a new shelve set or update an existing one")]
		[SoapHeader("_authHdr", Direction = SoapHeaderDirection.In, Required = true)]
		public int EndSaveShelveSet(string strShelveID, out long ssid)
		{
			string strLog = null;
			int nResult = 1005;
			// The session user is read before the token is checked; GetShelveSetDetails does the
			// same.
			int userid = VaultServiceAPILib.VaultServiceAPISystem.GetSessionUserID();
			ssid = 0;
			// See whether we have a valid token
			try
			{
				VaultServiceSystem.ValidateToken(_authHdr);
			}
			catch (VaultAuthException ex)
			{
				strLog = VaultServiceAPISystem.GetErrorString(ex.StatusCode);
				VaultServiceAPISystem.LogMessage(VaultLogEntryType.Error, strLog);
				throw new VaultServiceAPILib.VaultSoapException(ex.StatusCode);
			}
			VaultServiceAPILib.VaultServiceAPISystem.LogMessage(VaultLogEntryType.Attempt, "ASMX: " + MethodBase.GetCurrentMethod().Name + " started.");

			VaultIntShelve sSess = null;
			// Reading and removing the entry under one lock means two concurrent EndSaveShelveSet
			// calls cannot both take the same shelve session; the second sees null and gets 1312.
			lock (Session)
			{
				sSess = (VaultIntShelve)Session["SessionShelve"];
				Session.Remove("SessionShelve");
			}
			VaultTreeManager tm; //used by error path for cache flush.
			VaultLogEntryType leType;//used by finally for determining log type
			// The session is only finished when the caller's ID matches the one handed out by
			// BeginSaveShelveSet; a mismatch, or no open session at all, falls through to the 1312
			// error below.
			if (sSess != null && sSess.ShelveSessionID == strShelveID)
			{
				try
				{
					nResult = VaultServiceAPILib.VaultServiceAPI.EndSaveShelveSet(sSess, userid, out ssid);
				}
				catch (VaultDbException ex)
				{
					//Inner code runs out of error codes.  If we find a LockErr here, it means that some other error occurred.
					nResult = ex.StatusCode;
					strLog = VaultServiceAPILib.VaultServiceAPISystem.GetErrorString(nResult);
					VaultServiceAPILib.VaultServiceAPISystem.LogMessage(VaultLogEntryType.Error, strLog);
					throw new VaultSoapException(nResult);
				}
				catch (Exception ex)
				{
					// Any failure other than a database error is reported to the client as code 1,
					// whatever the underlying exception was.
					nResult = 1;
					strLog = "Critical Error! " + ex.Message + Environment.NewLine + ex.StackTrace;
					VaultServiceAPISystem.LogMessage(VaultLogEntryType.Error, strLog);
					// After an unexpected failure the repository's cached tree is flushed, so
					// later requests reload it instead of reading a cache the failed save may have
					// left partly changed.
					tm = (VaultTreeManager)ApplicationState.Instance["TreeManager"];
					tm.FlushRepositoryFromCache(sSess.RepID);

					throw new VaultSoapException(nResult);
				}
				finally
				{
					// This runs on success and on both error paths, so every ended save logs one
					// outcome line; on the throwing paths nResult was already set before the
					// throw.
					leType = (nResult == VaultLib.SoapErrors.OK) ? VaultLogEntryType.Attempt : VaultLogEntryType.Error;
					strLog = MethodBase.GetCurrentMethod().Name + " returned: " + VaultServiceAPILib.VaultServiceAPISystem.GetErrorString(nResult);
					VaultServiceAPILib.VaultServiceAPISystem.LogMessage(leType, strLog);

					//FIN
					sSess.Dispose();
					// The shelve session was already removed from the ASP.NET session above, so
					// once disposed here nothing else holds it, whether the save succeeded or
					// failed.
					sSess = null;
				}
			}
			else
			{

				// On an ID mismatch the taken session is put back rather than disposed, so the
				// caller that owns it can still end it with the right ID.
				if (sSess != null)
				{
					//In this case, we are mimicking the normal path to send an error to the client for 'no session', but we do not want to dispose and destroy the session because we have no idea if another thread is trying to save.
					//In reality, a race condition SHOULD not happen here because we retrieved and removed the session var in the same lock space, so this is paranoia.
					lock (Session)
					{
						Session.Add("SessionShelve", sSess);
					}
				}

				nResult = 1312;
				strLog = VaultServiceAPILib.VaultServiceAPISystem.GetErrorString(nResult);
				VaultServiceAPILib.VaultServiceAPISystem.LogMessage(VaultLogEntryType.Error, strLog);
				throw new VaultSoapException(nResult);
			}

			strLog = MethodBase.GetCurrentMethod().Name + " returned: " + VaultServiceAPILib.VaultServiceAPISystem.GetErrorString(nResult);
			VaultServiceAPILib.VaultServiceAPISystem.LogMessage((nResult == VaultLib.SoapErrors.OK) ? VaultLogEntryType.Attempt : VaultLogEntryType.Error, strLog);

			VaultServiceAPILib.VaultServiceAPISystem.LogMessage(VaultLogEntryType.Attempt, "ASMX: " + MethodBase.GetCurrentMethod().Name + " finished.");

			return (nResult);
		}

		/// <summary>
		/// Delete a shelveset
		/// </summary>
		/// <param name="userid">The user performing the action</param>
		/// <param name="strShelveSetName">The Name of the ShelveSet - equivalent to the ShelveSet's Path</param>
		/// <param name="repid">ID of the repository containing the shelveset</param>
		/// <returns>
		/// Returns zero if success and VaultLib.SoapErrors.* error code otherwise.
		/// </returns>
		[SoapHeader("_authHdr", Direction = SoapHeaderDirection.In, Required = true)]
		[WebMethod(EnableSession = true, Description = "Delete shelveset")]
		public int DeleteShelveSet(int userid, int repid, string strShelveSetName)
		{
			string strLog = null;
			int nResult = 1005;

			// See whether we have a valid token
			try
			{
				VaultServiceSystem.ValidateToken(_authHdr);
			}
			catch (VaultAuthException ex)
			{
				strLog = VaultServiceAPISystem.GetErrorString(ex.StatusCode);
				VaultServiceAPISystem.LogMessage(VaultLogEntryType.Error, strLog);
				throw new VaultServiceAPILib.VaultSoapException(ex.StatusCode);
			}
			VaultServiceAPILib.VaultServiceAPISystem.LogMessage(VaultLogEntryType.Attempt, "ASMX: " + MethodBase.GetCurrentMethod().Name + " started.");

			// get login info
			int nUserID = VaultServiceAPILib.VaultServiceAPISystem.GetSessionUserID();

			// The userid parameter is ignored; the session user is passed instead. Unlike the
			// watcher methods, a non-OK result here is returned as the value rather than thrown.
			nResult = VaultServiceAPILib.VaultServiceAPI.DeleteShelveSet(nUserID, repid, strShelveSetName);

			strLog = MethodBase.GetCurrentMethod().Name + " returned: " + VaultServiceAPILib.VaultServiceAPISystem.GetErrorString(nResult);
			VaultServiceAPILib.VaultServiceAPISystem.LogMessage((nResult == VaultLib.SoapErrors.OK) ? VaultLogEntryType.Attempt : VaultLogEntryType.Error, strLog);

			VaultServiceAPILib.VaultServiceAPISystem.LogMessage(VaultLogEntryType.Attempt, "ASMX: " + MethodBase.GetCurrentMethod().Name + " finished.");

			return (nResult);
		}

		/// <summary>
		/// Retrieve a list of the ShelveSets that the user owns  
		/// </summary>
		/// <param name="userid">The userid</param>
		/// <param name="ssSummaries">Outputs array of VaultLib.ShelvesetSummary</param>
		/// <param name="repid">repository id of the shelf</param>
		/// <returns>
		/// Returns zero if success and VaultLib.SoapErrors.* error code otherwise.
		/// </returns>
		[SoapHeader("_authHdr", Direction = SoapHeaderDirection.In, Required = true)]
		[WebMethod(EnableSession = true, Description = "Retrieve a list of this user's shelvesets")]
		public int GetShelveSetList(int userid, int repid, ref VaultLib.ShelvesetSummary[] ssSummaries)
		{
			string strLog = null;
			int nResult = 1005;

			// See whether we have a valid token
			try
			{
				VaultServiceSystem.ValidateToken(_authHdr);
			}
			catch (VaultAuthException ex)
			{
				strLog = VaultServiceAPISystem.GetErrorString(ex.StatusCode);
				VaultServiceAPISystem.LogMessage(VaultLogEntryType.Error, strLog);
				throw new VaultServiceAPILib.VaultSoapException(ex.StatusCode);
			}
			VaultServiceAPILib.VaultServiceAPISystem.LogMessage(VaultLogEntryType.Attempt, "ASMX: " + MethodBase.GetCurrentMethod().Name + " started.");

			// get login info
			int nUserID = VaultServiceAPILib.VaultServiceAPISystem.GetSessionUserID();

			// The userid parameter is ignored; only the session user's shelvesets are listed. A
			// failure code is returned, not thrown.
			nResult = VaultServiceAPILib.VaultServiceAPI.GetShelveSetList(nUserID, repid, ref ssSummaries);

			strLog = MethodBase.GetCurrentMethod().Name + " returned: " + VaultServiceAPILib.VaultServiceAPISystem.GetErrorString(nResult);
			VaultServiceAPILib.VaultServiceAPISystem.LogMessage((nResult == VaultLib.SoapErrors.OK) ? VaultLogEntryType.Attempt : VaultLogEntryType.Error, strLog);

			VaultServiceAPILib.VaultServiceAPISystem.LogMessage(VaultLogEntryType.Attempt, "ASMX: " + MethodBase.GetCurrentMethod().Name + " finished.");

			return (nResult);
		}

		/// <summary>
		/// Rename a shelveset
		/// </summary>
		/// <param name="userid">The userid</param>
		/// <param name="strShelveSetName">The current name of the ShelveSet - equivalent to the ShelveSet's Server Path</param>
		/// <param name="strNewName">The new name for the ShelveSet - equivalent to the ShelveSet's Server Path</param>
		/// <param name="ssSummary">Returns Updated VaultLib.ShelvesetSummary</param>
		/// <param name="repid">repository containing the shelveset</param>
		/// <returns>
		/// Returns zero if success and VaultLib.SoapErrors.* error code otherwise.
		/// </returns>
		[WebMethod(EnableSession = true, Description = "Rename an existing shelveset")]
		[SoapHeader("_authHdr", Direction = SoapHeaderDirection.In, Required = true)]
		public int RenameShelveSet(int userid, int repid, string strShelveSetName, string strNewName, ref VaultLib.ShelvesetSummary ssSummary)
		{
			string strLog = null;
			int nResult = 1005;

			// See whether we have a valid token
			try
			{
				VaultServiceSystem.ValidateToken(_authHdr);
			}
			catch (VaultAuthException ex)
			{
				strLog = VaultServiceAPISystem.GetErrorString(ex.StatusCode);
				VaultServiceAPISystem.LogMessage(VaultLogEntryType.Error, strLog);
				throw new VaultServiceAPILib.VaultSoapException(ex.StatusCode);
			}
			VaultServiceAPILib.VaultServiceAPISystem.LogMessage(VaultLogEntryType.Attempt, "ASMX: " + MethodBase.GetCurrentMethod().Name + " started.");

			// get login info
			int nUserID = VaultServiceAPILib.VaultServiceAPISystem.GetSessionUserID();

			// The userid parameter is ignored in favour of the session user; the updated summary
			// comes back through ssSummary.
			nResult = VaultServiceAPILib.VaultServiceAPI.RenameShelveSet(nUserID, repid, strShelveSetName, strNewName, ref ssSummary);

			strLog = MethodBase.GetCurrentMethod().Name + " returned: " + VaultServiceAPILib.VaultServiceAPISystem.GetErrorString(nResult);
			VaultServiceAPILib.VaultServiceAPISystem.LogMessage((nResult == VaultLib.SoapErrors.OK) ? VaultLogEntryType.Attempt : VaultLogEntryType.Error, strLog);

			VaultServiceAPILib.VaultServiceAPISystem.LogMessage(VaultLogEntryType.Attempt, "ASMX: " + MethodBase.GetCurrentMethod().Name + " finished.");

			return (nResult);
		}

		/// <summary>
		/// Gets Details on a ShelveSet
		/// </summary>
		/// <param name="userid">The user who requested the information which is also the owner of the ShelveSet</param>
		/// <param name="strShelveSetName">The name of the ShelveSet - equivalent to the ShelveSet's Path</param>
		/// <param name="ssDetails">Details on the ShelveSet</param>
		/// <param name="repid">repository containing the shelveset</param>
		/// <returns>
		/// Returns zero if success and VaultLib.SoapErrors.* error code otherwise.
		/// </returns>
		[SoapHeader("_authHdr", Direction = SoapHeaderDirection.In, Required = true)]
		[WebMethod(EnableSession = true, Description = "Get shelveset details")]
		public int GetShelveSetDetails(int userid, int repid, string strShelveSetName, ref VaultLib.ShelvesetDetails ssDetails)
		{
			string strLog = null;
			int reqUserid = VaultServiceAPILib.VaultServiceAPISystem.GetSessionUserID();
			int nResult = 1005;

			// See whether we have a valid token
			try
			{
				VaultServiceSystem.ValidateToken(_authHdr);
			}
			catch (VaultAuthException ex)
			{
				strLog = VaultServiceAPISystem.GetErrorString(ex.StatusCode);
				VaultServiceAPISystem.LogMessage(VaultLogEntryType.Error, strLog);
				throw new VaultServiceAPILib.VaultSoapException(ex.StatusCode);
			}
			VaultServiceAPILib.VaultServiceAPISystem.LogMessage(VaultLogEntryType.Attempt, "ASMX: " + MethodBase.GetCurrentMethod().Name + " started.");

			// Both users are passed: the requester from the session and the userid parameter. How
			// the API compares them is left to it. Errors are returned, not thrown.
			nResult = VaultServiceAPILib.VaultServiceAPI.GetShelveSetDetails(reqUserid, userid, repid, strShelveSetName, ref ssDetails);

			strLog = MethodBase.GetCurrentMethod().Name + " returned: " + VaultServiceAPILib.VaultServiceAPISystem.GetErrorString(nResult);
			VaultServiceAPILib.VaultServiceAPISystem.LogMessage((nResult == VaultLib.SoapErrors.OK) ? VaultLogEntryType.Attempt : VaultLogEntryType.Error, strLog);

			VaultServiceAPILib.VaultServiceAPISystem.LogMessage(VaultLogEntryType.Attempt, "ASMX: " + MethodBase.GetCurrentMethod().Name + " finished.");

			return (nResult);
		}

	}
}
