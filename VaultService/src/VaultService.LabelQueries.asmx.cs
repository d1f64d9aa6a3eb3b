using System;
using System.Collections;
using System.Collections.Generic;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;
using System.Reflection;
using System.Collections.Specialized;

namespace VaultService
{
    // NOTE: If you change the class name "VaultService" here, you must also update the reference to "VaultService" in Web.config.
    public partial class VaultService : System.Web.Services.WebService
    {
        /*
        * \ingroup webmethods
        * \brief Lists all available serial numbers
        *
        * Lists all available serial numbers
        *
        * \param SNs Array of serial numbers
        * \return 0 if success, error code if failure
        */
        [WebMethod(EnableSession = true, Description = "List all Serial Numbers")]
        [SoapHeader("_authHdr", Direction=SoapHeaderDirection.In, Required = true)]
        public int ListSerialNums(ref string[] SNs)
        {
            int retVal;
            // The token is validated before anything is logged or read. An authentication failure
            // becomes a SOAP fault carrying the auth status code.
            try{VaultServiceSystem.ValidateToken(_authHdr);}
            catch(VaultLib.VaultAuthException Auth){throw new VaultServiceAPILib.VaultSoapException(Auth.StatusCode);}
            VaultServiceAPILib.VaultServiceAPISystem.LogMessage(VaultServiceBase.VaultLogEntryType.EVENT,"ASMX: " + MethodBase.GetCurrentMethod().Name + " started.");
			VaultServiceAPILib.VaultServiceAPISystem.GetSessionUserID();
            try
            {
                VaultServiceBase.VaultStringColl SNsColl;
                // SNs is cleared first, so a failed lookup never hands back the caller's incoming
                // array.
                SNs = null;
                retVal = VaultServiceAPILib.VaultAdminServiceAPI.GetSerialNums(out SNsColl);
                if (retVal == VaultServiceAPILib.VaultServiceAPISystem.VAULT_OK)
                    SNs = (string[])SNsColl.ToArray(typeof(System.String));
            }
            catch(VaultLib.VaultDbException DbError) {retVal = DbError.StatusCode;}
            // A database exception's status code takes the same fault path as a failing return
            // code.
            if (retVal != VaultServiceAPILib.VaultServiceAPISystem.VAULT_OK) // success returns 0
                throw new VaultServiceAPILib.VaultSoapException(retVal);
            
            VaultServiceAPILib.VaultServiceAPISystem.LogMessage(VaultServiceBase.VaultLogEntryType.EVENT,"ASMX: " + MethodBase.GetCurrentMethod().Name + " finished.");
            return retVal;
        }

        /*
        * \ingroup webmethods
        *\brief Lists old serial numbers.
        *Lists serial numbers that have been generated but have expired.
        *\param SNs	an array of serial numbers.
        *\return 0 for success or an error code for failure.
        */
        [WebMethod(EnableSession = true, Description = "List all Serial Numbers")]
        [SoapHeader("_authHdr", Direction=SoapHeaderDirection.In, Required = true)]
        public int ListOldSerialNums(ref string[] SNs)
        {
            int retVal;
            try{VaultServiceSystem.ValidateToken(_authHdr);}
            catch(VaultLib.VaultAuthException Auth){throw new VaultServiceAPILib.VaultSoapException(Auth.StatusCode);}
            VaultServiceAPILib.VaultServiceAPISystem.LogMessage(VaultServiceBase.VaultLogEntryType.EVENT,"ASMX: " + MethodBase.GetCurrentMethod().Name + " started.");
			VaultServiceAPILib.VaultServiceAPISystem.GetSessionUserID();
            try
            {
                VaultServiceBase.VaultStringColl SNsColl;
                // SNs is cleared first, so a failed lookup never hands back the caller's incoming
                // array.
                SNs = null;
                retVal = VaultServiceAPILib.VaultAdminServiceAPI.GetOldSerialNums(out SNsColl);
                if (retVal == VaultServiceAPILib.VaultServiceAPISystem.VAULT_OK)
                    SNs = (string[])SNsColl.ToArray(typeof(System.String));
            }
            catch(VaultLib.VaultDbException DbError) {retVal = DbError.StatusCode;}
            // A database exception's status code takes the same fault path as a failing return
            // code.
            if (retVal != VaultServiceAPILib.VaultServiceAPISystem.VAULT_OK) // success returns 0
                throw new VaultServiceAPILib.VaultSoapException(retVal);
            
            VaultServiceAPILib.VaultServiceAPISystem.LogMessage(VaultServiceBase.VaultLogEntryType.EVENT,"ASMX: " + MethodBase.GetCurrentMethod().Name + " finished.");
            return retVal;
        }

