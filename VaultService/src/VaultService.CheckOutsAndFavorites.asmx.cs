/*
 * Exposes session-enabled SOAP web methods that end a data download, check files out and undo
 * checkouts, read and write the current user's options and email settings, and manage history
 * favorites. Every method first validates the token in the `_authHdr` SOAP header, logs that it
 * started, then calls into `VaultServiceAPI`, usually passing the user ID taken from the session
 * rather than from the request. The outcome is logged at Debug when the status is 0 and at ERROR
 * otherwise. Except for `EndDownloadFiles`, which returns a nonzero status to the caller, a
 * nonzero status is thrown as a `VaultSoapException`, so a successful call returns 0.
 * `EndDownloadFiles` relies on session state set up elsewhere: a lock object stored under
 * "EndDownload" and the active download object stored under the key in `sSession_Download`.
 */
using System;
using System.Data.Common;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Web.Security;
using System.Reflection;

using VaultLib;
using VaultServiceBase;
using VaultServiceAPILib;
using VaultServiceSQL;
using DragnetLib;

namespace VaultService
{
	/// <summary>
	/// ASP.NET implementation of Vault API and helper method.
	/// Implemented using the DBProvider framework.
	/// </summary>
    public partial class VaultService : WebService
	{
        #region session helpers
        /// <summary>
        /// Session key under which the active `VaultIntDnld` is kept; `EndDownloadFiles` reads,
        /// removes and disposes the object stored here. The field is static and not readonly, so it
        /// is one key shared by every service instance, and assigning it would redirect every
        /// lookup.
        /// </summary>
        static string sSession_Download = "Download";

        #endregion session helpers
        #region file operations



        /// <summary>
        /// End a repository data download.
        /// </summary>
        /// <param name="strDownloadID">ID of download to end.</param>
        /// <returns>See VaultSOAPErrorCodes for a list of returned codes.</returns>
        [SoapHeader("_authHdr", Direction = SoapHeaderDirection.In, Required = true)]
        [WebMethod(EnableSession = true, Description = "End a repository data download.")]
        public int EndDownloadFiles(string strDownloadID)
        {
            int status = (int)HTTPReturnCodes.INVALID_DOWNLOAD_ID;
            string errstr;

            // Serializes concurrent calls to this method within one session, so the same download
            // object cannot be removed and disposed twice. The lock object must already be in the
            // session under "EndDownload"; `Monitor.Enter` rejects a null argument with
            // `ArgumentNullException`.
            object lockObj = Session["EndDownload"];
            // The lock is taken before the try block, so the finally clause only runs `Exit` for a
            // lock that was actually acquired.
            System.Threading.Monitor.Enter(lockObj);
            try
            {
                VaultServiceAPISystem.LogMessage(VaultLogEntryType.Debug, "Ending download process");

                //*SECURITY*
                try
                {
                    // Authentication runs while the lock is held. A failed check is rethrown as a
                    // SOAP exception, and the finally block still releases the lock.
                    VaultServiceSystem.ValidateToken(_authHdr);
                }
                catch (VaultAuthException vlE)
                {
                    errstr = VaultServiceAPISystem.GetErrorString(vlE.StatusCode);
                    VaultServiceAPISystem.LogMessage(VaultLogEntryType.ERROR, errstr);
                    throw new VaultSoapException(vlE.StatusCode);
                }

                VaultServiceAPISystem.LogMessage(VaultLogEntryType.Debug, ("ASMX: " + MethodBase.GetCurrentMethod().Name) + " started.");

                //*PERFORM*
                status = (int)HTTPReturnCodes.INVALID_SESSION;
                // Null when no download is stored in this session. The cast throws
                // `InvalidCastException` if the slot holds any other type.
                VaultIntDnld dnld = (VaultIntDnld)Session[VaultService.sSession_Download];
                // The download ends only when one exists and its ID matches the caller's. On a
                // mismatch, the stored download stays in the session untouched and the status
                // remains `INVALID_SESSION`.
                if (dnld != null && dnld.DownloadID == strDownloadID)
                {
                    status = 0;
                    // Removes the download from the session before disposing it, so a later
                    // request cannot fetch an object that is already disposed.
                    Session.Remove(sSession_Download);
                    dnld.Dispose();
                    dnld = null;
                }
                else
                {
                    // A failure is logged twice: here as the bare error string, and again below
                    // with the event prefix.
                    errstr = VaultServiceAPISystem.GetErrorString(status);
                    VaultServiceAPISystem.LogMessage(VaultLogEntryType.ERROR, errstr);
                }


                //*LOG*
                errstr = VaultServiceAPISystem.GetLogEvent("EndDownloadProcess") +
                    VaultServiceAPISystem.GetErrorString(status);
                // The combined event text plus error text is logged at Debug on success and at
                // ERROR otherwise.
                VaultServiceAPISystem.LogMessage(status == 0 ? VaultLogEntryType.Debug : VaultLogEntryType.ERROR, errstr);
            }
            finally
            {
                // Runs on both normal exit and on the authentication exception, so the session
                // lock is never left held.
                System.Threading.Monitor.Exit(lockObj);
            }

            VaultServiceAPISystem.LogMessage(VaultLogEntryType.Debug, ("ASMX: " + MethodBase.GetCurrentMethod().Name) + " finished.");
            // Unlike the other methods in this class, a failure here is not thrown. A nonzero
            // status such as `INVALID_SESSION` is returned to the client as the result.
            return status;
        }

