/*
 * Exposes SOAP web methods for user options, deleted-object listings, labels and history queries.
 * Most methods follow one path: check the SOAP auth header, log a start line, read the user id
 * from the session, pass the call to VaultServiceAPI, log the result at Info or Critical, and turn
 * a non-success code into a VaultSoapException. History queries span several calls. A Begin method
 * opens a VaultIntHistoryQuery and stores it in a session Hashtable under "HistoryQueries", keyed
 * by its QueryID, which goes back to the client as the token. GetHistoryQueryItems reads ranges
 * from that stored query, and EndHistoryQuery removes it and disposes it.
 */
using System;
using System.Collections;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using VaultLib;
using VaultServiceAPILib;
using VaultServiceSQL;
using VaultServiceBase;

namespace VaultService
{
    public partial class VaultService : System.Web.Services.WebService
	{
		/// <summary>
		/// Saves options for the caller's own account. The user id comes from the session, not from
		/// a parameter, so a caller can only change options under the id its session resolves to.
		/// </summary>
		[WebMethod(EnableSession=true, Description="Set options for the current user on the server.")]
		[SoapHeader("_authHdr",Direction=SoapHeaderDirection.In,Required=true)] 
		public int SetUserOptions(int nCategoryID, string[] names, string[] values)
		{
			string msg = String.Empty;
			int ret = 1;

			// validate session security.
			try
			{
				// ValidateToken signals failure by throwing VaultAuthException. The status code is
				// logged as Critical and rethrown as a SOAP fault, so the call ends before the
				// start line is logged or any work is done.
				VaultServiceSystem.ValidateToken(_authHdr);
			}
			catch(VaultAuthException e)
			{
				msg = VaultServiceAPISystem.GetErrorString(e.StatusCode);
				VaultServiceAPILib.VaultServiceAPISystem.LogMessage(VaultServiceBase.VaultLogEntryType.Critical, msg);
				throw new VaultSoapException(e.StatusCode);
			}
			VaultServiceAPILib.VaultServiceAPISystem.LogMessage(VaultServiceBase.VaultLogEntryType.Info, "ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " started.");
			
			int nUserID = VaultServiceAPISystem.GetSessionUserID();

			try
			{
				// A VaultDbException keeps its numeric status code in the fault. Any other
				// exception is reported by its message text only.
				ret = VaultServiceAPILib.VaultServiceAPI.SetUserOptions(nUserID, nCategoryID, names, values);
			}
			catch(VaultDbException ve)
			{
				throw new VaultSoapException(ve.StatusCode);
			}
			catch(Exception e)
			{
				throw new VaultSoapException(e.Message);
			}

			// The log text is the event name followed by the error string for ret, so one line
			// records both the operation and its outcome.
			msg = VaultServiceAPISystem.GetLogEvent("SetUserOptions") + VaultServiceAPISystem.GetErrorString(ret);
			VaultServiceAPISystem.LogMessage((ret == VaultRetVals.Success)?VaultServiceBase.VaultLogEntryType.Info:VaultServiceBase.VaultLogEntryType.Critical,msg);

			// Any non-success code becomes a fault, so a normal return from this method always
			// carries VaultRetVals.Success.
			if(VaultRetVals.Success != ret)
			{
				throw new VaultSoapException(ret);
			}

			VaultServiceAPILib.VaultServiceAPISystem.LogMessage(VaultServiceBase.VaultLogEntryType.Info, "ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " finished.");
			return ret;
		}

		/// <summary>
		/// Same flow as SetUserOptions, except that nRepID and the notification criteria in unco
		/// are also passed to the API.
		/// </summary>
		[WebMethod(EnableSession=true, Description="Set options and notification criteria for the current user.")]
		[SoapHeader("_authHdr",Direction=SoapHeaderDirection.In,Required=true)] 
		public int SetUserOptionsAndNotificationCriteria(int nRepID, int nCategoryID, string[] names, string[] values, UpdateNotificationCriteriaOptions unco)
		{
			string msg = String.Empty;
			int ret = 1;

			// validate session security.
			try
			{
				VaultServiceSystem.ValidateToken(_authHdr);
			}
			catch(VaultAuthException e)
			{
				msg = VaultServiceAPISystem.GetErrorString(e.StatusCode);
				VaultServiceAPILib.VaultServiceAPISystem.LogMessage(VaultServiceBase.VaultLogEntryType.Critical, msg);
				throw new VaultSoapException(e.StatusCode);
			}
			VaultServiceAPILib.VaultServiceAPISystem.LogMessage(VaultServiceBase.VaultLogEntryType.Info, "ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " started.");
			
			int nUserID = VaultServiceAPISystem.GetSessionUserID();

			try
			{
				// The session user id goes first, ahead of the caller-supplied repository,
				// category, name/value arrays and criteria.
				ret = VaultServiceAPILib.VaultServiceAPI.SetUserOptionsAndNotificationCriteria(nUserID, nRepID, nCategoryID, names, values, unco);
			}
			catch(VaultDbException ve)
			{
				throw new VaultSoapException(ve.StatusCode);
			}
			catch(Exception e)
			{
				throw new VaultSoapException(e.Message);
			}

			msg = VaultServiceAPISystem.GetLogEvent("SetUserOptionsAndNotificationCriteria") + VaultServiceAPISystem.GetErrorString(ret);
			VaultServiceAPISystem.LogMessage((ret == VaultRetVals.Success)?VaultServiceBase.VaultLogEntryType.Info:VaultServiceBase.VaultLogEntryType.Critical,msg);

			if(VaultRetVals.Success != ret)
			{
				throw new VaultSoapException(ret);
			}

			VaultServiceAPILib.VaultServiceAPISystem.LogMessage(VaultServiceBase.VaultLogEntryType.Info, "ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " finished.");
			return ret;
		}

		/// <summary>
		/// Lists deleted objects under directoryPath, optionally recursing, and returns them
		/// through the ref array.
		/// </summary>
		[SoapHeader("_authHdr",Direction=SoapHeaderDirection.In,Required=true)] 
		[WebMethod(EnableSession=true, Description="list deleted objects in a directory.")]
		public int ListDeletedObjects(int nRepID, 
									 string directoryPath,
									 bool recursive,
									 ref VaultDeletedObject[] deletedlist)
		{
			string msg = String.Empty; // for collecting possible error messages
			int ret = 1005; 

			// validate session
			try
			{
				VaultServiceSystem.ValidateToken(_authHdr);
			}
			catch (VaultAuthException e)
			{
				msg = VaultServiceAPISystem.GetErrorString(e.StatusCode);
				VaultServiceAPILib.VaultServiceAPISystem.LogMessage(VaultServiceBase.VaultLogEntryType.Critical, msg);
				throw new VaultSoapException(e.StatusCode);
			}
			// Here the user id is read before the start line is logged, which is the reverse of
			// the label and option methods. The order has no effect on the result.
			int nUserID = VaultServiceAPISystem.GetSessionUserID();
			VaultServiceAPILib.VaultServiceAPISystem.LogMessage(VaultServiceBase.VaultLogEntryType.Info, "ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " started.");

			try
			{
				VaultDeletedObjectColl dlist = new VaultDeletedObjectColl();
				// Null connection, repository and rights objects are passed, so the API receives
				// only the ids, the path and the recursive flag.
				ret = VaultServiceAPILib.VaultServiceAPI.ListDeletedObjects((VaultSqlConn)null, (VaultRepository)null, (VaultUserSecurityRights)null, nRepID, nUserID,directoryPath, recursive, ref dlist);
				// The collection is copied into a typed array so it can be serialized back in the
				// ref parameter. The copy runs before ret is checked, but on failure the method
				// throws, so the client never receives the array.
				deletedlist = (VaultLib.VaultDeletedObject[])dlist.ToArray(typeof(VaultLib.VaultDeletedObject));
			}
			catch(Exception e)					// catch all
			{
				VaultServiceAPILib.VaultServiceAPISystem.LogException(e);
				throw new VaultSoapException(e.Message);
			}
			
			msg = VaultServiceAPILib.VaultServiceAPISystem.GetLogEvent("ListDeletedObjects") + VaultServiceAPILib.VaultServiceAPISystem.GetErrorString(ret);
			VaultServiceAPILib.VaultServiceAPISystem.LogMessage((ret == VaultRetVals.Success)?VaultServiceBase.VaultLogEntryType.Info:VaultServiceBase.VaultLogEntryType.Critical, msg);

			if(VaultRetVals.Success != ret)
			{
				throw new VaultSoapException(ret);
			}
			
			VaultServiceAPILib.VaultServiceAPISystem.LogMessage(VaultServiceBase.VaultLogEntryType.Info, "ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " finished.");
			return ret;
		}

		[WebMethod(EnableSession=true, Description="Copy a labeled object and create new label")]
		[SoapHeader("_authHdr",Direction=SoapHeaderDirection.In,Required=true)] 
		public int CopyLabelByName(int nRepID, string nOldLabelName, string strItemPath, string strNewName, string strLabelComment, out VaultLib.VaultLabelResult lRes)
		{
			int nRetVal = 2; // return value

			lRes = null;
			return nRetVal;
		}

		[WebMethod(EnableSession=true, Description="Copy a labeled object and create new label")]
		[SoapHeader("_authHdr",Direction=SoapHeaderDirection.In,Required=true)] 
		public int CopyLabelByID(int nRepID, long nOldLabelID, string strItemPath, string strNewName, string strLabelComment, out VaultLib.VaultLabelResult lRes)
		{
			int nRetVal = 2; // return value

			lRes = null;

			return nRetVal;
		}

		[SoapHeader("_authHdr",Direction=SoapHeaderDirection.In,Required=true)] 
		[WebMethod(EnableSession=true, Description="Replace and existing Label for an object")]
		public int ReplaceLabel(int nRepID, ref VaultLib.VaultReplaceLabelItem vLabel)
		{
			int nRetVal = 2; 
			
			return nRetVal;
		}

		/// <summary>
		/// Adds a label through the API. Unlike most methods here, a non-success code is returned
		/// to the caller rather than thrown. Exceptions from the API are not caught here either.
		/// </summary>
		[SoapHeader("_authHdr",Direction=SoapHeaderDirection.In,Required=true)] 
		[WebMethod(EnableSession=true, Description="Label an object")]
		public int AddLabel(int nRepID, ref VaultLib.VaultLabelItem vLabel)
		{
			string msg = null; // for collecting possible error messages
			int nRetVal = 1005; // return value

			// validate session
			try
			{
				VaultServiceSystem.ValidateToken(_authHdr);
			}
			catch (VaultAuthException e)
			{
				msg = VaultServiceAPISystem.GetErrorString(e.StatusCode);
				VaultServiceAPILib.VaultServiceAPISystem.LogMessage(VaultServiceBase.VaultLogEntryType.Critical, msg);
				throw new VaultSoapException(e.StatusCode);
			}

			VaultServiceAPILib.VaultServiceAPISystem.LogMessage(VaultServiceBase.VaultLogEntryType.Info, "ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " started.");

			int nUserID = VaultServiceAPISystem.GetSessionUserID();

			// vLabel is passed by ref, so any changes the API makes to it go back to the client.
			nRetVal = VaultServiceAPILib.VaultServiceAPI.AddLabel(nUserID, nRepID, ref vLabel);
			msg = VaultServiceAPILib.VaultServiceAPISystem.GetLogEvent("AddLabel") + VaultServiceAPILib.VaultServiceAPISystem.GetErrorString(nRetVal);

			VaultServiceAPILib.VaultServiceAPISystem.LogMessage((nRetVal == VaultRetVals.Success)?VaultServiceBase.VaultLogEntryType.Info:VaultServiceBase.VaultLogEntryType.Critical, msg);
			VaultServiceAPILib.VaultServiceAPISystem.LogMessage(VaultServiceBase.VaultLogEntryType.Info, "ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " finished.");
			return nRetVal;
		}

		/// <summary>
		/// Deletes the label nLabelID at strItemPath. Like AddLabel, it returns the API code
		/// directly, so callers must check the int rather than expect a fault.
		/// </summary>
		[SoapHeader("_authHdr",Direction=SoapHeaderDirection.In,Required=true)] 
		[WebMethod(EnableSession=true, Description="Delete a Label")]
		public int DeleteLabel(int nRepID, long nLabelID, string strItemPath)
		{
			string msg = null; // for collecting possible error messages
			int nRetVal = 1005; // return value

			// validate session
			try
			{
				VaultServiceSystem.ValidateToken(_authHdr);
			}
			catch (VaultAuthException e)
			{
				msg = VaultServiceAPISystem.GetErrorString(e.StatusCode);
				VaultServiceAPILib.VaultServiceAPISystem.LogMessage(VaultServiceBase.VaultLogEntryType.Critical, msg);
				throw new VaultSoapException(e.StatusCode);
			}

			VaultServiceAPILib.VaultServiceAPISystem.LogMessage(VaultServiceBase.VaultLogEntryType.Info, "ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " started.");

			int nUserID = VaultServiceAPISystem.GetSessionUserID();

			nRetVal = VaultServiceAPILib.VaultServiceAPI.DeleteLabel(nUserID, nRepID, nLabelID,strItemPath);
			msg = VaultServiceAPILib.VaultServiceAPISystem.GetLogEvent("DeleteLabel") + VaultServiceAPILib.VaultServiceAPISystem.GetErrorString(nRetVal);

			VaultServiceAPILib.VaultServiceAPISystem.LogMessage((nRetVal == VaultRetVals.Success)?VaultServiceBase.VaultLogEntryType.Info:VaultServiceBase.VaultLogEntryType.Critical, msg);
			VaultServiceAPILib.VaultServiceAPISystem.LogMessage(VaultServiceBase.VaultLogEntryType.Info, "ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " finished.");
			return nRetVal;
		}

		/// <summary>
		/// Opens a history query from a saved favorite. Open queries are kept in session state
		/// between calls, so later GetHistoryQueryItems and EndHistoryQuery calls must use the same
		/// session to find them.
		/// </summary>
		[SoapHeader("_authHdr",Direction=SoapHeaderDirection.In,Required=true)] 
		[WebMethod(EnableSession=true, Description="Open a query on the server")]
		public int BeginHistoryFavoriteQuery(ref VaultHistoryFavorite vhFav, int nRowLimit, ref int nRowsRetrieved, ref string strQryToken)
		{
			string msg = String.Empty;
			int ret = 1005;

			// validate session security.
			try
			{
				VaultServiceSystem.ValidateToken( _authHdr );
			}
			catch( VaultAuthException e )
			{
				msg = VaultServiceAPISystem.GetErrorString(e.StatusCode);
				VaultServiceAPILib.VaultServiceAPISystem.LogMessage( VaultServiceBase.VaultLogEntryType.Critical, msg );
				throw new VaultSoapException(e.StatusCode);
			}

			VaultServiceAPILib.VaultServiceAPISystem.LogMessage(VaultServiceBase.VaultLogEntryType.Info, "ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " started.");

			VaultIntHistoryQuery q = null;
			// vhFav and nRowsRetrieved are passed by ref, so the API's updates to the favorite and
			// the row count go back to the client.
			ret = VaultServiceAPILib.VaultServiceAPI.BeginHistoryFavoriteQuery(ref vhFav,
														 VaultServiceAPISystem.GetSessionUserID(), 
														 nRowLimit,
														 ref nRowsRetrieved, 
														 ref q);
			// The query is stored only when the call succeeds and a query object exists. Otherwise
			// strQryToken keeps whatever value the client sent.
			if( (VaultRetVals.Success == ret) && (q != null) )
			{
				// The table is created the first time any Begin method stores a query, and all
				// Begin, Get and End methods in the session share it.
				Hashtable h = (Hashtable)Session["HistoryQueries"];

				if (h == null)
					Session["HistoryQueries"] = h = new Hashtable();

				// Every read and write of the shared table happens under a lock on the table
				// itself, so the Begin, Get and End methods never touch it at the same moment.
				lock(h)
				{
					h[q.QueryID] = q;
				}
				// The QueryID is both the table key and the token the client must send back to
				// fetch items or close the query.
				strQryToken = q.QueryID;
			}


			// Both the favorite and the plain begin methods log under the "BeginHistoryQuery"
			// event name.
			msg = VaultServiceAPISystem.GetLogEvent("BeginHistoryQuery") + VaultServiceAPISystem.GetErrorString(ret);
			VaultServiceAPILib.VaultServiceAPISystem.LogMessage((ret == VaultRetVals.Success)?VaultServiceBase.VaultLogEntryType.Info:VaultServiceBase.VaultLogEntryType.Critical,msg);

			if(VaultRetVals.Success != ret)
			{
				throw new VaultSoapException(ret);
			}

			VaultServiceAPILib.VaultServiceAPISystem.LogMessage(VaultServiceBase.VaultLogEntryType.Info, "ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " finished.");
			return ret;
		}

		/// <summary>
		/// Same storage flow as BeginHistoryFavoriteQuery, but the query is built from a
		/// VaultHistoryQueryRequest instead of a saved favorite.
		/// </summary>
		[WebMethod(EnableSession=true, Description="Open a query on the server")]
		[SoapHeader("_authHdr",Direction=SoapHeaderDirection.In,Required=true)] 
		public int BeginHistoryQuery(VaultHistoryQueryRequest reqHQ, int nRowLimit, ref int nRowsRetrieved, ref string strQryToken)
		{
			string msg = String.Empty;
			int ret = 1005;

			// validate session security.
			try
			{
				VaultServiceSystem.ValidateToken( _authHdr );
			}
			catch( VaultAuthException e )
			{
				msg = VaultServiceAPISystem.GetErrorString(e.StatusCode);
				VaultServiceAPILib.VaultServiceAPISystem.LogMessage( VaultServiceBase.VaultLogEntryType.Critical, msg );
				throw new VaultSoapException(e.StatusCode);
			}

			VaultServiceAPILib.VaultServiceAPISystem.LogMessage(VaultServiceBase.VaultLogEntryType.Info, "ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " started.");

			VaultIntHistoryQuery q = null;
			// The argument order differs from the favorite variant: the user id comes first, then
			// the row limit, then the request.
			ret = VaultServiceAPILib.VaultServiceAPI.BeginHistoryQuery(VaultServiceAPISystem.GetSessionUserID(), 
																	nRowLimit, 
																	reqHQ, 
																	ref nRowsRetrieved, 
																	ref q);
			if( (VaultRetVals.Success == ret) && (q != null) )
			{
				Hashtable h = (Hashtable)Session["HistoryQueries"];

				if (h == null)
					Session["HistoryQueries"] = h = new Hashtable();

				lock(h)
				{
					h[q.QueryID] = q;
				}
				strQryToken = q.QueryID;
			}


			msg = VaultServiceAPISystem.GetLogEvent("BeginHistoryQuery") + VaultServiceAPISystem.GetErrorString(ret);
			VaultServiceAPILib.VaultServiceAPISystem.LogMessage((ret == VaultRetVals.Success)?VaultServiceBase.VaultLogEntryType.Info:VaultServiceBase.VaultLogEntryType.Critical,msg);

			if(VaultRetVals.Success != ret)
			{
				throw new VaultSoapException(ret);
			}

			VaultServiceAPILib.VaultServiceAPISystem.LogMessage(VaultServiceBase.VaultLogEntryType.Info, "ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " finished.");
			return ret;
		}

		/// <summary>
		/// Returns items nStart through nEnd from a query opened earlier in this session and
		/// identified by strQryToken.
		/// </summary>
		[WebMethod(EnableSession=true, Description="Retrieve a range of items from an open query on the server")]
		[SoapHeader("_authHdr",Direction=SoapHeaderDirection.In,Required=true)] 
		public int GetHistoryQueryItems(string strQryToken, int nStart, int nEnd, ref VaultHistoryItem[] vhiItems)
		{
			string msg = String.Empty;
			int ret = 1005;

			// validate session security.
			try
			{
				VaultServiceSystem.ValidateToken( _authHdr );
			}
			catch( VaultAuthException e )
			{
				msg = VaultServiceAPISystem.GetErrorString(e.StatusCode);
				VaultServiceAPILib.VaultServiceAPISystem.LogMessage( VaultServiceBase.VaultLogEntryType.Critical, msg );
				throw new VaultSoapException(e.StatusCode);
			}

			VaultServiceAPILib.VaultServiceAPISystem.LogMessage(VaultServiceBase.VaultLogEntryType.Info, "ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " started.");

			VaultServiceAPILib.VaultServiceAPISystem.GetSessionUserID();
			// ret is preset to 2300 before the lookup. A missing table, a null or empty token, or
			// a token not in the table all leave it at 2300, which the code below throws as a
			// fault.
			ret = 2300;
			Hashtable h = (Hashtable)Session["HistoryQueries"];
			if((h != null) && (strQryToken != null) && (strQryToken.Length > 0))
			{	
				// The API read runs inside the lock, so EndHistoryQuery cannot dispose this query
				// while its items are being read.
				lock(h)
				{
					VaultServiceAPILib.VaultIntHistoryQuery q = (VaultServiceAPILib.VaultIntHistoryQuery)h[strQryToken];
					if(q != null)
					{
						// nStart and nEnd are passed through without any range check here.
						// vhiItems is filled only when the token resolves to a query.
						ret = VaultServiceAPILib.VaultServiceAPI.GetHistoryQueryItems(q, nStart, nEnd, ref vhiItems);
					}
				}
			}

			msg = VaultServiceAPILib.VaultServiceAPISystem.GetLogEvent("GetHistoryQueryItems") + VaultServiceAPILib.VaultServiceAPISystem.GetErrorString(ret);
			VaultServiceAPILib.VaultServiceAPISystem.LogMessage((ret == VaultRetVals.Success)?VaultServiceBase.VaultLogEntryType.Info:VaultServiceBase.VaultLogEntryType.Critical,msg);

			if(VaultRetVals.Success != ret)
			{
				throw new VaultSoapException(ret);
			}

			VaultServiceAPILib.VaultServiceAPISystem.LogMessage(VaultServiceBase.VaultLogEntryType.Info, "ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " finished.");
			return ret;
		}

		/// <summary>
		/// Closes a query opened by one of the Begin methods and frees it. A client that skips this
		/// call leaves the query in session state.
		/// </summary>
		[SoapHeader("_authHdr",Direction=SoapHeaderDirection.In,Required=true)] 
		[WebMethod(EnableSession=true, Description="Close a query on the server")]
		public int EndHistoryQuery(string strQryToken)
		{
			string msg = String.Empty;
			int ret = 1005;

			// validate session security.
			try
			{
				VaultServiceSystem.ValidateToken( _authHdr );
			}
			catch( VaultAuthException e )
			{
				msg = VaultServiceAPISystem.GetErrorString(e.StatusCode);
				VaultServiceAPILib.VaultServiceAPISystem.LogMessage( VaultServiceBase.VaultLogEntryType.Critical, msg );
				throw new VaultSoapException(e.StatusCode);
			}

			VaultServiceAPILib.VaultServiceAPISystem.LogMessage(VaultServiceBase.VaultLogEntryType.Info, "ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " started.");

			VaultServiceAPILib.VaultServiceAPISystem.GetSessionUserID();
			// As in GetHistoryQueryItems, 2300 is the code returned when no matching query is
			// found. A second End call with the same token therefore raises a fault.
			ret = 2300;
			Hashtable h = (Hashtable)Session["HistoryQueries"];
			if((h != null) && (strQryToken != null) && (strQryToken.Length > 0))
			{	
				lock(h)
				{
					VaultServiceAPILib.VaultIntHistoryQuery q = (VaultServiceAPILib.VaultIntHistoryQuery)h[strQryToken];
					if(q != null)
					{
						// The entry is removed before Dispose runs, and both happen under the
						// lock, so no concurrent Get call can find a query that has already been
						// disposed.
						ret = VaultRetVals.Success;
						h.Remove(strQryToken);
						q.Dispose();
						q = null;
					}
				}
			}

			msg = VaultServiceAPILib.VaultServiceAPISystem.GetLogEvent("EndHistoryQuery") + VaultServiceAPILib.VaultServiceAPISystem.GetErrorString(ret);
			VaultServiceAPILib.VaultServiceAPISystem.LogMessage((ret == VaultRetVals.Success)?VaultServiceBase.VaultLogEntryType.Info:VaultServiceBase.VaultLogEntryType.Critical,msg);

			if(VaultRetVals.Success != ret)
			{
				throw new VaultSoapException(ret);
			}

			VaultServiceAPILib.VaultServiceAPISystem.LogMessage(VaultServiceBase.VaultLogEntryType.Info, "ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " finished.");
			return ret;
		}

		/// <summary>
		/// Opens a version-history query from a favorite for repository nRepID, starting at
		/// nStartVersion. It stores the result in the same session table as the other Begin
		/// methods.
		/// </summary>
		[WebMethod(EnableSession=true, Description="Open a version history query on the server")]
		[SoapHeader("_authHdr",Direction=SoapHeaderDirection.In,Required=true)] 
		public int BeginVersionHistoryFavoriteQuery(ref VaultHistoryFavorite hfav, int nRepID, int nRowLimit, long nStartVersion, ref int nRowsRetrieved, ref string strQryToken)
		{
			string msg = String.Empty;
			int ret = 1005;

			// validate session security.
			try
			{
				VaultServiceSystem.ValidateToken( _authHdr );
			}
			catch( VaultAuthException e )
			{
				msg = VaultServiceAPISystem.GetErrorString(e.StatusCode);
				VaultServiceAPILib.VaultServiceAPISystem.LogMessage( VaultServiceBase.VaultLogEntryType.Critical, msg );
				throw new VaultSoapException(e.StatusCode);
			}

			VaultServiceAPILib.VaultServiceAPISystem.LogMessage(VaultServiceBase.VaultLogEntryType.Info, "ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " started.");

			int nUserID = VaultServiceAPILib.VaultServiceAPISystem.GetSessionUserID();
			VaultIntHistoryQuery q = null;
			// Here the user id comes after nRepID, unlike BeginHistoryFavoriteQuery, which takes
			// no repository id.
			ret = VaultServiceAPILib.VaultServiceAPI.BeginVersionHistoryFavoriteQuery(ref hfav, nRepID, nUserID, nRowLimit, nStartVersion, ref nRowsRetrieved, ref q);
			if( (VaultRetVals.Success == ret) && (q != null) )
			{
				Hashtable h = (Hashtable)Session["HistoryQueries"];

				if (h == null)
					Session["HistoryQueries"] = h = new Hashtable();

				lock(h)
				{
					h[q.QueryID] = q;
				}
				strQryToken = q.QueryID;
			}


			// Both version-history begin methods log under "BeginVersionHistoryQuery".
			msg = VaultServiceAPISystem.GetLogEvent("BeginVersionHistoryQuery") + VaultServiceAPISystem.GetErrorString(ret);
			VaultServiceAPILib.VaultServiceAPISystem.LogMessage((ret == VaultRetVals.Success)?VaultServiceBase.VaultLogEntryType.Info:VaultServiceBase.VaultLogEntryType.Critical, msg);

			if(VaultRetVals.Success != ret)
			{
				throw new VaultSoapException(ret);
			}

			VaultServiceAPILib.VaultServiceAPISystem.LogMessage(VaultServiceBase.VaultLogEntryType.Info, "ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " finished.");
			return ret;
		}

		/// <summary>
		/// Opens a version-history query from a request object rather than a favorite, using the
		/// same session storage and token flow.
		/// </summary>
		[WebMethod(EnableSession=true, Description="Open a version history query on the server")]
		[SoapHeader("_authHdr",Direction=SoapHeaderDirection.In,Required=true)] 
		public int BeginVersionHistoryQuery(int nRepID, int nRowLimit, long nStartVersion, VaultHistoryQueryRequest hqr, ref int nRowsRetrieved, ref string strQryToken)
		{
			string msg = String.Empty;
			int ret = 1005;

			// validate session security.
			try
			{
				VaultServiceSystem.ValidateToken( _authHdr );
			}
			catch( VaultAuthException e )
			{
				msg = VaultServiceAPISystem.GetErrorString(e.StatusCode);
				VaultServiceAPILib.VaultServiceAPISystem.LogMessage( VaultServiceBase.VaultLogEntryType.Critical, msg );
				throw new VaultSoapException(e.StatusCode);
			}

			VaultServiceAPILib.VaultServiceAPISystem.LogMessage(VaultServiceBase.VaultLogEntryType.Info, "ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " started.");

			int nUserID = VaultServiceAPISystem.GetSessionUserID();
			VaultIntHistoryQuery q = null;
			VaultTxHistoryItem ti = null;
			long nRowsRet = 0;
			// The API reports the row count as a long through an out parameter. It is narrowed to
			// int for the SOAP ref parameter, and the cast is unchecked by default, so only counts
			// within int range come through unchanged.
			ret = VaultServiceAPILib.VaultServiceAPI.BeginVersionHistoryQuery(nRepID, nUserID, nRowLimit, nStartVersion, hqr, out nRowsRet, out q, ref ti);
			nRowsRetrieved = (int)nRowsRet;
			if( (VaultRetVals.Success == ret) && (q != null) )
			{
				Hashtable h = (Hashtable)Session["HistoryQueries"];

				if (h == null)
					Session["HistoryQueries"] = h = new Hashtable();

				lock(h)
				{
					h[q.QueryID] = q;
				}
				strQryToken = q.QueryID;
			}


			msg = VaultServiceAPISystem.GetLogEvent("BeginVersionHistoryQuery") + VaultServiceAPISystem.GetErrorString(ret);
			VaultServiceAPILib.VaultServiceAPISystem.LogMessage((ret == VaultRetVals.Success)?VaultServiceBase.VaultLogEntryType.Info:VaultServiceBase.VaultLogEntryType.Critical, msg);

			if(VaultRetVals.Success != ret)
			{
				throw new VaultSoapException(ret);
			}

			VaultServiceAPILib.VaultServiceAPISystem.LogMessage(VaultServiceBase.VaultLogEntryType.Info, "ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " finished.");
			return ret;
		}
	}
}