        /*
        * \ingroup webmethods
        *\brief Get originating tree revision ID.
        *Gets the origion tree revision ID of a list of object version ids.
        *\param nRepID	the repository ID.
        *\param nObjVerIDs	an array of objects version IDs.
        *\param nOriginTreeRevIDs	an array of origion tree revision IDs.
        *\return 0 for success or an error code for failure.
        */
        [WebMethod(EnableSession = true, Description = "For each object version id (objverid) return the corresponding tree revision which created the version of that object")]
        [SoapHeader("_authHdr", Direction=SoapHeaderDirection.In, Required = true)]
        public int GetObjVerIDTreeRevOrigin(
            int nRepID,
            long[] nObjVerIDs,
            ref long[] nOriginTreeRevIDs)
        {
            string sLogString = null;
            // 1000 + 5 is the general error. It is what the method reports if nothing overwrites
            // retVal.
            int retVal = 1000 + 5; // General Error is temporary value
            
            try {VaultServiceSystem.ValidateToken(_authHdr);}
            catch(VaultLib.VaultAuthException Auth)
            {
                VaultServiceAPILib.VaultServiceAPISystem.LogMessage(VaultServiceBase.VaultLogEntryType.ERROR, VaultServiceAPILib.VaultServiceAPISystem.GetErrorString(Auth.StatusCode));
                throw new VaultServiceAPILib.VaultSoapException(Auth.StatusCode);
            }
            VaultServiceAPILib.VaultServiceAPISystem.LogMessage(VaultServiceBase.VaultLogEntryType.EVENT,
                "ASMX: " + MethodBase.GetCurrentMethod().Name + " started.");
			int userID = VaultServiceAPILib.VaultServiceAPISystem.GetSessionUserID();
            // Any exception from this call is caught and leaves retVal at the general error 1005,
            // so it still reaches the client as a SOAP fault.
            try{retVal = VaultServiceAPILib.VaultServiceAPI.GetObjVerIDTreeRevOrigin
                     (nRepID, userID,
                    nObjVerIDs, ref nOriginTreeRevIDs);}
            catch{}
            // The log text uses the event name "GetOriginTxID", not the method name.
            sLogString =VaultServiceAPILib.VaultServiceAPISystem.GetLogEvent("GetOriginTxID") + VaultServiceAPILib.VaultServiceAPISystem.GetErrorString(retVal);
            VaultServiceAPILib.VaultServiceAPISystem.LogMessage(
                    (retVal==VaultServiceAPILib.VaultServiceAPISystem.VAULT_OK) ?  VaultServiceBase.VaultLogEntryType.EVENT :  VaultServiceBase.VaultLogEntryType.ERROR, sLogString);

            if (retVal != VaultServiceAPILib.VaultServiceAPISystem.VAULT_OK)
                throw new VaultServiceAPILib.VaultSoapException(retVal);
            VaultServiceAPILib.VaultServiceAPISystem.LogMessage(VaultServiceBase.VaultLogEntryType.EVENT,
                "ASMX: " + MethodBase.GetCurrentMethod().Name + " finished.");
            return retVal;
        } /* GetObjVerIDTreeRevOrigin */

        /*
        * \ingroup webmethods
        *\brief General Ping
        *Simple ping, returning only a success if the server is up.
        *\return always 1.
        */
        [WebMethod(EnableSession = false, Description = "General ping")]
        public int Ping()
        {
            // Ping needs no session or auth header, so it answers even without a valid token.
            return 1;
        } /* Ping */


        /*
         * \ingroup webmethods
         * \brief Web Method to validate the currently logged in user.
        *
        * Web Method to validate the currently logged in user.
        *
        * \return VAULT_OK if the token is valid, Error code otherwise.
         */
        [WebMethod(EnableSession = true, Description = "Web Method to validate the currently logged in user.")]
        [SoapHeader("_authHdr", Direction = SoapHeaderDirection.In, Required = true)]
        public int ValidateSession()
        {
            // A valid token is the whole check. The method has no other failure path and returns
            // VAULT_OK once validation passes.
            try { VaultServiceSystem.ValidateToken(_authHdr); }
            catch (VaultLib.VaultAuthException Auth)
            {
                VaultServiceAPILib.VaultServiceAPISystem.LogMessage(VaultServiceBase.VaultLogEntryType.ERROR, VaultServiceAPILib.VaultServiceAPISystem.GetErrorString(Auth.StatusCode));
                throw new VaultServiceAPILib.VaultSoapException(Auth.StatusCode);
            }
            VaultServiceAPILib.VaultServiceAPISystem.LogMessage(VaultServiceBase.VaultLogEntryType.EVENT,
                "ASMX: " + MethodBase.GetCurrentMethod().Name + " started.");
			VaultServiceAPILib.VaultServiceAPISystem.GetSessionUserID();
            VaultServiceAPILib.VaultServiceAPISystem.LogMessage(VaultServiceBase.VaultLogEntryType.EVENT,
                "ASMX: " + MethodBase.GetCurrentMethod().Name + " finished.");
            return VaultServiceAPILib.VaultServiceAPISystem.VAULT_OK;
        } // end ValidateSession()