        /// <summary>
        /// User checkout for files
        /// </summary>
        /// <param name="nRepID">Repository ID</param>
        /// <param name="vrcoCheckouts">Structure with request details</param>
        /// <returns>See VaultSOAPErrorCodes for returned codes</returns>
        [SoapHeader("_authHdr", Direction = SoapHeaderDirection.In, Required = true)]
        [WebMethod(EnableSession = true, Description = "Request checkouts for files")]
        public int CheckOutFiles(int nRepID, ref VaultLib.VaultRequestCheckOut[] vrcoCheckouts)
        {

            string strLogStuff = null;
            int status = 1005;

            // This progress message is written before the token is checked, so it also appears for
            // requests that then fail authentication.
            VaultServiceAPISystem.LogMessage(VaultLogEntryType.Debug, "Checking out Files");
            //*SECURITY*
            try
            {
                // A `VaultAuthException` is logged and turned into a SOAP fault carrying the same
                // status code. No checkout work is attempted in that case.
                VaultServiceSystem.ValidateToken(_authHdr);
            }
            catch (VaultAuthException vlE)
            {
                strLogStuff = VaultServiceAPISystem.GetErrorString(vlE.StatusCode);
                VaultServiceAPISystem.LogMessage(VaultLogEntryType.ERROR, strLogStuff);
                throw new VaultSoapException(vlE.StatusCode);
            }
            VaultServiceAPISystem.LogMessage(VaultLogEntryType.Debug, "ASMX: " + MethodBase.GetCurrentMethod().Name + " started.");

            //*PARSE*
            try
            {
                // `VaultLoginInfo.Current` is read only to prove that a login exists, and the
                // value is discarded. A missing login becomes a SOAP fault with
                // `NO_CURRENT_SESSION` and is not logged.
                VaultLoginInfo login = VaultLoginInfo.Current;
            }
            catch (NoLoginInfoException)
            {
                throw new VaultSoapException((int)HTTPReturnCodes.NO_CURRENT_SESSION);
            }


            //Call API
            try
            {
                // The array is passed by value, so the API cannot replace the array itself.
                // Whatever the array holds after the call goes back to the client through the ref
                // parameter.
                status = VaultServiceAPI.CheckOutFiles(nRepID, vrcoCheckouts);
            }
            catch (VaultDbException vdE)
            {
                // Database and tree-building failures are turned into a status code instead of
                // propagating, so they reach the logging and the throw below. Any other exception
                // type propagates unlogged.
                status = vdE.StatusCode;
            }
            catch (VaultBuildTreeException vbTE)
            {
                status = vbTE.StatusCode;
            }

            //Log the results
            strLogStuff = VaultServiceAPISystem.GetLogEvent("CheckOutFiles") +
                VaultServiceAPISystem.GetErrorString(status);
            VaultServiceAPISystem.LogMessage(status == 0 ? VaultLogEntryType.Debug : VaultLogEntryType.ERROR, strLogStuff);

            // Any nonzero status, whether returned by the API or taken from a caught exception,
            // becomes a SOAP fault, so a normal return always yields 0.
            if (status != 0)
                throw new VaultSoapException(status);

            VaultServiceAPISystem.LogMessage(VaultLogEntryType.Debug, "ASMX: " + MethodBase.GetCurrentMethod().Name + " finished.");

            return status;
        }


