/*
 * Exposes a SOAP (ASMX) web service that wraps calls into VaultServiceAPI and
 * VaultServiceAPISystem, adding logging and turning failures into VaultSoapException. Login
 * returns an auth token by reference. Every public method shown, except the two version queries
 * and Login itself, requires the _authHdr SOAP header and validates it before doing any work. Most
 * of these methods then read the caller's user id from the session, call the API, convert returned
 * collections to arrays for the SOAP response, log the result string, and throw on any nonzero
 * status. Per-user state lives in the ASP.NET Session: the open transaction under "TransactionID",
 * a pending download object under "Download", and an admin flag read from "SessionAdmin". The
 * repository tree manager comes from application-wide state shared by all sessions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.Web.Security;
using System.Reflection;
using System.Web.Services.Protocols;
using System.ComponentModel;

using VaultLib;
using VaultWebLib;
using VaultServiceBase;
using VaultServiceSQL;
using VaultServiceAPILib;
using System.Security.Cryptography.X509Certificates;
using VaultPluginClientLib;

namespace VaultService
{
    [WebService(Namespace = "http://www.dorlaren.com/schemas/vault")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    public partial class VaultService : System.Web.Services.WebService
    {
        // This declaration is required for the use of the soap header's methods and properties.
        public VaultAuth _authHdr;
        /// <summary>
        /// Component container for the designer pattern; InitializeComponent adds nothing, so it
        /// stays null and Dispose skips it.
        /// </summary>
        private IContainer components = null;

        /// <summary>
        /// The constructor only runs the empty designer initializer. Per-request data such as
        /// _authHdr is filled by the SOAP framework, not here.
        /// </summary>
        public VaultService()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {

        }

        /// <summary>
        /// Disposes the container only on an explicit dispose with a non-null container; the base
        /// WebService is disposed in every case.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Begin a transaction
        /// </summary>
        private int DoBeginTx(string strCallerLogEvt, int nTxUserID, int nRepID, VaultDateTime dtBeginTx, string strComment, ref VaultRequestItem[] requests, out string strTxID)
        {
            // Starts at 1005 and is overwritten only by BeginTx. If BeginTx throws first, the
            // finally block logs this 1005 as the result at Error level.
            int retval = 1005;
            string strLogEvt = null; // Start with a null Log Event
            // Preset so the finally block's "(txid)" prefix reads "(-)" when BeginTx throws before
            // it assigns the out value.
            strTxID = "-";

            VaultServiceAPISystem.LogMessage(VaultLogEntryType.Information, "ASMX: " + MethodBase.GetCurrentMethod().Name + " started.");

            VaultServiceAPISystem.LogMessage(VaultLogEntryType.Information, strCallerLogEvt + " beginning transaction");
            // Token validation comes first, so a bad header never reaches the login-info or
            // session checks. The auth status code is forwarded unchanged in the SOAP exception.
            try
            {
                VaultServiceSystem.ValidateToken(_authHdr);
            }
            catch (VaultAuthException authenticationFailure)
            {
                strLogEvt = VaultServiceAPISystem.GetErrorString(authenticationFailure.StatusCode);
                VaultServiceAPISystem.LogMessage(VaultLogEntryType.Error, strLogEvt);
                throw new VaultSoapException(authenticationFailure.StatusCode);
            }
            // Reading VaultLoginInfo.Current acts as a presence check. When it throws
            // NoLoginInfoException, the method logs and throws status 1011 before touching the
            // session.
            try
            {
                VaultLoginInfo info = VaultLoginInfo.Current;
            }
            // App state is gone. Force a disconnect.
            catch (NoLoginInfoException)
            {
                retval = 1011; // not informative, but we'll force a disconnect on the client.
                strLogEvt = VaultServiceAPISystem.GetErrorString(retval);
                VaultServiceAPISystem.LogMessage(VaultLogEntryType.Error, strLogEvt);
                throw new VaultSoapException(retval);
            }
            // Each session may hold only one open transaction. If "TransactionID" is already set,
            // status 1300 is thrown. Otherwise BeginTx runs and its transaction is stored only
            // when it returns 0. A nonzero status is logged and then returned, not thrown, so the
            // caller must check it.
            VaultIntTx intTx = (VaultIntTx)Session["TransactionID"];
            if (intTx == null)
            {
                try
                {
                    retval = VaultServiceAPI.BeginTx(nTxUserID, nRepID, dtBeginTx, strComment, ref requests, out strTxID, out intTx);
                    if (retval == 0)
                    {
                        Session["TransactionID"] = intTx;
                    }
                }
                catch (VaultBuildTreeException VBTEx)
                {
                    strLogEvt = strCallerLogEvt + ": " + VaultServiceAPISystem.GetErrorString(VBTEx.StatusCode);
                    VaultServiceAPISystem.LogMessage(VaultLogEntryType.Error, strLogEvt);
                    // Build-tree failures reach the client by exception message. The database and
                    // security branches below forward the numeric status code instead.
                    throw new VaultSoapException(VBTEx.Message);
                }
                catch (VaultDbException dbEx)
                {
                    strLogEvt = strCallerLogEvt + ": " + VaultServiceAPISystem.GetErrorString(dbEx.StatusCode);
                    VaultServiceAPISystem.LogMessage(VaultLogEntryType.Error, strLogEvt);
                    throw new VaultSoapException(dbEx.StatusCode);
                }
                catch (VaultSecurityException SecurityEx)
                {
                    strLogEvt = strCallerLogEvt + ": " + VaultServiceAPISystem.GetErrorString(SecurityEx.StatusCode);
                    VaultServiceAPISystem.LogMessage(VaultLogEntryType.Error, strLogEvt);
                    throw new VaultSoapException(SecurityEx.StatusCode);
                }
                catch (Exception x)
                {
                    // Any other exception is logged with its stack trace and rethrown unchanged,
                    // so the client sees the original exception rather than a VaultSoapException.
                    strLogEvt = strCallerLogEvt + ": " + string.Format("Critical Error! {0}\r\n{1}", x.Message, x.StackTrace);
                    VaultServiceAPISystem.LogMessage(VaultLogEntryType.Error, strLogEvt);
                    throw;
                }
                finally
                {
                    // Runs after success, after a nonzero return and after every rethrow above, so
                    // one summary line is always logged. Its level is Error whenever retval is
                    // nonzero, including the 1005 left behind when BeginTx threw.
                    string strVal = "(" + strTxID + ") ";
                    string strReturned = VaultServiceAPISystem.GetLogEvent("returned");
                    int nItemStatus = 0;
                    VaultLogEntryType logEntryType = (retval == 0) ? VaultLogEntryType.Information : VaultLogEntryType.Error;

                    strLogEvt = strVal + strCallerLogEvt + " " + strReturned + VaultServiceAPISystem.GetErrorString(retval);
                    VaultServiceAPISystem.LogMessage(logEntryType, strLogEvt);

                    // intTx stays null when BeginTx throws before assigning it, so then only the
                    // summary line is written.
                    if (intTx != null)
                    {
                        foreach (VaultRequestItem item in intTx.Items)
                        {
                            // Log the individual item
                            strLogEvt = "\t" + strVal + VaultRequestType.GetRequestTypeName(item.Type) + ": " + item.ItemPath;

                            // Move, rename, share, copy-branch and snapshot items add their target
                            // after " to ". Example: a rename of "$/a.txt" logs "\t(tx) <type
                            // name>: $/a.txt to b.txt" followed by the returned text.
                            if (item.Type == VaultRequestType.vrqMove)
                            {
                                strLogEvt += " to " + ((VaultRequestMove)item).DestFolderPath;
                            }
                            else if (item.Type == VaultRequestType.vrqRename)
                            {
                                strLogEvt += " to " + ((VaultRequestRename)item).NewName;
                            }
                            else if (item.Type == VaultRequestType.vrqShare)
                            {
                                strLogEvt += " to " + ((VaultRequestShare)item).DestFolderPath;
                            }
                            else if (item.Type == VaultRequestType.vrqCopyBranch)
                            {
                                strLogEvt += " to " + ((VaultRequestCopyBranch)item).DestBranchPath;
                            }
                            else if (item.Type == VaultRequestType.vrqSnapshot)
                            {
                                strLogEvt += " to " + ((VaultRequestSnapshot)item).SnapshotPath;
                            }
                            strLogEvt += " " + strReturned;


                            if (item.Response != null)
                            {
                                nItemStatus = item.Response.Status;
                                // When the whole transaction failed but an item reports status 0,
                                // the item is logged with the transaction's status instead. So
                                // with retval 1005, an item status of 0 is logged as
                                // GetErrorString(1005), and no item looks successful inside a
                                // failed transaction.
                                if (retval != 0 && item.Response.Status == 0)
                                {
                                    nItemStatus = retval;
                                }
                                strLogEvt += VaultServiceAPISystem.GetErrorString(nItemStatus);
                            }
                            else
                            {
                                // Items without a response are logged with the literal "nil" in
                                // place of a status string.
                                strLogEvt += "nil";
                            }
                            VaultServiceAPISystem.LogMessage(logEntryType, strLogEvt);
                        }
                    }
                }
            }
            else
            {
                retval = 1300;
                strLogEvt = VaultServiceAPISystem.GetErrorString(retval);
                VaultServiceAPISystem.LogMessage(VaultLogEntryType.Error, strLogEvt);
                throw new VaultSoapException(retval);
            }

            // Reached only on the non-throwing path; every failure above leaves the log without a
            // finished entry.
            VaultServiceAPISystem.LogMessage(VaultLogEntryType.Information, "ASMX: " + MethodBase.GetCurrentMethod().Name + " finished.");
            return retval;
        }

        /// <summary>
        /// Return the version numbers this server speaks.
        /// </summary>
        [WebMethod(EnableSession = false, Description = "Get the protocol versions this server can speak.")]
        public int[] ValidateServiceVersions(int[] clientSupportedVersions)
        {
            // Session is disabled for this method, and the client's version list is passed
            // straight to the API without authentication or logging.
            return VaultServiceAPI.ValidateServiceVersions(clientSupportedVersions);
        }

        /// <summary>
        /// Return the version info of this server.
        /// </summary>
        [WebMethod(EnableSession = true, Description = "Get the version information from this server.  must be passed in a valid vault service version object")]
        public void GetVersionInfo(ref VaultServiceVersionBase vsv)
        {
            // Verifying is optional, so we don't need to do this error checking.  Just return the serverversion
            int userid = -1;
            // A missing or invalid session is tolerated: the exception is swallowed and the API
            // receives userid -1.
            try
            {
                userid = VaultServiceAPISystem.GetSessionUserID();
            }
            catch (Exception) { }

            VaultServiceAPISystem.LogMessage(VaultLogEntryType.Information, "ASMX: " + MethodBase.GetCurrentMethod().Name + " started.");
            // vsv is handed on as is; the ref parameter lets ASMX serialize the object back to the
            // client in the response.
            VaultServiceAPI.GetVersionInfo(userid, vsv);
            VaultServiceAPISystem.LogMessage(VaultLogEntryType.Information, "ASMX: " + MethodBase.GetCurrentMethod().Name + " finished.");

        }

        /// <summary>
        /// Login to the server
        /// </summary>
        [WebMethod(EnableSession = true, Description = "Login to the Vault Server.")]
        public int Login(string strHostname, bool bUseFullFiles, string username, string strEncryptedPassword, string strRMKey, ref string strAuthToken)
        {
            VaultServiceAPISystem.LogMessage(VaultLogEntryType.Information, "ASMX: " + MethodBase.GetCurrentMethod().Name + " started.");
            int retval = 1;
            try
            {
                // DoLogin receives the ASP.NET Session itself, along with the token by reference,
                // so login state and the returned token come from that call.
                retval = VaultServiceAPISystem.DoLogin(false, false, Session, strHostname, username, strEncryptedPassword, strRMKey, ref strAuthToken);
            }
            catch (Exception ex)
            {
                // Login failures raised as exceptions are logged with their stack trace and
                // rethrown unchanged.
                VaultServiceAPISystem.LogMessage(VaultLogEntryType.Error, ex.Message + "\r\n" + ex.StackTrace);
                throw;
            }

            VaultServiceAPISystem.LogMessage(VaultLogEntryType.Information, "ASMX: " + MethodBase.GetCurrentMethod().Name + " finished.");
            // Only 0 and 1020 come back as normal return values; any other status becomes a
            // VaultSoapException. The finished entry is written before this check, so it appears
            // even for rejected logins.
            if (retval != 0 && retval != 1020)
            {
                throw new VaultSoapException(retval);
            }
            return retval;
        }

        /// <summary>
        /// Logout from the server
        /// </summary>
        [WebMethod(EnableSession = true, Description = "Logout of the Vault Server.")]
        [SoapHeader("_authHdr", Direction = SoapHeaderDirection.In, Required = true)]
        public int Logout()
        {
            // Validation runs before the started log, so a rejected logout writes only the
            // LogoutFailed event and the error string.
            try
            {
                VaultServiceSystem.ValidateToken(_authHdr);
            }
            catch (VaultAuthException authenticationFailure)
            {
                string strLogEvt = VaultServiceAPISystem.GetLogEvent("LogoutFailed") + " " + VaultServiceAPISystem.GetErrorString(authenticationFailure.StatusCode);
                VaultServiceAPISystem.LogMessage(VaultLogEntryType.Error, strLogEvt);
                throw new VaultSoapException(authenticationFailure.StatusCode);
            }

            VaultServiceAPISystem.LogMessage(VaultLogEntryType.Information, "ASMX: " + MethodBase.GetCurrentMethod().Name + " started.");
            // DoLogout gets the live Session, so any session cleanup happens inside that call. Its
            // status is returned without being checked.
            int retval = VaultServiceAPISystem.DoLogout(Session, false);
            VaultServiceAPISystem.LogMessage(VaultLogEntryType.Information, "ASMX: " + MethodBase.GetCurrentMethod().Name + " finished.");
            return retval;
        }

        /// <summary>
        /// Get a list of repositories on this server
        /// </summary>
        [WebMethod(EnableSession = true, Description = "Return a complete list of available source code repositories.")]
        [SoapHeader("_authHdr", Direction = SoapHeaderDirection.In, Required = true)]
        public int GetRepositories(ref VaultRepositoryInfo[] reps)
        {
            string strLogEvt = null;
            int retval = 1005;

            try
            {
                VaultServiceSystem.ValidateToken(_authHdr);
            }
            catch (VaultAuthException authenticationFailure)
            {
                VaultServiceAPISystem.LogMessage(VaultLogEntryType.Error, VaultServiceAPISystem.GetErrorString(authenticationFailure.StatusCode));
                throw new VaultSoapException(authenticationFailure.StatusCode);
            }

            // The user id comes from the session only after the token check has passed.
            int userid = VaultServiceAPISystem.GetSessionUserID();
            VaultServiceAPISystem.LogMessage(VaultLogEntryType.Information, "ASMX: " + MethodBase.GetCurrentMethod().Name + " started.");
            VaultRepositoryInfoColl repcoll = null;
            // Cleared first so that a successful call with a null collection sends back a null
            // array rather than whatever the client passed in.
            reps = null;
            try
            {
                retval = VaultServiceAPI.GetRepositories(userid, ref repcoll);
            }
            catch (VaultDbException dbEx)
            {
                VaultServiceAPISystem.LogMessage(VaultLogEntryType.Error, VaultServiceAPISystem.GetErrorString(dbEx.StatusCode));
                throw new VaultSoapException(dbEx.StatusCode);
            }
            if (retval == 0)
            {
                if (repcoll != null)
                {
                    // The untyped collection is converted to a typed array because SOAP
                    // serialization needs the concrete element type.
                    reps = (VaultRepositoryInfo[])repcoll.ToArray(typeof(VaultRepositoryInfo));
                }
            }
            else
            {
                VaultServiceAPISystem.LogMessage(VaultLogEntryType.Error, VaultServiceAPISystem.GetErrorString(retval));
                throw new VaultSoapException(retval);
            }

            // Only reached with retval 0, since every nonzero status has already thrown in the
            // else branch.
            strLogEvt = VaultServiceAPISystem.GetLogEvent("GetRepositories") + VaultServiceAPISystem.GetErrorString(retval);
            VaultServiceAPISystem.LogMessage((retval == 0) ? VaultLogEntryType.Information : VaultLogEntryType.Error, strLogEvt);
            VaultServiceAPISystem.LogMessage(VaultLogEntryType.Information, "ASMX: " + MethodBase.GetCurrentMethod().Name + " finished.");

            if (retval != 0)
            {
                throw new VaultSoapException(retval);
            }
            return retval;
        }

        /// <summary>
        /// Get info regarding a specific repository
        /// </summary>
        [SoapHeader("_authHdr", Direction = SoapHeaderDirection.In, Required = true)]
        [WebMethod(EnableSession = true, Description = "Return info regarding a single source code repository.")]
        public int GetRepositoryInfo(int nRepID, out VaultRepositoryInfo rep)
        {
            string strLogEvt = null;
            int retval = 1005;

            // Gives rep a value on the path through the VaultDbException catch, where the out call
            // never completed. C# requires this before the method can return.
            rep = null;
            try
            {
                VaultServiceSystem.ValidateToken(_authHdr);
            }
            catch (VaultAuthException authenticationFailure)
            {
                VaultServiceAPISystem.LogMessage(VaultLogEntryType.Error, VaultServiceAPISystem.GetErrorString(authenticationFailure.StatusCode));
                throw new VaultSoapException(authenticationFailure.StatusCode);
            }

            int userid = VaultServiceAPISystem.GetSessionUserID();

            VaultServiceAPISystem.LogMessage(VaultLogEntryType.Information, "ASMX: " + MethodBase.GetCurrentMethod().Name + " started.");
            try
            {
                retval = VaultServiceAPI.GetRepositoryInfo(userid, nRepID, out rep);
            }
            catch (VaultDbException dbEx)
            {
                VaultServiceAPISystem.LogMessage(VaultLogEntryType.Error, VaultServiceAPISystem.GetErrorString(dbEx.StatusCode));
                // Unlike the sibling methods, a database failure is turned into retval and falls
                // through. It is logged once more below and then thrown by the final status check.
                retval = dbEx.StatusCode;
            }
            // Joins the log-event text and the error string with a space. For example, with retval
            // 0 it logs the event text, a space, and GetErrorString(0).
            strLogEvt = string.Format("{0} {1}",
                VaultServiceAPISystem.GetLogEvent("GetRepositoryInfo"),
                VaultServiceAPISystem.GetErrorString(retval));
            VaultServiceAPISystem.LogMessage((retval == 0) ? VaultLogEntryType.Information : VaultLogEntryType.Error, strLogEvt);

            VaultServiceAPISystem.LogMessage(VaultLogEntryType.Information, "ASMX: " + MethodBase.GetCurrentMethod().Name + " finished.");

            if (retval != 0)
            {
                throw new VaultSoapException(retval);
            }
            return retval;
        }

        /// <summary>
        /// Get a list of all branchpoints, AdminOnly
        /// </summary>
        [WebMethod(EnableSession = true, Description = "List all branch points.")]
        [SoapHeader("_authHdr", Direction = SoapHeaderDirection.In, Required = true)]
        public int ListAllBranchPoints(int repid, ref VaultBranchPointInfo[] points)
        {
            string strLogEvt = null;
            int retval = 1005;

            try
            {
                // Same guard as the other header-bound methods: an invalid token stops the call
                // before any branch point data is read.
                VaultServiceSystem.ValidateToken(_authHdr);
            }
            catch (VaultAuthException authenticationFailure)
            {
                VaultServiceAPISystem.LogMessage(VaultLogEntryType.Error, VaultServiceAPISystem.GetErrorString(authenticationFailure.StatusCode));
                throw new VaultSoapException(authenticationFailure.StatusCode);
            }

            int userid = VaultServiceAPISystem.GetSessionUserID();

            VaultServiceAPISystem.LogMessage(VaultLogEntryType.Information, "ASMX: " + MethodBase.GetCurrentMethod().Name + " started.");
            VaultBranchPointInfoColl pointcoll = null;
            points = null;
            try
            {
                // Any access restriction on branch points rests with the API call, which receives
                // the session user id.
                retval = VaultServiceAPI.ListAllBranchPoints(userid, repid, ref pointcoll);
            }
            catch (VaultDbException dbEx)
            {
                VaultServiceAPISystem.LogMessage(VaultLogEntryType.Error, VaultServiceAPISystem.GetErrorString(dbEx.StatusCode));
                throw new VaultSoapException(dbEx.StatusCode);
            }
            if (retval == 0)
            {
                if (pointcoll != null)
                {
                    // With retval 0 and a null collection, points stays null and the call still
                    // returns success.
                    points = (VaultBranchPointInfo[])pointcoll.ToArray(typeof(VaultBranchPointInfo));
                }
            }
            else
            {
                VaultServiceAPISystem.LogMessage(VaultLogEntryType.Error, VaultServiceAPISystem.GetErrorString(retval));
                throw new VaultSoapException(retval);
            }

            // Logs under the event key "GetAllBranchPoints", which differs from this method's
            // name.
            strLogEvt = VaultServiceAPISystem.GetLogEvent("GetAllBranchPoints") + VaultServiceAPISystem.GetErrorString(retval);
            VaultServiceAPISystem.LogMessage((retval == 0) ? VaultLogEntryType.Information : VaultLogEntryType.Error, strLogEvt);
            VaultServiceAPISystem.LogMessage(VaultLogEntryType.Information, "ASMX: " + MethodBase.GetCurrentMethod().Name + " finished.");

            if (retval != 0)
            {
                throw new VaultSoapException(retval);
            }
            return retval;
        }

        /// <summary>
        /// Get a list of versions of this object.
        /// </summary>
        [SoapHeader("_authHdr", Direction = SoapHeaderDirection.In, Required = true)]
        [WebMethod(EnableSession = true, Description = "Get a list of all versions of an object.")]
        public int GetObjectVersionList(long nObjID, long nStartVersion, ref VaultObjectVersionInfo[] versions, bool bGetExtendedProps)
        {
            string strLogEvt = null;
            int retval = 1005;

            try
            {
                VaultServiceSystem.ValidateToken(_authHdr);
            }
            catch (VaultAuthException authenticationFailure)
            {
                VaultServiceAPISystem.LogMessage(VaultLogEntryType.Error, VaultServiceAPISystem.GetErrorString(authenticationFailure.StatusCode));
                throw new VaultSoapException(authenticationFailure.StatusCode);
            }

            int userid = VaultServiceAPISystem.GetSessionUserID();
            VaultServiceAPISystem.LogMessage(VaultLogEntryType.Information, "ASMX: " + MethodBase.GetCurrentMethod().Name + " started.");

            VaultObjectVersionInfoColl versioncoll = null;
            versions = null;
            try
            {
                // The caller's flag for extended properties is passed ahead of the fixed 0u
                // argument, so argument order differs from this method's own parameters.
                retval = VaultServiceAPI.GetObjectVersionList(userid, nObjID, nStartVersion, bGetExtendedProps, 0u, ref versioncoll);
            }
            catch (VaultDbException dbEx)
            {
                VaultServiceAPISystem.LogMessage(VaultLogEntryType.Error, VaultServiceAPISystem.GetErrorString(dbEx.StatusCode));
                throw new VaultSoapException(dbEx.StatusCode);
            }

            if (retval == 0)
            {
                if (versioncoll != null)
                {
                    // The array is built only after a zero status; a failed call never sends a
                    // partial list back.
                    versions = (VaultObjectVersionInfo[])versioncoll.ToArray(typeof(VaultObjectVersionInfo));
                }
            }
            else
            {
                VaultServiceAPISystem.LogMessage(VaultLogEntryType.Error, VaultServiceAPISystem.GetErrorString(retval));
                throw new VaultSoapException(retval);
            }

            strLogEvt = VaultServiceAPISystem.GetLogEvent("GetObjectVersionList") + VaultServiceAPISystem.GetErrorString(retval);
            VaultServiceAPISystem.LogMessage((retval == 0) ? VaultLogEntryType.Information : VaultLogEntryType.Error, strLogEvt);
            VaultServiceAPISystem.LogMessage(VaultLogEntryType.Information, "ASMX: " + MethodBase.GetCurrentMethod().Name + " finished.");

            if (retval != 0)
            {
                throw new VaultSoapException(retval);
            }
            return retval;
        }

        /// <summary>
        /// Get a list of users.
        /// </summary>
        [WebMethod(EnableSession = true, Description = "Get a list of users.")]
        [SoapHeader("_authHdr", Direction = SoapHeaderDirection.In, Required = true)]
        public int GetUserList(ref VaultUser[] vUsers)
        {
            string strLogEvt = string.Empty;
            // Starts at 1100 rather than the 1005 used elsewhere, though the API call below
            // overwrites it whenever it returns.
            int retval = 1100;

            try
            {
                VaultServiceSystem.ValidateToken(_authHdr);
            }
            catch (VaultAuthException authenticationFailure)
            {
                strLogEvt = VaultServiceAPISystem.GetErrorString(authenticationFailure.StatusCode);
                VaultServiceAPISystem.LogMessage(VaultLogEntryType.Error, strLogEvt);
                throw new VaultSoapException(authenticationFailure.StatusCode);
            }

            int userid = VaultServiceAPISystem.GetSessionUserID();
            VaultServiceAPISystem.LogMessage(VaultLogEntryType.Information, "ASMX: " + MethodBase.GetCurrentMethod().Name + " started.");

            try
            {
                // A fresh collection is passed by reference, so the API can fill it or replace it.
                VaultUserColl userColl = new VaultUserColl();
                retval = VaultServiceAPI.GetUserList(ref userColl);
                vUsers = (VaultUser[])userColl.ToArray(typeof(VaultUser));
            }
            catch (Exception ex)
            {
                // Any failure from the API or the array conversion is logged and forwarded by
                // message only; the status code does not reach the client.
                VaultServiceAPISystem.LogException(ex);
                throw new VaultSoapException(ex.Message);
            }

            strLogEvt = VaultServiceAPISystem.GetLogEvent("GetUserList") + VaultServiceAPISystem.GetErrorString(retval);
            VaultServiceAPISystem.LogMessage((retval == 0) ? VaultLogEntryType.Information : VaultLogEntryType.Error, strLogEvt);

            // A nonzero status throws before the finished entry, so failed calls leave only the
            // summary line.
            if (retval != 0)
            {
                throw new VaultSoapException(retval);
            }

            VaultServiceAPISystem.LogMessage(VaultLogEntryType.Information, "ASMX: " + MethodBase.GetCurrentMethod().Name + " finished.");

            return retval;
        }

        /// <summary>
        /// Get the entire repository hierarchy as a delta.
        /// </summary>
        [WebMethod(EnableSession = true, Description = "Get a delta describing the entire repository structure.")]
        [SoapHeader("_authHdr", Direction = SoapHeaderDirection.In, Required = true)]
        public int GetRepositoryStructure(int nRepID, long nBaseRevision, long nTargetRevision, VaultDateTime dtLastClientSecurityCheck, ref VaultDateTime dtLatestServerSecurityCheck, ref long nReturnTargetRevision, ref VaultRepositoryDelta rd, bool bUseDBDeltaOnCacheMiss)
        {
            string strLogEvt = null;
            int retval = 1005;

            try
            {
                VaultServiceSystem.ValidateToken(_authHdr);
            }
            catch (VaultAuthException authenticationFailure)
            {
                strLogEvt = VaultServiceAPISystem.GetErrorString(authenticationFailure.StatusCode);
                VaultServiceAPISystem.LogMessage(VaultLogEntryType.Error, strLogEvt);
                throw new VaultSoapException(authenticationFailure.StatusCode);
            }

            int userid = VaultServiceAPISystem.GetSessionUserID();

            VaultServiceAPISystem.LogMessage(VaultLogEntryType.Information, "ASMX: " + MethodBase.GetCurrentMethod().Name + " started.");

            bool adminuser = false;
            // The admin flag defaults to false when the session lacks it. When present, it must be
            // a boxed bool, or the cast throws.
            if (Session["SessionAdmin"] != null)
            {
                adminuser = (bool)Session["SessionAdmin"];
            }

            try
            {
                VaultServiceAPISystem.LogMessage(VaultLogEntryType.Information, "Getting repository Structure-> Rep ID: " + nRepID.ToString() + " Base: " + nBaseRevision.ToString() + " Target: " + nTargetRevision.ToString());
                VaultIntDnld dnldObj = null;
                // The tree manager comes from application-wide state shared by every session,
                // while the user id and admin flag are per session. nTargetRevision goes in by
                // reference so the API can change the target it actually serves.
                retval = VaultServiceAPI.GetRepositoryTreeDelta((VaultTreeManager)VaultServiceBase.ApplicationState.Instance["TreeManager"], adminuser,
                    userid, nRepID, nBaseRevision, dtLastClientSecurityCheck, bUseDBDeltaOnCacheMiss, true,
                    ref dtLatestServerSecurityCheck, ref nTargetRevision, out rd, out dnldObj);
                if (retval == 0)
                {
                    // nTargetRevision is a value parameter of this web method, so the revision
                    // actually served reaches the client only through nReturnTargetRevision. It is
                    // copied only on success.
                    nReturnTargetRevision = nTargetRevision;
                    if (dnldObj != null)
                    {
                        // A download object is stored only when the API produces one. Otherwise
                        // any earlier "Download" entry stays in the session.
                        Session["Download"] = dnldObj;
                    }
                }
            }
            catch (VaultDbException dbEx)
            {
                retval = dbEx.StatusCode;
                strLogEvt = VaultServiceAPISystem.GetErrorString(dbEx.StatusCode);
                VaultServiceAPISystem.LogMessage(VaultLogEntryType.Error, strLogEvt);
                throw new VaultSoapException(dbEx.StatusCode);
            }
            catch (VaultTreeException tEx)
            {
                // Tree failures are sent to the client by message. The retval set here is never
                // logged, because the throw skips the summary below.
                retval = 1008;
                VaultServiceAPISystem.LogException(tEx);
                throw new VaultSoapException(tEx.Message);
            }
            catch (Exception ex)
            {
                retval = 1108;
                VaultServiceAPISystem.LogException(ex);
                throw new VaultSoapException(ex.Message);
            }
            finally
            {
                // Writes the finished entry on every path, including each throw above. This
                // differs from the sibling methods, whose throws skip it.
                VaultServiceAPISystem.LogMessage(VaultLogEntryType.Information, "ASMX: " + MethodBase.GetCurrentMethod().Name + " finished.");
            }

            // Reached only when no exception was thrown. A nonzero status returned without an
            // exception is logged at Error level here and then thrown.
            strLogEvt = VaultServiceAPISystem.GetLogEvent("GetRepositoryStructure") + VaultServiceAPISystem.GetErrorString(retval);
            VaultServiceAPISystem.LogMessage((retval == 0) ? VaultLogEntryType.Information : VaultLogEntryType.Error, strLogEvt);

            if (retval != 0)
            {
                throw new VaultSoapException(retval);
            }
            return retval;
        }
    }
}