        /*
         * \ingroup webmethods
        *\brief Open a label query.
        *Opens a query on the server for the labels of an item.
        *\param nRepID	the repository ID.
        *\param strItemPath	the item path.
        *\param nObjID	the object ID.
        *\param nRowLimit	the maximum number of rows.
        *\param nRowsRetrieved	the number of rows found.
        *\param nRowsRetrievedRecursive	the number of rows found below the item.
        *\param strQryToken	the query token.
        *\return 0 for success or an error code for failure.
        */
        [WebMethod(EnableSession = true, Description = "Open a query on the server for labels")]
        [SoapHeader("_authHdr", Direction = SoapHeaderDirection.In, Required = true)]
        public int BeginLabelQuery(
            int nRepID,
            string strItemPath,
            Int64 nObjID,
            bool bGetRecursive,
            bool bGetInherited,
            ushort nObjTypeFlags,
            Int64 nRowLimit,
            out Int64 nRowsRetrieved,
            out Int64 nRowsRetrievedRecursive,
            out string strQryToken)
        {
            string sLogString = string.Empty;
            int retVal = 1000 + 5; // General Error is temporary value

            try { VaultServiceSystem.ValidateToken(_authHdr); }
            catch (VaultLib.VaultAuthException Auth)
            {
                sLogString = VaultServiceAPILib.VaultServiceAPISystem.GetErrorString(Auth.StatusCode);
                VaultServiceAPILib.VaultServiceAPISystem.LogMessage(VaultServiceBase.VaultLogEntryType.ERROR, sLogString);
                throw new VaultServiceAPILib.VaultSoapException(Auth.StatusCode);
            }
            VaultServiceAPILib.VaultServiceAPISystem.LogMessage(VaultServiceBase.VaultLogEntryType.EVENT,
                "ASMX: " + MethodBase.GetCurrentMethod().Name + " started.");
			// The session ID is passed so the open query is tied to this session.
			// GetLabelQueryItems and EndLabelQuery pass the same Session.SessionID along with the
			// token, so all three calls must share one ASP.NET session.
			retVal = VaultServiceAPILib.VaultServiceAPI.BeginLabelQuery(
                            Session.SessionID,          // every request will have a session ID
                            nRepID,                     // repository
                            VaultServiceAPILib.VaultServiceAPISystem.GetSessionUserID(),                   // user ID
                            0,                          // Machine ID
                            strItemPath,
                            nObjID,
                            bGetRecursive,
                            bGetInherited,
                            nObjTypeFlags,
                            nRowLimit,
                            out nRowsRetrieved,
                            out nRowsRetrievedRecursive,
                            out strQryToken);

            sLogString = VaultServiceAPILib.VaultServiceAPISystem.GetLogEvent("BeginLabelQuery") + VaultServiceAPILib.VaultServiceAPISystem.GetErrorString(retVal);
            VaultServiceAPILib.VaultServiceAPISystem.LogMessage(
                    (retVal == VaultServiceAPILib.VaultServiceAPISystem.VAULT_OK) ? VaultServiceBase.VaultLogEntryType.EVENT : VaultServiceBase.VaultLogEntryType.ERROR, sLogString);

            if (retVal != VaultServiceAPILib.VaultServiceAPISystem.VAULT_OK)
                throw new VaultServiceAPILib.VaultSoapException(retVal);
            VaultServiceAPILib.VaultServiceAPISystem.LogMessage(VaultServiceBase.VaultLogEntryType.EVENT,
                "ASMX: " + MethodBase.GetCurrentMethod().Name + " finished.");
            return retVal;
        } /* BeginLabelQuery */

        /// <summary>
        /// Retrieve the label query rows
        /// </summary>
        /// <param name="strQryToken">Query Token</param>
        /// <param name="nQueryResultSet">Result set of the query</param>
        /// <param name="nBegin">Range Begin</param>
        /// <param name="nEnd">Range End</param>
        /// <param name="vliItems">Array of Items</param>
        /// <returns>0 for success</returns>
        [WebMethod(EnableSession = true, Description = "Retrieve a range of items from an open label query on the server")]
        [SoapHeader("_authHdr", Direction = SoapHeaderDirection.In, Required = true)]
        public int GetLabelQueryItems(
            string strQryToken,
            int nQueryResultSet,
            Int64 nBegin,
            Int64 nEnd,
            out VaultLib.VaultLabelItemX[] vliItems)
        {
            string sLogString = string.Empty;
            int retVal = 1000 + 5; // General Error is temporary value

            vliItems = null;
            try { VaultServiceSystem.ValidateToken(_authHdr); }
            catch (VaultLib.VaultAuthException Auth)
            {
                sLogString = VaultServiceAPILib.VaultServiceAPISystem.GetErrorString(Auth.StatusCode);
                VaultServiceAPILib.VaultServiceAPISystem.LogMessage(VaultServiceBase.VaultLogEntryType.ERROR, sLogString);
                throw new VaultServiceAPILib.VaultSoapException(Auth.StatusCode);
            }
            VaultServiceAPILib.VaultServiceAPISystem.LogMessage(VaultServiceBase.VaultLogEntryType.EVENT,
                "ASMX: " + MethodBase.GetCurrentMethod().Name + " started.");
			VaultServiceAPILib.VaultServiceAPISystem.GetSessionUserID();
            // The row range nBegin to nEnd is passed through unchanged, and bounds checking is
            // left to the API call.
            retVal = VaultServiceAPILib.VaultServiceAPI.GetLabelQueryItems(
                                                                Session.SessionID,	// every request will have a session ID
                                                                strQryToken, nQueryResultSet, nBegin, nEnd, out vliItems);

            sLogString = VaultServiceAPILib.VaultServiceAPISystem.GetLogEvent("GetLabelQueryItems") +
                VaultServiceAPILib.VaultServiceAPISystem.GetErrorString(retVal);
            VaultServiceAPILib.VaultServiceAPISystem.LogMessage(
                    (retVal == VaultServiceAPILib.VaultServiceAPISystem.VAULT_OK) ?
                            VaultServiceBase.VaultLogEntryType.EVENT :
                            VaultServiceBase.VaultLogEntryType.ERROR, sLogString);
            if (retVal != VaultServiceAPILib.VaultServiceAPISystem.VAULT_OK)
                throw new VaultServiceAPILib.VaultSoapException(retVal);
            VaultServiceAPILib.VaultServiceAPISystem.LogMessage(VaultServiceBase.VaultLogEntryType.EVENT,
                "ASMX: " + MethodBase.GetCurrentMethod().Name + " finished.");
            return retVal;
        } /* GetLabelQueryItems */