        /// <summary>
        /// Unlock the specified files.
        /// </summary>
        /// <param name="nRepID">Repository ID</param>
        /// <param name="requests">Structure with requests</param>
        /// <returns>See VaultSOAPErrorCodes for returned codes</returns>
        [SoapHeader("_authHdr", Direction = SoapHeaderDirection.In, Required = true)]
        [WebMethod(EnableSession = true, Description = "Unlock the specified files.")]
        public int UndoCheckOut(int nRepID, ref VaultLib.VaultRequestUndoCheckOut[] requests)
        {
            string strLogStuff = String.Empty;
            int status = 1005;

            //*SECURITY*
            try
            {
                // Same authentication gate as the other methods: log the error string for the auth
                // status, then throw it as a SOAP fault.
                VaultServiceSystem.ValidateToken(_authHdr);
            }
            catch (VaultAuthException vlE)
            {
                strLogStuff = VaultServiceAPISystem.GetErrorString(vlE.StatusCode);
                VaultServiceAPISystem.LogMessage(VaultLogEntryType.ERROR, strLogStuff);
                throw new VaultSoapException(vlE.StatusCode);
            }

            VaultServiceAPISystem.LogMessage(VaultLogEntryType.Debug, "ASMX: " + MethodBase.GetCurrentMethod().Name + " started.");

            //*PERFORM*

            try
            {
                // Passed by ref, so the API may replace the array. The loop below reads whatever
                // array it leaves behind.
                status = VaultServiceAPI.UndoCheckOut(nRepID, ref requests);
            }
            catch (VaultDbException vdE)
            {
                // Unlike `CheckOutFiles`, a database exception is logged and thrown right here, so
                // the per-request logging below is skipped.
                strLogStuff = VaultServiceAPISystem.GetErrorString(vdE.StatusCode);
                VaultServiceAPISystem.LogMessage(VaultLogEntryType.ERROR, strLogStuff);
                throw new VaultSoapException(vdE.StatusCode);
            }

            // One log level is chosen from the overall status and used for every per-request line.
            // A request that failed inside a batch whose overall status is 0 is therefore logged
            // at Debug.
            VaultLogEntryType errlvl = (status == 0 ? VaultLogEntryType.Debug : VaultLogEntryType.ERROR);
            // Logs each request's individual response status after the API has filled it in.
            foreach (VaultRequestUndoCheckOut request in requests)
            {
                // Builds the line as type name, then the "returned" event text, then the error
                // string. `PadLeft(11)` prepends spaces up to 11 characters: an 8-character event
                // text gets 3 leading spaces, and text of 11 or more characters is unchanged.
                strLogStuff = request.GetType().ToString() +
                    VaultServiceAPISystem.GetLogEvent("returned").PadLeft(11) +
                    VaultServiceAPISystem.GetErrorString(request.Response.Status);
                VaultServiceAPISystem.LogMessage(errlvl, strLogStuff);
            }

            // The summary line for the whole batch reuses the level chosen above.
            strLogStuff = VaultServiceAPISystem.GetLogEvent("UndoCheckout") +
                VaultServiceAPISystem.GetErrorString(status);
            VaultServiceAPISystem.LogMessage(errlvl, strLogStuff);

            // The per-request lines are written before this throw, so even a failed batch leaves a
            // record of each request's status.
            if (status != 0)
                throw new VaultSoapException(status);

            VaultServiceAPISystem.LogMessage(VaultLogEntryType.Debug, "ASMX: " + MethodBase.GetCurrentMethod().Name + " finished.");

            return status;
        }
        #endregion


