/*
 * Prepares label file downloads, manages shelvesets (starting and finishing a save, deleting,
 * listing, renaming, reading details) and looks up versions by CRC against a repository's SQL
 * store. Each public method opens a SQL connection, checks the user's repository access, usually
 * loads the current repository tree and sometimes the user's security rights, then builds an XML
 * document from resource templates and hands it to a VaultSqlSCC call. Integer status codes carry
 * the flow: E_SUCCESS lets the next step run, and any other value skips the remaining steps and is
 * returned. BeginSaveShelveSet creates the VaultIntShelve token that EndSaveShelveSet later
 * consumes, and EndSaveShelveSet calls GetObjFullPath for each item and GetCommonAncestorPaths
 * once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Security.Cryptography;
using System.Web;
using VaultLib;
using VaultServiceBase;
using VaultServiceSQL;


namespace VaultServiceAPILib
{
public partial class VaultServiceAPI
{    
		/// <summary>
		/// Returned by PrepareGetLabelFiles when the request array is empty, since the status
		/// starts at this value and only the non-empty branch replaces it.
		/// </summary>
		private const int StatusInvalidRequest = 1007;
		/// <summary>
		/// Returned by PrepareGetLabelFiles and FindVersionsByCRCs when GetCurrentTree throws a
		/// VaultDbException or VaultBuildTreeException, replacing the exception's own status.
		/// </summary>
		private const int StatusTreeFailure = 1008;
		/// <summary>
		/// Returned for a null or empty label item path, and when the labeled item exists in the
		/// tree but CheckPermissions denies view rights on it.
		/// </summary>
		private const int StatusInvalidLabelItemPath = 1206;
		/// <summary>
		/// Returned when ObjIDInLabel succeeds but reports that the labeled item's object is not
		/// part of the label.
		/// </summary>
		private const int StatusNotInLabel = 1904;

        /*---------------------------------------------------------------------
		 * PrepareGetLabelFiles
		 *		After checking the existence of the user and repository, 
		 *      does a bulk validation of objects that have been requested and
		 *      return the download-able items in the requested array and place
		 *      those that cannot be downloaded in the unavailable node list in
		 *      the download cache object associated with the FileDownloadID
		 */
		 
    public static int PrepareGetLabelFiles(int nUserID, int nRepID, string strPathToLabelItem, 
                                           Int64 nLabelID, VaultRequestGetFile[] requests, 
                                           out string strDownloadID, out VaultIntDnld dl)
    {
        // Set first so that each early return leaves both outputs null; they are assigned only
        // once the label check has passed.
        strDownloadID = null;
        dl = null;

		// A null or empty path is rejected before any connection is opened, so no cleanup is
		// needed on that return.
		if ((strPathToLabelItem != null) && (strPathToLabelItem.Length > 0))
		{ 
			// sanitize the requested path
			strPathToLabelItem = VaultServiceSQL.VaultServiceSQLSystem.MakeCheckedPath(strPathToLabelItem); 
		} else { 
			return StatusInvalidLabelItemPath; 
		} 

		// Stays at StatusInvalidRequest when there are no requests, because the whole connection
		// block below is skipped.
		int nStatus = StatusInvalidRequest; 
		int nRequestLength = requests.Length; 

		if (nRequestLength > 0)
		{
			VaultServiceSQL.VaultSqlConn sc = null; 

			nStatus = VaultServiceAPISystem.GetOpenSqlConn(out sc); 
			if (nStatus == (int)VaultServiceBase.VaultError.E_SUCCESS)
			{
				VaultServiceBase.VaultRepository vr = null; 
				VaultServiceSQL.VaultUserSecurityRights vsr = null; 

				// Access is checked before the tree is built, so a user without repository access
				// never causes a tree load.
				nStatus = CheckUserRepositoryAccess(sc, nRepID, nUserID, false); 

				if (nStatus == (int)VaultError.E_SUCCESS)
				{
					// ===== Build Current Tree if it isn't already built
					try 
					{
						// The tree comes back through vr by ref; both exception handlers close the
						// connection and set StatusTreeFailure so later steps are skipped.
						VaultServiceAPISystem.GetCurrentTree(sc, nRepID, ref vr); 
					}
					catch (VaultDbException)
					{
						sc.CloseConn(); 
						nStatus = StatusTreeFailure; 
					}
					catch (VaultBuildTreeException)
					{
						sc.CloseConn(); 
						nStatus = StatusTreeFailure; 
					}
				}
				// ====== Obtain security rights
				if ((nStatus == (int)VaultServiceBase.VaultError.E_SUCCESS) && (vr.SecurityEnabled))
				{
					vsr = new VaultServiceSQL.VaultUserSecurityRights(nUserID, false);
					nStatus = vsr.LoadPermissions(sc, vr);
				}

				if (nStatus == (int)VaultServiceBase.VaultError.E_SUCCESS)
				{
					// Default format passed by ref to ObjIDInLabel, which can replace it; the
					// value left afterwards picks which of the two batching loops runs.
					VaultServiceBase.LabelFormat nCurrLabelFormat = VaultServiceBase.LabelFormat.E_FULL_OBJID_PATH; 

					// ------> look for the labeled item in the repository tree
					VaultServiceBase.VaultFindFolderEntry vffeLabeledItem = vr.GetFFEObjectByPath(strPathToLabelItem);

					// ------> the user must be allowed to view the labeled item
					if ((vffeLabeledItem != null) && (CheckPermissions(vr, (string)strPathToLabelItem, SecurityConfig.VIEW_RIGHT, vsr)))
					{
						try
						{
							bool bInLabel = false;

							// -----> We check if the object exists in the label
							nStatus = VaultServiceSQL.VaultSqlSCC.ObjIDInLabel(sc, nRepID, vffeLabeledItem.FSObject.ID, nLabelID, ref nCurrLabelFormat, ref bInLabel); 

							if ((nStatus == (int)VaultServiceBase.VaultError.E_SUCCESS) && (bInLabel == false))
							{
								nStatus = StatusNotInLabel; 
							}
						}
						catch (VaultDbException ve)
						{
							// Database failures from the label check return the exception's own
							// status code rather than a fixed value.
							nStatus = ve.StatusCode; 
						}

						if (nStatus == (int)VaultServiceBase.VaultError.E_SUCCESS)
						{
							VaultServiceBase.VaultFSObjects vObjs = null; 
							VaultRequestGetFile vRequest = null; 
							int nStart = 0; 
							// Requests go to the database in groups of this size. With 250
							// requests and a batch size of 100, batches are sent when nCount
							// reaches 100, 200 and finally 250.
							int nBatch = VaultServiceAPISystem.GetFileCheckBatchSize(); 

							int nIndex = 0; 
							int nCount = 0; 

							// Four resource templates: the XML root opener and closer, a
							// per-request path element (index and encoded path) and a per-request
							// check element with seven placeholders.
							string strRoot = VaultServiceAPISystem.GetResourceString("SqlXmlOpenRoot");
							string strConvertLabelPaths = VaultServiceAPISystem.GetResourceString("SqlXmlConvertLabelPaths");
							string strCheckLabelFiles = VaultServiceAPISystem.GetResourceString("SqlXmlCheckLabelFiles");
							string strCloseRoot = VaultServiceAPISystem.GetResourceString("SqlXmlCloseRoot");

							StringBuilder sb = new StringBuilder();
							sb.Append(strRoot); 

							// The download object is created with its own DownloadID, which is
							// handed back to the caller through strDownloadID and tags the results
							// gathered for this request set.
							dl = new VaultIntDnld(); 
							strDownloadID = dl.DownloadID; 
							dl.RepID = nRepID; 
							dl.DownloadID = strDownloadID; 
							dl.CurrRevID = vr.RevID; 

							// for this label format the requested paths are converted to object id paths
							// in batches, and each batch is checked against the label versions with a
							// single label file check call

							string[] objids = null; 
							int nLastIndex = 0; 
							byte[] crc = null; 
							Int64 nCRC1 = 0; 
							Int64 nCRC2 = 0; 
							// for label format
							if (nCurrLabelFormat == VaultServiceBase.LabelFormat.E_FULL_OBJID_PATH)
							{
								// First format: each batch costs two round trips, one converting
								// labeled paths to object ID paths and one checking the converted
								// items.
								for (nIndex = 0; nIndex < nRequestLength; nIndex++)
								{
									// nCount is the 1-based count of requests seen, so the modulo
									// test below fires after each full batch and the equality test
									// fires on the last request.
									nCount = nIndex + 1; 
									vRequest = requests[nIndex]; 
									if ((vRequest != null) && (vRequest.ItemPath != null))
									{
										vRequest.ItemPath = VaultServiceSQL.VaultServiceSQLSystem.MakeCheckedPath(vRequest.ItemPath); 
										// The path is HTML-encoded so characters such as < or &
										// cannot break the XML sent to the database.
										sb.AppendFormat(strConvertLabelPaths, nIndex, HttpUtility.HtmlEncode(vRequest.SearchItemPath)); 

										if ((nCount % nBatch == 0) || (nCount == nRequestLength))
										{
											sb.Append(strCloseRoot); 
											// requests is passed by ref; the loop below reads
											// ObjIDPath back from the same array entries after
											// this call.
											VaultSqlSCC.ConvertLabelPathsToObjIDPaths(sc, nRepID, nLabelID, sb.ToString(), ref requests); 
											// reset xml buffers
											sb = new StringBuilder(); 
											sb.Append(strRoot); 
											// iterate through results of conversion
											for (int nOldCount = nStart; nOldCount < nCount; nOldCount++)
											{
												nLastIndex = 0; 
												crc = null; 
												vRequest = requests[nOldCount]; 

												if (vRequest.ObjIDPath != null)
												{
													// For ObjIDPath "1/5/9" the split gives three IDs,
													// nLastIndex is 2 and the MD5 is taken over "1/5",
													// the parent's ID path. A single-segment path leaves
													// nLastIndex 0 and crc null.
													objids = vRequest.ObjIDPath.Split(new char[] {'/'});
													if (objids.Length > 1)
													{
														nLastIndex = objids.Length - 1;
														crc = VaultLib.Misc.GetStringMD5HashCode(string.Join('/'.ToString(), objids, 0, nLastIndex)); 
													}
												}
												// convert MD5 strings to two int64 for db storage
												VaultLib.Misc.ConvertMD5BufferToSqlInt64s(crc, out nCRC1, out nCRC2); 

												sb.AppendFormat(strCheckLabelFiles, nOldCount, nLastIndex, nCRC1, nCRC2, vRequest.ObjID, vRequest.BaseObjVerID, vRequest.TargetObjVerID); 
											}
											// end of converted items batch
											sb.Append(strCloseRoot); 
											// call label files check stored procedure
											int nBatchStatus = VaultSqlSCC.CheckLabelFiles(sc, nRepID, nLabelID, sb.ToString(), ref vObjs);
											if (nBatchStatus == (int)VaultServiceBase.VaultError.E_SUCCESS)
											{
												ProcessCheckLabelResults(requests, ref dl, vObjs); 
											}
											else
											{
												nStatus = nBatchStatus; 
											}

											// reset buffers
											sb = new StringBuilder(); 
											sb.Append(strRoot); 
											// vObjs is reused across batches through ref, so it is
											// emptied once this batch's results have been
											// processed.
											if (vObjs != null)
											{
												vObjs.Clear(); 
											}
											// The next batch's slice starts where this one ended.
											nStart = nCount; 
										}
									}
								}
							}
							else // for files represented by crcs and sizes that already exist in database
							{
								// Second format: no path conversion, so each request's check
								// element is built directly and each batch needs one round trip.
								for (nIndex = 0; nIndex < nRequestLength; nIndex++)
								{
									nCount = nIndex + 1; 
									vRequest = requests[nIndex]; 
									if ((vRequest != null) && (vRequest.ItemPath != null))
									{
										vRequest.ItemPath = VaultServiceSQL.VaultServiceSQLSystem.MakeCheckedPath(vRequest.ItemPath); 
										nLastIndex = 0; 
										// Reset per request so values from a previous request
										// never leak into a request whose path has no parent
										// segment.
										nCRC1 = nCRC2 = 0; 
										crc = null; 

										// The parent path is hashed from the item path itself, not
										// from an object ID path as in the first branch.
										objids = vRequest.SearchItemPath.Split(new char[] {'/'}); 
										if (objids.Length > 1)
										{
											nLastIndex = objids.Length - 1;
											// The cast to uint keeps the stored value
											// non-negative: a hash of -1 becomes 4294967295 in
											// nCRC2, while nCRC1 stays 0.
											nCRC2 = (uint)Misc.GetStringHashCode(string.Join('/'.ToString(), objids, 0, nLastIndex)); 
										}

										sb.AppendFormat(strCheckLabelFiles, nIndex, nLastIndex, nCRC1, nCRC2, vRequest.ObjID, vRequest.BaseObjVerID, vRequest.TargetObjVerID); 

										// Unlike the first branch, elements are appended before
										// this test, so the XML sent holds every element added
										// since the last batch was sent.
										if ((nCount % nBatch == 0) || (nCount == nRequestLength))
										{
											sb.Append(strCloseRoot); 
											int nBatchStatus = VaultSqlSCC.CheckLabelFiles(sc, nRepID, nLabelID, sb.ToString(), ref vObjs);
											if (nBatchStatus == (int)VaultServiceBase.VaultError.E_SUCCESS)
											{
												ProcessCheckLabelResults(requests, ref dl, vObjs); 
											}
											else
											{
												nStatus = nBatchStatus; 
											}
											// reset buffers
											sb = new StringBuilder(); 
											sb.Append(strRoot); 
											if (vObjs != null)
											{
												vObjs.Clear(); 
											}
										}
									}
								}
							}
						}
					}
					else if (vffeLabeledItem != null)
					{
						nStatus = StatusInvalidLabelItemPath; 
					}
					else
					{
						nStatus = (int)VaultServiceBase.VaultError.E_NO_SUCH_OBJECT; 
					}
				}
				sc.CloseConn(); 
			}
		}

		return nStatus; 
	}

        /// <summary>
        /// Starts saving a shelveset.
        /// </summary>    
        /// <param name="vis">Shelveset token on success otherwise null</param>
        public static int BeginSaveShelveSet(ShelvesetDetails ss, bool bReplace, out VaultIntShelve vis)
        {
            vis = null;

            // Receives the ID of an existing shelveset with the same name, used only when
            // replacing.
            long sqlShelvesetId = 0;

            VaultSqlConn sqlConn = null;
            int nRetVal = VaultServiceAPISystem.GetOpenSqlConn(out sqlConn);
            if (nRetVal == (int)VaultError.E_SUCCESS)
            {
                // The creator is always taken from the logged-in user, overriding whatever
                // CreatorId the caller set.
                ss.CreatorId = VaultLoginInfo.Current.LoginVaultUser.UserID;
                int nTestExists = VaultSqlSCC.ShelveSetExists(sqlConn, ss.CreatorId, ss.RepositoryId, ss.Name,
                                                              ref sqlShelvesetId);
                // A result of 0 means a shelveset with this name already exists for this creator
                // and repository, with its ID in sqlShelvesetId.
                if (nTestExists == 0)
                {
                    if (bReplace)
                    {
                        // Replacing reuses the existing shelveset ID so the later save targets
                        // that record.
                        ss.ShelvesetId = sqlShelvesetId;
                        vis = new VaultIntShelve(ss);
                        nRetVal = 0;
                    }
                    else
                    {
                        // Without bReplace a name clash fails, and vis stays null.
                        nRetVal = (int)VaultError.E_SHELVESET_ALREADY_EXISTS;
                    }
                }
                else
                {
                    // The name is free, so the token is built from the details as passed.
                    vis = new VaultIntShelve(ss);
                    nRetVal = 0;
                }
                sqlConn.CloseConn();
            }
            // Logging runs after the connection is closed; vis is null when the connection failed
            // or the name clashed without replace.
            if (vis != null)
            {
                VaultServiceAPISystem.LogMessage(VaultLogEntryType.MESSAGE, 
                    @"Saving shelveset: " + vis.ShelveSessionID);
            }
            // Items are logged whatever the outcome, including those without an uploaded file
            // token.
            foreach (ShelvesetItem item in ss.Items)
            {
                VaultServiceAPISystem.LogMessage(VaultLogEntryType.MESSAGE, @"Shelveset item: " + item.RepositoryPath +
                    @" has token: " + (item.FileToken != null ? item.FileToken : @"null"));
            }
            return nRetVal;
        }
        /// <summary>
        /// Stores the shelveset and its uploaded files in the database.
        /// </summary>
        /// <param name="vis">Shelveset token corresponding to a shelveset</param>
		public static int EndSaveShelveSet(VaultIntShelve vis, int nUserID, out long ssid)
		{
			// Collects every item's repository path so the common ancestor can be computed once
			// all items are known.
			ArrayList all = new ArrayList(); 
			ShelvesetDetails ss = vis.ShelvesetDetails;
			int nRepID = ss.RepositoryId; 
			ssid = 0; 

			int nRetVal = (int)VaultError.E_SUCCESS; 

			// Per-item XML template; it receives twelve values per item, in the order given in the
			// AppendFormat call below.
			string strShelvesetItemTemplateXML = VaultServiceAPISystem.GetResourceString("SqlXmlShelve"); 
			StringBuilder sbRoot = new StringBuilder(); 
			sbRoot.Append(VaultServiceAPISystem.GetResourceString("SqlXmlOpenRoot"));
			ShelvesetItem curr; 

			VaultSqlConn sc = null; 
			nRetVal = VaultServiceAPISystem.GetOpenSqlConn(out sc); 
			if (nRetVal == (int)VaultError.E_SUCCESS)
			{
				VaultRepository vr = null;  

				try
				{
					// Unlike the other methods, tree failures are rethrown to the caller after the
					// connection is closed.
					VaultServiceAPISystem.GetCurrentTree(sc, nRepID, ref vr); 
				}
				catch
				{
					sc.CloseConn(); 
					throw; 
				}

				// Builds one XML element per item; the element index matches the index later used
				// to store each item's serialized contents and file.
				for(int nIndex=0; nIndex < ss.Items.GetLength(0); nIndex++)
				{
					curr = ss.Items[nIndex]; 
					all.Add(curr.RepositoryPath); 

					string strPaths = null; 
					bool bCompleteObjPath = true; 

					// A path missing from the tree does not fail the save: nRetVal is overwritten
					// by the access check below, and bCompleteObjPath records the partial match.
					nRetVal = GetObjFullPath(curr.RepositoryPath, vr, ref strPaths, ref bCompleteObjPath); 
					DateTime dt; 
					Int64 dtTicks;  
					// A date that fails conversion is stored as 0 ticks instead of aborting the
					// save.
					try 
					{
						dt = curr.ModifiedDate.ToUniversalDateTime(); 
						dtTicks = dt.Ticks; 
					} 
					catch
					{
						dtTicks = 0; 
					} 

					sbRoot.AppendFormat(strShelvesetItemTemplateXML, 
						nIndex, HttpUtility.HtmlEncode(curr.Name), HttpUtility.HtmlEncode(curr.RepositoryPath), 
						HttpUtility.HtmlEncode(curr.Details), curr.Type, HttpUtility.HtmlEncode(curr.Comment), 
						curr.ObjVerId, HttpUtility.HtmlEncode(strPaths), curr.ObjId, 
						bCompleteObjPath ? 1 : 0, dtTicks, curr.IDEClientRowNum); 
				}
				sbRoot.Append(VaultServiceAPISystem.GetResourceString("SqlXmlCloseRoot")); 

				string strItems = sbRoot.ToString(); 

				// -----> check permissions for the user before saving the shelveset
				nRetVal = CheckUserRepositoryAccess(sc, nRepID, nUserID, false); 
				if (nRetVal == (int)VaultError.E_SUCCESS)
				{
					try
					{
						// Fills the common ancestor path fields on ss before ss is passed to
						// SaveShelveSet.
						nRetVal = GetCommonAncestorPaths(all, vr, ref ss); 
					}
					catch (VaultBuildTreeException e)
					{
						nRetVal = e.StatusCode; 
					}
					catch (VaultDbException e)
					{
						nRetVal = e.StatusCode; 
					}
				}

				if (nRetVal == (int)VaultError.E_SUCCESS)
				{
					// Since the sproc does multiple inserts, we should do these in transactions
					if(sc.BeginTransaction())
					{
						try
						{
							// Inserts the shelveset and its items from the XML and returns the new
							// shelveset ID in ssid, which the per-item steps below need.
							nRetVal = VaultSqlSCC.SaveShelveSet(sc, ss, nUserID, strItems, ref ssid); 
							if (nRetVal == (int)VaultError.E_SUCCESS)
							{
								byte[] filestreamptr = null; 

								// The loop stops at the first failing item, which then causes the
								// transaction to roll back.
								for(int nIndex=0; (nIndex < ss.Items.GetLength(0)) && (nRetVal == (int)VaultError.E_SUCCESS); nIndex++)
								{
									int nActualTextSize = ss.Items[nIndex].SerializedContents.Length; 
									int nDBTextSize = VaultServiceAPISystem.GetDBBufferSize(); 

									// Gets the storage pointer for item nIndex; the index matches
									// the element index written into the XML.
									nRetVal = VaultSqlSCC.GetTextPtr(sc, ssid, nIndex, ref filestreamptr); 
									if(nRetVal == (int)VaultError.E_SUCCESS)
									{
										nRetVal = VaultSqlSCC.UpdateSerializedShelvesetItems(sc, filestreamptr, nActualTextSize, nDBTextSize, ss.Items[nIndex].SerializedContents); 

										if(nRetVal == (int)VaultError.E_SUCCESS) 
										{
											// Only these item types can carry an uploaded file; it
											// is looked up in the token by the item's FileToken.
											if (ss.Items[nIndex].Type == 3 || ss.Items[nIndex].Type == 5 || ss.Items[nIndex].Type == 6 || ss.Items[nIndex].Type == 0)
											{
												byte[] shelvinggetresponsePtr = null; 
												ShelvesetItem vii = vis.Lookup(ss.Items[nIndex].FileToken); 

												if (vii.UploadedFilename != null)
												{
													string strUploadedFilename = vii.UploadedFilename; 

													// ----> calculate the size and crc of the uploaded file to be committed
													System.IO.FileInfo fi = new System.IO.FileInfo(strUploadedFilename); 
													VaultLib.FileCRC32 CRC = new VaultLib.FileCRC32(); 
													uint uCRC = CRC.GetCRC(strUploadedFilename); 
													Int64 fSize = fi.Length; 

													// ShelveFileInfo returns the pointer that
													// ShelveFileContentsInDB writes the file contents
													// to.
													if ((nRetVal = VaultSqlSCC.ShelveFileInfo(sc, nRepID, ssid, nIndex, fSize, uCRC, ref shelvinggetresponsePtr)) == 0)
													{
														nRetVal = VaultSqlSCC.ShelveFileContentsInDB(sc, strUploadedFilename, fSize, shelvinggetresponsePtr, nDBTextSize); 
													}
												}
												else if (ss.Items[nIndex].Type == 5)
												{
													nRetVal = (int)VaultError.E_SUCCESS; 
													// no file here for remove
												}
												else
												{
													nRetVal = (int)VaultError.E_INVALID_SHELVESET_ITEM; 
													// missing file for add operation
												}
											}
										}
									}
								}
							}
						}
						catch (VaultDbException e)
						{
							nRetVal = e.StatusCode; 
						}
						finally 
						{
							// commit or roll back before closing
							if (nRetVal == (int)VaultLib.VaultError.E_SUCCESS)
							{
								if (!sc.CommitTransaction())
								{
									nRetVal = (int)VaultLib.VaultError.E_DB_COMMIT_FAILURE; 
								}
							}
							else 
							{
								sc.RollbackTransaction(); 
							}
							sc.CloseConn(); 
						}
					}
					else
					{
						// No transaction could be started, so nothing has been written.
						nRetVal = (int)VaultError.E_DB_TRAN_FAILURE; 
						sc.CloseConn(); 
					}
				}
				else
				{
					sc.CloseConn(); 
				}
			}

			return nRetVal; 
		}

		/// <summary>
		/// Resolves a repository path to its chain of object IDs joined by "/". When the path is
		/// missing, it walks up through GetFolder until an ancestor resolves or GetFolder returns
		/// null, clears bCompleteObjPath and returns that ancestor's chain. The caller must set
		/// bCompleteObjPath to true beforehand, since this method only ever sets it to false.
		/// </summary>
		public static int GetObjFullPath(string strRepPath, VaultServiceBase.VaultRepository vr, ref string strObjPath, ref bool bCompleteObjPath)
		{
			int nRetVal = (int)VaultError.E_SUCCESS; 

			VaultServiceBase.VaultFSObjects vObjs; 
			int nLastID = 0; 

			nRetVal = vr.GetObjectsByPath(strRepPath, out vObjs, out nLastID); 
			if (nRetVal != (int)VaultError.E_SUCCESS)
			{
				bCompleteObjPath = false; 

				// if the path is not in the repository, walk up to its deepest parent that is
				System.String strFoundParent = "";  
				do
				{
					strFoundParent = strRepPath; 
					strRepPath = VaultLib.RepositoryPath.GetFolder(strFoundParent);
					nRetVal = vr.GetObjectsByPath(strRepPath, out vObjs, out nLastID);
				}
				while ((strRepPath != null) && (nRetVal != (int)VaultError.E_SUCCESS)); 
			}

			StringBuilder objIDPath = new StringBuilder(); 

			// Objects resolving to IDs 1, 7 and 12 give "1/7/12"; the separator is added only
			// between IDs, never at the start.
			foreach(VaultServiceBase.VaultFSObject vObj in (System.Collections.ArrayList)vObjs)
			{
				if (objIDPath.Length > 0)
				{
					objIDPath.Append("/"); 
				}
				objIDPath.AppendFormat("{0}", vObj.ID); 
			}
			strObjPath = objIDPath.ToString(); 

			return nRetVal; 
		}

		/// <summary>
		/// Folds every path into one common root: the first cleaned path contributes its folder,
		/// and each later path narrows it with GetCommonRoot. The result is then resolved in the
		/// tree, walking up to the nearest ancestor that exists, and both its text path and its
		/// object ID path are stored on ss.
		/// </summary>
		public static int GetCommonAncestorPaths(System.Collections.ArrayList alPaths, VaultServiceBase.VaultRepository vr, ref ShelvesetDetails ss)
		{
			int nRetVal = (int)VaultError.E_SUCCESS; 

			StringBuilder objIDPath = new StringBuilder(); 

			VaultServiceBase.VaultFSObjects vObjs = null; 
			int nLastID = 0; 

			string strLongestCommonPath = ""; 

			foreach(string path in alPaths)
			{
				string cleanPath = VaultLib.RepositoryPath.CleanPath(path); 
				// An empty string marks that no path has been seen yet, so the first path only
				// sets the starting folder.
				if(strLongestCommonPath.Length == 0)
				{
					strLongestCommonPath = VaultLib.RepositoryPath.GetFolder(cleanPath); 
				}
				else
				{
					string newpath = VaultLib.RepositoryPath.GetCommonRoot(cleanPath, strLongestCommonPath); 
					strLongestCommonPath = newpath; 
				}
			}
    
			// The returned status comes from the last lookup, so a root that cannot be resolved is
			// reported to the caller.
			nRetVal=vr.GetObjectsByPath(strLongestCommonPath, out vObjs, out nLastID);
			if(nRetVal != (int)VaultError.E_SUCCESS)
			{
				// if the path is not in the repository, walk up to its deepest parent that is
				System.String strFoundParent = "";  
				do
				{
					strFoundParent = strLongestCommonPath; 
					strLongestCommonPath = VaultLib.RepositoryPath.GetFolder(strFoundParent);
					nRetVal=vr.GetObjectsByPath(strLongestCommonPath, out vObjs, out nLastID);
				}
				while ((strLongestCommonPath != null) && (nRetVal != (int)VaultError.E_SUCCESS)); 
			}

			foreach(VaultServiceBase.VaultFSObject vObj in (System.Collections.ArrayList)vObjs)
			{
				if (objIDPath.Length > 0)
				{
					objIDPath.Append("/"); 
				}
				objIDPath.AppendFormat("{0}", vObj.ID); 
			}
			// Both forms are stored: the object ID path, built like GetObjFullPath's, and the text
			// path of the ancestor actually found.
			ss.CommonAncestorObjPath = objIDPath.ToString(); 
			ss.CommonAncestorPath = strLongestCommonPath; 

			return nRetVal; 
		}
		/// <summary>
		/// Deletes the named shelveset inside a transaction after an access check, committing on
		/// success and rolling back otherwise; the connection is closed on each path once it was
		/// opened.
		/// </summary>
		public static int DeleteShelveSet(int userid,int repid,string strShelveSetName)
		{
			VaultSqlConn sc=null;
			int nRetVal=VaultServiceAPISystem.GetOpenSqlConn(out sc);

			if(nRetVal==(int)VaultError.E_SUCCESS)
			{
				nRetVal=CheckUserRepositoryAccess(sc,repid,userid,false);

				if(nRetVal==(int)VaultError.E_SUCCESS)
				{
						if(sc.BeginTransaction())
						{
							try 
							{							
								nRetVal=VaultSqlSCC.DeleteShelveSet(sc,userid,repid,strShelveSetName);

							}
							catch (VaultDbException e)
							{
								nRetVal = e.StatusCode;
							}

							finally 
							{
								if (nRetVal == (int)VaultLib.VaultError.E_SUCCESS)
								{
									if (!sc.CommitTransaction())
									{
										nRetVal = (int)VaultLib.VaultError.E_DB_COMMIT_FAILURE; 
									}
								}
								else 
								{
									sc.RollbackTransaction(); 
								}
								
							}
						}
						else
						{
							nRetVal = (int)VaultError.E_DB_TRAN_FAILURE; 
						}
				}

				sc.CloseConn();
			}

			return nRetVal;
		}

		/// <summary>
		/// userid selects whose shelvesets are listed, while access and permission checks use the
		/// logged-in user. A shelveset stays listed when its common ancestor path is viewable or,
		/// failing that, when at least one of its items with an object path is viewable.
		/// </summary>
		public static int GetShelveSetList(int userid,int repid,ref ShelvesetSummary[] ssSummaries)
		{
			VaultSqlConn sc = null; 
			ArrayList alOut = null; 
			ArrayList alNotAuthorized = new ArrayList(); 
			int nBufferSize = 0; 

			// check for getting open SQL connection
			int nRetVal = VaultServiceAPISystem.GetOpenSqlConn(out sc); 

			if (nRetVal == (int)VaultError.E_SUCCESS)
			{
				VaultRepository vr = null; 

				// check for repository access
				nRetVal = CheckUserRepositoryAccess(sc, repid, VaultLoginInfo.Current.LoginVaultUser.UserID, false); 

				// get current tree if authorized
				if (nRetVal == (int)VaultError.E_SUCCESS)
				{
					try 
					{
					VaultServiceAPISystem.GetCurrentTree(sc, repid, ref vr); 
					}
					catch (VaultBuildTreeException se)
					{
						nRetVal = se.StatusCode; 
					}
					catch (VaultDbException se)
					{
						nRetVal = se.StatusCode; 
					}
				}

				// load the security values for the current repository
				if (nRetVal == (int)VaultError.E_SUCCESS)
				{
					// Rights are loaded for the logged-in user whether or not security is enabled,
					// unlike PrepareGetLabelFiles.
					VaultUserSecurityRights vsr = new VaultUserSecurityRights(VaultLoginInfo.Current.LoginVaultUser.UserID, false);
					nRetVal = vsr.LoadPermissions(sc, vr); 

					if (nRetVal == (int)VaultError.E_SUCCESS)
					{
						try 
						{
							// get the shelvesetSummaries
							nRetVal = VaultSqlSCC.GetShelveSetList(sc, userid, repid, ref alOut); 

							// if that went well
							if (nRetVal == (int)VaultError.E_SUCCESS)
							{
								// loop through and perform access check on each shelveset in list
								foreach (ShelvesetSummary summary in alOut)
								{
									// the common ancestor path is not viewable, so check the items
									// one by one
									if (!CheckPermissions(vr, summary.CommonAncestorPath, 
										SecurityConfig.VIEW_RIGHT, vsr))
									{
										ShelvesetDetails shelvesetDetails = null;
										// The flag means no viewable item was found yet; it starts
										// true and is cleared by any viewable item.
										bool authorized = true; 

										// Full details are fetched only for shelvesets whose
										// common ancestor the user cannot view, avoiding the item
										// load for the rest.
										nBufferSize = VaultServiceAPISystem.GetDBBufferSize(); 
										nRetVal = VaultSqlSCC.GetShelveSetDetails(sc, userid, repid, summary.Name, nBufferSize, ref shelvesetDetails); 

										if (nRetVal == (int)VaultError.E_SUCCESS)
										{
											for(int i = 0; i < shelvesetDetails.Items.Length; i++)
											{
												ShelvesetItem item = shelvesetDetails.Items[i]; 
												// an item with an object path (deleted items have none)
												// that the user may view keeps the shelveset in the list
												if ((item.ObjFullPath != null) && 
													CheckPermissions(vr, item.RepositoryPath, SecurityConfig.VIEW_RIGHT, vsr))
												{
													authorized = false; 
												}
											}
										}

										// no viewable item was found in this shelveset
										if (authorized)
										{
											alNotAuthorized.Add(summary); 
										}
									}
								} 
							
								// remove the shelvesets without any viewable item from the list
								for (int n=0; n<alNotAuthorized.Count; n++)
								{
									ShelvesetSummary causedit = (ShelvesetSummary)alNotAuthorized[n]; 
									alOut.Remove(causedit); 
								}

								// When nothing remains, ssSummaries keeps whatever value the
								// caller passed in.
								if (alOut.Count > 0)
								{
									ssSummaries = (ShelvesetSummary[])alOut.ToArray(typeof(ShelvesetSummary)); 
								}
							} // if get shelveset list success
						} // try
						catch (VaultDbException e)
						{
							nRetVal = e.StatusCode; 
						}
						finally
						{
							sc.CloseConn(); 
						}
					}
					else
					{
						sc.CloseConn(); 
					}
				}
				else
				{
					sc.CloseConn(); 
				}
			} // if you got a valid connection open
			return nRetVal; 
		}
		/// <summary>
		/// Renames a shelveset owned by the logged-in user inside a transaction; the userid
		/// argument is overwritten before use.
		/// </summary>
		public static int RenameShelveSet(int userid,int repid,string strShelveSetName,string strNewName, 
			ref ShelvesetSummary ssSummary)
		{
			VaultSqlConn sc=null;
			int nRetVal=VaultServiceAPISystem.GetOpenSqlConn(out sc);

			if(nRetVal==(int)VaultError.E_SUCCESS)
			{
				userid = VaultLoginInfo.Current.LoginVaultUser.UserID; 

				// check if new name doesn't exist in db
				long exists = 0; 
				int nTestExists = VaultSqlSCC.ShelveSetExists(sc, userid, repid, strNewName, ref exists); 
				// A nonzero result means no shelveset with the new name exists, matching
				// BeginSaveShelveSet's use of 0 for an existing one.
				if (nTestExists != 0)
				{
					// go right ahead and try to rename shelveset
					if(sc.BeginTransaction())
					{
						try 
						{							
							nRetVal = VaultSqlSCC.RenameShelveSet(sc,userid,repid,strShelveSetName,strNewName, ref ssSummary);
						}
						catch (VaultDbException e)
						{
							nRetVal = e.StatusCode;
						}
						finally
						{
							if (nRetVal == (int)VaultLib.VaultError.E_SUCCESS)
							{
								if (!sc.CommitTransaction())
								{
									nRetVal = (int)VaultLib.VaultError.E_DB_COMMIT_FAILURE; 
								}
							}
							else 
							{
								sc.RollbackTransaction(); 
							}
						}
					}
				}
				else
				{
					nRetVal = (int)VaultError.E_SHELVESET_ALREADY_EXISTS; 
				}

				sc.CloseConn();
			}

			return nRetVal;
		}

		/// <summary>
		/// retrievingUserID drives the access check and item filtering, while ssOwnerUserID selects
		/// whose shelveset is read, so one user can view another's shelveset only through the items
		/// they may see.
		/// </summary>
		public static int GetShelveSetDetails(int retrievingUserID, int ssOwnerUserID, int repid,
			string strShelveSetName,ref ShelvesetDetails ssDetails)
		{
			VaultSqlConn sc=null;
			int nBufferSize=0;
			int nRetVal=VaultServiceAPISystem.GetOpenSqlConn(out sc);

			if (nRetVal == (int)VaultError.E_SUCCESS)
			{
			// ===== Perform repository access
				VaultRepository vr = null; 
				nRetVal = CheckUserRepositoryAccess(sc, repid, retrievingUserID, false); 

				if (nRetVal == (int)VaultError.E_SUCCESS)
				{
					// security values for the current repository for the retrieving user
					VaultUserSecurityRights vsr = new VaultUserSecurityRights(retrievingUserID, false);

					// get current tree
					try 
					{
						VaultServiceAPISystem.GetCurrentTree(sc, repid, ref vr); 
					}
					catch (VaultBuildTreeException se)
					{
						nRetVal = se.StatusCode; 
					}
					catch (VaultDbException se)
					{
						nRetVal = se.StatusCode; 
					}

					if (nRetVal == (int)VaultError.E_SUCCESS)
					{
						nRetVal = vsr.LoadPermissions(sc, vr); 
					}

					if (nRetVal == (int)VaultError.E_SUCCESS)
					{
						nBufferSize = VaultServiceAPISystem.GetDBBufferSize(); 

						if(sc.BeginTransaction())
						{
							try 
							{
								nRetVal=VaultSqlSCC.GetShelveSetDetails(sc,ssOwnerUserID,repid,strShelveSetName,nBufferSize,ref ssDetails);
								if (nRetVal == (int)VaultError.E_SUCCESS)
								{
									// conditional copy the list
									ArrayList holder = new ArrayList(); 
									// Copies only the items the retrieving user may view, so
									// ssDetails.Items is replaced with a filtered array.
									for(int i = 0; i < ssDetails.Items.Length; i++)
									{
										ShelvesetItem si = ssDetails.Items[i]; 
										if (CheckPermissions(vr, si.RepositoryPath, SecurityConfig.VIEW_RIGHT, vsr))
										{
											holder.Add(si); 
										}
									}

									// If someone did not have permission to see an item, then set a flag in the
									// shelveset
									ssDetails.ContentsPartiallyBlocked = (holder.Count < ssDetails.Items.Length); 

									if (holder.Count > 0)
									{
										ssDetails.Items = (ShelvesetItem [])holder.ToArray(typeof(ShelvesetItem)); 
									}
									else
									{
										// An empty array rather than null is returned when no item
										// is viewable, so callers can read Items.Length safely.
										ssDetails.Items = new ShelvesetItem[0]; 
									}
								}
							}
							catch (VaultDbException e)
							{
								nRetVal = e.StatusCode;
							}
							finally
							{
								if (nRetVal == (int)VaultLib.VaultError.E_SUCCESS)
								{
									if (!sc.CommitTransaction())
									{
										nRetVal = (int)VaultLib.VaultError.E_DB_COMMIT_FAILURE; 
									}
								}
								else 
								{
									sc.RollbackTransaction(); 
								}
								sc.CloseConn();
							}
						}
						else
						{
							nRetVal = (int)VaultLib.VaultError.E_DB_TRAN_FAILURE; 
							sc.CloseConn();
						}
					}
					else
					{
						sc.CloseConn();
					}
				} // if you have access to repo
				else
				{
					sc.CloseConn();
				}
			} // if you got a valid connection open

			return nRetVal;
		}

		/// <summary>
		/// Sends every request in one XML document with no batching; the tree is loaded only to
		/// confirm the repository can be built, and the results are written back into the same
		/// requests array by ref.
		/// </summary>
		public static int FindVersionsByCRCs(int nUserID, int nRepID, ref VaultVersionByCRCRequest[] requests)
		{
			int nStatus = (int)VaultError.E_SUCCESS; 
			VaultSqlConn sc = null; 

			nStatus = VaultServiceAPISystem.GetOpenSqlConn(out sc); 
			if (nStatus == (int)VaultError.E_SUCCESS)
			{
				VaultRepository vr = null; 

				nStatus = CheckUserRepositoryAccess(sc, nRepID, nUserID, false); 

				if (nStatus == (int)VaultError.E_SUCCESS)
				{
					try 
					{
						VaultServiceAPISystem.GetCurrentTree(sc, nRepID, ref vr); 
					}
					catch (VaultDbException)
					{
						sc.CloseConn(); 
						nStatus = StatusTreeFailure; 
					}
					catch (VaultBuildTreeException)
					{
						sc.CloseConn(); 
						nStatus = StatusTreeFailure; 
					}
				}
				if (nStatus == (int)VaultError.E_SUCCESS)
				{
					// Start with Object OpenRoot
					StringBuilder sb = new StringBuilder(); 
					string strRoot = VaultServiceAPISystem.GetResourceString("SqlXmlOpenRoot"); 
					string strFindByCRCs = VaultServiceAPISystem.GetResourceString("SqlXmlFindVersionsByCRCs"); 
					string strCloseRoot = VaultServiceAPISystem.GetResourceString("SqlXmlCloseRoot"); 

					sb.Append(strRoot); 

					foreach (VaultVersionByCRCRequest request in requests)
					{
						// The CRC is cast to int before being formatted into the XML.
						sb.AppendFormat(strFindByCRCs, request.ObjID, (int)request.CRC); 
					}
					sb.Append(strCloseRoot); 

					nStatus = VaultSqlSCC.FindVersionsByCRCs(sc, nRepID, sb.ToString(), ref requests); 
				}
				sc.CloseConn(); 
			}

			return nStatus; 
		}

}
}