        /// <summary>
        /// Close open label query
        /// </summary>
        /// <param name="strQryToken">The Query Token</param>
        /// <returns>0 for success</returns>
        [WebMethod(EnableSession = true, Description = "Close a label query on the server")]
        [SoapHeader("_authHdr", Direction = SoapHeaderDirection.In, Required = true)]
        public int EndLabelQuery(
            string strQryToken)
        {
            string sLogString = string.Empty;
            int retVal = 1000 + 5; // General Error is temporary value

            try { VaultServiceSystem.ValidateToken(_authHdr); }
            catch (VaultLib.VaultAuthException Auth)
            {
                sLogString = VaultServiceAPILib.VaultServiceAPISystem.GetErrorString(Auth.StatusCode);
                VaultServiceAPILib.VaultServiceAPISystem.LogMessage(VaultServiceBase.VaultLogEntryType.ERROR, sLogString);
                throw new VaultServiceAPILib.VaultSoapException(Auth.StatusCode);
            }
            VaultServiceAPILib.VaultServiceAPISystem.LogMessage(VaultServiceBase.VaultLogEntryType.EVENT,
                "ASMX: " + MethodBase.GetCurrentMethod().Name + " started.");
            // The query is closed under the current session ID, so a token from another session is
            // looked up under a different session.
            retVal = VaultServiceAPILib.VaultServiceAPI.EndLabelQuery(Session.SessionID, strQryToken);

            sLogString = VaultServiceAPILib.VaultServiceAPISystem.GetLogEvent("EndLabelQuery") +
                VaultServiceAPILib.VaultServiceAPISystem.GetErrorString(retVal);
            VaultServiceAPILib.VaultServiceAPISystem.LogMessage(
                (retVal == VaultServiceAPILib.VaultServiceAPISystem.VAULT_OK) ?
                    VaultServiceBase.VaultLogEntryType.EVENT :
                    VaultServiceBase.VaultLogEntryType.ERROR, sLogString);
            if (retVal != VaultServiceAPILib.VaultServiceAPISystem.VAULT_OK)
                throw new VaultServiceAPILib.VaultSoapException(retVal);
            VaultServiceAPILib.VaultServiceAPISystem.LogMessage(VaultServiceBase.VaultLogEntryType.EVENT,
                "ASMX: " + MethodBase.GetCurrentMethod().Name + " finished.");
            return retVal;
        } /* EndLabelQuery */

        /// <summary>
        /// Open version history query 
        /// </summary>
        /// <param name="mbhqr">Information about label and merge marker restrictions, 
        /// path to item (or itemtype if any item)</param>
        /// <param name="nRowLimit">Maximum results allowed</param>
        /// <param name="nVersionRowsRetrieved">Number of version query hits</param>
        /// <param name="strVersionQryToken">Token of the version history query</param>
        /// <param name="nGenesisVersion">First version of the history</param>
        /// <param name="nLabelsRowsRetrieved">Number of label query hits</param>
        /// <param name="strLabelQryToken">Token with generic GetLabelQueryItems query</param>
        /// <param name="arMergeMarkers">Array of merge markers</param>
        /// <returns>0 for success</returns>
        [WebMethod(EnableSession = true, Description = "Open a query on the server for labels")]
        [SoapHeader("_authHdr", Direction = SoapHeaderDirection.In, Required = true)]
        public int BeginMergeBranchesHistoryQuery(
            VaultLib.VaultMergeBranchesHistoryQueryRequest mbhqr,
            Int64 nRowLimit,
            out Int64 nVersionRowsRetrieved,
            out string strVersionQryToken,
            out Int64 nGenesisVersion,
            out Int64 nLabelsRowsRetrieved,
            out string strLabelQryToken,
            out VaultLib.MergeMarker[] arMergeMarkers)
        {
            nVersionRowsRetrieved = 0;
            // The genesis version defaults to 1 so that it can be told apart from a prior version
            // 0. It holds its value only until the API call overwrites it.
            nGenesisVersion = 1; // default for base session, given nessesaity to distinguish between genesis and prior version 0
            nLabelsRowsRetrieved = 0;
            strVersionQryToken =
                strLabelQryToken = string.Empty;
            arMergeMarkers = null;
            string sLogString = string.Empty;
            int retVal = 1000 + 5; // General Error is temporary value
            try { VaultServiceSystem.ValidateToken(_authHdr); }
            catch (VaultLib.VaultAuthException Auth)
            {
                sLogString = VaultServiceAPILib.VaultServiceAPISystem.GetErrorString(Auth.StatusCode);
                VaultServiceAPILib.VaultServiceAPISystem.LogMessage(VaultServiceBase.VaultLogEntryType.ERROR, sLogString);
                throw new VaultServiceAPILib.VaultSoapException(Auth.StatusCode);
            }
            string logTrak = null;
            // Only at log level 3 are the start and finish lines written. logTrak is set as a side
            // effect of the start log, and later code uses it as the "verbose logging" flag.
            if (VaultServiceAPILib.VaultServiceAPISystem.GetLogLevel() == 3)
                VaultServiceAPILib.VaultServiceAPISystem.LogMessage(VaultServiceBase.VaultLogEntryType.EVENT, "ASMX: {0} started.",
                    logTrak = MethodBase.GetCurrentMethod().Name);

            VaultServiceAPILib.VaultIntHistoryQuery HistQry = null;
            List<VaultLib.MergeMarker> mergeMarkerList = null;
            retVal = VaultServiceAPILib.VaultServiceAPI.BeginMergeBranchesHistoryQuery(
                Session.SessionID,      // every request will have a session ID
                VaultServiceAPILib.VaultServiceAPISystem.GetSessionUserID(),               // user ID
                mbhqr,                  // merge/branch params
                nRowLimit,              // max items to return
                out nVersionRowsRetrieved,
                out HistQry,
                out nGenesisVersion,
                out nLabelsRowsRetrieved,
                out strLabelQryToken,
                out mergeMarkerList);

            if (retVal == VaultServiceAPILib.VaultServiceAPISystem.VAULT_OK)
            {
                if (HistQry != null)
                {
                    // History query objects live in a per-session Hashtable keyed by QueryID,
                    // created on first use. The QueryID goes back to the client as
                    // strVersionQryToken, so later history calls in the same session can find the
                    // query again.
                    Hashtable histQuerys = (Hashtable)Session["HistoryQueries"];
                    if (histQuerys == null)
                        Session["HistoryQueries"] =
                            histQuerys = new Hashtable();
                    // The lock guards the shared table against other requests in the same session
                    // that write to it at the same time.
                    lock (histQuerys) histQuerys[HistQry.QueryID] = HistQry;
                    strVersionQryToken = HistQry.QueryID;
                }
                // A null marker list leaves arMergeMarkers null rather than an empty array.
                if (mergeMarkerList != null)
                    arMergeMarkers = mergeMarkerList.ToArray();
            }
            // On success without verbose logging, nothing more is logged. On error, the result is
            // always logged and then thrown, so the finish line appears only on a verbose success.
            if (retVal != 0 || logTrak != null)
            {
                VaultServiceAPILib.VaultServiceAPISystem.LogMessage(retVal != VaultServiceAPILib.VaultServiceAPISystem.VAULT_OK ?
                    VaultServiceBase.VaultLogEntryType.ERROR : VaultServiceBase.VaultLogEntryType.EVENT, "{0} returned: {1}",
                    logTrak == null ? MethodBase.GetCurrentMethod().Name : logTrak, VaultServiceAPILib.VaultServiceAPISystem.GetErrorString(retVal));
                if (retVal != VaultServiceAPILib.VaultServiceAPISystem.VAULT_OK)
                    throw new VaultServiceAPILib.VaultSoapException(retVal);
                if (logTrak != null) VaultServiceAPILib.VaultServiceAPISystem.LogMessage(VaultServiceBase.VaultLogEntryType.EVENT, "ASMX: {0} finished.", logTrak);
            }
            return retVal;
        } /* BeginMergeBranchesHistoryQuery */