        #region options
        /// <summary>
        /// Get all options for the current user on the server.
        /// </summary>
        /// <param name="nCategoryID">Option category ID</param>
        /// <param name="names">Array of option names (this param is ignored)</param>
        /// <param name="values">Array of option values</param>
        /// <returns>See VaultSOAPErrorCodes for returned codes.</returns>
        [SoapHeader("_authHdr", Direction = SoapHeaderDirection.In, Required = true)]
        [WebMethod(EnableSession = true, Description = "Get all options for the current user on the server.")]
        public int GetUserOptions(int nCategoryID, ref string[] names, ref string[] values)
        {
            string strLogStuff = string.Empty;
            int status = 1005;

            //*SECURITY*
            try
            {
                VaultServiceSystem.ValidateToken(_authHdr);
            }
            catch (VaultAuthException vlE)
            {
                strLogStuff = VaultServiceAPISystem.GetErrorString(vlE.StatusCode);
                VaultServiceAPISystem.LogMessage(VaultLogEntryType.ERROR, strLogStuff);
                throw new VaultSoapException(vlE.StatusCode);
            }

            string methodName = null;
            // The method name is looked up by reflection only when the configured log level equals
            // Debug. At any other level, both the start and finish messages are skipped.
            if (VaultServiceAPISystem.GetLogLevel() == (int)VaultLogEntryType.Debug)
            {
                methodName = MethodBase.GetCurrentMethod().Name;
                VaultServiceAPISystem.LogMessage(VaultLogEntryType.Debug, "ASMX: {0} started.", methodName);
            }

            // The user ID comes from the session, not from the request, so options are always read
            // for the signed-in user.
            int userID = VaultServiceAPISystem.GetSessionUserID();
            VaultUserOptions uo = new VaultUserOptions();
            // The incoming contents of `names` and `values` are never read. Both are overwritten
            // from the lists the API fills into `uo`, even when the status is nonzero.
            status = VaultServiceAPI.GetUserOptions(userID, nCategoryID, ref uo);
            names = uo.nameList;
            values = uo.valueList;

            strLogStuff = VaultServiceAPISystem.GetLogEvent("GetUserOptions") +
                VaultServiceAPISystem.GetErrorString(status);
            VaultServiceAPISystem.LogMessage(status == 0 ? VaultLogEntryType.Debug : VaultLogEntryType.ERROR, strLogStuff);

            // On a nonzero status the exception replaces the response, so the option lists
            // assigned above do not reach the client.
            if (status != 0)
                throw new VaultSoapException(status);

            // A null `methodName` means Debug logging was off at the start, so the finish message
            // is skipped to match.
            if (methodName != null)
                VaultServiceAPISystem.LogMessage(VaultLogEntryType.Debug, "ASMX: {0} finished.", methodName);

            return status;
        }


        /// <summary>
        /// Returns the user's options for a category and, when `nco` is non-null on input, also the
        /// notification criteria for repository `nRepID`. Only whether `nco` is null is examined on
        /// input; when it is non-null, its content is replaced by the lookup result.
        /// </summary>
        [SoapHeader("_authHdr", Direction = SoapHeaderDirection.In, Required = true)]
        [WebMethod(EnableSession = true, Description = "Get all options for the current user on the server.  Pass NULL on param if Notification Options are not req'd")]
        public int GetUserOptionsEx(int nRepID, int nCategoryID, out string[] arNames, out string[] arValues, ref VaultLib.NotificationCriteriaOptions nco)
        {
            // C# requires out parameters to be assigned on every normal return. Starting both as
            // null covers the paths that skip the assignment below.
            arNames = arValues = null;
            string strLogStuff = string.Empty;
            int status = 1005;

            //*SECURITY*
            try
            {
                VaultServiceSystem.ValidateToken(_authHdr);
            }
            catch (VaultAuthException vlE)
            {
                strLogStuff = VaultServiceAPISystem.GetErrorString(vlE.StatusCode);
                VaultServiceAPISystem.LogMessage(VaultLogEntryType.ERROR, strLogStuff);
                throw new VaultSoapException(vlE.StatusCode);
            }

            string methodName = null;
            if (VaultServiceAPISystem.GetLogLevel() == (int)VaultLogEntryType.Debug)
            {
                methodName = MethodBase.GetCurrentMethod().Name;
                VaultServiceAPISystem.LogMessage(VaultLogEntryType.Debug, "ASMX: {0} started.", methodName);
            }

            int userID = VaultServiceAPISystem.GetSessionUserID();

            VaultUserOptions uo = new VaultUserOptions();
            status = VaultServiceAPI.GetUserOptions(userID, nCategoryID, ref uo);
            // Notification criteria are requested only after the options lookup has succeeded. A
            // failed options lookup leaves both out arrays null.
            if (status == 0)
            {
                arNames = uo.nameList;
                arValues = uo.valueList;

                // The second call overwrites `status`, so a failure fetching notification criteria
                // causes a fault even though the options were read successfully.
                if (nco != null)
                    status = VaultServiceAPI.GetNotificationCriteriaOptions(userID, nRepID, out nco);
            }

            strLogStuff = VaultServiceAPISystem.GetLogEvent("GetUserOptionsEx") +
                VaultServiceAPISystem.GetErrorString(status);
            VaultServiceAPISystem.LogMessage(status == 0 ? VaultLogEntryType.Debug : VaultLogEntryType.ERROR, strLogStuff);

            if (status != 0)
                throw new VaultSoapException(status);

            // Mirrors the start message: finish is logged only when Debug logging was active at
            // the start.
            if (methodName != null)
                VaultServiceAPISystem.LogMessage(VaultLogEntryType.Debug, "ASMX: {0} finished.", methodName);

            return status;
        }
        

