using System;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using VaultWebLib;
using VaultServiceAPILib;
using VaultLib;
using VaultPluginClientLib;
using VaultServiceBase;

namespace VaultService
{
	public partial class VaultService : System.Web.Services.WebService
	{
		[WebMethod(EnableSession=true, Description="Get a branch delta from baseline nothing")]
		[SoapHeader("_authHdr", Direction=SoapHeaderDirection.In, Required=true)]
		public int GetFolderStructure( int nRepID, string strItemPath, long nObjID, 
										long nObjVersion, bool bWithCurrentName, 
										ref VaultFolderDelta vfTreeBranchDelta)
		{
			string strErr = null;
			int nStatus = 1005;

			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Information, "Getting folder structure.");

            // Validate the GUID token.  Throws an exception when invalid
            try
            {
                VaultServiceSystem.ValidateToken(_authHdr);
            }
            catch (VaultAuthException authErr)
            {
                strErr = VaultServiceAPISystem.GetErrorString(authErr.StatusCode);
                VaultServiceAPISystem.LogMessage(VaultLogEntryType.ErrorMessage, strErr);

                // throw the soap exception of already translated exception
                throw new VaultSoapException(authErr.StatusCode);
            }

			// Get the user id from the session path for the auditing
			int nUserID = VaultServiceAPISystem.GetSessionUserID();

			// log WS start
			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Information, String.Format("{0}{1}{2}",
				"ASMX: ",
				System.Reflection.MethodBase.GetCurrentMethod().Name,
				" started."));

			nStatus = VaultServiceAPI.GetRepositoryFolderDelta(
				nUserID,
				nRepID,
				strItemPath,
				nObjID,
				nObjVersion,
				bWithCurrentName,
				out vfTreeBranchDelta);

			// Log the event
			strErr = VaultServiceAPISystem.GetLogEvent("GetFolderStructure") +
				VaultServiceAPISystem.GetErrorString(nStatus);

			VaultServiceAPISystem.LogMessage((nStatus == VaultError.Success ? VaultLogEntryType.Information : VaultLogEntryType.ErrorMessage), strErr);