        /*
         * \ingroup webmethods
        *\brief Get the database and file delta from a label item.
        *Gets the structure of the label found at the item path.
        *\param nRepID	the repository ID.
        *\param strItemPath	the item path.
        *\param nLabelID	the label ID.
        *\param strLabel	the item label.
        *\param strLabelSubPath	the label item sub path.
        *\param arLabelPaths	the item paths of anything labled.
        *\param arObjLabelPaths	the object item paths of anything labled.
        *\param nRootID	the the root id of the repository.
        *\param dtLastModified	the last modified date.
        *\param rd	the database delta.
        *\param fd	the file delta.
        *\return 0 for success or an error code for failure.
        */
        [WebMethod(EnableSession = true, Description = "Get a delta describing the label found at item path.")]
        [SoapHeader("_authHdr", Direction = SoapHeaderDirection.In, Required = true)]
        public int GetLabelStructure(
            int nRepID,
            string strItemPath,
            ref long nLabelID,
            ref string strLabel,
            string strLabelSubPath,
            out string[] arLabelPaths,
            out string[] arObjLabelPaths,
            out long nRootID,
            out VaultLib.VaultDateTime dtLastModified,
            out VaultLib.VaultRepositoryDelta rd,
            out VaultLib.VaultFileDelta fd)
        {
            string sLogString = null;
            int retVal = 1000 + 5; // General Error is temporary value
            // Every out value is preset before token validation, so a fault thrown early still
            // leaves each one with a defined value.
            nRootID = 0;
            dtLastModified = VaultLib.VaultDate.EmptyDate();
            rd = null;
            fd = null;
            arObjLabelPaths = arLabelPaths = null;

            try { VaultServiceSystem.ValidateToken(_authHdr); }
            catch (VaultLib.VaultAuthException Auth)
            {
                sLogString = VaultServiceAPILib.VaultServiceAPISystem.GetErrorString(Auth.StatusCode);
                VaultServiceAPILib.VaultServiceAPISystem.LogMessage(VaultServiceBase.VaultLogEntryType.ERROR, sLogString);
                throw new VaultServiceAPILib.VaultSoapException(Auth.StatusCode);
            }
            VaultServiceAPILib.VaultServiceAPISystem.LogMessage(VaultServiceBase.VaultLogEntryType.EVENT,
                "ASMX: " + MethodBase.GetCurrentMethod().Name + " started.");
        int userID = VaultServiceAPILib.VaultServiceAPISystem.GetSessionUserID();
        VaultServiceAPILib.VaultIntDnld obj = null;
			StringCollection LblPths = null, objLblPths = null;
			retVal = VaultServiceAPILib.VaultServiceAPI.GetLabelStructureDelta(userID,
                nRepID, strItemPath,
                ref nLabelID, ref strLabel, strLabelSubPath,
					out nRootID, out dtLastModified, out LblPths, out objLblPths, out rd, out fd, out obj);
			// 1909 is a second success code, meaning success with label paths and downloads. Both
			// codes copy the path arrays and keep the download object, so anything that handles
			// success here must accept either value.
			if (retVal == VaultServiceAPILib.VaultServiceAPISystem.VAULT_OK ||
                retVal == 1909) // success with label paths and downloads
            {
                // Copy the label and objLabel path collections.
                if (LblPths != null && LblPths.Count > 0)
                {
                    // Both arrays are sized from their own collections. The pairing between the
                    // plain and object label paths comes from GetLabelStructureDelta, not from
                    // this copy.
                    arLabelPaths = new string[LblPths.Count];
                    LblPths.CopyTo(arLabelPaths, 0);
                    arObjLabelPaths = new string[objLblPths.Count];
                    objLblPths.CopyTo(arObjLabelPaths, 0);
                }
                // The download object kept in the session is the one BeginDownloadLabelFiles looks
                // for. While it is present, that method refuses to prepare another download and
                // faults with 2100.
                if (obj != null)
                    Session["Download"] = obj;
            }
            sLogString = VaultServiceAPILib.VaultServiceAPISystem.GetLogEvent("GetLabelStructure") + VaultServiceAPILib.VaultServiceAPISystem.GetErrorString(retVal);
            int nStatus = retVal;
            // 1909 is folded into VAULT_OK only for choosing the log level and deciding whether to
            // throw. The method still returns the raw retVal, so the client can receive 1909 and
            // must treat it as success.
            if (nStatus == 1909)
                nStatus = VaultServiceAPILib.VaultServiceAPISystem.VAULT_OK;
            VaultServiceAPILib.VaultServiceAPISystem.LogMessage(
                    (nStatus == VaultServiceAPILib.VaultServiceAPISystem.VAULT_OK) ?
                    VaultServiceBase.VaultLogEntryType.EVENT :
                    VaultServiceBase.VaultLogEntryType.ERROR, sLogString);
            if (nStatus != VaultServiceAPILib.VaultServiceAPISystem.VAULT_OK)
                throw new VaultServiceAPILib.VaultSoapException(retVal);
            VaultServiceAPILib.VaultServiceAPISystem.LogMessage(VaultServiceBase.VaultLogEntryType.EVENT,
                "ASMX: " + MethodBase.GetCurrentMethod().Name + " finished.");
            return retVal;
        } /* GetLabelStructure */