        /// <summary>
        /// Set email options for the current user on the server.
        /// </summary>
        /// <param name="emailAddress">The user's email address</param>
        /// <param name="includeDiffs">True if diffs are included in the email (if applicable)</param>
        /// <returns>See VaultSOAPErrorCodes for returned codes.</returns>
        [SoapHeader("_authHdr", Direction = SoapHeaderDirection.In, Required = true)]
        [WebMethod(EnableSession = true, Description = "Set email options for the current user on the server.")]
        public int SetUserEmailOptions(string emailAddress, bool includeDiffs)
        {
            string strLogStuff = string.Empty;
            int status = 1;

            //*SECURITY*
            try
            {
                VaultServiceSystem.ValidateToken(_authHdr);
            }
            catch (VaultAuthException vlE)
            {
                strLogStuff = VaultServiceAPISystem.GetErrorString(vlE.StatusCode);
                VaultServiceAPISystem.LogMessage(VaultLogEntryType.ERROR, strLogStuff);
                throw new VaultSoapException(vlE.StatusCode);
            }

            VaultServiceAPISystem.LogMessage(VaultLogEntryType.Debug, "ASMX: " + MethodBase.GetCurrentMethod().Name + " started.");
            // The email settings are stored against the session user's ID. There is no parameter
            // for choosing another user.
            int userID = VaultServiceAPISystem.GetSessionUserID();
            try
            {
                status = VaultServiceAPI.SetUserEmailOptions(userID, emailAddress, includeDiffs);
            }
            catch (VaultDbException vdE)
            {
                // A database failure becomes a SOAP fault with its status code. Any other
                // exception becomes a fault carrying only its message text. Neither path is logged
                // here, unlike authentication failures.
                throw new VaultSoapException(vdE.StatusCode);
            }
            catch (Exception ex)
            {
                throw new VaultSoapException(ex.Message);
            }

            strLogStuff = VaultServiceAPISystem.GetLogEvent("SetUserEmailOptions") +
                VaultServiceAPISystem.GetErrorString(status);
            VaultServiceAPISystem.LogMessage(status == 0 ? VaultLogEntryType.Debug : VaultLogEntryType.ERROR, strLogStuff);

            if (status != 0)
                throw new VaultSoapException(status);

            VaultServiceAPISystem.LogMessage(VaultLogEntryType.Debug, ("ASMX: " + MethodBase.GetCurrentMethod().Name) + " finished.");
            return status;
        }


        /// <summary>
        /// Get email options for the current user on the server.
        /// </summary>
        /// <param name="emailAddress">Return value of user's email address set in server Options</param>
        /// <param name="includeDiffs">True if diffs should be included in the email (if applicable)</param>
        /// <returns>See VaultSOAPErrorCodes for returned codes.</returns>
        [SoapHeader("_authHdr", Direction = SoapHeaderDirection.In, Required = true)]
        [WebMethod(EnableSession = true, Description = "Get email options for the current user on the server.")]
        public int GetUserEmailOptions(ref string emailAddress, ref bool includeDiffs)
        {
            string strLogStuff = string.Empty;
            int status = 1;

            //*SECURITY*
            try
            {
                VaultServiceSystem.ValidateToken(_authHdr);
            }
            catch (VaultAuthException vlE)
            {
                strLogStuff = VaultServiceAPISystem.GetErrorString(vlE.StatusCode);
                VaultServiceAPISystem.LogMessage(VaultLogEntryType.ERROR, strLogStuff);
                throw new VaultSoapException(vlE.StatusCode);
            }

            VaultServiceAPISystem.LogMessage(VaultLogEntryType.Debug, "ASMX: " + MethodBase.GetCurrentMethod().Name + " started.");
            int userID = VaultServiceAPISystem.GetSessionUserID();
            try
            {
                // Both ref parameters carry the client's values in and the stored values back out.
                status = VaultServiceAPI.GetUserEmailOptions(userID, ref emailAddress, ref includeDiffs);
            }
            catch (VaultDbException vdE)
            {
                throw new VaultSoapException(vdE.StatusCode);
            }
            catch (Exception ex)
            {
                throw new VaultSoapException(ex.Message);
            }

            // This log line is built from the reflected method name plus " returned ", rather than
            // from `GetLogEvent` as the other methods do.
            strLogStuff = MethodBase.GetCurrentMethod().Name + " returned " +
                VaultServiceAPISystem.GetErrorString(status);
            VaultServiceAPISystem.LogMessage(status == 0 ? VaultLogEntryType.Debug : VaultLogEntryType.ERROR, strLogStuff);

            if (status != 0)
                throw new VaultSoapException(status);

            VaultServiceAPISystem.LogMessage(VaultLogEntryType.Debug, ("ASMX: " + MethodBase.GetCurrentMethod().Name) + " finished.");
            return status;
        }
        #endregion