			// log WS end
			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Information, String.Format("{0}{1}{2}",
				"ASMX: ",
				System.Reflection.MethodBase.GetCurrentMethod().Name,
				" finished."));

			if (nStatus != VaultError.Success)
			{
				throw new VaultSoapException(nStatus);
			}

			return nStatus;
		}

		/// <summary>
		/// Retrieve a list of items that are checked out or released from a given repository
		/// </summary>
		///
		/// <param name="nRepID">I - ID of the target repository.</param>
		/// <param name="nCheckoutListRevision">I/O - Revision of the checkout list known to the caller.</param>
		/// <param name="dtLastLockDate">I/O - Date of the newest lock known to the caller.</param>
		/// <param name="bRefreshList">O - true if the caller should refresh the whole list.</param>
		/// <param name="coList">O - Changed checkout items.</param>
		/// <param name="coRelList">O - Released checkout items.</param>
		/// <returns>The status of the operation.</returns>
		[SoapHeader("_authHdr", Direction=SoapHeaderDirection.In, Required=true)]
		[WebMethod(EnableSession=true, Description="Get a list of changes for files checked out or released for a given repository.")]
		public int GetCheckOutListChanges(int nRepID, ref long nCheckoutListRevision, ref VaultDateTime dtLastLockDate, 
										out bool bRefreshList, out VaultCheckOutItem[] coList, out VaultCheckOutRelease[] coRelList)
		{
			int nStatus = 1005;
			string strErr = null;
			bRefreshList = false;
			coList = null;
			coRelList = null;

			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Information, "Getting list of checkout changes.");

			// Validate the GUID token.  Throws an exception when invalid
			try
			{
				VaultServiceSystem.ValidateToken(_authHdr);

				// success
				nStatus = VaultError.Success;
			}
			catch (VaultAuthException authErr)
			{
				// keep the status of the failed validation
				nStatus = authErr.StatusCode;
			}

			if (VaultError.Succeeded(nStatus))
			{
				// Get the user id from the session path for the auditing
				int nUserID = VaultServiceAPISystem.GetSessionUserID();

				// log WS start
				VaultServiceAPISystem.LogMessage(VaultLogEntryType.Information, String.Format("{0}{1}{2}",
					"ASMX: ",
					System.Reflection.MethodBase.GetCurrentMethod().Name,
					" started."));

                bool bAdminRequesting = false;
                if (Session["SessionAdmin"] != null)
                {
                    bAdminRequesting = (bool)Session["SessionAdmin"];
                }

				long latestRevision = nCheckoutListRevision;
				VaultDateTime newestLockDate = dtLastLockDate;
				bool newRefreshList = bRefreshList;
				VaultCheckOutItemColl checkOutItems = null;
				VaultCheckOutReleaseColl checkOutReleases = null;				
				try
				{
					VaultServerOptions serverOptions = VaultServiceAPISystem.GetServerOptions();
					nStatus = VaultServiceAPI.GetCheckoutListChanges(nUserID,
						bAdminRequesting,
						serverOptions.StrictCheckoutListFiltering,
						nRepID,
						ref latestRevision,
						ref newestLockDate,
						out newRefreshList,
						out checkOutItems,
						out checkOutReleases);
				}
				catch (VaultDbException dbErr)
				{
					nStatus = dbErr.StatusCode;
				}
				catch (VaultBuildTreeException btErr)
				{
					nStatus = btErr.StatusCode;
				}
				catch (Exception)
				{
					nStatus = VaultError.FuncFail;
				}

				if (VaultError.Succeeded(nStatus))
				{
					nCheckoutListRevision = latestRevision;
					dtLastLockDate = newestLockDate;
					bRefreshList = newRefreshList;

					// set output param. 
					if (checkOutItems != null)
					{
						coList = (VaultCheckOutItem[])(checkOutItems.ToArray(typeof(VaultCheckOutItem)));
					}

					// if we are refreshing the list, don't bother returning releases either.
					if (!bRefreshList && null != checkOutReleases)
					{
						coRelList = (VaultCheckOutRelease[])(checkOutReleases.ToArray(typeof(VaultCheckOutRelease)));
					}
				}
			}

			// Log the event
			strErr = VaultServiceAPISystem.GetLogEvent("GetCheckOutListChanges") +
				VaultServiceAPISystem.GetErrorString(nStatus);

			VaultServiceAPISystem.LogMessage((nStatus == VaultError.Success ? VaultLogEntryType.Information : VaultLogEntryType.ErrorMessage), strErr);

			// log WS end
			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Information, String.Format("{0}{1}{2}",
				"ASMX: ",
				System.Reflection.MethodBase.GetCurrentMethod().Name,
				" finished."));

			if (VaultError.Failed(nStatus))
			{
				throw new VaultSoapException(nStatus);
			}
			return nStatus;
		}


		/// <summary>
		/// Begin a repository modification transaction. Several threads can be started simultaneously. They will
		///		be put in a queue whith locks if the can not get exclusive lock
		/// </summary>
		///
		/// <param name="nRepID">I - ID of the target repository.</param>
		/// <param name="strComment">I - The comment for the transaction.</param>
		/// <param name="requests">I - Array of the requests for the transaction.</param>
		/// <param name="strTxID">O - The tx ID for the transaction.</param>
		/// <returns>The status of the operation.</returns>
		[WebMethod(EnableSession=true, Description="Begin a repository modification transaction.")]
		[SoapHeader("_authHdr", Direction=SoapHeaderDirection.In, Required=true)]
		public int BeginTx( int nRepID, string strComment, 
			ref VaultRequestItem[] requests, out string strTxID)
		{
			string strLogEvent = VaultServiceAPISystem.GetLogEvent("BeginTx");

			// Validate the token
			try
			{
				VaultServiceSystem.ValidateToken(_authHdr);
			}
			catch (VaultAuthException authErr)
			{
				string strErr = VaultServiceAPISystem.GetErrorString(authErr.StatusCode);
				VaultServiceAPISystem.LogMessage(VaultLogEntryType.ErrorMessage, strErr);

				// Just throw the soap exception
				throw new VaultSoapException(authErr.StatusCode);
			}

			int loggedInUserID = -1;
			try
			{
                VaultLoginInfo loginInfo = VaultLoginInfo.Current;
                VaultUser user = loginInfo.LoginVaultUser;
                loggedInUserID = user.UserID;
			}
			catch
			{
			}

			// log WS start
			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Information, String.Format("{0}{1}{2}",
				"ASMX: ",
				System.Reflection.MethodBase.GetCurrentMethod().Name,
				" started."));

			int nStatus = DoBeginTx(strLogEvent, loggedInUserID, nRepID, VaultDate.EmptyDate(), strComment, ref requests, out strTxID);

			// log WS end
			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Information, String.Format("{0}{1}{2}",
				"ASMX: ",
				System.Reflection.MethodBase.GetCurrentMethod().Name,
				" finished."));

			return nStatus;
		}

		/// <summary>
		/// End a repository modification transaction.
		/// </summary>
		///
		/// <param name="strTxID">I - The transaction ID of the tx to end.</param>
		/// <param name="nTxAction">I - Action to end with, commit or rollback.</param>
		/// <param name="dtTxBegin">Begin date of the transaction.</param>
		/// <param name="nNewRevision">O - New repository revision</param>
		/// <param name="responses">O - Array of item responses for the transaction.</param>
		/// <returns>The status of the operation.</returns>
		[WebMethod(EnableSession=true, Description="End a repository modification transaction.")]
		[SoapHeader("_authHdr", Direction=SoapHeaderDirection.In, Required=true)]
		public int EndTx( string strTxID, int nTxAction, out VaultDateTime dtTxBegin,
			out long nNewRevision, out VaultResponseItem[] responses)
		{
			int nStatus = 1005;
			string strErr = null;
			nNewRevision = 0;

			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Information, "Ending transaction");

            // Validate the token
            try
            {
                VaultServiceSystem.ValidateToken(_authHdr);
            }
            catch (VaultAuthException authErr)
            {
                strErr = VaultServiceAPISystem.GetErrorString(authErr.StatusCode);
                VaultServiceAPISystem.LogMessage(VaultLogEntryType.ErrorMessage, strErr);

                // Just throw the soap exception
                throw new VaultSoapException(authErr.StatusCode);
            }

			// log WS start
			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Information, String.Format("{0}{1}{2}",
				"ASMX: ",
				System.Reflection.MethodBase.GetCurrentMethod().Name,
				" started."));

			// Get a pointer to the login info
			VaultLoginInfo loginInfo;
			try
			{
                loginInfo = VaultLoginInfo.Current;
			}
			catch (NoLoginInfoException)
			{
				nStatus = VaultError.NoSession;
				strErr = VaultServiceAPISystem.GetErrorString(nStatus);
				VaultServiceAPISystem.LogMessage(VaultLogEntryType.ErrorMessage, strErr);
				throw new VaultSoapException(nStatus);
			}

			// Get the transaction from the session
			VaultIntTx tx = null;
			lock (Session)
			{
				// Get the tx from the session
				tx = (VaultIntTx)Session["TransactionID"];

				// Remove from the session
				Session.Remove("TransactionID");
			}

			if ((tx != null) && (tx.TxSessionID == strTxID))
			{				
				VaultRepository repository = null;
				try
				{
					// Attempt to End tx.
					nStatus = VaultServiceAPI.EndTx(
						(tx.ImportUserID == 0 ? loginInfo.LoginVaultUser.UserID : tx.ImportUserID),
						strTxID, nTxAction, tx, out dtTxBegin, out nNewRevision, out responses, out repository);
				}
				catch (VaultBuildTreeException btErr)
				{
					// This means a tree collection failed.
					nStatus = VaultError.BadTree;
					VaultServiceAPISystem.LogException(btErr);
					throw new VaultSoapException(btErr.Message);
				}
				catch (VaultDbException dbErr)
				{
					nStatus = dbErr.StatusCode;
					strErr = VaultServiceAPISystem.GetErrorString(nStatus);
					VaultServiceAPISystem.LogMessage(VaultLogEntryType.ErrorMessage, strErr);
					throw new VaultSoapException(nStatus);
				}
				catch (Exception e)
				{
					// some other error
					nStatus = VaultError.FuncFail;
					strErr = String.Format("Critical Error! {0}{1}{2}",
						e.Message, Environment.NewLine, e.StackTrace);
						
					VaultServiceAPISystem.LogMessage(VaultLogEntryType.ErrorMessage, strErr);

					VaultServiceAPISystem.LogMessage(VaultLogEntryType.ErrorMessage, String.Format("*** Flushing tree cache for RepID {0} ***",
						tx.RepID));
					VaultTreeManager treeMgr = (VaultTreeManager)ApplicationState.Instance["TreeManager"];
					treeMgr.FlushRepositoryFromCache(tx.RepID);
						
					throw new VaultSoapException(nStatus);
				}
				finally
				{
					// Log the event
					string prefix = "(" + strTxID + ") ";
					int nItemStatus = 0;
					VaultLogEntryType msgType = (nStatus == VaultError.Success ? VaultLogEntryType.Information : VaultLogEntryType.ErrorMessage);

					strErr = prefix +
						String.Format(VaultServiceAPISystem.GetLogEvent("EndTx"), nNewRevision) +
						VaultServiceAPISystem.GetErrorString(nStatus);

					VaultServiceAPISystem.LogMessage(msgType, strErr);


					// Dump the information from the tx if there was an error
					if (VaultError.Failed(nStatus))
					{
						string strReturned = VaultServiceAPISystem.GetLogEvent("returned");

						foreach (VaultRequestItem requestItem in tx.Items)
						{
							strErr = "\t" + prefix + VaultRequestType.GetRequestTypeName(requestItem.Type) +
								": " + requestItem.ItemPath;

							if (requestItem.Type == VaultRequestType.MOVE)
							{
								strErr += " to " + ((VaultRequestMove)requestItem).DestFolderPath;
							}
							else if (requestItem.Type == VaultRequestType.RENAME)
							{
								strErr += " to " + ((VaultRequestRename)requestItem).NewName;
							}
							else if (requestItem.Type == VaultRequestType.SHARE)
							{
								strErr += " to " + ((VaultRequestShare)requestItem).DestFolderPath;
							}
							else if (requestItem.Type == VaultRequestType.COPYBRANCH)
							{
								strErr += " to " + ((VaultRequestCopyBranch)requestItem).DestBranchPath;
							}
							else if (requestItem.Type == VaultRequestType.SNAPSHOT)
							{
								strErr += " to " + ((VaultRequestSnapshot)requestItem).SnapshotPath;
							}

							strErr += " " + strReturned;

							if (requestItem.Response != null)
							{
								nItemStatus = requestItem.Response.Status;

								// sometimes the item status can be zero, even without everything succeeding.
								//  (For example if the item is not the problem, another one is.)
								if (VaultError.Failed(nStatus) && VaultError.Succeeded(requestItem.Response.Status))
								{
									nItemStatus = nStatus;
								}

								strErr += VaultServiceAPISystem.GetErrorString(nItemStatus);
							}
							else
							{
								// no response for the item, bad silly!  (Not sure why this happens.)
								strErr += "nil";
							}

							VaultServiceAPISystem.LogMessage(msgType, strErr);
						}
					}

					// Lets release all (not protected) locakable resources here
					tx.Dispose();
					tx = null;
				}
			}
			else
			{
				// Put it back in
				if (tx != null)
				{
					lock(Session)
					{
						Session["TransactionID"] = tx;
					}
				}

                // No transaction set for this session.  
                nStatus = 1301;
                strErr = VaultServiceAPISystem.GetErrorString(nStatus);
                VaultServiceAPISystem.LogMessage(VaultLogEntryType.ErrorMessage, strErr);
                throw new VaultSoapException(nStatus);
			}

			// log WS end
			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Information, String.Format("{0}{1}{2}",
				"ASMX: ",
				System.Reflection.MethodBase.GetCurrentMethod().Name,
				" finished."));

			return nStatus;
		}

		/// <summary>
		/// Add a label from the Import tool.  Only the admin user can call this method.
		/// </summary>
		///
		/// <param name="nRepID">I - The repository ID.</param>
		/// <param name="vLabel">I/O - The label to create.</param>
		/// <param name="nTxUserID">I - The user in use during the tx.</param>
		/// <returns>The status of the operation.</returns>
		[WebMethod(EnableSession=true, Description="Add a label from the Import tool.  Only the admin user can call this method.")]
		[SoapHeader("_authHdr", Direction=SoapHeaderDirection.In, Required=true)]
		public int AddLabelImport(int nRepID, ref VaultLabelItem vLabel, int nTxUserID)
		{
			string strErr = String.Empty;
			string strLogEvent = VaultServiceAPISystem.GetLogEvent("AddLabelImport");

			// Validate the token
			try
			{
				VaultServiceSystem.ValidateToken(_authHdr);
			}
			catch (VaultAuthException authErr)
			{
				strErr = VaultServiceAPISystem.GetErrorString(authErr.StatusCode);
				VaultServiceAPISystem.LogMessage(VaultLogEntryType.ErrorMessage, strErr);

				// Just throw the soap exception
				throw new VaultSoapException(authErr.StatusCode);
			}

			// log WS start
			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Information, String.Format("{0}{1}{2}",
				"ASMX: ",
				System.Reflection.MethodBase.GetCurrentMethod().Name,
				" started."));

			// This method only works for the admin user
			bool bIsAdmin = false;
			if (Session["SessionAdmin"] != null)
			{
				bIsAdmin = (bool)Session["SessionAdmin"];
			}

			if (!bIsAdmin)
			{
				// Tried to use this method on a non-import session, so fail
				int nStat = VaultError.CheckinClientPrivileges;
				VaultServiceAPISystem.LogMessage(VaultLogEntryType.ErrorMessage, String.Format(
					"{0} {1} {2}", strLogEvent,
					VaultServiceAPISystem.GetLogEvent("returned"),
					VaultServiceAPISystem.GetErrorString(nStat)));

				throw new VaultSoapException(nStat);
			}

			int nStatus = VaultError.FuncFail;

			nStatus = VaultServiceAPI.AddLabel(nTxUserID, nRepID, ref vLabel);

			// log WS end
			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Information, String.Format("{0}{1}{2}",
				"ASMX: ",
				System.Reflection.MethodBase.GetCurrentMethod().Name,
				" finished."));

			return nStatus;
		}

        [WebMethod(EnableSession = true, Description = "Update the comment for a given transaction or transaction item")]
        [SoapHeader("_authHdr", Direction = SoapHeaderDirection.In, Required = true)]
        public int UpdateLabelComment(int nRepID, long nLabelID, string newComment)
        {
            string strErr = String.Empty;

            // Validate the token
            try
            {
                VaultServiceSystem.ValidateToken(_authHdr);
            }
            catch (VaultAuthException authErr)
            {
                strErr = VaultServiceAPISystem.GetErrorString(authErr.StatusCode);
                VaultServiceAPISystem.LogMessage(VaultLogEntryType.ErrorMessage, strErr);

                // Just throw the soap exception
                throw new VaultSoapException(authErr.Message);
            }

			// Get the user id from the session path for the auditing
			int nUserID = VaultServiceAPISystem.GetSessionUserID();

			// log WS start
			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Information, String.Format("{0}{1}{2}",
				"ASMX: ",
				System.Reflection.MethodBase.GetCurrentMethod().Name,
				" started."));

			int nStatus = VaultServiceAPI.UpdateLabelComment(nRepID, nLabelID, nUserID, newComment);

			// Log the event
			strErr = VaultServiceAPISystem.GetLogEvent("UpdateLabelComment") +
				VaultServiceAPISystem.GetErrorString(nStatus);

			VaultServiceAPISystem.LogMessage((nStatus == VaultError.Success ? VaultLogEntryType.Information : VaultLogEntryType.ErrorMessage), strErr);

			if (nStatus != VaultError.Success)
			{
				throw new VaultSoapException(nStatus);
			}

			// log WS end
			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Information, String.Format("{0}{1}{2}",
				"ASMX: ",
				System.Reflection.MethodBase.GetCurrentMethod().Name,
				" finished."));

			return nStatus;
		}


		/// <summary>
		/// Begin an Import repository modification transaction.
		/// </summary>
		///
		/// <param name="nRepID">I - ID of the target repository.</param>
		/// <param name="dtBeginTx">I - Date that the user started their Tx.</param>
		/// <param name="nTxUserID">I - User ID to use while executing the Tx</param>
		/// <param name="strComment">I - The comment for the transaction.</param>
		/// <param name="requests">I - Array of the requests for the transaction.</param>
		/// <param name="strTxID">O - The tx ID for the transaction.</param>
		/// <returns>The status of the operation.</returns>
		[WebMethod(EnableSession=true, Description="Begin an Import repository modification transaction.")]
		[SoapHeader("_authHdr", Direction=SoapHeaderDirection.In, Required=true)]
		public int BeginTxImport( int nRepID, VaultDateTime dtBeginTx, int nTxUserID, string strComment,
			ref VaultRequestItem[] requests, out string strTxID)
		{
			string strErr = String.Empty;
			string strLogEvent = VaultServiceAPISystem.GetLogEvent("BeginTxImport");

			// Validate the token
			try
			{
				VaultServiceSystem.ValidateToken(_authHdr);
			}
			catch (VaultAuthException authErr)
			{
				strErr = VaultServiceAPISystem.GetErrorString(authErr.StatusCode);
				VaultServiceAPISystem.LogMessage(VaultLogEntryType.ErrorMessage, strErr);

				// Just throw the soap exception
				throw new VaultSoapException(authErr.StatusCode);
			}

			// This method only works for the Admin user.
			bool bIsAdmin = false;
			if (Session["SessionAdmin"] != null)
			{
				// need to login using admin name and password to get this session property
				bIsAdmin = (bool)Session["SessionAdmin"];
			}

			if (!bIsAdmin)
			{
				// Tried to use this method on a non-import session, so fail
				int nStat = VaultError.CheckinClientPrivileges;
				VaultServiceAPISystem.LogMessage(VaultLogEntryType.ErrorMessage, String.Format(
					"{0} {1} {2}", strLogEvent,
					VaultServiceAPISystem.GetLogEvent("returned"),
					VaultServiceAPISystem.GetErrorString(nStat)));

				throw new VaultSoapException(nStat);
			}

			// log WS start
			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Information, String.Format("{0}{1}{2}",
				"ASMX: ",
				System.Reflection.MethodBase.GetCurrentMethod().Name,
				" started."));

			int nStatus = VaultError.FuncFail;

			nStatus = DoBeginTx(strLogEvent, nTxUserID, nRepID, dtBeginTx, strComment,
				ref requests, out strTxID);

			// log WS end
			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Information, String.Format("{0}{1}{2}",
				"ASMX: ",
				System.Reflection.MethodBase.GetCurrentMethod().Name,
				" finished."));

			return nStatus;

		}



		/// <summary>
		/// Get the blame information for a range of lines of a file.
		/// </summary>
		///
		/// <param name="nRepID">I - ID of the target repository.</param>
		/// <param name="path">I - Path to check on.</param>
		/// <param name="version">I - Version to check.</param>
		/// <param name="startLineNumber">I - Starting line number.</param>
		/// <param name="endLineNumber">I - Ending line number.</param>
		/// <param name="response">I/O - The region collection.</param>
		/// <returns>The status of the operation.</returns>
		[WebMethod(EnableSession=true, Description="Begin a repository data download.")]
		[SoapHeader("_authHdr", Direction=SoapHeaderDirection.In, Required=true)]
		public int BlameRegion(int nRepID, string path, long version, int startLineNumber, int endLineNumber, ref VaultBlameRegionResponse response)
		{
			lock (Session["BeginDownload"])
			{
				VaultServiceAPISystem.LogMessage(VaultLogEntryType.Information, String.Format("Beginning blame for version {0} lines {1} to {2} of {3}",
					version, startLineNumber, endLineNumber, path));

				// Validate the token
				try
				{
					VaultServiceSystem.ValidateToken(_authHdr);
				}
				catch (VaultAuthException authErr)
				{
					string strErr = VaultServiceAPISystem.GetErrorString(authErr.StatusCode);
					VaultServiceAPISystem.LogMessage(VaultLogEntryType.ErrorMessage, strErr);

					// Just throw the soap exception
					throw new VaultSoapException(authErr.StatusCode);
				}

				// log WS start
				VaultServiceAPISystem.LogMessage(VaultLogEntryType.Information, String.Format("{0}{1}{2}",
					"ASMX: ",
					System.Reflection.MethodBase.GetCurrentMethod().Name,
					" started."));

				int nStatus = VaultError.CheckoutBegin;

                // Get a download
                VaultIntDnld intDnld = (VaultIntDnld)Session["Download"];

				// Make sure session has no download.
				if (intDnld == null)
				{
					// Get the user id from the session path for the auditing
					int nUserID = VaultServiceAPISystem.GetSessionUserID();

					try
					{
						nStatus = VaultServiceAPI.BlameRegion(nUserID, nRepID, path,
							version, startLineNumber, endLineNumber, ref response);
					}
					catch (VaultBuildTreeException btErr)
					{
						string strErr = VaultServiceAPISystem.GetErrorString(btErr.StatusCode);
						VaultServiceAPISystem.LogMessage(VaultLogEntryType.ErrorMessage, strErr);
						throw new VaultSoapException(btErr.StatusCode);
					}
					catch (VaultDbException dbErr)
					{
						string strErr = VaultServiceAPISystem.GetErrorString(dbErr.StatusCode);
						VaultServiceAPISystem.LogMessage(VaultLogEntryType.ErrorMessage, strErr);
						throw new VaultSoapException(dbErr.StatusCode);
					}
				}
				else
				{
					string strErr = VaultServiceAPISystem.GetErrorString(VaultError.CheckoutBegin);
					VaultServiceAPISystem.LogMessage(VaultLogEntryType.ErrorMessage, strErr);
					throw new VaultSoapException(VaultError.CheckoutBegin);
				}
                
				// log WS end
				VaultServiceAPISystem.LogMessage(VaultLogEntryType.Information, String.Format("{0}{1}{2}",
					"ASMX: ",
					System.Reflection.MethodBase.GetCurrentMethod().Name,
					" finished."));

				return nStatus;
			}
		}


		/// <summary>
		/// Begin a repository data download. Several threads can be started simultaneously. They will
		///		be put in a queue whith locks if the can not get exclusive lock
		/// </summary>
		///
		/// <param name="nRepID">I - ID of the target repository.</param>
		/// <param name="requests">I - Array of items to GetFile.</param>
		/// <param name="strDownloadID">O - Download ID.</param>
		/// <returns>The status of the operation.</returns>
		[WebMethod(EnableSession=true, Description="Begin a repository data download.")]
		[SoapHeader("_authHdr", Direction=SoapHeaderDirection.In, Required=true)]
		public int BeginDownloadFiles(int nRepID, ref VaultRequestGetFile[] requests, ref string strDownloadID)
		{
			int nStatus = 1005;

			lock (Session["BeginDownload"])
			{
				VaultServiceAPISystem.LogMessage(VaultLogEntryType.Information, "Beginning file download");

				// Validate the token
				try
				{
					VaultServiceSystem.ValidateToken(_authHdr);
				}
				catch (VaultAuthException authErr)
				{
					string strErr = VaultServiceAPISystem.GetErrorString(authErr.StatusCode);
					VaultServiceAPISystem.LogMessage(VaultLogEntryType.ErrorMessage, strErr);

					// Just throw the soap exception
					throw new VaultSoapException(authErr.StatusCode);
				}

				// log WS start
				VaultServiceAPISystem.LogMessage(VaultLogEntryType.Information, String.Format("{0}{1}{2}",
					"ASMX: ",
					System.Reflection.MethodBase.GetCurrentMethod().Name,
					" started."));

				nStatus = VaultError.CheckoutBegin;
				
                // Get a download intstance from the session
                VaultIntDnld intDnld = (VaultIntDnld)Session["Download"];

				// Make sure session has no download.
				if (intDnld == null)
				{
					// Get the user id from the session path for the auditing
					int nUserID = VaultServiceAPISystem.GetSessionUserID();

					try
					{
                        // No download and no downloadid so make a new one
						nStatus = VaultServiceAPI.PrepareGetFiles(nUserID, nRepID, requests, false, false, ref strDownloadID, ref intDnld);

						// Add to session. Must do this here so that begin and download can find it
						if (nStatus == VaultError.Success)
						{
							Session["Download"] = intDnld;
						}
					}
					catch (VaultBuildTreeException btErr)
					{
						string strErr = VaultServiceAPISystem.GetErrorString(btErr.StatusCode);
						VaultServiceAPISystem.LogMessage(VaultLogEntryType.ErrorMessage, strErr);
						throw new VaultSoapException(btErr.StatusCode);
					}
					catch (VaultDbException dbErr)
					{
						string strErr = VaultServiceAPISystem.GetErrorString(dbErr.StatusCode);
						VaultServiceAPISystem.LogMessage(VaultLogEntryType.ErrorMessage, strErr);
						throw new VaultSoapException(dbErr.StatusCode);
					}
				}
				else
				{
					// already have one
					string strErr = VaultServiceAPISystem.GetErrorString(VaultError.CheckoutBegin);
					VaultServiceAPISystem.LogMessage(VaultLogEntryType.ErrorMessage, strErr);
					throw new VaultSoapException(VaultError.CheckoutBegin);
				}
			
				VaultLogEntryType LogType = (nStatus == VaultError.Success ? VaultLogEntryType.Information : VaultLogEntryType.ErrorMessage);
				foreach(VaultRequestGetFile request in requests)
				{
					string strLog = request.GetType().ToString() + VaultServiceAPISystem.GetLogEvent("returned").PadLeft(VaultError.APIPadLeft) + 
						VaultServiceAPISystem.GetErrorString(request.Response.Status);
					VaultServiceAPISystem.LogMessage(LogType, strLog);
				}
			
				VaultServiceAPISystem.LogMessage(LogType , VaultServiceAPISystem.GetLogEvent("BeginDownloadFiles") + VaultServiceAPISystem.GetErrorString(nStatus));
			}

			// log WS end
			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Information, String.Format("{0}{1}{2}",
				"ASMX: ",
				System.Reflection.MethodBase.GetCurrentMethod().Name,
				" finished."));

			return nStatus;
		}
	}
}