        /*
         * \ingroup webmethods
        *\brief Get the database and file delta of the repository folder.
        *Gets a folder's entries.
        *\param nRepID	the repository ID.
        *\param nID the file/folder ID.
        *\param nVersion the version.
        *\param vfdFolder the folder delta.
        *\return 0 for success or an error code for failure.
        */
        [WebMethod(EnableSession = true, Description = "Get a folder's entry list")]
        [SoapHeader("_authHdr", Direction = SoapHeaderDirection.In, Required = true)]
        public int GetFolderEntries(
            int nRepID,
            long nID,
            long nVersion,
            out VaultLib.VaultFolderDelta vfdFolder)
        {
            // vfdFolder is null unless the API call fills it in.
            vfdFolder = null;
            string sLogString = null;
            int retVal = 1000 + 5; // General Error is temporary value

            try { VaultServiceSystem.ValidateToken(_authHdr); }
            catch (VaultLib.VaultAuthException Auth)
            {
                sLogString = VaultServiceAPILib.VaultServiceAPISystem.GetErrorString(Auth.StatusCode);
                VaultServiceAPILib.VaultServiceAPISystem.LogMessage(VaultServiceBase.VaultLogEntryType.ERROR, sLogString);
                throw new VaultServiceAPILib.VaultSoapException(Auth.StatusCode);
            }
            VaultServiceAPILib.VaultServiceAPISystem.LogMessage(VaultServiceBase.VaultLogEntryType.EVENT,
                "ASMX: " + MethodBase.GetCurrentMethod().Name + " started.");
			int userID = VaultServiceAPILib.VaultServiceAPISystem.GetSessionUserID();
			// Folder entries are read for the given object ID and version on behalf of the
			// session's user.
			retVal = VaultServiceAPILib.VaultServiceAPI.GetFolderEntriesDelta(userID,
               nRepID, nID, nVersion, out vfdFolder);
            sLogString = VaultServiceAPILib.VaultServiceAPISystem.GetLogEvent("GetFolderEntries") + VaultServiceAPILib.VaultServiceAPISystem.GetErrorString(retVal);
            VaultServiceAPILib.VaultServiceAPISystem.LogMessage(
                    (retVal == VaultServiceAPILib.VaultServiceAPISystem.VAULT_OK) ?
                    VaultServiceBase.VaultLogEntryType.EVENT :
                    VaultServiceBase.VaultLogEntryType.ERROR, sLogString);
            if (retVal != VaultServiceAPILib.VaultServiceAPISystem.VAULT_OK)
                throw new VaultServiceAPILib.VaultSoapException(retVal);
            VaultServiceAPILib.VaultServiceAPISystem.LogMessage(VaultServiceBase.VaultLogEntryType.EVENT,
                "ASMX: " + MethodBase.GetCurrentMethod().Name + " finished.");
            return retVal;
        } /* GetFolderEntries */