        #region history favorites

        /// <summary>
        /// Get the history favorites for the current user on the server.
        /// </summary>
        /// <param name="vhFavs">Returned history favorites</param>
        /// <param name="bSendDetails">True to include the favorite details</param>
        /// <returns>See VaultSOAPErrorCodes for returned codes.</returns>
        [SoapHeader("_authHdr", Direction = SoapHeaderDirection.In, Required = true)]
        [WebMethod(EnableSession = true, Description = "Add a history favorite for the current user on the server.")]
        public int GetHistoryFavorites(ref VaultLib.VaultHistoryFavorite[] vhFavs, bool bSendDetails)
        {
            string strLogStuff = string.Empty;
            int status = 1;

            //*SECURITY*
            try
            {
                VaultServiceSystem.ValidateToken(_authHdr);
            }
            catch (VaultAuthException vlE)
            {
                strLogStuff = VaultServiceAPISystem.GetErrorString(vlE.StatusCode);
                VaultServiceAPISystem.LogMessage(VaultLogEntryType.ERROR, strLogStuff);
                throw new VaultSoapException(vlE.StatusCode);
            }

            VaultServiceAPISystem.LogMessage(VaultLogEntryType.Debug, "ASMX: " + MethodBase.GetCurrentMethod().Name + " started.");
            // Favorites are looked up for the session user only.
            int userID = VaultServiceAPISystem.GetSessionUserID();
            try
            {
                // The API fills a collection, which is then copied into a typed array for the SOAP
                // response.
                VaultLib.VaultHistoryFavoriteColl vhFavColl = new VaultHistoryFavoriteColl();
                status = VaultServiceAPI.GetHistoryFavorites(userID, ref vhFavColl, bSendDetails);

                // `ToArray` with an element type produces a `VaultHistoryFavorite[]`. An element
                // of any other type would raise an `InvalidCastException`, which the general catch
                // below turns into a fault carrying its message.
                vhFavs = (VaultLib.VaultHistoryFavorite[])vhFavColl.ToArray(typeof(VaultLib.VaultHistoryFavorite));
            }
            catch (VaultDbException vdE)
            {
                throw new VaultSoapException(vdE.StatusCode);
            }
            catch (Exception ex)
            {
                throw new VaultSoapException(ex.Message);
            }

            strLogStuff = VaultServiceAPISystem.GetLogEvent("GetHistoryFavorites") +
                VaultServiceAPISystem.GetErrorString(status);
            VaultServiceAPISystem.LogMessage(status == 0 ? VaultLogEntryType.Debug : VaultLogEntryType.ERROR, strLogStuff);

            // A nonzero status from the API still causes a fault here, even though `vhFavs` was
            // already replaced.
            if (status != 0)
                throw new VaultSoapException(status);

            VaultServiceAPISystem.LogMessage(VaultLogEntryType.Debug, ("ASMX: " + MethodBase.GetCurrentMethod().Name) + " finished.");
            return status;
        }

