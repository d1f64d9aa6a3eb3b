/*
 * Exposes session-enabled SOAP web methods on the partial VaultService class. They start shelved
 * and external file downloads, read the properties and history of imported items, list
 * integrations, save merge markers, search file contents and look up plugin URLs. Every method
 * checks the _authHdr token through VaultServiceSystem.ValidateToken before handing the work to
 * VaultServiceAPI, passing the session user ID from VaultServiceAPISystem where the call takes
 * one. Failures reach the caller either as a VaultSoapException carrying a status code or as a
 * non-zero return value, depending on the method and, for the find-in-files pair, on a caller
 * flag. The two download starters share session state: a per-session lock object under
 * "BeginDownload" and the prepared download under "Download", which must be empty before a new
 * download can start.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Web.Configuration;
using System.ComponentModel;
using System.Threading;
using System.Security.Principal;

using VaultLib;
using VaultPluginClient;
using VaultServiceBase;

using VaultServiceAPILib;

namespace VaultService
{
    public partial class VaultService : System.Web.Services.WebService
    {
        /// <summary>
        /// Starts a shelved-file download for the session. While holding the session's download
        /// lock it validates the token, asks VaultServiceAPI.PrepareGetFiles to build the download,
        /// and on a zero result stores it in Session["Download"], with strDownloadID filled by that
        /// call. The return value is PrepareGetFiles's result. Authentication, tree-building and
        /// database failures, and an already pending download, are thrown as VaultSoapException
        /// instead.
        /// </summary>
        [WebMethod(EnableSession = true, Description = "Begin process of downloading a shelved file or files")]
		[SoapHeader("_authHdr", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In, Required = true)]
        public Int32 BeginDownloadShelvedFiles(Int32 repid, long ssid, ref VaultRequestGetShelvedFile[] requests, ref string strDownloadID)
        {
            VaultIntDnld oDnld;
			// Keeps the exact object that was locked, so Monitor.Exit in the finally block
			// releases that same object even if the session entry is replaced in the meantime.
			Object tokenHolder = null;
            bool lockTaken = false;
            // Starting code only; every path below either overwrites it with PrepareGetFiles's
            // result or throws.
            int nRetVal = 1005;
            int nLogLevel;
            int nUserId;
            // Stays empty unless verbose logging fills it. The end-of-call logging tests its
            // length to decide whether the method name still has to be fetched.
            string strFunction = string.Empty;

            try
            {
                // The object stored in the session under "BeginDownload" serves as the lock, so
                // concurrent begin calls within one session run one at a time. The ref lockTaken
                // overload sets the flag only once the lock is actually held, which lets the
                // finally block skip Exit if Enter failed.
                Monitor.Enter(tokenHolder = Session["BeginDownload"], ref lockTaken);

                // Log beginning of method
                VaultServiceAPISystem.LogMessage(VaultLogEntryType.Info, "Beginning shelved file download");

                // Validate user authentication.
                try
                {
                    // Only VaultAuthException is translated here: it is logged and rethrown as
                    // VaultSoapException with the same status code, and the finally block still
                    // releases the lock.
                    VaultServiceSystem.ValidateToken(_authHdr);
                }
                catch (VaultAuthException exAuth)
                {
                    //Log Error
                    string strError = VaultServiceAPISystem.GetErrorString(exAuth.StatusCode);
                    VaultServiceAPISystem.LogMessage(VaultLogEntryType.error, strError);
                    throw new VaultSoapException(exAuth.StatusCode);
                }

                // Log beginning of method call
                nLogLevel = VaultServiceAPISystem.GetLogLevel();
                if (nLogLevel == (Int32)LogLevels.Verbose)
                {
                    strFunction = System.Reflection.MethodBase.GetCurrentMethod().Name;
                    VaultServiceAPISystem.LogMessage(VaultLogEntryType.Info, "ASMX: {0} started.", strFunction);
                }

                // We are using Session variables to carry data through the process starting with the system trying
                // to get a download list.  We are doing this because a file download may take several minutes and this is less brittle
                // than trying to send a list of storage locations with the binary file.
				// Also Session variables removes the need to clean up if the client dies mid-process.  Everything is cleaned up when the session ends.
                nRetVal = 2100;
                // A non-null entry means a download prepared earlier in this session is still
                // held, and the else branch rejects the call with 2100. The cast expects anything
                // stored under this key to be a VaultIntDnld.
                oDnld = (VaultIntDnld)Session["Download"];
                if (oDnld == null)
                {
                    nUserId = VaultServiceAPISystem.GetSessionUserID();
                    try
                    {
                        // The two boolean arguments are true, false here and false, true in
                        // BeginDownloadExternalFiles, the only difference in how the two methods
                        // call PrepareGetFiles. oDnld and strDownloadID come back through ref.
                        nRetVal = VaultServiceAPI.PrepareGetFiles(nUserId, repid, requests, true, false, ref strDownloadID, ref oDnld);
                        if (nRetVal == 0)
                        {
                            // Only a successful preparation is stored, so a non-zero result leaves
                            // the session slot empty and a later begin call can try again.
                            Session["Download"] = oDnld;
                        }
                    }
                    catch (VaultBuildTreeException exBuildTree)
                    {
                        //Log Error
                        string strError = VaultServiceAPISystem.GetErrorString(exBuildTree.StatusCode);
                        VaultServiceAPISystem.LogMessage(VaultLogEntryType.error, strError);
                        // Exception types other than these two pass out of PrepareGetFiles
                        // unchanged, after the finally block has released the lock.
                        throw new VaultSoapException(exBuildTree.StatusCode);
                    }
                    catch (VaultDbException exDb)
                    {
                        //Log Error
                        string strError = VaultServiceAPISystem.GetErrorString(exDb.StatusCode);
                        VaultServiceAPISystem.LogMessage(VaultLogEntryType.error, strError);
                        throw new VaultSoapException(exDb.StatusCode);
                    }
                }
                else
                {
                    string strError = VaultServiceAPISystem.GetErrorString(2100);
                    VaultServiceAPISystem.LogMessage(VaultLogEntryType.error, strError);
                    throw new VaultSoapException(2100);
                }
                // Log method return and request statuses
                string eventMessage = VaultServiceAPISystem.GetLogEvent("returned").PadLeft(11);
                // One severity applies to every request line: Info if the whole call returned 0,
                // error otherwise, whatever each request's own status says.
                VaultLogEntryType typeRequest = (nRetVal == 0) ? VaultLogEntryType.Info : VaultLogEntryType.error;
                // Each element is handled as a VaultRequestGetFile. Its line shows the runtime
                // type name, the padded event word and the text for its Response.Status, which
                // PrepareGetFiles can set because the array elements are shared with that call.
                foreach (VaultRequestGetFile reqItem in requests)
                {
                    VaultServiceAPISystem.LogMessage(typeRequest, "{0}{1}{2}",
                        reqItem.GetType().ToString(),
                        eventMessage,
                        VaultServiceAPISystem.GetErrorString(reqItem.Response.Status));
                }

        		// Log end of method call if it wasn't logged at BEGIN
        		if (strFunction.Length == 0)
        		{
                    // strFunction can be empty here only at a non-verbose level, so at that level
                    // the name is filled in only for a failed call. A successful call's result
                    // line then starts with an empty name.
                    if ((typeRequest == VaultLogEntryType.error) || (nLogLevel == (Int32)LogLevels.Verbose))
                    {
                        strFunction = System.Reflection.MethodBase.GetCurrentMethod().Name;
                    }
        		}
                VaultServiceAPISystem.LogMessage(typeRequest, "{0}{1}{2}",
                    strFunction,
                    eventMessage,
                    VaultServiceAPISystem.GetErrorString(nRetVal));
            }
            finally
            {
                // Exits only when Enter actually took the lock, because Monitor.Exit on an unheld
                // lock would throw from inside finally.
                if (lockTaken)
                {
				    Monitor.Exit(tokenHolder);
                }
            }

            // Written after the lock is released, and only on a normal return; paths that throw
            // never reach it.
            VaultServiceAPISystem.LogMessage(VaultLogEntryType.Info, "ASMX: {0} finished.", strFunction);
            return nRetVal;
        }       

        /// <summary>
        /// Returns the external properties of the item at path in repository nRepID for the session
        /// user, as reported by VaultServiceAPI.GetExternalProperties. The API's status code is
        /// returned as is. Only authentication failures are turned into VaultSoapException, and any
        /// exception from the API call itself propagates. Unlike most methods here, its SoapHeader
        /// attribute does not set Required.
        /// </summary>
        [WebMethod(EnableSession = true, Description = "Get the information for an object that was imported from another Version Control product.")]
        [SoapHeader("_authHdr", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        public Int32 GetExternalProperties(Int32 nRepID, string path, out VaultItemExternInfo externInfo)
        {
            string strError = null;
            Int32 nRetVal = 1005;
            try
            {
                VaultServiceSystem.ValidateToken(_authHdr);
            }
            catch (VaultAuthException exAuth)
            {
                //Log Error
                strError = VaultServiceAPISystem.GetErrorString(exAuth.StatusCode);
                VaultServiceAPISystem.LogMessage(VaultLogEntryType.error, strError);
                throw new VaultSoapException(exAuth.StatusCode);
            }

            // Log beginning Method
            VaultServiceAPISystem.LogMessage(VaultLogEntryType.Info, "ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " started.");

            // Get the user information for logging and auditing.
            Int32 nUserID = VaultServiceAPISystem.GetSessionUserID();
            
            // externInfo is assigned only by this out call; the authentication failure path throws
            // before this point, so it needs no earlier value.
            nRetVal = VaultServiceAPI.GetExternalProperties(nRepID, nUserID, path, out externInfo);

            // log finish
            VaultServiceAPISystem.LogMessage(VaultLogEntryType.Info, "ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " finished.");
            return nRetVal;
        }

        /// <summary>
        /// Returns the external history entries for the item at path through
        /// VaultServiceAPI.QueryExternalHistory. It follows the same flow as GetExternalProperties:
        /// validate, log, call with the session user ID, and return the status unchanged.
        /// </summary>
        [WebMethod(EnableSession = true, Description = "Get the information for an object that was imported from another Version Control product.")]
        [SoapHeader("_authHdr", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        public Int32 QueryExternalHistory(Int32 nRepID, string path, out VaultExternalHistoryItem[] historyResults)
        {
            string strError = null;
            Int32 nRetVal = 1005;
            try
            {
                VaultServiceSystem.ValidateToken(_authHdr);
            }
            catch (VaultAuthException exAuth)
            {
                //Log Error
                strError = VaultServiceAPISystem.GetErrorString(exAuth.StatusCode);
                VaultServiceAPISystem.LogMessage(VaultLogEntryType.error, strError);
                throw new VaultSoapException(exAuth.StatusCode);
            }

            // Log beginning Method
            VaultServiceAPISystem.LogMessage(VaultLogEntryType.Info, "ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " started.");

            // Get the user information for logging and auditing.
            Int32 nUserID = VaultServiceAPISystem.GetSessionUserID();
            
            // historyResults is set only by this out call, and any exception from it propagates
            // uncaught.
            nRetVal = VaultServiceAPI.QueryExternalHistory(nRepID, nUserID, path, out historyResults);

            // log finish
            VaultServiceAPISystem.LogMessage(VaultLogEntryType.Info, "ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " finished.");
            return nRetVal;
        }

		/// <summary>
		/// Follows the same flow as BeginDownloadShelvedFiles for VaultRequestGetExternalFile
		/// requests, with no ssid argument. It uses the same session lock and the same
		/// Session["Download"] slot, so a pending shelved download also blocks this call, and the
		/// reverse. It differs in the flag pair passed to PrepareGetFiles and in when the
		/// end-of-call line names the method.
		/// </summary>
		[SoapHeader("_authHdr", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In, Required = true)]
        [WebMethod(EnableSession = true, Description = "Begin process of downloading a shelved file or files")]
        public Int32 BeginDownloadExternalFiles(Int32 repid, ref VaultRequestGetExternalFile[] requests, ref string strDownloadID)
        {
            VaultIntDnld oDnld;
			Object tokenHolder = null;
            bool lockTaken = false;
            int nRetVal = 1005;
            int nLogLevel;
            int nUserId;
            string strFunction = string.Empty;

            try
            {
                // This is the same session key as in BeginDownloadShelvedFiles, so within one
                // session the two starters lock the same object and never run at the same time.
                Monitor.Enter(tokenHolder = Session["BeginDownload"], ref lockTaken);

                // Log beginning of method
                VaultServiceAPISystem.LogMessage(VaultLogEntryType.Info, "Beginning external file download");

                // Validate user authentication.
                try
                {
                    VaultServiceSystem.ValidateToken(_authHdr);
                }
                catch (VaultAuthException exAuth)
                {
                    //Log Error
                    string strError = VaultServiceAPISystem.GetErrorString(exAuth.StatusCode);
                    VaultServiceAPISystem.LogMessage(VaultLogEntryType.error, strError);

                    throw new VaultSoapException(exAuth.StatusCode);
                }

                // Log beginning of method call
                nLogLevel = VaultServiceAPISystem.GetLogLevel();
                if (nLogLevel == (Int32)LogLevels.Verbose)
                {
                    strFunction = System.Reflection.MethodBase.GetCurrentMethod().Name;
                    VaultServiceAPISystem.LogMessage(VaultLogEntryType.Info, "ASMX: {0} started.", strFunction);
                }

                // We are using Session variables to carry data through the process starting with the system trying
                // to get a download list.  We are doing this because a file download may take several minutes and this is less brittle
                // than trying to send a list of storage locations with the binary file.
                // Also Session variables removes the need to clean up if the client dies mid-process.  Everything is cleaned up when the session ends.
                nRetVal = 2100;
                // A download already held in the session, from either starter, makes this call
                // fail with 2100 until the entry is null again.
                oDnld = (VaultIntDnld)Session["Download"];
                if (oDnld == null)
                {
                    nUserId = VaultServiceAPISystem.GetSessionUserID();
                    try
                    {
                        // Flags are false, true, the reverse of the shelved variant. A zero result
                        // is the only case that fills the session slot.
                        nRetVal = VaultServiceAPI.PrepareGetFiles(nUserId, repid, requests, false, true, ref strDownloadID, ref oDnld);
                        if (nRetVal == 0)
                        {
                            Session["Download"] = oDnld;
                        }
                    }
                    catch (VaultBuildTreeException exBuildTree)
                    {
                        //Log Error
                        string strError = VaultServiceAPISystem.GetErrorString(exBuildTree.StatusCode);
                        VaultServiceAPISystem.LogMessage(VaultLogEntryType.error, strError);

                        throw new VaultSoapException(exBuildTree.StatusCode);
                    }
                    catch (VaultDbException exDb)
                    {
                        //Log Error
                        string strError = VaultServiceAPISystem.GetErrorString(exDb.StatusCode);
                        VaultServiceAPISystem.LogMessage(VaultLogEntryType.error, strError);

                        throw new VaultSoapException(exDb.StatusCode);
                    }
                }
                else // there is already session data
                {
                    string strError = VaultServiceAPISystem.GetErrorString(2100);
                    VaultServiceAPISystem.LogMessage(VaultLogEntryType.error, strError);

                    throw new VaultSoapException(2100);
                }

                // Log method return and request statuses
                VaultLogEntryType typeRequest = (nRetVal == 0) ? VaultLogEntryType.Info : VaultLogEntryType.error;
                // PadLeft(11) right-aligns the event word in an 11-character field: for example,
                // an 8-character word gets 3 leading spaces, and a word of 11 or more characters
                // is unchanged.
                string eventMessage = VaultServiceAPISystem.GetLogEvent("returned").PadLeft(11);
                foreach (VaultRequestGetFile reqItem in requests)
                {
                    VaultServiceAPISystem.LogMessage(typeRequest, "{0}{1}{2}",
                        reqItem.GetType().ToString(), 
                        eventMessage,
                        VaultServiceAPISystem.GetErrorString(reqItem.Response.Status));
                }

        		// Log end of method call if it wasn't logged at BEGIN
        		if (strFunction.Length == 0)
        		{
                    // At a non-verbose level the name is filled in only for a successful call, the
                    // opposite of the shelved variant, so here a failed call's result line starts
                    // with an empty name.
                    if ((typeRequest == VaultLogEntryType.Info) || (nLogLevel == (Int32)LogLevels.Verbose))
                    {
                        strFunction = System.Reflection.MethodBase.GetCurrentMethod().Name;
                    }
        		}
                VaultServiceAPISystem.LogMessage(typeRequest, "{0}{1}{2}",
                    strFunction,
                    eventMessage,
                    VaultServiceAPISystem.GetErrorString(nRetVal));
			}
            finally
            {
                if (lockTaken)
                {
				    Monitor.Exit(tokenHolder);
                }
			}

			// Logged after the lock is released and only when no exception escaped.
			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Info, "ASMX: {0} finished.", strFunction);
            return nRetVal;
        }

        /// <summary>
        /// Lists integration components for a repository through VaultServiceAPI.GetIntegrations,
        /// limited to active ones when bGetActiveOnly is true, and copies the list into the ref
        /// array. Any non-zero status is logged and thrown as VaultSoapException, as are
        /// authentication and database failures, so a normal return always yields 0.
        /// </summary>
        [WebMethod(EnableSession = true, Description = "Return a list of available integration components.")]
        [SoapHeader("_authHdr", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In, Required = true)]
        public Int32 GetIntegrations(Int32 nRepID, bool bGetActiveOnly, ref string[] integrations)
        {
            int nRetVal = 1005;

            // Validate user authentication.
            try
            {
                VaultServiceSystem.ValidateToken(_authHdr);
            }
            catch (VaultAuthException exAuth)
            {
                //Log Error
                VaultServiceAPISystem.LogMessage(VaultLogEntryType.error, VaultServiceAPISystem.GetErrorString(exAuth.StatusCode));

                throw new VaultSoapException(exAuth.StatusCode);
            }

            // Logging
            string strFunction = string.Empty;
            int nLogLevel = VaultServiceAPISystem.GetLogLevel();
            if (nLogLevel == (int)LogLevels.Verbose)
            {
                strFunction = System.Reflection.MethodBase.GetCurrentMethod().Name;
                VaultServiceAPISystem.LogMessage(VaultLogEntryType.Info, "ASMX: {0} started.", strFunction);
            }

            // Cleared first, so a successful call that yields a null list returns null instead of
            // echoing the array the caller sent.
            integrations = null;
            List<string> lstIntegrations = null;
            try
            {
                nRetVal = VaultServiceAPI.GetIntegrations(nRepID, bGetActiveOnly, out lstIntegrations);
            }
            catch (VaultDbException exDb)
            {
                //Log Error
                VaultServiceAPISystem.LogMessage(VaultLogEntryType.error, VaultServiceAPISystem.GetErrorString(exDb.StatusCode));

                throw new VaultSoapException(exDb.StatusCode);
            }

            if ((nRetVal == 0) && (lstIntegrations != null))
            {
                // ToArray copies the list, so later changes to lstIntegrations would not affect
                // what is returned.
                integrations = lstIntegrations.ToArray();
            }

            // Log the return code.
            if ((nRetVal != 0) || ((nRetVal == 0) && (nLogLevel == (int)LogLevels.Verbose)))
            {
                string strEvent = VaultServiceAPISystem.GetLogEvent("returned").PadLeft(11);
                if (strFunction.Length == 0)
                {
                    // Fetched here only when the verbose start-up step left the name empty.
                    strFunction = System.Reflection.MethodBase.GetCurrentMethod().Name;
                }

                VaultLogEntryType logType = (nRetVal == 0) ? VaultLogEntryType.Info : VaultLogEntryType.error;
                VaultServiceAPISystem.LogMessage(logType, "{0}{1}{2}", strFunction, strEvent, VaultServiceAPISystem.GetErrorString(nRetVal));
            }

            // On a successful non-verbose call the block above is skipped, so strFunction is still
            // empty in this line.
            VaultServiceAPISystem.LogMessage(VaultLogEntryType.Info, "ASMX: {0} finished.", strFunction);
            if (nRetVal != 0)
            {
                // The failure was already logged above; throwing it means callers never see a
                // non-zero return from this method.
                throw new VaultSoapException(nRetVal);
            }
            return nRetVal;
        }

        /// <summary>
        /// Records a merge marker from source to target items over nStartVersion to nEndVersion for
        /// the session user, via VaultServiceAPI.SaveMergeMarker, which supplies nMergeMarkerID.
        /// Unlike its neighbours, it returns an authentication failure as a status code rather than
        /// throwing it. The API's status is also returned as is.
        /// </summary>
        [WebMethod(EnableSession = true, Description = "Save a Merge Branches Merge Marker")]
        [SoapHeader("_authHdr", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In, Required = true)]
        public Int32 SaveMergeMarker(Int32 nRepID, long nSrcObjID, string strSrcItemPath,
            long nTgtObjID, string strTgtItemPath, long nStartVersion, long nEndVersion, out Int32 nMergeMarkerID)
        {
            // The caller receives -1 when authentication fails, since the method returns before
            // the API call can assign the out value.
            nMergeMarkerID = -1;
            string strError = string.Empty;
            int nRetVal = 1005;

            // Validate user authentication.
            try
            {
                VaultServiceSystem.ValidateToken(_authHdr);
            }
            catch (VaultAuthException exAuth)
            {
                //Log Error
                strError = VaultServiceAPISystem.GetErrorString(exAuth.StatusCode);
                VaultServiceAPISystem.LogMessage(VaultLogEntryType.error, strError);

				// The exception is not rethrown; its status code becomes the method's result.
				nRetVal = exAuth.StatusCode;
                return nRetVal;
            }

            // Logging
            string strFunction = null;
            int nLogLevel = VaultServiceAPISystem.GetLogLevel();
            // strFunction is set only when the log level equals 3. Its null test below decides
            // what is logged at the end.
            if (nLogLevel == 3)
            {
                strFunction = System.Reflection.MethodBase.GetCurrentMethod().Name;
                VaultServiceAPISystem.LogMessage(VaultLogEntryType.Info, "ASMX: {0} started.", strFunction);
            }

            // Get the user information for logging and auditing.
            Int32 nUserID = VaultServiceAPISystem.GetSessionUserID();

            nRetVal = VaultServiceAPI.SaveMergeMarker(
                nRepID, 
                nSrcObjID, 
                strSrcItemPath,
                nTgtObjID, 
                strTgtItemPath,
                nUserID, 
                nStartVersion, 
                nEndVersion, 
                out nMergeMarkerID);

            // Writes a result line on failure or whenever strFunction was set, and a finished line
            // only in the latter case. A successful call with strFunction null therefore logs
            // nothing after the API call.
            if (nRetVal != 0 || strFunction != null)
            {
                VaultLogEntryType vltRet= (nRetVal == 0) ? VaultLogEntryType.Info : VaultLogEntryType.error;
                // Falls back to reflection for the method name when strFunction is null.
                VaultServiceAPISystem.LogMessage(vltRet, "{0} returned: {1}", (strFunction != null) ?  strFunction : 
                    System.Reflection.MethodBase.GetCurrentMethod().Name, VaultServiceAPISystem.GetErrorString(nRetVal));

                if (strFunction != null)
                {
                    VaultServiceAPISystem.LogMessage(VaultLogEntryType.Info, "ASMX: {0} finished.", strFunction);
                }
            }
			return nRetVal;
		}

        /// <summary>
        /// Runs a content search described by a FindInFilesByFolderQuery through
        /// VaultServiceAPI.FindInFiles, with results in arFifData. bUseExceptions chooses the error
        /// style: when true, authentication failures, database failures and non-zero API results
        /// throw VaultSoapException. When false, the status code is returned, along with whatever
        /// arFifData holds at that point.
        /// </summary>
        [WebMethod(EnableSession = true, Description = "Run a search for a string of characters within the provided files.")]
        [SoapHeader("_authHdr", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In, Required = true)]
        public Int32 FindInFilesByFolder(FindInFilesByFolderQuery q, bool bUseExceptions, out FindInFilesData[] arFifData)
        {
            Int32 nRetVal = 1005;
            // Assigned up front so the early return on authentication failure still satisfies the
            // out parameter and hands back null.
            arFifData = null;

            // Validate user authentication.
            try
            {
                VaultServiceSystem.ValidateToken(_authHdr);
            }
            catch (VaultAuthException exAuth)
            {
                //Log Error
                VaultServiceAPISystem.LogMessage(VaultLogEntryType.error, VaultServiceAPISystem.GetErrorString(exAuth.StatusCode));
                if (bUseExceptions)
                {
                    throw new VaultSoapException(exAuth.StatusCode);
                }
                return exAuth.StatusCode;
            }

            // Logging
            string strFunction = string.Empty;
            int nLogLevel = VaultServiceAPISystem.GetLogLevel();
            if (nLogLevel == (int)LogLevels.Verbose)
            {
                strFunction = System.Reflection.MethodBase.GetCurrentMethod().Name;
                VaultServiceAPISystem.LogMessage(VaultLogEntryType.Info, "ASMX: {0} started.", strFunction);
            }

            // -1 remains when reading the session user throws; the empty catch swallows that, and
            // the search still runs with -1.
            Int32 nUserID = -1;
            // Get the user information for logging and auditing.
            // UserID can be undefined or NULL.
            try
            {
                nUserID = VaultServiceAPISystem.GetSessionUserID();
            }
            catch
            {
            }

            try
            {
                // The query's static type picks which FindInFiles overload runs, so the folder and
                // file-list methods differ only in the query type they pass. The third argument is
                // the literal true in both.
                nRetVal = VaultServiceAPI.FindInFiles(nUserID, q, true, out arFifData);
            }
            catch (VaultDbException exDb)
            {
                //Log Error
                VaultServiceAPISystem.LogMessage(VaultLogEntryType.error, VaultServiceAPISystem.GetErrorString(exDb.StatusCode));
                if (bUseExceptions)
                {
                    throw new VaultSoapException(exDb.StatusCode);
                }
                // With exceptions off, the database status becomes the result and flows through
                // the logging below like an API status.
                nRetVal = exDb.StatusCode;
            }

            // Log the return code.
            if ((nRetVal != 0) || ((nRetVal == 0) && (nLogLevel == (int)LogLevels.Verbose)))
            {
                string strEvent = VaultServiceAPISystem.GetLogEvent("returned").PadLeft(11);
                if (strFunction.Length == 0)
                {
                    strFunction = System.Reflection.MethodBase.GetCurrentMethod().Name;
                }

                VaultLogEntryType logType = (nRetVal == 0) ? VaultLogEntryType.Info : VaultLogEntryType.error;
                VaultServiceAPISystem.LogMessage(logType, "{0}{1}{2}", strFunction, strEvent, VaultServiceAPISystem.GetErrorString(nRetVal));
            }

            VaultServiceAPISystem.LogMessage(VaultLogEntryType.Info, "ASMX: {0} finished.", strFunction);
            // The result is thrown only when exceptions are requested; otherwise even a failure
            // status is returned normally.
            if (bUseExceptions && nRetVal != 0)
            {
                throw new VaultSoapException(nRetVal);
            }

            return nRetVal;
        }

        /// <summary>
        /// Works like FindInFilesByFolder, except that the search targets come from a
        /// FindInFilesByFileListQuery. Authentication handling, the tolerant user lookup, the
        /// bUseExceptions switch and the logging match it step for step.
        /// </summary>
        [WebMethod(EnableSession = true, Description = "Run a search for a string of characters within the provided files.")]
        [SoapHeader("_authHdr", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In, Required = true)]
        public Int32 FindInFilesByFileList(FindInFilesByFileListQuery q, bool bUseExceptions, out FindInFilesData[] arFifData)
        {
            Int32 nRetVal = 1005;
            arFifData = null;

            // Validate user authentication.
            try
            {
                VaultServiceSystem.ValidateToken(_authHdr);
            }
            catch (VaultAuthException exAuth)
            {
                //Log Error
                VaultServiceAPISystem.LogMessage(VaultLogEntryType.error, VaultServiceAPISystem.GetErrorString(exAuth.StatusCode));
                if (bUseExceptions)
                {
                    throw new VaultSoapException(exAuth.StatusCode);
                }
                return exAuth.StatusCode;
            }

            // Logging
            string strFunction = string.Empty;
            int nLogLevel = VaultServiceAPISystem.GetLogLevel();
            if (nLogLevel == (int)LogLevels.Verbose)
            {
                strFunction = System.Reflection.MethodBase.GetCurrentMethod().Name;
                VaultServiceAPISystem.LogMessage(VaultLogEntryType.Info, "ASMX: {0} started.", strFunction);
            }

            // -1 is kept if GetSessionUserID throws, because the empty catch below discards the
            // exception.
            Int32 nUserID = -1;
            // Get the user information for logging and auditing.
            // UserID can be undefined or NULL.
            try
            {
                nUserID = VaultServiceAPISystem.GetSessionUserID();
            }
            catch
            {
            }

            try
            {
                // The same FindInFiles name as in the folder search, resolved to the overload
                // taking FindInFilesByFileListQuery.
                nRetVal = VaultServiceAPI.FindInFiles(nUserID, q, true, out arFifData);
            }
            catch (VaultDbException exDb)
            {
                //Log Error
                VaultServiceAPISystem.LogMessage(VaultLogEntryType.error, VaultServiceAPISystem.GetErrorString(exDb.StatusCode));
                if (bUseExceptions)
                {
                    throw new VaultSoapException(exDb.StatusCode);
                }
                // Used only when bUseExceptions is false; the status is then logged below and
                // returned.
                nRetVal = exDb.StatusCode;
            }

            // Log the return code.
            if ((nRetVal != 0) || ((nRetVal == 0) && (nLogLevel == (int)LogLevels.Verbose)))
            {
                string strEvent = VaultServiceAPISystem.GetLogEvent("returned").PadLeft(11);
                if (strFunction.Length == 0)
                {
                    strFunction = System.Reflection.MethodBase.GetCurrentMethod().Name;
                }

                VaultLogEntryType logType = (nRetVal == 0) ? VaultLogEntryType.Info : VaultLogEntryType.error;
                VaultServiceAPISystem.LogMessage(logType, "{0}{1}{2}", strFunction, strEvent, VaultServiceAPISystem.GetErrorString(nRetVal));
            }

            VaultServiceAPISystem.LogMessage(VaultLogEntryType.Info, "ASMX: {0} finished.", strFunction);
            if (bUseExceptions && nRetVal != 0)
            {
                throw new VaultSoapException(nRetVal);
            }

            return nRetVal;
        }

        /// <summary>
        /// Looks up the URL stored for the plugin named strPluginName through
        /// VaultServiceAPI.GetPluginURLByName. Every failure is logged and thrown as
        /// VaultSoapException, whether from authentication, the database or a non-zero API status.
        /// A normal return therefore yields 0 and whatever strURL the API set.
        /// </summary>
        [WebMethod(EnableSession = true, Description = "Get the URL for a named plugin")]
        [SoapHeader("_authHdr", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In, Required = true)]
        public Int32 GetPluginURLByName(string strPluginName, out string strURL)
        {
            // Validate user authentication.
            Int32 nRetVal = 1102;
            // The name is resolved before anything else, so every log line below carries it
            // regardless of log level.
            string strFunction = System.Reflection.MethodBase.GetCurrentMethod().Name;

            try
            {
                VaultServiceSystem.ValidateToken(_authHdr);
            }
            catch (VaultAuthException exAuth)
            {
                //Log Error
                VaultServiceAPISystem.LogMessage(VaultLogEntryType.error, VaultServiceAPISystem.GetErrorString(exAuth.StatusCode));

                throw new VaultSoapException(exAuth.StatusCode);
            }

            VaultServiceAPISystem.LogMessage(VaultLogEntryType.Info, "ASMX: " + strFunction + " started.");

            try
            {
                nRetVal = VaultServiceAPI.GetPluginURLByName(strPluginName, out strURL);
            }
            catch (VaultDbException exDb)
            {
                //Log Error
                VaultServiceAPISystem.LogMessage(VaultLogEntryType.error, VaultServiceAPISystem.GetErrorString(exDb.StatusCode));

                // strURL needs no assignment on this path because the method exits by throwing.
                throw new VaultSoapException(exDb.StatusCode);
            }
            // Failures leave the method here, so the status line below is reached only with 0 and
            // is always logged at Info.
            if (nRetVal != 0)
            {
                VaultServiceAPISystem.LogMessage(VaultLogEntryType.error, VaultServiceAPISystem.GetErrorString(nRetVal));
                throw new VaultSoapException(nRetVal);
            }

            // Log the return code.
            string statusMsg = strFunction + " returned:  " + VaultServiceAPISystem.GetErrorString(nRetVal);

            VaultServiceAPISystem.LogMessage((nRetVal == 0) ? VaultLogEntryType.Info : VaultLogEntryType.error, statusMsg);
            if (nRetVal != 0)
            {
                throw new VaultSoapException(nRetVal);
            }

            // The finish line uses an "Admin ASMX:" prefix, while the start line uses "ASMX:".
            VaultServiceAPISystem.LogMessage(VaultLogEntryType.Info, "Admin ASMX: " + strFunction + " finished.");
            return nRetVal;
        }
    }
}