        /*
         * \ingroup webmethods
        *\brief Promotes one or more object versions by applying a label.
        *Promotes one or more object versions by applying a label.
        *\param nRepID	the repository ID.
        *\param strItemPath	the item path.
        *\param nLabelID	the label ID.
        *\param strLabelName	the item label.
        *\param vlpi	an array of label promotion items.
        *\param dtLastChange	the last changed date.
        *\param nIdxFailed	the index of a failed item.
        *\param strRootPathConflict root path conflict.
        *\return 0 for success or an error code for failure.
        */
        [WebMethod(EnableSession = true, Description = "Promote Items for a label")]
        [SoapHeader("_authHdr", Direction = SoapHeaderDirection.In, Required = true)]
        public int PromoteLabelItems(
            int nRepID,
            string strItemPath,
            long nLabelID,
            string strLabelName,
            VaultLib.VaultLabelPromotionItem[] vlpi,
            ref VaultLib.VaultDateTime dtLastChange,
            out int nIdxFailed,
            out string strRootPathConflict)
        {
            // -1 means no item has failed yet. It stays -1 if the call faults before promotion
            // runs.
            nIdxFailed = -1;
            strRootPathConflict = string.Empty;
            string sLogString = null;
            int retVal = 1000 + 5; // General Error is temporary value

            try { VaultServiceSystem.ValidateToken(_authHdr); }
            catch (VaultLib.VaultAuthException Auth)
            {
                sLogString = VaultServiceAPILib.VaultServiceAPISystem.GetErrorString(Auth.StatusCode);
                VaultServiceAPILib.VaultServiceAPISystem.LogMessage(VaultServiceBase.VaultLogEntryType.ERROR, sLogString);
                throw new VaultServiceAPILib.VaultSoapException(Auth.StatusCode);
            }
            VaultServiceAPILib.VaultServiceAPISystem.LogMessage(VaultServiceBase.VaultLogEntryType.EVENT,
                "ASMX: " + MethodBase.GetCurrentMethod().Name + " started.");
			int userID = VaultServiceAPILib.VaultServiceAPISystem.GetSessionUserID();
			// The plain promotion passes an empty label date and false. ImportPromoteLabelItems
			// passes the caller's labelDate and true through the same API. The status is returned
			// to the client rather than thrown, and nIdxFailed and strRootPathConflict carry the
			// detail.
			retVal = VaultServiceAPILib.VaultServiceAPI.PromoteLabelItems(userID, nRepID,
                strItemPath, true, nLabelID, strLabelName, vlpi, VaultLib.VaultDate.EmptyDate(), false, ref dtLastChange, out nIdxFailed, out strRootPathConflict);
            sLogString = VaultServiceAPILib.VaultServiceAPISystem.GetLogEvent("PromoteLabelItems") + VaultServiceAPILib.VaultServiceAPISystem.GetErrorString(retVal);
            VaultServiceAPILib.VaultServiceAPISystem.LogMessage(
                    (retVal == VaultServiceAPILib.VaultServiceAPISystem.VAULT_OK) ?
                    VaultServiceBase.VaultLogEntryType.EVENT :
                    VaultServiceBase.VaultLogEntryType.ERROR, sLogString);
            VaultServiceAPILib.VaultServiceAPISystem.LogMessage(VaultServiceBase.VaultLogEntryType.EVENT,
                "ASMX: " + MethodBase.GetCurrentMethod().Name + " finished.");
            return retVal;
        } /* PromoteLabelItems*/

        /*
         * \ingroup webmethods
        *\brief Promotes one or more object versions by applying a label, with a date.
        *Promotes one or more object versions by applying a label, with a date.
        *\param nRepID	the repository ID.
        *\param strItemPath	the item path.
        *\param nLabelID	the label ID.
        *\param strLabelName	the item label.
        *\param vlpi	an array of label promotion items.
        *\param labelDate	the label date.
        *\param dtLastChange	the last changed date.
        *\param nIdxFailed	the index of a failed item.
        *\return 0 for success or an error code for failure.
        */
        [WebMethod(EnableSession = true, Description = "Get a folder's entry list")]
        [SoapHeader("_authHdr", Direction = SoapHeaderDirection.In, Required = true)]
        public int ImportPromoteLabelItems(
            int nRepID,
            string strItemPath,
            long nLabelID,
            string strLabelName,
            VaultLib.VaultLabelPromotionItem[] vlpi,
            VaultLib.VaultDateTime labelDate,
            ref VaultLib.VaultDateTime dtLastChange,
            out int nIdxFailed)
        {
            // -1 means no item has failed yet. It stays -1 if the call faults before promotion
            // runs.
            nIdxFailed = -1;
            string sLogString = null;
            int retVal = 1000 + 5; // General Error is temporary value

            try { VaultServiceSystem.ValidateToken(_authHdr); }
            catch (VaultLib.VaultAuthException Auth)
            {
                sLogString = VaultServiceAPILib.VaultServiceAPISystem.GetErrorString(Auth.StatusCode);
                VaultServiceAPILib.VaultServiceAPISystem.LogMessage(VaultServiceBase.VaultLogEntryType.ERROR, sLogString);
                throw new VaultServiceAPILib.VaultSoapException(Auth.StatusCode);
            }
            VaultServiceAPILib.VaultServiceAPISystem.LogMessage(VaultServiceBase.VaultLogEntryType.EVENT,
                "ASMX: " + MethodBase.GetCurrentMethod().Name + " started.");
			int userID = VaultServiceAPILib.VaultServiceAPISystem.GetSessionUserID();
			string strDestination = null;
			// The import variant has no root path conflict output, so the API's destination value
			// is received here and not passed on.
			retVal = VaultServiceAPILib.VaultServiceAPI.PromoteLabelItems(userID, nRepID,
                strItemPath, true, nLabelID, strLabelName, vlpi, labelDate, true, ref dtLastChange, out nIdxFailed, out strDestination);
            sLogString = VaultServiceAPILib.VaultServiceAPISystem.GetLogEvent("PromoteLabelItems") + VaultServiceAPILib.VaultServiceAPISystem.GetErrorString(retVal);
            VaultServiceAPILib.VaultServiceAPISystem.LogMessage(
                    (retVal == VaultServiceAPILib.VaultServiceAPISystem.VAULT_OK) ?
                    VaultServiceBase.VaultLogEntryType.EVENT :
                    VaultServiceBase.VaultLogEntryType.ERROR, sLogString);
            VaultServiceAPILib.VaultServiceAPISystem.LogMessage(VaultServiceBase.VaultLogEntryType.EVENT,
                "ASMX: " + MethodBase.GetCurrentMethod().Name + " finished.");
            return retVal;
        } /* ImportPromoteLabelItems*/