        /// <summary>
        /// Get a single history favorite.
        /// </summary>
        /// <param name="nFavID">ID of the history favorite</param>
        /// <param name="vhFav">Returned history favorite</param>
        /// <returns>See VaultSOAPErrorCodes for returned codes.</returns>
        [SoapHeader("_authHdr", Direction = SoapHeaderDirection.In, Required = true)]
        [WebMethod(EnableSession = true, Description = "Add a history favorite for the current user on the server.")]
        public int GetHistoryFavoriteItem(int nFavID, ref VaultLib.VaultHistoryFavorite vhFav)
        {
            string strLogStuff = string.Empty;
            int status = 1;

            //*SECURITY*
            try
            {
                VaultServiceSystem.ValidateToken(_authHdr);
            }
            catch (VaultAuthException vlE)
            {
                strLogStuff = VaultServiceAPISystem.GetErrorString(vlE.StatusCode);
                VaultServiceAPISystem.LogMessage(VaultLogEntryType.ERROR, strLogStuff);
                throw new VaultSoapException(vlE.StatusCode);
            }

            VaultServiceAPISystem.LogMessage(VaultLogEntryType.Debug, "ASMX: " + MethodBase.GetCurrentMethod().Name + " started.");
            try
            {
                // The lookup uses only the favorite ID; no session user ID is passed, unlike the
                // add and modify calls.
                status = VaultServiceAPI.GetHistoryFavoriteItem(nFavID, ref vhFav);
            }
            catch (VaultDbException vdE)
            {
                throw new VaultSoapException(vdE.StatusCode);
            }
            catch (Exception ex)
            {
                throw new VaultSoapException(ex.Message);
            }

            strLogStuff = VaultServiceAPISystem.GetLogEvent("GetHistoryFavoriteItem") +
                VaultServiceAPISystem.GetErrorString(status);
            VaultServiceAPISystem.LogMessage(status == 0 ? VaultLogEntryType.Debug : VaultLogEntryType.ERROR, strLogStuff);

            if (status != 0)
                throw new VaultSoapException(status);

            VaultServiceAPISystem.LogMessage(VaultLogEntryType.Debug, ("ASMX: " + MethodBase.GetCurrentMethod().Name) + " finished.");
            return status;
        }

        /// <summary>
        /// Add a history favorite for the current user on the server.
        /// </summary>
        /// <param name="hfv">History favorite to add</param>
        /// <returns>See VaultSOAPErrorCodes for returned codes.</returns>
        [SoapHeader("_authHdr", Direction = SoapHeaderDirection.In, Required = true)]
        [WebMethod(EnableSession = true, Description = "Add a history favorite for the current user on the server.")]
        public int AddHistoryFavorite(VaultLib.VaultHistoryFavorite hfv)
        {
            string strLogStuff = string.Empty;
            int status = 1;

            //*SECURITY*
            try
            {
                VaultServiceSystem.ValidateToken(_authHdr);
            }
            catch (VaultAuthException vlE)
            {
                strLogStuff = VaultServiceAPISystem.GetErrorString(vlE.StatusCode);
                VaultServiceAPISystem.LogMessage(VaultLogEntryType.ERROR, strLogStuff);
                throw new VaultSoapException(vlE.StatusCode);
            }

            VaultServiceAPISystem.LogMessage(VaultLogEntryType.Debug, "ASMX: " + MethodBase.GetCurrentMethod().Name + " started.");
            // The new favorite is stored against the session user, whatever the submitted object
            // contains.
            int userID = VaultServiceAPISystem.GetSessionUserID();
            try
            {
                // The favorite object is passed through as received from the client; it is not
                // examined here.
                status = VaultServiceAPI.AddHistoryFavorite(userID, hfv);
            }
            catch (VaultDbException vdE)
            {
                throw new VaultSoapException(vdE.StatusCode);
            }
            catch (Exception ex)
            {
                throw new VaultSoapException(ex.Message);
            }

            strLogStuff = VaultServiceAPISystem.GetLogEvent("AddHistoryFavorite") +
                VaultServiceAPISystem.GetErrorString(status);
            VaultServiceAPISystem.LogMessage(status == 0 ? VaultLogEntryType.Debug : VaultLogEntryType.ERROR, strLogStuff);

            if (status != 0)
                throw new VaultSoapException(status);

            VaultServiceAPISystem.LogMessage(VaultLogEntryType.Debug, ("ASMX: " + MethodBase.GetCurrentMethod().Name) + " finished.");
            return status;
        }

