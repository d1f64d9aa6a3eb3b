using System;
using System.Web;
using VaultTreeManager = VaultServiceAPILib.VaultTreeManager;
using VaultServiceAPISystem = VaultServiceAPILib.VaultServiceAPISystem;

namespace VaultService
{
    //
    // NB:  This class file supports both VaultAPIService and
    //      VaultAPIServicePipe.  If possible, changes added here
    //      should work in both environments.
    //

	/// <summary>
	/// VaultService is the core object through which the Vault API is implemented.
	/// Over HTTP, this object is the ASMX "Vault Service Component".  As a pipe
	/// remoting service, this object is hosted by custom code that's interfaced
	/// with VaultServiceAPIPipe.
	/// </summary>
    public partial class VaultService : System.Web.Services.WebService
	{
        #region AuthenticateWithNotificationServer

        /// <summary>
        /// Obtain an authentication ticket from the notification server for authentication via the notification's portal.
        /// </summary>
        /// <param name="nAppNotifyEnabled">Out Parm describing whether notifications are enabled</param>
        /// <param name="strNotifyServerURL">Out Parm describing the notification server's URL</param>
        /// <param name="strAuthTicket">Out Parm holding the authentication ticket</param>
        /// <returns>return code</returns>
        [System.Web.Services.WebMethod(EnableSession = true, Description = "Authenticate with the Vault Notification Server.")]
        [System.Web.Services.Protocols.SoapHeader("_authHdr", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        public int AuthenticateWithNotificationServer(out int nAppNotifyEnabled, out string strNotifyServerURL, out string strAuthTicket)
        {
            strAuthTicket = null;
            nAppNotifyEnabled = -1;

            string errormsg = null;

            int rc = 1005; // Default to: E_FAIL

            //
            // Validate the token
            //

            try
            {
                // Token failures are logged and rethrown as a SOAP fault carrying the original
                // status code, so the caller gets no return code and the out values are never set.
                VaultServiceSystem.ValidateToken(_authHdr);
            }
            catch (VaultLib.VaultAuthException vax)
            {
                errormsg = VaultServiceAPISystem.GetErrorString(vax.StatusCode);
                VaultServiceAPILib.VaultServiceAPISystem.LogMessage(VaultServiceBase.VaultLogEntryType.Error, errormsg);
                // The fault is thrown before the session user is read or the notification server
                // is called.
                throw new VaultServiceAPILib.VaultSoapException(vax.StatusCode);
            }

            // The "started" and "finished" lines here are written at every log level; LogMessage
            // alone decides whether a Verbose entry is kept.
            VaultServiceAPILib.VaultServiceAPISystem.LogMessage(VaultServiceBase.VaultLogEntryType.Verbose, "ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " started.");
            
            //
            // VaultServiceAPILib.VaultServiceAPI BEGINS!!!
            //

            //
            // Delegate to the VaultServiceAPILib.VaultServiceAPI
            //

            int userid = -1;

            try
            {
                // GetSessionUserID throws when the call is not remoted and the token was not
                // filled in; userid then stays -1 and is still passed on, so the API call sees -1
                // as "no user".
                userid = VaultServiceAPILib.VaultServiceAPISystem.GetSessionUserID();
            }
            catch
            {
                // This would occur if we were not remoting and the token were not filled in.
            }
            string ipaddress = String.Empty;
            // HttpContext.Current can be null when this class is hosted as a pipe remoting service
            // rather than over HTTP, so the address stays empty there instead of throwing.
            if (System.Web.HttpContext.Current != null && System.Web.HttpContext.Current.Request != null)
            {
                ipaddress = System.Web.HttpContext.Current.Request.UserHostAddress;
            }
            // The session ID ties the ticket to this ASMX session, which is why the method is
            // marked EnableSession.
            rc = VaultServiceAPILib.VaultServiceAPI.AuthenticateWithNotificationServer(userid, Session.SessionID, ipaddress, out nAppNotifyEnabled, out strNotifyServerURL, out strAuthTicket);

            VaultServiceAPILib.VaultServiceAPISystem.LogMessage(VaultServiceBase.VaultLogEntryType.Verbose, "ASMX: " +System.Reflection.MethodBase.GetCurrentMethod().Name + " finished.");

            return rc;
        }

        #endregion

        #region GetNotificationCriteriaOptions

        /// <summary>
        /// Method designed to provide the criteria options for notifications.
        /// </summary>
        /// <param name="nRepID">Specified repository ID for who's options to get</param>
        /// <param name="nco">output argument that is populated with the notification criteria</param>
        /// <returns>return code</returns>
        [System.Web.Services.WebMethod(EnableSession = true, Description = "Get notification criteria for a given user's repository")]
        [System.Web.Services.Protocols.SoapHeader("_authHdr", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In, Required = true)]
        public int GetNotificationCriteriaOptions(int nRepID, out VaultLib.NotificationCriteriaOptions nco)
        {
            nco = null;
            string errormsg = string.Empty;

            int rc = 1005; // Default to: E_FAIL

            //
            // Validate the token
            //

            try
            {
                VaultServiceSystem.ValidateToken(_authHdr);
            }
            catch (VaultLib.VaultAuthException vax)
            {
                errormsg = VaultServiceAPILib.VaultServiceAPISystem.GetErrorString(vax.StatusCode);
                VaultServiceAPILib.VaultServiceAPISystem.LogMessage(VaultServiceBase.VaultLogEntryType.Error, errormsg);
                throw new VaultServiceAPILib.VaultSoapException(vax.StatusCode);
            }

            string strMethod = null;
            // The method name is looked up by reflection only at Verbose level; strMethod stays
            // null otherwise and also gates the "finished" line.
            if (VaultServiceAPILib.VaultServiceAPISystem.GetLogLevel() == (int)VaultServiceBase.VaultLogEntryType.Verbose)
            {
                strMethod = System.Reflection.MethodBase.GetCurrentMethod().Name;
                VaultServiceAPILib.VaultServiceAPISystem.LogMessage(VaultServiceBase.VaultLogEntryType.Verbose, "ASMX: {0} started.", strMethod);
            }

            //
            // VaultServiceAPILib.VaultServiceAPI Begins!!!
            //

            int userid = VaultServiceAPILib.VaultServiceAPISystem.GetSessionUserID();
            rc = VaultServiceAPILib.VaultServiceAPI.GetNotificationCriteriaOptions(userid, nRepID, out nco);

            // The outcome is always logged, as Verbose on success (0) and as Error on any other
            // code, with the event name and the error text together.
            errormsg = VaultServiceAPILib.VaultServiceAPISystem.GetLogEvent("GetNotificationCriteriaOptions") + VaultServiceAPILib.VaultServiceAPISystem.GetErrorString(rc);
            VaultServiceAPILib.VaultServiceAPISystem.LogMessage(((rc == 0) ? VaultServiceBase.VaultLogEntryType.Verbose : VaultServiceBase.VaultLogEntryType.Error), errormsg);

            if (strMethod != null)
            {
                VaultServiceAPILib.VaultServiceAPISystem.LogMessage(VaultServiceBase.VaultLogEntryType.Verbose, "ASMX: {0} finished.", strMethod);
            }

            return rc;
        }

        #endregion

        // 17365: Retrieve repository structure deltas between revisions
        [System.Web.Services.WebMethod(EnableSession = false, Description = "Method for retrieving a delta describing the repository structure change.")]
        public int GetRepositoryStructureDelta(
            Guid guidSecurityToken,
            int nRepID,
            long nBaseRevision,
            long nTargetRevision,
            out VaultLib.VaultRepositoryDelta rd)
        {
            // This method starts at 1 rather than 1005 like the others; every path below
            // overwrites rc, so the start value is only what the compiler needs.
            int rc = 1; // E_FAIL
            rd = null;

            string strMethod = null;
            if (VaultServiceAPILib.VaultServiceAPISystem.GetLogLevel() == (int)VaultServiceBase.VaultLogEntryType.Verbose)
            {
                strMethod = System.Reflection.MethodBase.GetCurrentMethod().Name;
                VaultServiceAPILib.VaultServiceAPISystem.LogMessage(VaultServiceBase.VaultLogEntryType.Verbose, "ASMX: {0} started.", strMethod);
            }

            // No session header here: the caller's token travels as an explicit Guid argument, and
            // failures come back as return codes rather than SOAP faults.
            try
            {
                VaultServiceAPILib.VaultServiceAPISystem.LogMessage(VaultServiceBase.VaultLogEntryType.Verbose, "Getting repository Structure-> Rep ID: {0} Base: {1} Target: {2}", nRepID, nBaseRevision, nTargetRevision);

                //
                // Delegate to the VaultServiceAPILib.VaultServiceAPI method.
                //

                string sIP = null;
                if (HttpContext.Current != null && HttpContext.Current.Request != null)
                {
                    sIP = string.Format(
                        "{0}({1})",
                        string.IsNullOrEmpty(HttpContext.Current.Request.UserHostName) ? string.Empty : HttpContext.Current.Request.UserHostName + " ",
                        HttpContext.Current.Request.UserHostAddress);
                }
                // The tree manager is read from shared application state and cast; a missing or
                // wrong-typed entry fails here and is reported through the general catch as 1108.
                rc = VaultServiceAPILib.VaultServiceAPI.GetRepositoryTreeDelta(
                    guidSecurityToken,
                    sIP,
                    (VaultTreeManager)VaultServiceBase.ApplicationState.Instance["TreeManager"],
                    nRepID,
                    nBaseRevision,
                    nTargetRevision,
                    out rd
                );
            }
            catch (VaultLib.VaultDbException e)
            {
                // Database failures keep their own status code so the caller can tell them apart
                // from tree errors (1008) and any other failure (1108).
                rc = e.StatusCode;
                string errors = VaultServiceAPILib.VaultServiceAPISystem.GetErrorString(e.StatusCode);
                VaultServiceAPILib.VaultServiceAPISystem.LogMessage(VaultServiceBase.VaultLogEntryType.Error, errors);
            }
            catch (VaultServiceBase.VaultTreeException te)
            {
                rc = /* E_EAPI_TREE */ 1008;
                VaultServiceAPILib.VaultServiceAPISystem.LogException(te);
            }
            catch (Exception e)
            {
                rc = /* E_HTTP */ 1108;
                VaultServiceAPILib.VaultServiceAPISystem.LogException(e);
            }
            finally
            {
                // Logged in finally so every outcome, including the caught errors, gets a matching
                // "finished" line when verbose logging is on.
                if (strMethod != null)
                {
                    VaultServiceAPILib.VaultServiceAPISystem.LogMessage(VaultServiceBase.VaultLogEntryType.Verbose, "ASMX: {0} finished.", strMethod);
                }
            }

            return rc;
        }
    }
}