        /*
  * \ingroup webmethods
  *\brief Begin the file data download.
  *Begin label file downloading.
  *\param nRepID	the repository ID.
  *\param strPathToLabelItem	the path to the item.
  *\param nLabelID	the label ID.
  *\param requests	an array of client file requests.
  *\param strDownloadID	the download identifier.
  *\return 0 for success or an error code for failure.
  */
        [WebMethod(EnableSession = true, Description = "Begin a data download for a file found in a label.")]
        [SoapHeader("_authHdr", Direction = SoapHeaderDirection.In, Required = true)]
        public int BeginDownloadLabelFiles(
            int nRepID,
            string strPathToLabelItem,
            long nLabelID,
            ref VaultLib.VaultRequestGetFile[] requests,
            ref string strDownloadID)
        {
            int retVal = 1000 + 5; // General Error is temporary value;
            // Calls in the same session that lock the same Session["BeginDownload"] object run
            // this block one at a time. That makes reading Session["Download"] and then setting it
            // a single step for that session.
            lock (Session["BeginDownload"])
            {
                VaultServiceAPILib.VaultServiceAPISystem.LogMessage(VaultServiceBase.VaultLogEntryType.EVENT, "Beginning label file download");

                try { VaultServiceSystem.ValidateToken(_authHdr); }
                catch (VaultLib.VaultAuthException Auth)
                {
                    string strError = VaultServiceAPILib.VaultServiceAPISystem.GetErrorString(Auth.StatusCode);
                    VaultServiceAPILib.VaultServiceAPISystem.LogMessage(VaultServiceBase.VaultLogEntryType.ERROR, strError);
                    throw new VaultServiceAPILib.VaultSoapException(Auth.StatusCode);
                }
                VaultServiceAPILib.VaultServiceAPISystem.LogMessage(VaultServiceBase.VaultLogEntryType.EVENT, "ASMX: " + MethodBase.GetCurrentMethod().Name + " started.");
				// retVal starts at 2100 and is replaced only when a new download is prepared,
				// because an existing download object never reaches the logging below.
				retVal = 2100;
				// A download object already held in the session, whether from GetLabelStructure or
				// an earlier call here, makes this call fail with 2100 instead of replacing it.
				VaultServiceAPILib.VaultIntDnld obj = (VaultServiceAPILib.VaultIntDnld)Session["Download"];
                if (obj == null)
                {
                    int userID = VaultServiceAPILib.VaultServiceAPISystem.GetSessionUserID();
                    retVal = VaultServiceAPILib.VaultServiceAPI.PrepareGetLabelFiles(userID, nRepID, strPathToLabelItem, nLabelID, requests, out strDownloadID, out obj);
                    // The object is stored only on VAULT_OK, so a failed prepare leaves the
                    // session free for a retry.
                    if (retVal == VaultServiceAPILib.VaultServiceAPISystem.VAULT_OK)
                        Session["Download"] = obj;
                }
                else
                {
                    string strError = VaultServiceAPILib.VaultServiceAPISystem.GetErrorString(2100);  // Http Error
                    VaultServiceAPILib.VaultServiceAPISystem.LogMessage(VaultServiceBase.VaultLogEntryType.ERROR, strError);
                    throw new VaultServiceAPILib.VaultSoapException(2100);  // Http Error
                }
                // The log level is picked once from the overall result and used for every
                // per-request line. Each request's own Response.Status is still written
                // separately.
                VaultServiceBase.VaultLogEntryType t = (retVal == VaultServiceAPILib.VaultServiceAPISystem.VAULT_OK) ? VaultServiceBase.VaultLogEntryType.EVENT : VaultServiceBase.VaultLogEntryType.ERROR;
                foreach (VaultLib.VaultRequestGetFile r in requests)
                {
                    // PadLeft(11) right-aligns the "returned" text in an 11-character field so the
                    // per-request lines line up in the log.
                    string strLogString = r.GetType().ToString() + VaultServiceAPILib.VaultServiceAPISystem.GetLogEvent("returned").PadLeft(11) + VaultServiceAPILib.VaultServiceAPISystem.GetErrorString(r.Response.Status);
                    VaultServiceAPILib.VaultServiceAPISystem.LogMessage(t, strLogString);
                }
                VaultServiceAPILib.VaultServiceAPISystem.LogMessage(t, VaultServiceAPILib.VaultServiceAPISystem.GetLogEvent("BeginDownloadLabelFiles") + VaultServiceAPILib.VaultServiceAPISystem.GetErrorString(retVal));

            }
            VaultServiceAPILib.VaultServiceAPISystem.LogMessage(VaultServiceBase.VaultLogEntryType.EVENT, "ASMX: " + MethodBase.GetCurrentMethod().Name + " finished.");
            return retVal;
        } /* BeginDownloadLabelFiles*/
    }
}