        /// <summary>
        /// Delete history favorites on the server.
        /// </summary>
        /// <param name="nFavIDs">IDs of the history favorites to delete</param>
        /// <returns>See VaultSOAPErrorCodes for returned codes.</returns>
        [SoapHeader("_authHdr", Direction = SoapHeaderDirection.In, Required = true)]
        [WebMethod(EnableSession = true, Description = "Add a history favorite for the current user on the server.")]
        public int DeleteHistoryFavorite(int[] nFavIDs)
        {
            string strLogStuff = string.Empty;
            int status = 1;

            //*SECURITY*
            try
            {
                VaultServiceSystem.ValidateToken(_authHdr);
            }
            catch (VaultAuthException vlE)
            {
                strLogStuff = VaultServiceAPISystem.GetErrorString(vlE.StatusCode);
                VaultServiceAPISystem.LogMessage(VaultLogEntryType.ERROR, strLogStuff);
                throw new VaultSoapException(vlE.StatusCode);
            }

            VaultServiceAPISystem.LogMessage(VaultLogEntryType.Debug, "ASMX: " + MethodBase.GetCurrentMethod().Name + " started.");

            try
            {
                // Only the IDs are passed, with no session user ID. An empty or null array is
                // handed to the API unchanged.
                status = VaultServiceAPI.DeleteHistoryFavorite(nFavIDs);
            }
            catch (VaultDbException vdE)
            {
                throw new VaultSoapException(vdE.StatusCode);
            }
            catch (Exception ex)
            {
                throw new VaultSoapException(ex.Message);
            }

            strLogStuff = VaultServiceAPISystem.GetLogEvent("DeleteHistoryFavorite") +
                VaultServiceAPISystem.GetErrorString(status);
            VaultServiceAPISystem.LogMessage(status == 0 ? VaultLogEntryType.Debug : VaultLogEntryType.ERROR, strLogStuff);

            if (status != 0)
                throw new VaultSoapException(status);

            VaultServiceAPISystem.LogMessage(VaultLogEntryType.Debug, ("ASMX: " + MethodBase.GetCurrentMethod().Name) + " finished.");
            return status;
        }

        /// <summary>
        /// Modify a history favorite for the current user on the server.
        /// </summary>
        /// <param name="hfv">History favorite to modify</param>
        /// <returns>See VaultSOAPErrorCodes for returned codes.</returns>
        [SoapHeader("_authHdr", Direction = SoapHeaderDirection.In, Required = true)]
        [WebMethod(EnableSession = true, Description = "Add a history favorite for the current user on the server.")]
        public int ModifyHistoryFavorite(VaultLib.VaultHistoryFavorite hfv)
        {
            string strLogStuff = string.Empty;
            int status = 1;

            //*SECURITY*
            try
            {
                VaultServiceSystem.ValidateToken(_authHdr);
            }
            catch (VaultAuthException vlE)
            {
                strLogStuff = VaultServiceAPISystem.GetErrorString(vlE.StatusCode);
                VaultServiceAPISystem.LogMessage(VaultLogEntryType.ERROR, strLogStuff);
                throw new VaultSoapException(vlE.StatusCode);
            }

            VaultServiceAPISystem.LogMessage(VaultLogEntryType.Debug, "ASMX: " + MethodBase.GetCurrentMethod().Name + " started.");
            // The session user ID is passed along with the modified favorite, matching
            // `AddHistoryFavorite`.
            int userID = VaultServiceAPISystem.GetSessionUserID();
            try
            {
                // As in the other favorite methods, any exception type from the API ends as a SOAP
                // fault; only `VaultDbException` keeps its status code.
                status = VaultServiceAPI.ModifyHistoryFavorite(userID, hfv);
            }
            catch (VaultDbException vdE)
            {
                throw new VaultSoapException(vdE.StatusCode);
            }
            catch (Exception ex)
            {
                throw new VaultSoapException(ex.Message);
            }

            strLogStuff = VaultServiceAPISystem.GetLogEvent("ModifyHistoryFavorite") +
                VaultServiceAPISystem.GetErrorString(status);
            VaultServiceAPISystem.LogMessage(status == 0 ? VaultLogEntryType.Debug : VaultLogEntryType.ERROR, strLogStuff);

            if (status != 0)
                throw new VaultSoapException(status);

            VaultServiceAPISystem.LogMessage(VaultLogEntryType.Debug, ("ASMX: " + MethodBase.GetCurrentMethod().Name) + " finished.");
            return status;
        }


        #endregion
    }
}
