/*
 * Exposes an ASP.NET SOAP web service over an item-tracking backend covering projects, milestones,
 * categories, groups, users, lookup lists, items, comments, saved queries and time-tracking data.
 * Most web methods take the _authHdr SOAP header and first run CheckAuthValidity. That check
 * either trusts the ticket already cached in session state or validates the header's session ID
 * through MantisServiceAPI.CheckAuth and then caches the login, ticket and user ID. The method
 * then forwards to a MantisServiceLib.Helpers call and returns its int status, flattening helper
 * collections (cast to ArrayList) into typed arrays for SOAP serialization. LoginPlainText writes
 * the same three session keys, so a client logs in once and then sends the returned ticket in the
 * header. In most methods an exception from a helper becomes a client SoapException through
 * ThrowSoapException with ET_OPERATION_FAILED.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Web;
using System.Web.Services;
using System.Xml;
using System.Web.Services.Protocols;
using System.Web.SessionState;

using Mantis;
using MantisLib;

using MantisServiceLib;
using MantisServiceAPI;

namespace Mantis
{
	/// <summary>
	/// The namespace URI qualifies the service's WSDL and SOAP message elements, and the binding
	/// attribute declares WS-I Basic Profile 1.1 conformance for the generated service description.
	/// </summary>
	[WebService(Namespace="http://www.dorlaren.com/schemas/dragnet")]
	[WebServiceBinding(ConformsTo=WsiProfiles.BasicProfile1_1)]
	public class DragnetWebService : System.Web.Services.WebService
	{
		/// <summary>
		/// ASP.NET fills this field from the incoming SOAP header on every method marked
		/// [SoapHeader("_authHdr")]. The attribute names the field by string, so renaming it or
		/// making it non-public breaks header binding. It is null when the client sends no header,
		/// and CheckAuthValidity then always throws the bad-ticket fault.
		/// </summary>
		public VaultAuth _authHdr;
	
		/// <summary>
		/// Designer container; it stays null in this class, so Dispose only releases it if
		/// something assigns it.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
	
		#region Constructors and Utility Functions
		//Constructors
		public DragnetWebService()
		{
			//CODEGEN: This call is required by the ASP.NET Web Services Designer
			InitializeComponent();
		}


		#region Helpers

		/// <summary>
		/// Builds the fault string as the numeric status followed by ": " and the text from
		/// Helpers.GetErrorString, keeping just the number if that lookup throws. It always throws
		/// and never returns normally, so callers rely on it to end the request with a SOAP fault.
		/// The fault carries the given fault code and, when e is not null, the original exception
		/// as the inner exception.
		/// </summary>
		private void ThrowSoapException(Exception e, int nStatusCode, XmlQualifiedName code)
		{
			string sFaultString = nStatusCode.ToString();
			try
			{
				// The lookup is wrapped so that a failure to find the error text cannot replace
				// the intended fault with a different exception.
				sFaultString = sFaultString + ": " +	Helpers.GetErrorString(nStatusCode);
			}
			catch{}

			SoapException se = null;
			if (e!=null)
			{
				se = new SoapException(sFaultString, code, e);
			}
			else
			{
				se = new SoapException(sFaultString, code);
			}
			throw se;
		}
		
		//Check to see if the session is valid
		private void CheckAuthValidity(System.Web.SessionState.HttpSessionState hss, VaultAuth ma)
		{
			// Decides whether the header must be checked remotely. The flag starts true and
			// becomes false only when the session already holds a ticket and either that ticket
			// equals the header's Token or ma.CheckAuthTokenHash() succeeds. Example: a stored
			// ticket "abc" with header Token "abc" gives false, so no CheckAuth call is made. With
			// no stored ticket, a null session or a null header, the flag stays true.
			bool bCheckAuth = true;
			if (hss != null && ma != null)
			{
				string sToken = (string)hss["SGM_AUTHTICKET"];
				if (sToken != null)
				{
					// Short-circuit evaluation means CheckAuthTokenHash runs only when the stored
					// ticket and the header token differ.
					bCheckAuth = (sToken != ma.Token) && !ma.CheckAuthTokenHash();
				}
			}

			if (bCheckAuth)
			{
				// A remote check needs the header's VaultSessionID; a null header or a null
				// session ID is rejected with ET_BAD_AUTH_TICKET as a client fault.
				if (ma != null && ma.VaultSessionID != null)
				{
					string sUser = "";
					// CheckAuth returning zero means rejection; any other value is treated as the
					// user ID. That ID is stored as curr_uid alongside the login name and the
					// header token, so later calls in the same session that send the same token
					// skip this remote check.
					int nRet = MantisServiceAPI.MantisServiceAPI.CheckAuth(ma.VaultSessionID, out sUser);
					if (nRet != 0)
					{
						// Without session state the check still passes but nothing is cached, so
						// every call repeats CheckAuth.
						if (hss != null)
						{
							hss["Login"] = sUser;
							hss["SGM_AUTHTICKET"] = ma.Token;
							hss["curr_uid"] = nRet;
						}
					}
					else
					{
						ThrowSoapException(null, Errors.ET_BAD_AUTH_TICKET, SoapException.ClientFaultCode);
					}
				}
				else
					ThrowSoapException(null, Errors.ET_BAD_AUTH_TICKET, SoapException.ClientFaultCode);
			}
		}

		#region Data Manipulation Helpers
		/// <summary>
		/// Sets StatusID to 3 on each non-null item, attaches the comment when one is given, and
		/// saves the item through ModifyItemReal. Null items are skipped without advancing i, so
		/// results are packed at the front of the array and trailing slots stay 0. For {A, null, B}
		/// the result is {rA, rB, 0}. UpdateItemsFromSCC depends on this packing when it maps
		/// results back by position, and exceptions from a save propagate to the caller.
		/// </summary>
		private int[] MarkBugsFixed(System.Web.SessionState.HttpSessionState session, MantisLib.MantisItem[] mItems, MantisLib.MantisItemComment mComment)
		{
			int[] nRets = new int[mItems.Length];
			try
			{

				int i = 0;
				foreach (MantisLib.MantisItem m in mItems)
				{
					if (m == null)
						continue;
					nRets[i] = 1;
					m.StatusID = 3;
					// The same comment instance is attached to every item. Its ID is overwritten
					// with each item's ID just before that item is saved, so after the loop it
					// holds the last item's ID.
					if (mComment != null)
					{
						mComment.ID = m.ID;
						m.ChangeComment = mComment;
					}
					nRets[i] = ModifyItemReal(session, m);
					i++;
				}
			}
			catch (Exception)
			{
				throw;
			}
			return nRets;
		}

		/// <summary>
		/// Thin wrapper over Helpers.ModifyItem shared by ModifyItem, ModifyItem2,
		/// ModifyItemFromSCC and MarkBugsFixed; exceptions are rethrown unchanged with their stack
		/// trace.
		/// </summary>
		private int ModifyItemReal(System.Web.SessionState.HttpSessionState session, MantisLib.MantisItem mItem)
		{
			int nRetVal = 1;
			try
			{
				nRetVal = Helpers.ModifyItem(session, mItem);
			}
			catch (Exception)
			{
				throw;
			}
			return nRetVal;
		}
		
		/// <summary>
		/// Adds one comment to each non-null item by setting comment.ID to that item's ID and
		/// calling Helpers.AddItemComment. The comment's UID and UserLogin are first overwritten
		/// from the session, so whatever the client sent in those fields is ignored. As in
		/// MarkBugsFixed, null items are skipped without advancing i, so results are packed at the
		/// front and unused slots stay 0.
		/// </summary>
		private int[] AddCommentsReal(System.Web.SessionState.HttpSessionState session, MantisLib.MantisItem[] mItems, MantisLib.MantisItemComment comment)
		{
			int[] nRets = null;
			comment.UID = Helpers.GetCurrUIDAndUpdateSession(session);
			comment.UserLogin = Helpers.GetCurrLogin(session);
			try
			{
				if (mItems != null)
					nRets = new int[mItems.Length];
				int i = 0;
				foreach (MantisLib.MantisItem m in mItems)
				{
					if (m == null)
						continue;
					nRets[i] = 1;

					// The single comment object is reused across items, so it ends up carrying the
					// last processed item's ID.
					comment.ID = m.ID;
					nRets[i] = Helpers.AddItemComment(session, comment);
					i++;
				}
			}
			catch (Exception)
			{
				throw;
			}
			return nRets;
		}



		#endregion

		#endregion


		/// <summary>
		/// EnableSession makes this.Session available to CheckAuthValidity and the helpers; without
		/// it Session is null and the session ticket cache is never used. The helper fills query
		/// through the ref parameter, which is sent back to the client.
		/// </summary>
		[WebMethod(EnableSession=true, Description="Get a saved query")]
		[SoapHeader("_authHdr", Direction=SoapHeaderDirection.In)]
		public int GetSavedQuery(int qid, ref MantisLib.SavedQuery query)
		{
			CheckAuthValidity(this.Session, this._authHdr);
			
			int nRet = -1;
			try
			{
				nRet = Helpers.GetSavedQuery(this.Session, qid, ref query);
			}
			catch (Exception e)
			{
				ThrowSoapException(e, Errors.ET_OPERATION_FAILED, SoapException.ClientFaultCode);
			}
			return nRet;
		}

		/// <summary>
		/// The helper fills a SavedQueryColl, which is converted to an array only when it is
		/// non-null, regardless of the returned status. Because queries is ref, it keeps whatever
		/// the client sent when the collection stays null.
		/// </summary>
		[WebMethod(EnableSession=true, Description="Save a query")]
		[SoapHeader("_authHdr", Direction=SoapHeaderDirection.In)]
		public int ListSavedQueries(int pid, ref MantisLib.SavedQuery[] queries)
		{
			CheckAuthValidity(this.Session, this._authHdr);
			
			int nRet = -1;
			try
			{
				MantisLib.SavedQueryColl coll = null;
				nRet = Helpers.ListSavedQueries(this.Session, pid, ref coll);
				if (coll != null)
				{
					// Casting to ArrayList gives access to ToArray(Type), which builds the typed
					// array the SOAP serializer can write; every list method below uses the same
					// conversion.
					queries = (SavedQuery[])((System.Collections.ArrayList)coll).ToArray(typeof(MantisLib.SavedQuery));
				}
			}
			catch (Exception e)
			{
				ThrowSoapException(e, Errors.ET_OPERATION_FAILED, SoapException.ClientFaultCode);
			}
			return nRet;
		}

		/// <summary>
		/// Deletes the saved query with this qid through Helpers.DeleteQuery and returns its
		/// status.
		/// </summary>
		[WebMethod(EnableSession=true, Description="delete a query")]
		[SoapHeader("_authHdr", Direction=SoapHeaderDirection.In)]
		public int DeleteQuery(int qid)
		{
			CheckAuthValidity(this.Session, this._authHdr);
			
			int nRet = -1;
			try
			{
				nRet = Helpers.DeleteQuery(this.Session, qid);
			}
			catch (Exception e)
			{
				ThrowSoapException(e, Errors.ET_OPERATION_FAILED, SoapException.ClientFaultCode);
			}
			return nRet;
		}

		/// <summary>
		/// Forwards sq with the session to Helpers.ModifyQuery and returns the helper's status.
		/// </summary>
		[WebMethod(EnableSession=true, Description="Modify a query")]
		[SoapHeader("_authHdr", Direction=SoapHeaderDirection.In)]
		public int ModifyQuery(MantisLib.SavedQuery sq)
		{
			CheckAuthValidity(this.Session, this._authHdr);
			
			int nRet = -1;
			try
			{
				nRet = Helpers.ModifyQuery(this.Session, sq);
			}
			catch (Exception e)
			{
				ThrowSoapException(e, Errors.ET_OPERATION_FAILED, SoapException.ClientFaultCode);
			}
			return nRet;
		}

		/// <summary>
		/// Stores the filter qf under name through Helpers.AddQuery; the helper can fill sq through
		/// ref, and that value goes back in the response.
		/// </summary>
		[WebMethod(EnableSession=true, Description="Save a query")]
		[SoapHeader("_authHdr", Direction=SoapHeaderDirection.In)]
		public int SaveQuery(string name, MantisLib.MantisItemQueryFilter qf, ref MantisLib.SavedQuery sq)
		{
			CheckAuthValidity(this.Session, this._authHdr);
			
			int nRet = -1;
			try
			{
				nRet = Helpers.AddQuery(this.Session, name, qf, ref sq);
			}
			catch (Exception e)
			{
				ThrowSoapException(e, Errors.ET_OPERATION_FAILED, SoapException.ClientFaultCode);
			}
			return nRet;
		}

		#endregion

		#region Component Designer generated code
				
		/// <summary>
		/// Empty designer hook called by the constructor; nothing is initialised here.
		/// </summary>
		private void InitializeComponent()
		{
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// components is never assigned in this class, so in practice only base.Dispose does
			// any work.
			if(disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);		
		}
		
		#endregion

		#region Public Methods

		#region Generic
		/// <summary>
		/// No CheckAuthValidity call here: the result comes straight from
		/// Helpers.GetCurrUIDAndUpdateSession on whatever session the request carries, so a header
		/// is accepted but not validated.
		/// </summary>
		[WebMethod(EnableSession=true, Description="Get the logged in user.")]
		[SoapHeader("_authHdr", Direction=SoapHeaderDirection.In)]
		public int GetLoggedInUserID()
		{
			return MantisServiceLib.Helpers.GetCurrUIDAndUpdateSession(this.Session);
		}

		/// <summary>
		/// Helpers.Login checks the credentials together with the ASP.NET session ID and returns
		/// the ticket the client must then send as the header Token. Exceptions are not turned into
		/// SOAP faults here. They produce ET_OPERATION_FAILED as the return value, with
		/// strAuthTicket left empty.
		/// </summary>
		[WebMethod(EnableSession=true, Description="Login to item tracking using a plain text password.  Recommended for use with secure connections only")]
		public int LoginPlainText(string strLogin, string strPassword, out string strAuthTicket)
		{
			int nRetVal = Errors.ET_OK;
			strAuthTicket = string.Empty;
			int nUID = 0;
			try
			{
				nRetVal = Helpers.Login(this.Session, strLogin, strPassword, this.Session.SessionID, null, out strAuthTicket, out nUID);
				// These three keys are the ones CheckAuthValidity reads and writes, so a following
				// call whose header Token equals strAuthTicket passes without a remote CheckAuth.
				if (nRetVal == Errors.ET_OK)
				{
					this.Session["Login"] = strLogin;
					this.Session["SGM_AUTHTICKET"] = strAuthTicket;
					this.Session["curr_uid"] = nUID;
				}
			}
			catch (Exception e)
			{
				string strMessage = e.Message;
				nRetVal = Errors.ET_OPERATION_FAILED;
			}
			return nRetVal;
		}

		[WebMethod(EnableSession=true, Description="Returns true if session is valid, false if not")]
		[SoapHeader("_authHdr", Direction=SoapHeaderDirection.In)]
		public bool CheckLoggedIn()
		{
			//Returns true if session is valid, false if not
			bool bIsLoggedIn = false;
			// The empty catch turns any failure into false instead of an error, whether it is a
			// missing header, a bad ticket or an exception from CheckAuth.
			try
			{
				CheckAuthValidity(this.Session, this._authHdr);
				bIsLoggedIn = true;
			}
			catch {}
			return bIsLoggedIn;
		}

		[WebMethod(EnableSession=true, Description="Logout of Dragnet")]
		public void Logout()
		{
			// Takes no header and does no check; Helpers.DeleteSession acts on the current ASP.NET
			// session.
			Helpers.DeleteSession(this.Session);
		}
		#endregion
	
		#region List and Modify Projects, Milestones and Categories
		/// <summary>
		/// Shared shape of the list methods below. The out array starts null and auth is checked
		/// before the try, so an auth fault keeps ET_BAD_AUTH_TICKET instead of being rewrapped as
		/// ET_OPERATION_FAILED. The collection is flattened only when the helper returns ET_OK; on
		/// any other status the client gets that code and a null array.
		/// </summary>
		[WebMethod(EnableSession=true, Description="Returns a list of Projects")]
		[SoapHeader("_authHdr", Direction=SoapHeaderDirection.In)]
		public int ListProjects(out MantisLib.MantisProject[] mProjects)
		{
			int nRet = 1;
			mProjects = null;
			CheckAuthValidity(this.Session, this._authHdr);

			try
			{
				MantisLib.MantisProjectColl mColl;
				nRet = Helpers.ListProjects(this.Session, out mColl);
				if (nRet == Errors.ET_OK)
				{
					mProjects = (MantisLib.MantisProject[])((ArrayList)mColl).ToArray(typeof(MantisLib.MantisProject));
				}
			}
			catch (Exception e)
			{
				ThrowSoapException(e, Errors.ET_OPERATION_FAILED, SoapException.ClientFaultCode);
			}
			return nRet;
		}

		/// <summary>
		/// Same flow as ListProjects, with the project ID pid forwarded to Helpers.ListUsers.
		/// </summary>
		[WebMethod(EnableSession=true, Description="Returns a list of dragnet users")]
		[SoapHeader("_authHdr", Direction=SoapHeaderDirection.In)]
		public int ListUsers(int pid, out MantisLib.MantisUser[] mUsers)
		{
			int nRet = 1;
			mUsers = null;
			CheckAuthValidity(Session, _authHdr);
			
			try
			{
				MantisLib.MantisUserColl mColl = null;
				nRet = MantisServiceLib.Helpers.ListUsers(Session, pid, out mColl);
				if (nRet == Errors.ET_OK)
				{
					mUsers = (MantisLib.MantisUser[])((ArrayList)mColl).ToArray(typeof(MantisLib.MantisUser));
				}
			}
			catch (Exception e)
			{
				ThrowSoapException(e, Errors.ET_OPERATION_FAILED, SoapException.ClientFaultCode);
			}
			return nRet;
		}

		/// <summary>
		/// Same flow as ListProjects for the milestones of project pid.
		/// </summary>
		[WebMethod(EnableSession=true, Description="Gets a list of dragnet milestones")]
		[SoapHeader("_authHdr", Direction=SoapHeaderDirection.In)]
		public int ListMilestones(int pid, out MantisLib.MantisMilestone[] mMilestones)
		{
			int nRet = 1;
			mMilestones = null;
			CheckAuthValidity(Session, _authHdr);
	
			try
			{
				MantisLib.MantisMilestoneColl mColl = null;
				nRet = MantisServiceLib.Helpers.ListMilestones(this.Session, pid, out mColl);
				if (nRet == Errors.ET_OK)
				{
					mMilestones = (MantisLib.MantisMilestone[])((ArrayList)mColl).ToArray(typeof(MantisLib.MantisMilestone));
				}
			}
			catch (Exception e)
			{
				ThrowSoapException(e, Errors.ET_OPERATION_FAILED, SoapException.ClientFaultCode);
			}
			return nRet;
		}

		/// <summary>
		/// Helpers.GetMilestone receives only the two IDs and not the session, so apart from the
		/// header check nothing session-specific reaches it.
		/// </summary>
		[WebMethod(EnableSession=true, Description="Return a single Milestone for a Project")]
		[SoapHeader("_authHdr", Direction=SoapHeaderDirection.In)]
		public int GetMilestone(int nPID, int nMID, out MantisLib.MantisMilestone mMilestone)
		{
			int nRet = 1;
			mMilestone = null;
			CheckAuthValidity(Session, _authHdr);

			try
			{
				nRet = Helpers.GetMilestone(nPID, nMID, out mMilestone);
			}
			catch (Exception e)
			{
				ThrowSoapException(e, Errors.ET_OPERATION_FAILED, SoapException.ClientFaultCode);
			}
			return nRet;
		}

		/// <summary>
		/// A milestone is saved only when nPID matches mMilestone.ProjectID; on a mismatch the
		/// method returns 1 without calling the helper. The comparison sits outside the try, so a
		/// null milestone raises NullReferenceException directly instead of going through
		/// ThrowSoapException.
		/// </summary>
		[WebMethod(EnableSession=true, Description="Modify a Milestone")]
		[SoapHeader("_authHdr", Direction=SoapHeaderDirection.In)]
		public int ModifyMilestone(int nPID, MantisLib.MantisMilestone mMilestone)
		{
			int nRet = 1;
			CheckAuthValidity(Session, _authHdr);
			
			if (nPID != mMilestone.ProjectID)//cannot be done
				return nRet;

			try
			{
				nRet = MantisServiceLib.Helpers.ModifyMilestone(mMilestone);
			}
			catch (Exception e)
			{
				ThrowSoapException(e, Errors.ET_OPERATION_FAILED, SoapException.ClientFaultCode);
			}

			return nRet;
		}

		/// <summary>
		/// Same project guard as ModifyMilestone: nPID must equal mMilestone.ProjectID, otherwise 1
		/// is returned and nothing is added.
		/// </summary>
		[WebMethod(EnableSession=true, Description="Add a Milestone")]
		[SoapHeader("_authHdr", Direction=SoapHeaderDirection.In)]
		public int AddMilestone(int nPID, MantisLib.MantisMilestone mMilestone)
		{
			int nRet = 1;
			CheckAuthValidity(Session, _authHdr);
			
			if (nPID != mMilestone.ProjectID)//cannot be done
				return nRet;

			try
			{
				nRet = MantisServiceLib.Helpers.AddMilestone(mMilestone);
			}
			catch (Exception e)
			{
				ThrowSoapException(e, Errors.ET_OPERATION_FAILED, SoapException.ClientFaultCode);
			}

			return nRet;
		}

		/// <summary>
		/// Forwards both IDs to Helpers.DeleteMilestone, which receives no session.
		/// </summary>
		[WebMethod(EnableSession=true, Description="Delete a dragnet milestone")]
		[SoapHeader("_authHdr", Direction=SoapHeaderDirection.In)]
		public int DeleteMilestone(int pid, int mid)
		{
			int nRet = 1;
			CheckAuthValidity(Session, _authHdr);
			
			try
			{
				nRet = MantisServiceLib.Helpers.DeleteMilestone(pid, mid);
			}
			catch (Exception e)
			{
				ThrowSoapException(e, Errors.ET_OPERATION_FAILED, SoapException.ClientFaultCode);
			}

			return nRet;
		}

		/// <summary>
		/// Same flow as ListMilestones for the categories of project pid.
		/// </summary>
		[WebMethod(EnableSession=true, Description="Gets a list of dragnet categories")]
		[SoapHeader("_authHdr", Direction=SoapHeaderDirection.In)]
		public int ListCategories(int pid, out MantisLib.MantisCategory[] mCategories)
		{
			int nRet			= 1;
			mCategories			= null;

			CheckAuthValidity(Session, _authHdr);

			try
			{
				MantisLib.MantisCategoryColl mColl = null;
				nRet = MantisServiceLib.Helpers.ListCategories(Session, pid, out mColl);
				if (nRet == Errors.ET_OK)
				{
					mCategories = (MantisLib.MantisCategory[])((ArrayList)mColl).ToArray(typeof(MantisLib.MantisCategory));
				}
			}
			catch (Exception e)
			{
				ThrowSoapException(e, Errors.ET_OPERATION_FAILED, SoapException.ClientFaultCode);
			}
			return nRet;
		}

		/// <summary>
		/// Like GetMilestone, the category lookup receives only nPID and nCID.
		/// </summary>
		[WebMethod(EnableSession=true, Description="Return a single Category for a Project")]
		[SoapHeader("_authHdr", Direction=SoapHeaderDirection.In)]
		public int GetCategory(int nPID, int nCID, out MantisLib.MantisCategory mCategory)
		{
			int nRet = 1;
			mCategory = null;
			CheckAuthValidity(Session, _authHdr);

			try
			{
				nRet = MantisServiceLib.Helpers.GetCategory(nPID, nCID, out mCategory);
			}
			catch (Exception e)
			{
				ThrowSoapException(e, Errors.ET_OPERATION_FAILED, SoapException.ClientFaultCode);
			}

			return nRet;
		}

		/// <summary>
		/// The check of nPID against mCategory.ProjectID mirrors ModifyMilestone: a mismatch
		/// returns 1 and nothing is saved.
		/// </summary>
		[WebMethod(EnableSession=true, Description="Modify a Category")]
		[SoapHeader("_authHdr", Direction=SoapHeaderDirection.In)]
		public int ModifyCategory(int nPID, MantisLib.MantisCategory mCategory)
		{
			int nRet = 1;
			CheckAuthValidity(Session, _authHdr);
			
			if (nPID != mCategory.ProjectID)//cannot be done
				return nRet;

			try
			{
				nRet = MantisServiceLib.Helpers.ModifyCategory(mCategory);
			}
			catch (Exception e)
			{
				ThrowSoapException(e, Errors.ET_OPERATION_FAILED, SoapException.ClientFaultCode);
			}

			return nRet;
		}

		/// <summary>
		/// Same guard as ModifyCategory before the add; a mismatch returns 1.
		/// </summary>
		[WebMethod(EnableSession=true, Description="Add a Category")]
		[SoapHeader("_authHdr", Direction=SoapHeaderDirection.In)]
		public int AddCategory(int nPID, MantisLib.MantisCategory mCategory)
		{
			int nRet = 1;
			CheckAuthValidity(Session, _authHdr);
			
			if (nPID != mCategory.ProjectID)//cannot be done
				return nRet;

			try
			{
				nRet = MantisServiceLib.Helpers.AddCategory(mCategory);
			}
			catch (Exception e)
			{
				ThrowSoapException(e, Errors.ET_OPERATION_FAILED, SoapException.ClientFaultCode);
			}

			return nRet;
		}

		/// <summary>
		/// Forwards both IDs to Helpers.DeleteCategory, which receives no session.
		/// </summary>
		[WebMethod(EnableSession=true, Description="Delete a dragnet category")]
		[SoapHeader("_authHdr", Direction=SoapHeaderDirection.In)]
		public int DeleteCategory(int pid, int cid)
		{
			int nRet = 1;
			CheckAuthValidity(Session, _authHdr);
			
			try
			{
				nRet = MantisServiceLib.Helpers.DeleteCategory(pid, cid);
			}
			catch (Exception e)
			{
				ThrowSoapException(e, Errors.ET_OPERATION_FAILED, SoapException.ClientFaultCode);
			}

			return nRet;
		}

		/// <summary>
		/// Same flow as ListProjects for the groups of project pid.
		/// </summary>
		[WebMethod(EnableSession=true, Description="Gets a list of dragnet groups")]
		[SoapHeader("_authHdr", Direction=SoapHeaderDirection.In)]
		public int ListGroups(int pid, out MantisLib.MantisGroup[] mGroups)
		{
			int nRet			= 1;
			mGroups				= null;
			CheckAuthValidity(Session, _authHdr);
			

			try
			{
				MantisLib.MantisGroupColl mColl = null;
				nRet = MantisServiceLib.Helpers.ListGroups(Session, pid, out mColl);
				if (nRet == Errors.ET_OK)
				{
					mGroups = (MantisLib.MantisGroup[])((ArrayList)mColl).ToArray(typeof(MantisLib.MantisGroup));
				}
			}
			catch (Exception e)
			{
				ThrowSoapException(e, Errors.ET_OPERATION_FAILED, SoapException.ClientFaultCode);
			}
			return nRet;
		}
		#endregion
		#region Lists for Modifying an Item


		/// <summary>
		/// The lookup lists for item editing take no project ID; each one follows the ListProjects
		/// pattern.
		/// </summary>
		[WebMethod(EnableSession=true, Description="Gets a list of dragnet priorities")]
		[SoapHeader("_authHdr", Direction=SoapHeaderDirection.In)]
		public int ListPriorities(out MantisLib.MantisPriority[] priorities)
		{
			int nRet = 1;
			priorities = null;
			CheckAuthValidity(Session, _authHdr);

			try
			{
				MantisLib.MantisPriorityColl mColl;
				nRet = MantisServiceLib.Helpers.ListItemPriorities(Session, out mColl);
				if (nRet == Errors.ET_OK)
				{
					priorities = (MantisLib.MantisPriority[])((ArrayList)mColl).ToArray(typeof(MantisLib.MantisPriority));
				}
			}
			catch (Exception e)
			{
				ThrowSoapException(e, Errors.ET_OPERATION_FAILED, SoapException.ClientFaultCode);
			}
			return nRet;
		}

		/// <summary>
		/// Status values come from Helpers.ListItemStatusValues and are flattened only on ET_OK.
		/// </summary>
		[WebMethod(EnableSession=true, Description="Gets a list of dragnet item status values")]
		[SoapHeader("_authHdr", Direction=SoapHeaderDirection.In)]
		public int ListStatusValues(out MantisLib.MantisStatus[] statusValues)
		{
			int nRet = 1;
			statusValues = null;
			CheckAuthValidity(Session, _authHdr);

			try
			{
				MantisLib.MantisStatusColl mColl;
				nRet = MantisServiceLib.Helpers.ListItemStatusValues(Session, out mColl);
				if (nRet == Errors.ET_OK)
				{
					statusValues = (MantisLib.MantisStatus[])((ArrayList)mColl).ToArray(typeof(MantisLib.MantisStatus));
				}
			}
			catch (Exception e)
			{
				ThrowSoapException(e, Errors.ET_OPERATION_FAILED, SoapException.ClientFaultCode);
			}
			return nRet;
		}

		/// <summary>
		/// Platforms come from Helpers.ListPlatforms and are flattened only on ET_OK.
		/// </summary>
		[WebMethod(EnableSession=true, Description="Gets a list of dragnet platforms")]
		[SoapHeader("_authHdr", Direction=SoapHeaderDirection.In)]
		public int ListPlatforms(out MantisLib.MantisPlatform[] platforms)
		{
			int nRet = 1;
			platforms = null;
			CheckAuthValidity(Session, _authHdr);
			
			try
			{
				MantisLib.MantisPlatformColl mColl = null;
				nRet = MantisServiceLib.Helpers.ListPlatforms(Session, out mColl);
				if (nRet == Errors.ET_OK)
				{
					platforms = (MantisLib.MantisPlatform[])((ArrayList)mColl).ToArray(typeof(MantisLib.MantisPlatform));
				}
			}
			catch (Exception e)
			{
				ThrowSoapException(e, Errors.ET_OPERATION_FAILED, SoapException.ClientFaultCode);
			}
			return nRet;
		}

		/// <summary>
		/// Item types come from Helpers.ListTypes and are flattened only on ET_OK.
		/// </summary>
		[WebMethod(EnableSession=true, Description="Gets a list of dragnet item types")]
		[SoapHeader("_authHdr", Direction=SoapHeaderDirection.In)]
		public int ListTypes(out MantisLib.MantisItemType[] types)
		{
			int nRet = 1;
			types = null;
			CheckAuthValidity(Session, _authHdr);
			
			try
			{
				MantisLib.MantisItemTypeColl mColl = null;
				nRet = MantisServiceLib.Helpers.ListTypes(this.Session, out mColl);
				if (nRet == Errors.ET_OK)
				{
					types = (MantisLib.MantisItemType[])((ArrayList)mColl).ToArray(typeof(MantisLib.MantisItemType));
				}
			}
			catch (Exception e)
			{
				ThrowSoapException(e, Errors.ET_OPERATION_FAILED, SoapException.ClientFaultCode);
			}
			return nRet;
		}
		
		/// <summary>
		/// The status from MantisServiceAPI.ListCustomLabels is not inspected: the result is
		/// flattened unconditionally and ET_OK is returned. A failure therefore shows only as an
		/// exception, for example a null collection making ToArray throw, which becomes an
		/// ET_OPERATION_FAILED fault.
		/// </summary>
		[WebMethod(EnableSession=true, Description="Gets an array of custom value labels")]
		[SoapHeader("_authHdr", Direction=SoapHeaderDirection.In)]
		public int ListCustomLabels(out MantisLib.MantisCustomLabel[] values)
		{
			values = null;
			CheckAuthValidity(Session, _authHdr);
			
			try
			{
				MantisLib.MantisCustomLabelColl mColl;
				MantisServiceAPI.MantisServiceAPI.ListCustomLabels(out mColl);
				values = (MantisLib.MantisCustomLabel[])((ArrayList)mColl).ToArray(typeof(MantisLib.MantisCustomLabel));
			}
			catch (Exception e)
			{
				ThrowSoapException(e, Errors.ET_OPERATION_FAILED, SoapException.ClientFaultCode);
				return Errors.ET_OPERATION_FAILED;
			}
			return Errors.ET_OK;
		}

		#endregion

		#region List an Item, List a Query of Items, Modify an Item, Add an Item.
		/// <summary>
		/// pid and summaryColumn go unchanged to Helpers.ListSummary; the array is filled only on
		/// ET_OK.
		/// </summary>
		[WebMethod(EnableSession=true, Description="Get an array of milestone summary items")]
		[SoapHeader("_authHdr", Direction=SoapHeaderDirection.In)]
		public int ListSummaries(int pid, string summaryColumn, out MantisLib.MilestoneSummary[] summaries)
		{
			int nRet = 1;
			summaries = null;
			CheckAuthValidity(Session, _authHdr);

			try
			{
				MantisLib.MilestoneSummaryColl mColl = null;
				nRet = Helpers.ListSummary(this.Session, pid, summaryColumn, out mColl);
				if (nRet == Errors.ET_OK)
				{
					summaries = (MantisLib.MilestoneSummary[])((ArrayList)mColl).ToArray(typeof(MantisLib.MilestoneSummary));
				}
			}
			catch (Exception e)
			{
				ThrowSoapException(e, Errors.ET_OPERATION_FAILED, SoapException.ClientFaultCode);
			}

			return nRet;
		}

		/// <summary>
		/// Fetches the project's tag cloud and pages it with Cloud.PagedBy(pageBy). When
		/// bOrderFlatAlpha is set, the flag goes to the helper and true is also passed as PagedBy's
		/// second argument. The helper's status is returned even when the cloud is null, and in
		/// that case cloudItems stays null.
		/// </summary>
		[SoapHeader("_authHdr", Direction=SoapHeaderDirection.In)]
		[WebMethod(EnableSession=true, Description="Gets the open item tags for a certain project")]
		public int GetOpenItemTags(
			 int projID, bool bOrderFlatAlpha, int pageBy, out MantisLib.CloudItem[][] cloudItems)
		{
			int nRet = 1;
			cloudItems = null;
			CheckAuthValidity(Session, _authHdr);

			try
			{
				MantisLib.Cloud cloud = null;
				nRet = Helpers.GetOpenItemTags(this.Session, projID, bOrderFlatAlpha, out cloud);
				if (cloud != null)
				{
					if (bOrderFlatAlpha)
					{
						cloudItems = cloud.PagedBy(pageBy, true);
					}
					else
					{
						cloudItems = cloud.PagedBy(pageBy);
					}
				}
			}
			catch (Exception e)
			{
				ThrowSoapException(e, Errors.ET_OPERATION_FAILED, SoapException.ClientFaultCode);
			}
			return nRet;
		}

		/// <summary>
		/// At-a-glance entries for project pid are flattened only on ET_OK.
		/// </summary>
		[WebMethod(EnableSession=true, Description="Gets an array of Dragnet milestone At-A-Glance items")]
		[SoapHeader("_authHdr", Direction=SoapHeaderDirection.In)]
		public int ListAtAGlance(int pid, out MantisLib.MilestoneAaG[] ataglance)
		{
			int nRet = 1;
			ataglance = null;
			CheckAuthValidity(Session, _authHdr);

			try
			{
				MantisLib.MilestoneAaGColl mColl = null;
				nRet = Helpers.ListAtAGlance(this.Session, pid, out mColl);
				if (nRet == Errors.ET_OK)
				{
					ataglance = (MantisLib.MilestoneAaG[])((ArrayList)mColl).ToArray(typeof(MantisLib.MilestoneAaG));
				}
			}
			catch (Exception e)
			{
				ThrowSoapException(e, Errors.ET_OPERATION_FAILED, SoapException.ClientFaultCode);
			}
			return nRet;
		}


		/// <summary>
		/// Returns the helper's verdict directly; a helper exception becomes an ET_OPERATION_FAILED
		/// fault rather than false.
		/// </summary>
		[WebMethod(EnableSession=true, Description="Gets a dragnet item to be used for modifying the item")]
		[SoapHeader("_authHdr", Direction=SoapHeaderDirection.In)]
		public bool IsItemIDValid(int itemid)
		{
			CheckAuthValidity(Session, _authHdr);
			
			try
			{
				return MantisServiceLib.Helpers.ValidateItemID(this.Session, itemid);
			}
			catch (Exception e)
			{
				ThrowSoapException(e, Errors.ET_OPERATION_FAILED, SoapException.ClientFaultCode);
			}
			return false;
		}
	
		/// <summary>
		/// Loads the item through Helpers.ListItemEdit, the same call UpdateItemsFromSCC uses
		/// before it changes items.
		/// </summary>
		[WebMethod(EnableSession=true, Description="Gets a dragnet item to be used for modifying the item")]
		[SoapHeader("_authHdr", Direction=SoapHeaderDirection.In)]
		public int ListItemForEdit(int itemid, out MantisLib.MantisItem item)
		{
			int nRet = 1;
			item = null;
			CheckAuthValidity(Session, _authHdr);

			try
			{
				nRet = MantisServiceLib.Helpers.ListItemEdit(this.Session, itemid, out item);
			}
			catch (Exception e)
			{
				ThrowSoapException(e, Errors.ET_OPERATION_FAILED, SoapException.ClientFaultCode);
			}
			return nRet;
		}



		/// <summary>
		/// Full details of one item are filled by Helpers.ListItemDetails into the out parameter.
		/// </summary>
		[WebMethod(EnableSession=true, Description="Get item details.")]
		[SoapHeader("_authHdr", Direction=SoapHeaderDirection.In)]
		public int ListItemFullDetails(int itemID, out MantisLib.MantisItemFullDetail mItem)
		{
			int nRet = 1;
			mItem = null;
			CheckAuthValidity(Session, _authHdr);

			try
			{
				nRet = Helpers.ListItemDetails(this.Session, itemID, out mItem);
			}
			catch (Exception e)
			{
				ThrowSoapException(e, Errors.ET_OPERATION_FAILED, SoapException.ClientFaultCode);
			}
			return nRet;
		}


		/// <summary>
		/// Builds the open-items filter here instead of taking one from the client. A pid of 0
		/// leaves Projects unset, so no single project is selected, while ProjectLevelFilterID is
		/// set to pid either way. The statuses come from Helpers.GetOpenStatusIDs.
		/// </summary>
		[WebMethod(EnableSession=true, Description="Returns a list of open items.")]
		[SoapHeader("_authHdr", Direction=SoapHeaderDirection.In)]
		public int ListOpenItems(int pid, bool bSendDetails, 
			out MantisLib.MantisItemExpanded[] meiColl, out MantisLib.CloudColl clouds)
		{
			int nRet = 1;
			meiColl = null;
			clouds = null;
			MantisLib.MantisItemExpandedColl coll = null;
			CheckAuthValidity(Session, _authHdr);
			
			try
			{
				MantisLib.MantisItemQueryFilter qf = new MantisItemQueryFilter();
				qf.ProjectLevelFilterID = pid;
				if (pid != 0)
				{
					qf.Projects = new int[] {pid};
				}
				qf.Statuses = Helpers.GetOpenStatusIDs();

				// Sort order is Project, then Milestone, both with flag true, then Item ID with
				// flag false.
				MantisLib.MantisItemQuerySort [] sorts = new MantisItemQuerySort[3];
				sorts[0] = new MantisItemQuerySort("Project", true);
				sorts[1] = new MantisItemQuerySort("Milestone", true);
				sorts[2] = new MantisItemQuerySort("Item ID", false);
				qf.Sorts = sorts;


				nRet = MantisServiceLib.Helpers.QueryItems(qf, bSendDetails, out coll, out clouds);
				// A null collection is also guarded here, leaving meiColl null.
				if (nRet == Errors.ET_OK && coll != null)
				{
					meiColl = (MantisLib.MantisItemExpanded[])((ArrayList)coll).ToArray(typeof(MantisLib.MantisItemExpanded));
				}
			}
			catch (Exception e)
			{
				ThrowSoapException(e, Errors.ET_OPERATION_FAILED, SoapException.ClientFaultCode);
			}
			return nRet;
		}

		/// <summary>
		/// Same filter and sort order as ListOpenItems, plus the current session user as the only
		/// assignee.
		/// </summary>
		[WebMethod(EnableSession=true, Description="Returns a list of open items for the user logged in.")]
		[SoapHeader("_authHdr", Direction=SoapHeaderDirection.In)]
		public int ListMyOpenItems(int pid, bool bSendDetails, 
			out MantisLib.MantisItemExpanded[] meiColl, out MantisLib.CloudColl clouds)
		{
			int nRet = 1;
			meiColl = null;
			clouds = null;
			MantisLib.MantisItemExpandedColl coll = null;
			CheckAuthValidity(Session, _authHdr);
			
			try
			{
				MantisLib.MantisItemQueryFilter qf = new MantisItemQueryFilter();
				qf.ProjectLevelFilterID = pid;
				if (pid != 0)
				{
					qf.Projects = new int[] {pid};
				}
				// curr_uid is set by LoginPlainText or by a remote check in CheckAuthValidity. If
				// the session lacks it, unboxing null throws and the client gets an
				// ET_OPERATION_FAILED fault.
				qf.Assignees = new int[] {(int)Session["curr_uid"]};
				qf.Statuses = Helpers.GetOpenStatusIDs();

				MantisLib.MantisItemQuerySort [] sorts = new MantisItemQuerySort[3];
				sorts[0] = new MantisItemQuerySort("Project", true);
				sorts[1] = new MantisItemQuerySort("Milestone", true);
				sorts[2] = new MantisItemQuerySort("Item ID", false);
				qf.Sorts = sorts;


				nRet = MantisServiceLib.Helpers.QueryItems(qf, bSendDetails, out coll, out clouds);
				if (nRet == Errors.ET_OK && coll != null)
				{
					meiColl = (MantisLib.MantisItemExpanded[])((ArrayList)coll).ToArray(typeof(MantisLib.MantisItemExpanded));
				}
			}
			catch (Exception e)
			{
				ThrowSoapException(e, Errors.ET_OPERATION_FAILED, SoapException.ClientFaultCode);
			}
			return nRet;
		}

		/// <summary>
		/// msgID and attId go to Helpers.ListAttachmentInfo, which fills maifd.
		/// </summary>
		[WebMethod(EnableSession=true, Description="Get the attachment information for a message attachment.")]
		[SoapHeader("_authHdr", Direction=SoapHeaderDirection.In)]
		public int ListAttachmentInfo(int msgID, int attId, out MantisLib.MantisItemAttachmentFullDetail maifd)
		{
			int nRet = 1;
			maifd = null;
			CheckAuthValidity(Session, _authHdr);

			try
			{
				nRet = Helpers.ListAttachmentInfo(this.Session, msgID, attId, out maifd);
			}
			catch (Exception e)
			{
				ThrowSoapException(e, Errors.ET_OPERATION_FAILED, SoapException.ClientFaultCode);
			}
			return nRet;
		}

		/// <summary>
		/// The new AuditTrailColl is replaced by the helper through out; the array is built only on
		/// ET_OK.
		/// </summary>
		[WebMethod(EnableSession=true, Description="Gets the audit trail for an item")]
		[SoapHeader("_authHdr", Direction=SoapHeaderDirection.In)]
		public int ListItemAudit(int itemid, out MantisLib.AuditTrail[] auditTrail)
		{
			int nRet = 1;
			auditTrail = null;
			CheckAuthValidity(Session, _authHdr);
			
			try
			{
				MantisLib.AuditTrailColl mColl = new AuditTrailColl();
				nRet = Helpers.ListItemAudit(this.Session, itemid, out mColl);
				if (nRet == Errors.ET_OK)
				{
					auditTrail = (MantisLib.AuditTrail[])((ArrayList)mColl).ToArray(typeof(MantisLib.AuditTrail));
				}
			}
			catch (Exception e)
			{
				ThrowSoapException(e, Errors.ET_OPERATION_FAILED, SoapException.ClientFaultCode);
			}
			return nRet;
		}

		/// <summary>
		/// Runs a client-built filter through Helpers.QueryItems without the session; sendDetails
		/// and the returned clouds pass straight through.
		/// </summary>
		[WebMethod(EnableSession=true, Description="Query the items in the database")]
		[SoapHeader("_authHdr", Direction=SoapHeaderDirection.In)]
		public int QueryItems(MantisLib.MantisItemQueryFilter qf, bool sendDetails,
			out MantisLib.MantisItemExpanded[] items, out MantisLib.CloudColl clouds)
		{
			int nRet = 1;
			items = null;
			clouds = null;
			CheckAuthValidity(Session, _authHdr);

			try
			{
				MantisLib.MantisItemExpandedColl coll = new MantisItemExpandedColl();
				nRet = MantisServiceLib.Helpers.QueryItems(qf, sendDetails, out coll, out clouds);
				if (nRet == Errors.ET_OK)
				{
					items = (MantisLib.MantisItemExpanded[])((ArrayList)coll).ToArray(typeof(MantisLib.MantisItemExpanded));
				}
			}
			catch (Exception e)
			{
				ThrowSoapException(e, Errors.ET_OPERATION_FAILED, SoapException.ClientFaultCode);
			}
			return nRet;
		}

		/// <summary>
		/// Runs saved query qid with the session through Helpers.RunSavedQuery, which can update sq
		/// via ref; items and clouds come back as in QueryItems.
		/// </summary>
		[WebMethod(EnableSession=true, Description="Query the items in the database")]
		[SoapHeader("_authHdr", Direction=SoapHeaderDirection.In)]
		public int RunSavedQuery(int qid, bool sendDetails, ref MantisLib.SavedQuery sq,
			out MantisLib.MantisItemExpanded[] items, out MantisLib.CloudColl clouds)
		{
			int nRet = 1;
			items = null;
			clouds = null;
			CheckAuthValidity(Session, _authHdr);

			try
			{
				MantisLib.MantisItemExpandedColl coll = new MantisItemExpandedColl();
				nRet = MantisServiceLib.Helpers.RunSavedQuery(this.Session, qid, sendDetails, ref sq, out coll, out clouds);
				if (nRet == Errors.ET_OK)
				{
					items = (MantisLib.MantisItemExpanded[])((ArrayList)coll).ToArray(typeof(MantisLib.MantisItemExpanded));
				}
			}
			catch (Exception e)
			{
				ThrowSoapException(e, Errors.ET_OPERATION_FAILED, SoapException.ClientFaultCode);
			}
			return nRet;
		}

		/// <summary>
		/// Converts the full-detail item into a MantisItem through its constructor and saves it
		/// through ModifyItemReal. comment becomes the change comment only when it is non-null, so
		/// a null comment leaves whatever the constructor set.
		/// </summary>
		[WebMethod(EnableSession=true, Description="Modify a dragnet item.")]
		[SoapHeader("_authHdr", Direction=SoapHeaderDirection.In)]
		public int ModifyItemFromSCC(MantisLib.MantisItemFullDetail mItem, MantisLib.MantisItemComment comment)
		{
			int nRetVal = 1;
			CheckAuthValidity(Session, _authHdr);

			try
			{
				MantisLib.MantisItem mi = new MantisItem(mItem);
				if (comment != null)
				{
					mi.ChangeComment = comment;
				}
				nRetVal = ModifyItemReal(this.Session, mi);
			}
			catch (Exception e)
			{
				ThrowSoapException(e, Errors.ET_OPERATION_FAILED, SoapException.ClientFaultCode);
			}

			return nRetVal;
		}

		/// <summary>
		/// Saves the client's item as sent; any changes the helper makes to the object are not
		/// returned, because the parameter is passed by value.
		/// </summary>
		[WebMethod(EnableSession=true, Description="Modify a dragnet item.")]
		[SoapHeader("_authHdr", Direction=SoapHeaderDirection.In)]
		public int ModifyItem(MantisLib.MantisItem mItem)
		{
			int nRetVal = 1;
			CheckAuthValidity(Session, _authHdr);

			try
			{
				nRetVal = ModifyItemReal(this.Session, mItem);
			}
			catch (Exception e)
			{
				ThrowSoapException(e, Errors.ET_OPERATION_FAILED, SoapException.ClientFaultCode);
			}

			return nRetVal;
		}

		/// <summary>
		/// Same save as ModifyItem, but the ref parameter sends mItem back in the response, so the
		/// client sees any fields the helper set on the object.
		/// </summary>
		[WebMethod(EnableSession=true, Description="Modify a dragnet item.")]
		[SoapHeader("_authHdr", Direction=SoapHeaderDirection.In)]
		public int ModifyItem2(ref MantisLib.MantisItem mItem)
		{
			int nRetVal = 1;
			CheckAuthValidity(Session, _authHdr);

			try
			{
				nRetVal = ModifyItemReal(this.Session, mItem);
			}
			catch (Exception e)
			{
				ThrowSoapException(e, Errors.ET_OPERATION_FAILED, SoapException.ClientFaultCode);
			}

			return nRetVal;
		}


		/// <summary>
		/// Helpers.AddItem may update item through ref, but with a by-value web parameter the
		/// client receives only the status.
		/// </summary>
		[WebMethod(EnableSession=true, Description="Add a dragnet item.")]
		[SoapHeader("_authHdr", Direction=SoapHeaderDirection.In)]
		public int AddItem(MantisLib.MantisItem item)
		{
			int nRetVal = 1;
			CheckAuthValidity(Session, _authHdr);

			try
			{
				nRetVal = Helpers.AddItem(this.Session, ref item);
			}
			catch (Exception e)
			{
				ThrowSoapException(e, Errors.ET_OPERATION_FAILED, SoapException.ClientFaultCode);
			}

			return nRetVal;
		}

		/// <summary>
		/// As AddItem, but the ref parameter returns the item to the client, including anything the
		/// helper filled in.
		/// </summary>
		[WebMethod(EnableSession=true, Description="Add a dragnet item.")]
		[SoapHeader("_authHdr", Direction=SoapHeaderDirection.In)]
		public int AddItem2(ref MantisLib.MantisItem item)
		{
			int nRetVal = 1;
			CheckAuthValidity(Session, _authHdr);

			try
			{
				nRetVal = Helpers.AddItem(this.Session, ref item);
			}
			catch (Exception e)
			{
				ThrowSoapException(e, Errors.ET_OPERATION_FAILED, SoapException.ClientFaultCode);
			}

			return nRetVal;
		}

		/// <summary>
		/// Calls Helpers.AddItemExternal without CheckAuthValidity and without the session. The
		/// header is declared but not read here, and a helper exception still becomes an
		/// ET_OPERATION_FAILED fault.
		/// </summary>
		[WebMethod(EnableSession=true, Description="Add a dragnet item from an external user.")]
		[SoapHeader("_authHdr", Direction=SoapHeaderDirection.In)]
		public int AddItemExternal(MantisLib.MantisItem item)
		{
			int nRetVal = 1;

			try
			{
				nRetVal = Helpers.AddItemExternal(item);
			}
			catch (Exception e)
			{
				ThrowSoapException(e, Errors.ET_OPERATION_FAILED, SoapException.ClientFaultCode);
			}

			return nRetVal;
		}

		/// <summary>
		/// Loads each listed item, then either marks all loaded items fixed (bResolve) or adds the
		/// comment to them, returning one status per input ID in input order. IDs of 0 and items
		/// that fail to load keep status 1 and a null slot in mItems, so the later step skips them.
		/// Example: IDs {5, 0, 9} where 9 throws on load give mItems {item5, null, null}.
		/// MarkBugsFixed then returns {r5, 0, 0}, and the mapping loop yields {r5, 1, 1}. A null
		/// itemIDs returns null.
		/// </summary>
		[SoapHeader("_authHdr", Direction=SoapHeaderDirection.In)]
		[WebMethod(EnableSession=true, Description="Update items to correspond with a checkin from Vault or SourceOffSite.")]
		public int[] UpdateItemsFromSCC(int[] itemIDs, MantisLib.MantisItemComment comment, bool bResolve)
		{
			int[] nRets = null;
			CheckAuthValidity(Session, _authHdr);

			try
			{
				if (itemIDs != null)
				{
					// nRets and mItems share their indexes with itemIDs, so each status lines up
					// with its input ID.
					nRets = new int[itemIDs.Length];
					MantisLib.MantisItem[] mItems = new MantisItem[itemIDs.Length];
					int i = 0;
					foreach (int nID in itemIDs)
					{
						nRets[i] = 1;
						if (nID != 0)
						{
							MantisLib.MantisItem mi = null;
							try
							{
								// Load failures are absorbed per item, so one deleted item does
								// not stop the rest of the batch.
								nRets[i] = Helpers.ListItemEdit(this.Session, nID, out mi);
							}
							catch
							{
								//the item may have been deleted, so skip it and go on
								nRets[i] = 1;
							}
							// Only items whose load returned ET_OK enter mItems; any other status
							// stays as the result for that position.
							if (nRets[i] == Errors.ET_OK)
							{
								mItems[i] = mi;
							}
						}
						i++;
					}

					int[] nItemRets = null;
					// With bResolve false and no comment, nItemRets stays null and the load
					// statuses are returned as they are.
					if (bResolve)
					{
						nItemRets = MarkBugsFixed(this.Session, mItems, comment);
					}
					else if (comment != null)
					{
						nItemRets = AddCommentsReal(this.Session, mItems, comment);
					}
					// Both helpers pack their results for non-null items at the front. j therefore
					// walks the packed results while k walks the original positions, and they
					// match because both loops skip the same null slots in the same order.
					if (nItemRets != null)
					{
						int j = 0;
						for (int k = 0; k < mItems.Length; k++)
						{
							if (mItems[k] != null)
								nRets[k] = nItemRets[j++];
						}
					}
				}
			}
			catch (Exception e)
			{
				ThrowSoapException(e, Errors.ET_OPERATION_FAILED, SoapException.ClientFaultCode);
			}
			return nRets;
		}

		/// <summary>
		/// Copies the array into a MantisItemColl and hands it, with the shared comment, to
		/// Helpers.BatchModifyItems in one call, returning a single status. Null entries are copied
		/// as they are, and a null array makes the loop throw, which is reported as an
		/// ET_OPERATION_FAILED fault.
		/// </summary>
		[WebMethod(EnableSession=true, Description="Modify multiple items as one batch")]
		[SoapHeader("_authHdr", Direction=SoapHeaderDirection.In)]
		public int BatchModifyItems(MantisLib.MantisItem [] items, MantisLib.MantisItemComment comment)
		{
			int nRet = 1;
			CheckAuthValidity(Session, _authHdr);

			try
			{
				MantisLib.MantisItemColl coll = new MantisItemColl();
				foreach (MantisLib.MantisItem mi in items)
				{
					coll.Add(mi);
				}
				nRet = Helpers.BatchModifyItems(Session, coll, comment);
			}
			catch (Exception e)
			{
				ThrowSoapException(e, Errors.ET_OPERATION_FAILED, SoapException.ClientFaultCode);
			}
			return nRet;
		}

		[SoapHeader("_authHdr", Direction=SoapHeaderDirection.In)]
		[WebMethod(EnableSession=true, Description="Add a checkin comment.")]
		public int[] AddCheckinComments(MantisLib.MantisItem[] mItems, MantisLib.MantisItemComment comment)
		{
			CheckAuthValidity(Session, _authHdr);
			// Helpers.GetCurrUIDAndUpdateSession runs here and again inside AddCommentsReal; the
			// result returned is AddCommentsReal's packed array, one entry per non-null item.
			Helpers.GetCurrUIDAndUpdateSession(this.Session);
			int[] nRets = null;

			try
			{
				nRets =	AddCommentsReal(this.Session, mItems, comment);
			}
			catch (Exception e)
			{
				ThrowSoapException(e, Errors.ET_OPERATION_FAILED, SoapException.ClientFaultCode);
			}
			return nRets;
		}

		[WebMethod(EnableSession=true, Description="Add a comment to an item.")]
		[SoapHeader("_authHdr", Direction=SoapHeaderDirection.In)]
		public int AddItemComment(MantisLib.MantisItem item,
									MantisLib.MantisItemComment comment)
		{
			// AddCommentsReal replaces this array. If item is null the loop skips it, so the
			// returned value is 0 from the freshly allocated result array.
			int[] nRets = new int[]{1};
			CheckAuthValidity(Session, _authHdr);

			try
			{
				// The single item is wrapped in a one-element array so the batch comment path can
				// be reused.
				MantisLib.MantisItem[] mItems = new MantisItem[]{item};
				nRets =	AddCommentsReal(this.Session, mItems, comment);
			}
			catch (Exception e)
			{
				ThrowSoapException(e, Errors.ET_OPERATION_FAILED, SoapException.ClientFaultCode);
			}
			return nRets[0];
		}

		[WebMethod(EnableSession=true, Description="Add a comment to an item.")]
		[SoapHeader("_authHdr", Direction=SoapHeaderDirection.In)]
		public int ModifyItemComment(MantisLib.MantisItemComment comment)
		{
			int nRets = 1;
			CheckAuthValidity(Session, _authHdr);

			try
			{
				// Passes the edited comment straight to Helpers.ModifyItemComment; unlike
				// AddCommentsReal, its UID and UserLogin are not reset from the session here.
				nRets = Helpers.ModifyItemComment(this.Session, comment);
			}
			catch (Exception e)
			{
				ThrowSoapException(e, Errors.ET_OPERATION_FAILED, SoapException.ClientFaultCode);
			}
			return nRets;
		}

		[WebMethod(EnableSession=true, Description="Deltes an item comment.")]
		[SoapHeader("_authHdr", Direction=SoapHeaderDirection.In)]
		public int DeleteItemComment(int itemid, int commentid)
		{
			int nRets = 1;
			CheckAuthValidity(Session, _authHdr);

			try
			{
				// Deletes comment commentid of item itemid through the helper and returns its
				// status.
				nRets = Helpers.DeleteItemComment(this.Session, itemid, commentid);
			}
			catch (Exception e)
			{
				ThrowSoapException(e, Errors.ET_OPERATION_FAILED, SoapException.ClientFaultCode);
			}
			return nRets;
		}
			
		#endregion

		[WebMethod(EnableSession=true, Description="Return a single Project")]
		[SoapHeader("_authHdr", Direction=SoapHeaderDirection.In)]
		public int GetProject(int nPID, out MantisLib.MantisProject mProject)
		{
			int nRet = 1;
			mProject = null;
			CheckAuthValidity(Session, _authHdr);

			try
			{
				// Project lookup goes through Helpers.ListProject with the session.
				nRet = MantisServiceLib.Helpers.ListProject(Session, nPID, out mProject);
			}
			catch (Exception e)
			{
				ThrowSoapException(e, Errors.ET_OPERATION_FAILED, SoapException.ClientFaultCode);
			}

			return nRet;
		}

		[WebMethod(EnableSession=true, Description="Modify a Project")]
		[SoapHeader("_authHdr", Direction=SoapHeaderDirection.In)]
		public int ModifyProject(MantisLib.MantisProject mProject)
		{
			int nRet = 1;
			CheckAuthValidity(Session, _authHdr);

			try
			{
				// Project changes pass only the project object to the helper, with no session.
				nRet = MantisServiceLib.Helpers.ModifyProject(mProject);
			}
			catch (Exception e)
			{
				ThrowSoapException(e, Errors.ET_OPERATION_FAILED, SoapException.ClientFaultCode);
			}

			return nRet;
		}

		[WebMethod(EnableSession=true, Description="Add a Project")]
		[SoapHeader("_authHdr", Direction=SoapHeaderDirection.In)]
		public int AddProject(MantisLib.MantisProject mProject)
		{
			int nRet = 1;
			CheckAuthValidity(Session, _authHdr);

			try
			{
				// The add passes only the project object to Helpers.AddProject.
				nRet = MantisServiceLib.Helpers.AddProject(mProject);
			}
			catch (Exception e)
			{
				ThrowSoapException(e, Errors.ET_OPERATION_FAILED, SoapException.ClientFaultCode);
			}

			return nRet;
		}

		[WebMethod(EnableSession=true, Description="Delete a Project")]
		[SoapHeader("_authHdr", Direction=SoapHeaderDirection.In)]
		public int DeleteProject(int nPID)
		{
			int nRet = 1;
			CheckAuthValidity(Session, _authHdr);

			try
			{
				// The delete passes only nPID to Helpers.DeleteProject.
				nRet = MantisServiceLib.Helpers.DeleteProject(nPID);
			}
			catch (Exception e)
			{
				ThrowSoapException(e, Errors.ET_OPERATION_FAILED, SoapException.ClientFaultCode);
			}

			return nRet;
		}

		#region Time Tracking
		[WebMethod(EnableSession=true, Description="Get time units.")]
		[SoapHeader("_authHdr", Direction=SoapHeaderDirection.In)]
		public int ListTimeUnits(out MantisLib.MantisTimeUnit[] arTimeUnits)
		{
			int nResult = 1;
			arTimeUnits = null;
			CheckAuthValidity(Session, _authHdr);

			try
			{
				// Passes false as the first argument of Helpers.ListTimeUnits and returns the
				// array it fills.
				nResult = MantisServiceLib.Helpers.ListTimeUnits(false, out arTimeUnits);
			}
			catch (Exception e)
			{
				ThrowSoapException(e, Errors.ET_OPERATION_FAILED, SoapException.ClientFaultCode);
			}

			return nResult;
		}

		[WebMethod(EnableSession=true, Description="Get the different time log types.")]
		[SoapHeader("_authHdr", Direction=SoapHeaderDirection.In)]
		public int ListTimeLogTypes(out MantisLib.MantisTimeLogType[] arTimeLogTypes)
		{
			int nResult = 1;
			arTimeLogTypes = null;
			CheckAuthValidity(Session, _authHdr);

			try
			{
				// Passes false as the first argument of Helpers.ListTimeLogTypes and returns the
				// array it fills.
				nResult = MantisServiceLib.Helpers.ListTimeLogTypes(false, out arTimeLogTypes);
			}
			catch (Exception e)
			{
				ThrowSoapException(e, Errors.ET_OPERATION_FAILED, SoapException.ClientFaultCode);
			}

			return nResult;
		}

		[WebMethod(EnableSession=true, Description="Get time units as well as the different time log types.")]
		[SoapHeader("_authHdr", Direction=SoapHeaderDirection.In)]
		public int ListTimeUnitsAndTimeLogTypes(out MantisLib.MantisTimeUnit[] arTimeUnits,
			out MantisLib.MantisTimeLogType[] arTimeLogTypes)
		{
			int nResult = 1;
			arTimeUnits = null;
			arTimeLogTypes = null;
			CheckAuthValidity(Session, _authHdr);

			try
			{
				// The two lookups run in separate try blocks and the returned status is the second
				// call's. A non-ET_OK status from ListTimeUnits is overwritten when
				// ListTimeLogTypes succeeds, while arTimeUnits still holds whatever the first call
				// produced.
				nResult = MantisServiceLib.Helpers.ListTimeUnits(false, out arTimeUnits);
			}
			catch (Exception e)
			{
				ThrowSoapException(e, Errors.ET_OPERATION_FAILED, SoapException.ClientFaultCode);
			}

			try
			{
				nResult = MantisServiceLib.Helpers.ListTimeLogTypes(false, out arTimeLogTypes);
			}
			catch (Exception e)
			{
				ThrowSoapException(e, Errors.ET_OPERATION_FAILED, SoapException.ClientFaultCode);
			}

			return nResult;
		}
		#endregion



		#endregion
	}

}
