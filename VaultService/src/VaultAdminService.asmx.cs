/*
 * Exposes the server's administrative operations as ASMX SOAP web methods. Each method is a thin
 * gate in front of static calls on VaultAdminServiceAPI, VaultServiceAPI and related system
 * classes. Most methods follow one sequence: validate the VaultAuth token that the runtime placed
 * in _authHdr, require the bool SessionAdmin flag in the ASP.NET session, log a started line, call
 * the API, turn a non-success status or a caught exception into a VaultSoapException, log a
 * finished line and return the status. Because of that sequence, a normal return usually carries
 * Success and failures reach the client as SOAP faults. Login has to run first so that later
 * requests carry a token and session that pass the checks. A few methods also change process-wide
 * state in ApplicationState: the TreeManager's cached repository trees and the AppServerSettings
 * dictionary.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Security;
using System.Web;
using System.Web.SessionState;
using System.Web.Services;
using System.Web.Services.Protocols;
using VaultLib;
using VaultServiceBase;
using VaultServiceAPILib;

namespace VaultService
{
	/// <summary>
	/// Summary description for VaultAdminService.
	/// </summary>
	[WebService(Namespace="http://www.dorlaren.com/schemas/vault")]
	[WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)] 
	public class VaultAdminService : System.Web.Services.WebService
	{
		/// <summary>
		/// The ASMX runtime fills this with the deserialized VaultAuth SOAP header before running
		/// each method whose SoapHeader attribute names "_authHdr". The attribute binds by member
		/// name, so renaming this field means changing every attribute. The field is per-request
		/// data because the runtime creates a new service instance for each call. It holds null for
		/// methods without the attribute, and for AddExternalSource when the client omits the
		/// optional header.
		/// </summary>
		public VaultAuth _authHdr;

		/// <summary>
		/// Runs once per SOAP request, because the runtime creates a new instance for every call.
		/// InitializeComponent is the designer hook and is empty here, so no per-request setup
		/// happens in the constructor.
		/// </summary>
		public VaultAdminService()
		{
			InitializeComponent();
		}

		#region Initialization

		#region Component Designer generated code
		
		//Required by the Web Services Designer 
		private IContainer components = null;
				
		private void InitializeComponent()
		{
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// components is non-null only if designer code created a container. The disposing test
			// makes a finalizer call, Dispose(false), skip managed cleanup and go straight to the
			// base class.
			if(disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);		
		}
		
		#endregion


		#endregion

		#region public 

		/// <summary>
		/// Get the version information from the server
		/// </summary>
		/// <param name="vsv">on entry, this contains the client version
		/// information.  on exit, this contains the server version
		/// information</param>
		[WebMethod(EnableSession=true, Description="Get the version information from this server.  must be passed in a valid vault service version object")]
		public void GetVersionInfo(ref VaultServiceVersionBase vsv)
		{
			int nUserID;
			
			// No SOAP header is required on this method, so a client can call it before Login. Any
			// exception from GetSessionUserID is swallowed, and the caller is then treated as user
			// -1 for the version lookup.
			try
			{
				nUserID = VaultServiceAPISystem.GetSessionUserID();
			}
			catch
			{
				// not currently logged in.
				nUserID = -1;
			}

			// vsv is a ref parameter, so whatever VaultServiceAPI.GetVersionInfo writes into that
			// object is serialized back to the client in the SOAP response. The client's version
			// values go in and the server's come out in the same object.
			VaultServiceAPI.GetVersionInfo(nUserID, vsv);
		}

		/// <summary>
		/// log into the server
		/// </summary>
		/// <param name="strHostname">the name of the local computer</param>
		/// <param name="bUseFullFiles">true iff the client uses full files</param>
		/// <param name="username">username (winnt) or 0 (db)</param>
		/// <param name="strEncryptedPassword">password</param>
		/// <param name="strRMKey"></param>
		/// <param name="strAuthToken">the returned auth token to be passed into other
		/// web methods</param>
		[WebMethod(EnableSession=true, Description="Login to the Vault Server.")]
		public int Login(string strHostname, bool bUseFullFiles, string username, 
			string strEncryptedPassword, string strRMKey,  ref string strAuthToken)
		{
			// There is no auth header here because this is the call that produces the token. The
			// started and finished lines bracket DoLogin, so a call that hangs or throws inside it
			// leaves a started entry with no matching finished entry.
			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Message, "Admin ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " started.");

			// DoLogin receives the current ASP.NET Session together with the host name, user name,
			// encrypted password and strRMKey. It writes the new token into strAuthToken, and the
			// ref parameter carries that token back to the client for use in later headers.
			int status = VaultServiceAPISystem.DoLogin(false, true, Session, strHostname, username, strEncryptedPassword, strRMKey, ref strAuthToken);

			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Message, "Admin ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " finished.");

			// Two statuses count as a normal return: Success and 1020. Both are handed back as the
			// method result. Any other code becomes a VaultSoapException built from the status, so
			// the client sees a SOAP fault instead of a return value.
			if (status == 1020 || status == VaultClientException.Success)
				return status;
			else
				throw new VaultSoapException(status); 
		}


        /// <summary>
        /// Verify if directory exists
        /// </summary>
        /// <param name="bCreateIfNotPresent">Boolean that determines whether directory should be created if it doesn't exist</param>
        /// <returns>Returns whether the directory already exists</returns>
        [WebMethod(EnableSession = true, Description = "Verify if directory exists.")]
        [SoapHeader("_authHdr", Direction=SoapHeaderDirection.In, Required=true)]
        public bool CheckDirectory(string strPath, bool bCreateIfNotPresent)
		{
            bool bExistAlready = false;

			try
			{
				// The token check and the admin check share one try block, so both failures leave
				// through the same catch. There the error text for the status is logged, and the
				// same code is rethrown as a VaultSoapException.
				VaultServiceSystem.ValidateToken(_authHdr);
				// The direct cast unboxes Session["SessionAdmin"] and needs the entry to exist. If
				// the entry is absent, the cast raises NullReferenceException, which this catch
				// does not handle. The folder-export methods further down test for null first
				// instead.
				if (!(bool)Session["SessionAdmin"])
					throw new VaultAuthException(VaultClientException.NoPermissionForOperation);
			}
			catch (VaultAuthException exc)
			{
				VaultServiceAPISystem.LogMessage(VaultLogEntryType.Error, VaultServiceAPISystem.GetErrorString(exc.StatusCode));
				throw new VaultSoapException(exc.StatusCode);
			}

			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Message, "Admin ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " started.");

			try
			{
                // bCreateIfNotPresent is forwarded so the API can decide whether to create the
                // directory. The bool it returns is exactly what the client receives.
                bExistAlready = VaultAdminServiceAPI.CheckDirectory(strPath, bCreateIfNotPresent);
			}
			catch(Exception exc)
			{
				// Any exception from the directory call is rewrapped with only its message, so
				// file-system errors as well as database errors reach the client as a fault
				// carrying that text.
				throw new VaultSoapException(exc.Message);
			}

			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Message, "Admin ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " finished.");

            return bExistAlready;
		}

		/// <summary>
		/// Logout of the server
		/// </summary>
		/// <returns></returns>
		[SoapHeader("_authHdr", Direction=SoapHeaderDirection.In, Required=true)]
		[WebMethod(EnableSession=true, Description="Logout of the Vault Server.")]
		public int Logout()
		{
			
			try
			{
				// Only the token is validated here. There is no SessionAdmin check, so any session
				// with a valid token can log out through this service.
				VaultServiceSystem.ValidateToken(_authHdr);
			}
			catch(VaultAuthException exc)
			{
				// The failure entry joins the configured LogoutFailed text and the error string
				// for the status, separated by a space. The status code itself becomes the fault.
				string strEvent = VaultServiceAPISystem.GetLogEvent("LogoutFailed") + " " + VaultServiceAPISystem.GetErrorString(exc.StatusCode);
				VaultServiceAPISystem.LogMessage(VaultLogEntryType.Error, strEvent);				
				throw new VaultSoapException(exc.StatusCode);
			}

			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Message, "Admin ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " started.");

			// The second argument to DoLogout is fixed to false from this entry point. Its status
			// is returned as is: a non-success code does not become a fault, so callers must
			// inspect the integer.
			int status = VaultServiceAPISystem.DoLogout(Session, false);

			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Message, "Admin ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " finished.");

			return status; 
		}

		/// <summary>
		/// Retrieve the list of repositories from the server for the administrator
		/// </summary>
		/// <param name="reps">the array of repository information</param>
		[SoapHeader("_authHdr", Direction=SoapHeaderDirection.In, Required=true)]
		[WebMethod(EnableSession=true, Description="Return a complete list of available source code repositories.")]
		public int GetRepositories(ref VaultRepositoryInfo[] reps)
		{
			// 1005 is only a starting value. Every path that reaches the return overwrites it with
			// the API result.
			int status = 1005;
			// The session user id is read before the token is validated. It is the id passed to
			// VaultAdminServiceAPI.GetRepositories below.
			int nUserID = VaultServiceAPISystem.GetSessionUserID();

			try
			{
				VaultServiceSystem.ValidateToken(_authHdr);
				// A failed admin check is logged here with NoPermissionForOperation. The thrown
				// VaultAuthException then lands in the catch below, which logs its error string
				// again before converting it.
				if (!(bool)Session["SessionAdmin"])
				{
					status = VaultClientException.NoPermissionForOperation;
					VaultServiceAPISystem.LogMessage(VaultLogEntryType.Error, VaultServiceAPISystem.GetErrorString(status));
					throw new VaultAuthException(status);
				}
			}
			catch (VaultAuthException exc)
			{
				VaultServiceAPISystem.LogMessage(VaultLogEntryType.Error, VaultServiceAPISystem.GetErrorString(exc.StatusCode));
				throw new VaultSoapException(exc.StatusCode);
			}

			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Message, "Admin ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " started.");

			VaultRepositoryInfoColl listReps = null;
			// reps is cleared before the call. If the API succeeds but hands back no collection,
			// the client then receives null rather than the array it sent in through the ref
			// parameter.
			reps = null;
			try
			{
				status = VaultAdminServiceAPI.GetRepositories(nUserID, ref listReps);
			}
			catch (VaultDbException exc)
			{
				VaultServiceAPISystem.LogMessage(VaultLogEntryType.Error, VaultServiceAPISystem.GetErrorString(exc.StatusCode));
				throw new VaultSoapException(exc.StatusCode);
			}

			// There are three outcomes. Success with a collection produces a typed array via
			// ToArray. Success with a null collection leaves reps null. Any other status is logged
			// and thrown as a VaultSoapException.
			if (status == VaultClientException.Success && listReps != null)
				reps = (VaultRepositoryInfo[])listReps.ToArray(typeof(VaultRepositoryInfo));
			else if (status != VaultClientException.Success)
			{
				VaultServiceAPISystem.LogMessage(VaultLogEntryType.Error, VaultServiceAPISystem.GetErrorString(status));
				throw new VaultSoapException(status);
			}

			string logEvent = VaultServiceAPISystem.GetLogEvent("GetAdminRepositories") + VaultServiceAPISystem.GetErrorString(status);
			// Only Success reaches this line, so the summary is written at Message level as the
			// GetAdminRepositories event text followed by the success string.
			VaultServiceAPISystem.LogMessage((VaultLogEntryType)((status == VaultClientException.Success)?VaultLogEntryType.Message:VaultLogEntryType.Error), logEvent);

			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Message, "Admin ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " finished.");

			return status;
		}

		/// <summary>
		/// Retrieve a specific repository's properties
		/// </summary>
		/// <param name="nRepID">the targeted repository</param>
		/// <param name="vrInfo">the target repository's properties</param>
		[WebMethod(EnableSession=true, Description="Return repository properties.")]
		[SoapHeader("_authHdr", Direction=SoapHeaderDirection.In, Required=true)]
		public int GetRepositoryProperties(int nRepID, ref VaultRepositoryInfo vrInfo)
		{
			int status = VaultClientException.ObjectNotFound;

			// Unlike most neighbours, this method writes its started entry before the security
			// check and logs nothing on its failure paths. A rejected call therefore shows as
			// started with no finished line and no error line.
			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Message, "Admin ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " started.");

			// do security
			try
			{
				VaultServiceSystem.ValidateToken(_authHdr);
				if (!(bool)Session["SessionAdmin"])
					throw new VaultAuthException(VaultClientException.NoPermissionForOperation);
			}
			catch (VaultAuthException exc)
			{
				throw new VaultSoapException(exc.StatusCode);
			}

			try
			{
				// vrInfo is passed through by reference: the API fills in the properties for
				// nRepID and the ref parameter returns them. Only VaultDbException is translated
				// here, so other exception types propagate unchanged to the web service runtime.
				status = VaultAdminServiceAPI.GetRepositoryInfoAll(nRepID, ref vrInfo);
			}
			catch (VaultDbException exc)
			{
				throw new VaultSoapException(exc.StatusCode);
			}

			if (status != VaultClientException.Success)
			{
				throw new VaultSoapException(status);
			}
			
			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Message, "Admin ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " finished.");

			return status;
		}


		/// <summary>
		/// Add a new repository
		/// </summary>
		/// <param name="strRepName">name of the repository</param>
		/// <param name="bSecEnabled">true iff the repository is secure</param>
		[WebMethod(EnableSession=true, Description="Create a new repository")]
		[SoapHeader("_authHdr", Direction=SoapHeaderDirection.In, Required=true)]
		public int AddRepository(string strRepName, bool bSecEnabled)
		{
			int status = VaultClientException.ObjectNotFound;
			try
			{
				VaultServiceSystem.ValidateToken(_authHdr);
				if (!(bool)Session["SessionAdmin"])
					throw new VaultAuthException(VaultClientException.NoPermissionForOperation);
			}
			catch (VaultAuthException exc)
			{
				throw new VaultSoapException(exc.StatusCode);
			}

			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Message, "Admin ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " started.");


			try
			{
				// Both database and general exceptions are mapped. A VaultDbException keeps its
				// status code in the fault, while any other exception keeps only its message,
				// which becomes the fault text.
				status = VaultAdminServiceAPI.AddRepository(strRepName, bSecEnabled);
			}
			catch (VaultDbException exc)
			{
				throw new VaultSoapException(exc.StatusCode);
			}
			catch (Exception exc)
			{
				throw new VaultSoapException(exc.Message);
			}
			
			// A returned non-success code, such as a rejected repository name reported by the API,
			// is thrown the same way as a caught database code.
			if (status != VaultClientException.Success)
			{
				throw new VaultSoapException(status);
			}

			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Message, "Admin ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " finished.");

			return status;
		}

		/// <summary>
		/// Change the repository's name and security
		/// </summary>
		/// <param name="nRepID">repository to change</param>
		/// <param name="strRepNameChange">new repository name</param>
		/// <param name="bChangeFolderSecurity">true iff the repository is secure</param>
		[WebMethod(EnableSession=true, Description="Edit a repository's name and default security setting")]
		[SoapHeader("_authHdr", Direction=SoapHeaderDirection.In, Required=true)]
		public int EditRepository(int nRepID, string strRepNameChange, bool bChangeFolderSecurity)
		{
			// 1100 is a starting value only. The API assignment below replaces it before any test
			// reads it.
			int status = 1100;
			try
			{
				VaultServiceSystem.ValidateToken(_authHdr);
				if (!(bool)Session["SessionAdmin"])
					throw new VaultAuthException(VaultClientException.NoPermissionForOperation);
			}
			catch (VaultAuthException exc)
			{
				throw new VaultSoapException(exc.StatusCode);
			}

			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Message, "Admin ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " started.");

			
			try
			{
				status = VaultAdminServiceAPI.EditRepository(nRepID, strRepNameChange, bChangeFolderSecurity);
			}
			catch (VaultDbException exc)
			{
				throw new VaultSoapException(exc.StatusCode);
			}


			// The database row is changed first. Only on Success is the in-memory tree patched, so
			// readers of the cached tree see the new name and security flag without a reload. A
			// non-success code skips the patch and is thrown.
			if (status == VaultClientException.Success)
			{
				VaultServiceBase.VaultRepository repTarget = null;
				// TreeManager is stored in the process-wide ApplicationState. Patching its tree
				// makes the change visible to every session, not only the caller's.
				VaultTreeManager manager = (VaultTreeManager)ApplicationState.Instance["TreeManager"];
				manager.GetCurrentTree(nRepID, out repTarget);
				// The code handles GetCurrentTree yielding null, meaning the manager currently
				// holds no tree for nRepID. In that case there is nothing in memory to update.
				if (repTarget != null)
				{
					repTarget.RepName = strRepNameChange;
					repTarget.SecurityEnabled = bChangeFolderSecurity;
				}
			}
			else
			{
				throw new VaultSoapException(status);
			}

			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Message, "Admin ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " finished.");

			return status;
		}

		/// <summary>
		/// Delete the given repository
		/// Note that delete repository deletes all files and history associated with the repository
		/// </summary>
		/// <param name="nRepID">the target repository</param>
		[SoapHeader("_authHdr", Direction=SoapHeaderDirection.In, Required=true)]
		[WebMethod(EnableSession=true, Description="Delete Repository.  Deletes all files and history associated with repository")]
		public int DeleteRepository(int nRepID)
		{

			int status = 1005;

			try
			{
				VaultServiceSystem.ValidateToken(_authHdr);
				if (!(bool)Session["SessionAdmin"])
					throw new VaultAuthException(VaultClientException.NoPermissionForOperation);
			}
			catch (VaultAuthException exc)
			{
				throw new VaultSoapException(exc.StatusCode);
			}

			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Message, "Admin ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " started.");


			try
			{
				// nRepID goes straight to the API with no range check here. An unknown id is
				// reported only through the status the API returns, which then becomes a fault.
				status = VaultAdminServiceAPI.DeleteRepository(nRepID);
			}
			catch (VaultDbException exc)
			{
				throw new VaultSoapException(exc.StatusCode);
			}

			if (status != VaultClientException.Success)
			{
				throw new VaultSoapException(status);
			}

			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Message, "Admin ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " finished.");

			return status;

		}

		/// <summary>
		/// Add security rights for users/groups
		/// </summary>
		/// <param name="vRights">the folder rights data</param>
		[SoapHeader("_authHdr", Direction=SoapHeaderDirection.In, Required=true)]
		[WebMethod(EnableSession=true, Description="Add Security Rights for User or Group")]
		public int AddRights(VaultFolderRightsItem[] vRights)
		{
			int status = VaultClientException.ObjectNotFound;
			int nUserID = VaultServiceAPISystem.GetSessionUserID();

			try
			{
				VaultServiceSystem.ValidateToken(_authHdr);
				if (!(bool)Session["SessionAdmin"])
					throw new VaultAuthException(VaultClientException.NoPermissionForOperation);
			}
			catch (VaultAuthException exc)
			{
				throw new VaultSoapException(exc.StatusCode);
			}

			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Message, "Admin ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " started.");

			
			try
			{
				// The whole array goes to the API in one call, so the single returned status
				// covers the batch. This layer cannot tell which element caused a failure.
				status = VaultAdminServiceAPI.AddRights(vRights);
			}
			catch (VaultDbException exc)
			{
				throw new VaultSoapException(exc.StatusCode);
			}
			catch(Exception exc)
			{
				throw new VaultSoapException(exc.Message);
			}

			if (status != VaultClientException.Success)
			{
				throw new VaultSoapException(status);
			}

			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Message, "Admin ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " finished.");

			return status;
		}

		/// <summary>
		/// copy folder rights from one user to another
		/// </summary>
		/// <param name="nUserIDToCopyFrom">the original user</param>
		/// <param name="nUserIDToCopyTo">the target user</param>
		[SoapHeader("_authHdr", Direction=SoapHeaderDirection.In, Required=true)]
		[WebMethod(EnableSession=true, Description="Copy Folder Rights from one user to another")]
		public int CopyRights(int nUserIDToCopyFrom, int nUserIDToCopyTo)
		{
			int status = VaultClientException.ObjectNotFound;
			try
			{
				VaultServiceSystem.ValidateToken(_authHdr);
				if (!(bool)Session["SessionAdmin"])
					throw new VaultAuthException(VaultClientException.NoPermissionForOperation);
			}
			catch (VaultAuthException exc)
			{
				throw new VaultSoapException(exc.StatusCode);
			}

			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Message, "Admin ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " started.");

			try
			{
				// Copying happens entirely in the API, from nUserIDToCopyFrom to nUserIDToCopyTo.
				// It uses the same two-level exception mapping as AddRights: database exceptions
				// keep their code, other exceptions keep their message.
				status = VaultAdminServiceAPI.CopyRights(nUserIDToCopyFrom, nUserIDToCopyTo);
			}
			catch (VaultDbException exc)
			{
				throw new VaultSoapException(exc.StatusCode);
			}
			catch (Exception exc)
			{
				throw new VaultSoapException(exc.Message);
			}
							
			if (status != VaultClientException.Success)
			{
				throw new VaultSoapException(status);
			}

			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Message, "Admin ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " finished.");

			return status;
		}

		/// <summary>
		/// Remove security rights for user/group
		/// </summary>
		/// <param name="vRights">the target folder information</param>
		[WebMethod(EnableSession=true, Description="Remove Security Rights for User or Group")]
		[SoapHeader("_authHdr", Direction=SoapHeaderDirection.In, Required=true)]
		public int RemoveRights(VaultFolderRightsItem[] vRights)
		{
			int status = VaultClientException.ObjectNotFound;
			int nUserID = VaultServiceAPISystem.GetSessionUserID();

			try
			{
				VaultServiceSystem.ValidateToken(_authHdr);
				if (!(bool)Session["SessionAdmin"])
					throw new VaultAuthException(VaultClientException.NoPermissionForOperation);
			}
			catch (VaultAuthException exc)
			{
				throw new VaultSoapException(exc.StatusCode);
			}

			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Message, "Admin ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " started.");


			try
			{
				// Like AddRights, the full array is removed in a single API call and the status
				// describes the whole batch.
				status = VaultAdminServiceAPI.RemoveRights(vRights);
			}
			catch (VaultDbException exc)
			{
				throw new VaultSoapException(exc.StatusCode);
			}
			catch(Exception exc)
			{
				throw new VaultSoapException(exc.Message);
			}
			
			if (status != VaultClientException.Success)
			{
				throw new VaultSoapException(status);
			}

			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Message, "Admin ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " finished.");

			return status;
		}

		/// <summary>
		/// Retrieve a list of rights for a particular folder
		/// </summary>
		/// <param name="nRepID">the repository for the folder</param>
		/// <param name="strPath">the folder path</param>
		/// <param name="vRights">the array of containing the folder security data</param>
		[SoapHeader("_authHdr", Direction=SoapHeaderDirection.In, Required=true)]
		[WebMethod(EnableSession=true, Description="List Rights by Folder")]
		public int ListRightsByFolder(int nRepID, string strPath, ref VaultFolderRightsItem[] vRights)
		{
			int status = VaultClientException.ObjectNotFound;
			int nUserID = VaultServiceAPISystem.GetSessionUserID();

			try
			{
				VaultServiceSystem.ValidateToken(_authHdr);
				if (!(bool)Session["SessionAdmin"])
					throw new VaultAuthException(VaultClientException.NoPermissionForOperation);
			}
			catch (VaultAuthException exc)
			{
				throw new VaultSoapException(exc.StatusCode);
			}

			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Message, "Admin ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " started.");
			
			try
			{

                VaultFolderRightsItemColl vCollRights = null;
                VaultFolderRightsItemColl vCollInherited = null;

				// The API fills two collections through ref parameters: the folder's own rights in
				// vCollRights and the entries in vCollInherited. The two are merged before
				// anything is returned.
				status = VaultAdminServiceAPI.ListRightsByFolder(nRepID, strPath, ref vCollRights, ref vCollInherited);

                // Inherited entries are appended after the explicit ones, so the array lists the
                // folder's own rights first. For example, two explicit and three inherited items
                // give five elements, with the inherited ones at indexes 2 to 4. A null collection
                // here throws NullReferenceException, which the general catch turns into a fault
                // carrying that message.
                foreach (VaultFolderRightsItem item in vCollInherited )
                {
                    vCollRights.Add(item);
                }

				// The array is built before the status is tested. On a non-success status it is
				// discarded when the method throws below, so the client never receives a partial
				// list.
				vRights = (VaultFolderRightsItem[])vCollRights.ToArray(typeof(VaultFolderRightsItem));
			}
			catch (VaultDbException exc)
			{
				throw new VaultSoapException(exc.StatusCode);
			}
			catch(Exception exc)
			{
				throw new VaultSoapException(exc.Message);
			}
			
			if (status != VaultClientException.Success)
			{
				throw new VaultSoapException(status);
			}

			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Message, "Admin ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " finished.");

			return status;
		}


        /// <summary>
        /// Retrieve a list of rights for a particular user
        /// </summary>
        /// <param name="nUserIDToList">the user whose rights are listed</param>
        /// <param name="vRights">the array of containing the folder security data</param>
        [SoapHeader("_authHdr", Direction = SoapHeaderDirection.In, Required = true)]
        [WebMethod(EnableSession = true, Description = "List Rights by User")]
        public int ListRightsByUser(int nUserIDToList, ref VaultFolderRightsItem[] vRights)
        {
            int status = VaultClientException.ObjectNotFound;
            int nUserID = VaultServiceAPISystem.GetSessionUserID();

            try
            {
                VaultServiceSystem.ValidateToken(_authHdr);
                if (!(bool)Session["SessionAdmin"])
                    throw new VaultAuthException(VaultClientException.NoPermissionForOperation);
            }
            catch (VaultAuthException exc)
            {
                throw new VaultSoapException(exc.StatusCode);
            }

            VaultServiceAPISystem.LogMessage(VaultLogEntryType.Message, "Admin ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " started.");

            try
            {
                VaultFolderRightsItemColl vCollRights = null;
                // nUserIDToList is the user whose rights are fetched, as distinct from the
                // logged-in caller.
                status = VaultAdminServiceAPI.ListRightsByUser(nUserIDToList, ref vCollRights);
                // ToArray runs before the status test. If the API leaves the collection null, the
                // general catch reports the NullReferenceException message rather than the API
                // status.
                vRights = (VaultFolderRightsItem[])vCollRights.ToArray(typeof(VaultFolderRightsItem));
            }
            catch (VaultDbException exc)
            {
                throw new VaultSoapException(exc.StatusCode);
            }
            catch (Exception exc)
            {
                throw new VaultSoapException(exc.Message);
            }

            if (status != VaultClientException.Success)
            {
                throw new VaultSoapException(status);
            }

            VaultServiceAPISystem.LogMessage(VaultLogEntryType.Message, "Admin ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " finished.");

            return status;
        }


		/// <summary>
		/// Retrieve a list of rights for a particular group
		/// </summary>
		/// <param name="nGroupID">the group whose rights are listed</param>
		/// <param name="vRights">the array of containing the folder security data</param>
		[SoapHeader("_authHdr", Direction=SoapHeaderDirection.In, Required=true)]
		[WebMethod(EnableSession=true, Description="List Rights by Group")]
		public int ListRightsByGroup(int nGroupID, ref VaultFolderRightsItem[] vRights)
		{
			int status = VaultClientException.ObjectNotFound;

			try
			{
				VaultServiceSystem.ValidateToken(_authHdr);
				if (!(bool)Session["SessionAdmin"])
					throw new VaultAuthException(VaultClientException.NoPermissionForOperation);
			}
			catch (VaultAuthException exc)
			{
				throw new VaultSoapException(exc.StatusCode);
			}

			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Message, "Admin ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " started.");
			
			try
			{
				VaultFolderRightsItemColl vCollRights = null;
				// Same shape as ListRightsByUser, keyed by nGroupID. The conversion happens inside
				// the try, so conversion errors come back as message faults.
				status = VaultAdminServiceAPI.ListRightsByGroup(nGroupID, ref vCollRights);
				vRights = (VaultFolderRightsItem[])vCollRights.ToArray(typeof(VaultFolderRightsItem));
			}
			catch (VaultDbException exc)
			{
				throw new VaultSoapException(exc.StatusCode);
			}
			catch(Exception exc)
			{
				throw new VaultSoapException(exc.Message);
			}
			
			if (status != VaultClientException.Success)
			{
				throw new VaultSoapException(status);
			}

			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Message, "Admin ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " finished.");

			return status;
		}

		/// <summary>
		/// Add a user to the server
		/// </summary>
		/// <param name="vUser">the new user data</param>
		[SoapHeader("_authHdr", Direction=SoapHeaderDirection.In, Required=true)]
		[WebMethod(EnableSession=true, Description="Add a User")]
		public int AddUser(ref VaultUser vUser)
		{
			int status = (int)VaultClientException.ObjectNotFound;

			try
			{
				VaultServiceSystem.ValidateToken(_authHdr);
				if (!(bool)Session["SessionAdmin"])
					throw new VaultAuthException(VaultClientException.NoPermissionForOperation);
			}
			catch (VaultAuthException exc)
			{
				throw new VaultSoapException(exc.StatusCode);
			}

			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Message, "Admin ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " started.");

			
			try
			{
				// vUser is a ref parameter, so whatever the API writes into the object is returned
				// to the client in the response.
				status = VaultAdminServiceAPI.AddUser(vUser);
			}
			catch (VaultDbException exc)
			{
				throw new VaultSoapException(exc.StatusCode);
			}
			
			// Status 2207 is accepted alongside Success and returned as the method result instead
			// of raising a fault. Every other non-success code is thrown.
			if (status != VaultClientException.Success && status != 2207)
			{
				throw new VaultSoapException(status);
			}

			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Message, "Admin ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " finished.");

			return status;
		}

		/// <summary>
		/// Modify a user's userid, password, email, fullname, or group information
		/// </summary>
		/// <param name="vUser">the new user data</param>
		[SoapHeader("_authHdr", Direction=SoapHeaderDirection.In, Required=true)]
		[WebMethod(EnableSession=true, Description="Edit a User")]
		public int EditUser(VaultUser vUser)
		{
			int status = (int)VaultClientException.ObjectNotFound;

			try
			{
				VaultServiceSystem.ValidateToken(_authHdr);
				if (!(bool)Session["SessionAdmin"])
					throw new VaultAuthException(VaultClientException.NoPermissionForOperation);
			}
			catch (VaultAuthException exc)
			{
				throw new VaultSoapException(exc.StatusCode);
			}

			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Message, "Admin ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " started.");


			try
			{
				// vUser is passed by value here, so unlike AddUser, nothing the API changes on the
				// object is sent back to the client.
				status = VaultAdminServiceAPI.EditUser(vUser);
			}
			catch (VaultDbException exc)
			{
				throw new VaultSoapException(exc.StatusCode);
			}
			
			// Same acceptance rule as AddUser: Success and 2207 return normally, and anything else
			// becomes a VaultSoapException.
			if (status != VaultClientException.Success && status != 2207)
			{
				throw new VaultSoapException(status);
			}

			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Message, "Admin ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " finished.");

			return status;
		}


		/// <summary>
		/// Retrieve a list of users
		/// </summary>
		/// <param name="vUsers">the list of users</param>
		[WebMethod(EnableSession=true, Description="List all Users")]
		[SoapHeader("_authHdr", Direction=SoapHeaderDirection.In, Required=true)]
		public int ListUsers(ref VaultUser[] vUsers)
		{
			int status = (int)VaultClientException.ObjectNotFound;

			try
			{
				VaultServiceSystem.ValidateToken(_authHdr);
				if (!(bool)Session["SessionAdmin"])
					throw new VaultAuthException(VaultClientException.NoPermissionForOperation);
			}
			catch (VaultAuthException exc)
			{
				throw new VaultSoapException(exc.StatusCode);
			}

			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Message, "Admin ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " started.");

			try
			{
				// A fresh empty collection is passed by reference, so if the API adds no users,
				// vUsers becomes an empty array rather than null. Only VaultDbException is caught
				// around this block.
				VaultUserColl vCollUsers = new VaultUserColl();
				status = VaultAdminServiceAPI.GetUserList(ref vCollUsers);
				vUsers = (VaultUser[])vCollUsers.ToArray(typeof(VaultUser));
			}
			catch (VaultDbException exc)
			{
				throw new VaultSoapException(exc.StatusCode);
			}

			if (status != VaultClientException.Success)
			{
				throw new VaultSoapException(status);
			}

			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Message, "Admin ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " finished.");

			return status;
		}


		/// <summary>
		/// Add a new group to the server.
		/// </summary>
		/// <param name="strName">the group name</param>
		/// <param name="strDescription">the group description</param>
		/// <param name="vGroupMembers">the users who should become members</param>
		[SoapHeader("_authHdr", Direction=SoapHeaderDirection.In, Required=true)]
		[WebMethod(EnableSession=true, Description="Add a Group")]
		public int AddGroup(int repid, string strName, string strDescription, 
			VaultUser[] vGroupMembers, VaultGroupShare[] groupShares)
		{
			int status = (int)VaultClientException.ObjectNotFound;
			int nUserID = VaultServiceAPISystem.GetSessionUserID();

			try
			{
				VaultServiceSystem.ValidateToken(_authHdr);
				if (!(bool)Session["SessionAdmin"])
					throw new VaultAuthException(VaultClientException.NoPermissionForOperation);
			}
			catch (VaultAuthException exc)
			{
				throw new VaultSoapException(exc.StatusCode);
			}

			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Message, "Admin ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " started.");

			
			try
			{
				// repid, the name, the description, the member array and the share array are
				// forwarded unchanged. The second argument is fixed to true from this entry point.
				status = VaultAdminServiceAPI.AddGroup(repid, true, strName, strDescription, vGroupMembers, groupShares);
			}
			catch (VaultDbException exc)
			{
				throw new VaultSoapException(exc.StatusCode);
			}
			
			if (status != VaultClientException.Success)
			{
				throw new VaultSoapException(status);
			}

			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Message, "Admin ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " finished.");

			return status;
		}

		/// <summary>
		/// Modify a group's name, description, or member information
		/// </summary>
		/// <param name="vGroup">the new group data</param>
		[WebMethod(EnableSession=true, Description="Edit a Group")]
		[SoapHeader("_authHdr", Direction=SoapHeaderDirection.In, Required=true)]
		public int EditGroup(VaultGroupDetails vGroup)
		{
			int status = (int)VaultClientException.ObjectNotFound;

			try
			{
				VaultServiceSystem.ValidateToken(_authHdr);
				if (!(bool)Session["SessionAdmin"])
					throw new VaultAuthException(VaultClientException.NoPermissionForOperation);
			}
			catch (VaultAuthException exc)
			{
				throw new VaultSoapException(exc.StatusCode);
			}

			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Message, "Admin ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " started.");


			try
			{
				// The whole VaultGroupDetails object, carrying name, description and members, is
				// handed to the API in one call. The status reflects the entire edit.
				status = VaultAdminServiceAPI.EditGroup(vGroup);
			}
			catch (VaultDbException exc)
			{
				throw new VaultSoapException(exc.StatusCode);
			}
			
			if (status != VaultClientException.Success)
			{
				throw new VaultSoapException(status);
			}

			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Message, "Admin ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " finished.");

			return status;
		}


		/// <summary>
		/// Remove the given group from the server
		/// </summary>
		/// <param name="nGroupID">the target groupid</param>
		[SoapHeader("_authHdr", Direction=SoapHeaderDirection.In, Required=true)]
		[WebMethod(EnableSession=true, Description="Delete a Group")]
		public int DeleteGroup(int nGroupID)
		{
			int status = (int)VaultClientException.ObjectNotFound;

			try
			{
				VaultServiceSystem.ValidateToken(_authHdr);
				if (!(bool)Session["SessionAdmin"])
					throw new VaultAuthException(VaultClientException.NoPermissionForOperation);
			}
			catch (VaultAuthException exc)
			{
				throw new VaultSoapException(exc.StatusCode);
			}

			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Message, "Admin ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " started.");
			
			
			try
			{
				// nGroupID is forwarded with no check at this layer. The API's status decides
				// whether the client sees a fault.
				status = VaultAdminServiceAPI.DeleteGroup(nGroupID);
			}
			catch (VaultDbException exc)
			{
				throw new VaultSoapException(exc.StatusCode);
			}

			if (status != VaultClientException.Success)
			{
				throw new VaultSoapException(status);
			}

			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Message, "Admin ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " finished.");

			return status;
		}

		/// <summary>
		/// Retrieve a specific group's details
		/// </summary>
		/// <param name="groupid">the groupid to retrieve</param>
		/// <param name="vGroup">the returned group detail information</param>
		[WebMethod(EnableSession=true, Description="List Group Details")]
		[SoapHeader("_authHdr", Direction=SoapHeaderDirection.In, Required=true)]
		public int GetGroupDetails(int groupid, out VaultGroupDetails vGroup)
		{
			int status = (int)VaultClientException.ObjectNotFound;

			try
			{
				VaultServiceSystem.ValidateToken(_authHdr);
				if (!(bool)Session["SessionAdmin"])
					throw new VaultAuthException(VaultClientException.NoPermissionForOperation);
			}
			catch (VaultAuthException exc)
			{
				throw new VaultSoapException(exc.StatusCode);
			}

			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Message, "Admin ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " started.");

			try
			{
				// vGroup is an out parameter filled by the API. If the call throws, the method
				// also exits by throwing, which C# allows without vGroup ever being assigned.
				status = VaultAdminServiceAPI.GetGroupDetails(groupid, out vGroup);
			}
			catch (VaultDbException exc)
			{
				throw new VaultSoapException(exc.StatusCode);
			}

			if (status != VaultClientException.Success)
			{
				throw new VaultSoapException(status);
			}

			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Message, "Admin ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " finished.");

			return status;
		}

		/// <summary>
		/// Retrieve the groups of a repository
		/// </summary>
		/// <param name="repid">the repository to list</param>
		/// <param name="vGroups">the returned group summaries</param>
		[WebMethod(EnableSession=true, Description="List all Groups for a repository")]
		[SoapHeader("_authHdr", Direction=SoapHeaderDirection.In, Required=true)]
		public int ListGroupsForRepository(int repid, ref VaultGroupSummary[] vGroups)
		{
			int status = (int)VaultClientException.ObjectNotFound;

			
			try
			{
				VaultServiceSystem.ValidateToken(_authHdr);
				if (!(bool)Session["SessionAdmin"])
					throw new VaultAuthException(VaultClientException.NoPermissionForOperation);
			}
			catch (VaultAuthException exc)
			{
				throw new VaultSoapException(exc.StatusCode);
			}

			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Message, "Admin ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " started.");

			try
			{
				// GetGroupsForRep writes the array straight into the ref parameter through its out
				// argument, so no collection conversion is needed here.
				status = VaultAdminServiceAPI.GetGroupsForRep(repid, out vGroups);
			}
			catch (VaultDbException exc)
			{
				throw new VaultSoapException(exc.StatusCode);
			}

			if (status != VaultClientException.Success)
			{
				throw new VaultSoapException(status);
			}

			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Message, "Admin ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " finished.");

			return status;
		}

		/// <summary>
		/// Retrieve a list of groups
		/// </summary>
		/// <param name="vGroups">the list of groups</param>
		[SoapHeader("_authHdr", Direction=SoapHeaderDirection.In, Required=true)]
		[WebMethod(EnableSession=true, Description="List all Groups")]
		public int ListGroups(ref VaultGroup[] vGroups)
		{
			int status = (int)VaultClientException.ObjectNotFound;

			try
			{
				VaultServiceSystem.ValidateToken(_authHdr);
				if (!(bool)Session["SessionAdmin"])
					throw new VaultAuthException(VaultClientException.NoPermissionForOperation);
			}
			catch (VaultAuthException exc)
			{
				throw new VaultSoapException(exc.StatusCode);
			}

			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Message, "Admin ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " started.");

			try
			{
				// The collection starts empty and is converted after the call. The local name
				// vCollUsers holds groups here, and the array element type is VaultGroup.
				VaultGroupColl vCollUsers = new VaultGroupColl();
				status = VaultAdminServiceAPI.GetGroupList(ref vCollUsers);
				vGroups = (VaultGroup[])vCollUsers.ToArray(typeof(VaultGroup));
			}
			catch (VaultDbException exc)
			{
				throw new VaultSoapException(exc.StatusCode);
			}

			if (status != VaultClientException.Success)
			{
				throw new VaultSoapException(status);
			}

			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Message, "Admin ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " finished.");

			return status;
		}

		/// <summary>
		/// Set new repository options
		/// </summary>
		/// <param name="vOptions">the repository options</param>
		[SoapHeader("_authHdr", Direction=SoapHeaderDirection.In, Required=true)]
		[WebMethod(EnableSession=true, Description="Set Repository Options")]
		public int SetRepositoryOptions(VaultRepositoryOptions vOptions)
		{
			int status = (int)VaultClientException.ObjectNotFound;
			int nUserID = VaultServiceAPISystem.GetSessionUserID();

			try
			{
				VaultServiceSystem.ValidateToken(_authHdr);
				if (!(bool)Session["SessionAdmin"])
					throw new VaultAuthException(VaultClientException.NoPermissionForOperation);
			}
			catch (VaultAuthException exc)
			{
				throw new VaultSoapException(exc.StatusCode);
			}

			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Message, "Admin ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " started.");

			
			try
			{
				// A null vOptions or any other non-database exception from the API is rewrapped
				// with its message. Database exceptions keep their code.
				status = VaultAdminServiceAPI.SetRepositoryOptions(vOptions);
			}
			catch (VaultDbException exc)
			{
				throw new VaultSoapException(exc.StatusCode);
			}
			catch(Exception exc)
			{
				throw new VaultSoapException(exc.Message);
			}
			
			// On Success, the repository's cached tree is dropped from the shared TreeManager
			// using vOptions.RepID, so readers stop using a tree cached under the old options.
			// EditRepository instead patches the cached tree in place.
			if (status == VaultClientException.Success)
			{
				VaultTreeManager manager = (VaultTreeManager)ApplicationState.Instance["TreeManager"];
				manager.FlushRepositoryFromCache(vOptions.RepID);
			}
			else
			{
				throw new VaultSoapException(status);
			}

			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Message, "Admin ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " finished.");

			return status;
		}

		/// <summary>
		/// Set new smtp/email options
		/// </summary>
		/// <param name="vOptions">the email options</param>
		[SoapHeader("_authHdr", Direction=SoapHeaderDirection.In, Required=true)]
		[WebMethod(EnableSession=true, Description="Set Server Email Options")]
		public int SetServerEmailOptions(VaultServerEmailOptions vOptions)
		{
			int status = (int)VaultClientException.ObjectNotFound;
			int nUserID = VaultServiceAPISystem.GetSessionUserID();

			try
			{
				VaultServiceSystem.ValidateToken(_authHdr);
				if (!(bool)Session["SessionAdmin"])
					throw new VaultAuthException(VaultClientException.NoPermissionForOperation);
			}
			catch (VaultAuthException exc)
			{
				throw new VaultSoapException(exc.StatusCode);
			}

			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Message, "Admin ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " started.");


			try
			{
				// The AppServerSettings entry is replaced right after the API call and before the
				// status test below. The value stored under EmailSettingsSessionToken is the same
				// VaultServerEmailOptions object deserialized from this request.
				status = VaultAdminServiceAPI.SetServerEmailOptions(vOptions);
				//Update server-level session email settings
				HybridDictionary serverSettings = (HybridDictionary)ApplicationState.Instance["AppServerSettings"];
				serverSettings["EmailSettingsSessionToken"] = vOptions;
			}
			catch (VaultDbException exc)
			{
				throw new VaultSoapException(exc.StatusCode);
			}
			catch(Exception exc)
			{
				throw new VaultSoapException(exc.Message);
			}
			
			if (status != VaultClientException.Success)
			{
				throw new VaultSoapException(status);
			}

			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Message, "Admin ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " finished.");

			return status;
		}

		/// <summary>
		/// List email options
		/// </summary>
		/// <param name="vOptions">the email options</param>
		[WebMethod(EnableSession=true, Description="List Server Email Options")]
		[SoapHeader("_authHdr", Direction=SoapHeaderDirection.In, Required=true)]
		public int ListServerEmailOptions(ref VaultServerEmailOptions vOptions)
		{
			int status = (int)VaultClientException.ObjectNotFound;
			int nUserID = VaultServiceAPISystem.GetSessionUserID();

			try
			{
				VaultServiceSystem.ValidateToken(_authHdr);
				if (!(bool)Session["SessionAdmin"])
					throw new VaultAuthException(VaultClientException.NoPermissionForOperation);
			}
			catch (VaultAuthException exc)
			{
				throw new VaultSoapException(exc.StatusCode);
			}

			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Message, "Admin ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " started.");


			try
			{
				// vOptions is filled through the API's out parameter and returned via the ref
				// parameter, replacing whatever the client sent.
				status = VaultAdminServiceAPI.GetServerEmailOptions(out vOptions);
			}
			catch (VaultDbException exc)
			{
				throw new VaultSoapException(exc.StatusCode);
			}
			catch(Exception exc)
			{
				throw new VaultSoapException(exc.Message);
			}
			
			// 2209 is let through as a normal return along with Success. With 2209, the client
			// gets the status and whatever the API wrote into vOptions.
			if (status != VaultClientException.Success && status != 2209)
			{
				throw new VaultSoapException(status);
			}

			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Message, "Admin ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " finished.");

			return status;
		}

		/// <summary>
		/// Set new server options
		/// </summary>
		/// <param name="vOptions">the server options</param>
		[WebMethod(EnableSession=true, Description="Set Server Options")]
		[SoapHeader("_authHdr", Direction=SoapHeaderDirection.In, Required=true)]
		public int SetServerOptions(VaultServerOptions vOptions)
		{
			int status = (int)VaultClientException.ObjectNotFound;
			int nUserID = VaultServiceAPISystem.GetSessionUserID();

			try
			{
				VaultServiceSystem.ValidateToken(_authHdr);
				if (!(bool)Session["SessionAdmin"])
					throw new VaultAuthException(VaultClientException.NoPermissionForOperation);
			}
			catch (VaultAuthException exc)
			{
				throw new VaultSoapException(exc.StatusCode);
			}

			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Message, "Admin ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " started.");

			
			try
			{
				// Server-wide options go through VaultAdminServiceSystem rather than
				// VaultAdminServiceAPI. No ApplicationState cache is touched by this method.
				status = VaultAdminServiceSystem.SetServerOptions(vOptions);
			}
			catch (VaultDbException exc)
			{
				throw new VaultSoapException(exc.StatusCode);
			}
			catch(Exception exc)
			{
				throw new VaultSoapException(exc.Message);
			}
			
			if (status != VaultClientException.Success)
			{
				throw new VaultSoapException(status);
			}

			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Message, "Admin ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " finished.");

			return status;
		}

		/// <summary>
		/// List server options
		/// </summary>
		/// <param name="vOptions">the server options</param>
		[SoapHeader("_authHdr", Direction=SoapHeaderDirection.In, Required=true)]
		[WebMethod(EnableSession=true, Description="List Server Options")]
		public int ListServerOptions(ref VaultServerOptions vOptions)
		{
			int status = (int)VaultClientException.ObjectNotFound;
			// vOptions is cleared first, so the object sent in through the ref parameter is never
			// echoed back on its own.
			vOptions = null;

			int nUserID = VaultServiceAPISystem.GetSessionUserID();

			try
			{
				VaultServiceSystem.ValidateToken(_authHdr);
				if (!(bool)Session["SessionAdmin"])
					throw new VaultAuthException(VaultClientException.NoPermissionForOperation);
			}
			catch (VaultAuthException exc)
			{
				throw new VaultSoapException(exc.StatusCode);
			}

			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Message, "Admin ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " started.");

			
			try
			{
				// The first argument is fixed to false from this entry point. The options arrive
				// through the out parameter.
				status = VaultAdminServiceSystem.ListServerOptions(false, out vOptions);
			}
			catch (VaultDbException exc)
			{
				throw new VaultSoapException(exc.StatusCode);
			}
			catch(Exception exc)
			{
				throw new VaultSoapException(exc.Message);
			}
			
			if (status != VaultClientException.Success)
			{
				throw new VaultSoapException(status);
			}

			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Message, "Admin ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " finished.");

			
			return status;
		}

		/// <summary>
		/// Retrieve a list of backups
		/// </summary>
		/// <param name="vBackup">the backup info</param>
		[SoapHeader("_authHdr", Direction=SoapHeaderDirection.In, Required=true)]
		[WebMethod(EnableSession=true, Description="List backups of vault database")]
		public int ListBackups(ref VaultBackup[] vBackup)
		{
			int status = (int)VaultClientException.ObjectNotFound;

			int nUserID = VaultServiceAPISystem.GetSessionUserID();

			try
			{
				VaultServiceSystem.ValidateToken(_authHdr);
				if (!(bool)Session["SessionAdmin"])
					throw new VaultAuthException(VaultClientException.NoPermissionForOperation);
			}
			catch (VaultAuthException exc)
			{
				throw new VaultSoapException(exc.StatusCode);
			}

			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Message, "Admin ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " started.");

			
			try
			{
				VaultBackupColl vCollBackup;
				// The out collection is converted before the status test. On a non-success status
				// the array is discarded when the method throws.
				status = VaultAdminServiceAPI.ListBackups(out vCollBackup);

				vBackup = (VaultBackup[])vCollBackup.ToArray(typeof(VaultBackup));
			}
			catch (VaultDbException exc)
			{
				throw new VaultSoapException(exc.StatusCode);
			}
			catch(Exception exc)
			{
				throw new VaultSoapException(exc.Message);
			}
			
			if (status != VaultClientException.Success)
			{
				throw new VaultSoapException(status);
			}

			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Message, "Admin ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " finished.");

			return status;
		}

		/// <summary>
		/// Create a backup of vault database
		/// </summary>
		/// <param name="vBackup">Backup info</param>
		[WebMethod(EnableSession=true, Description="Create a backup of vault database")]
		[SoapHeader("_authHdr", Direction=SoapHeaderDirection.In, Required=true)]
		public int CreateBackup(ref VaultBackup vBackup)
		{
			int status = (int)VaultClientException.ObjectNotFound;

			int nUserID = VaultServiceAPISystem.GetSessionUserID();

			try
			{
				VaultServiceSystem.ValidateToken(_authHdr);
				if (!(bool)Session["SessionAdmin"])
					throw new VaultAuthException(VaultClientException.NoPermissionForOperation);
			}
			catch (VaultAuthException exc)
			{
				throw new VaultSoapException(exc.StatusCode);
			}

			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Message, "Admin ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " started.");

			
			try
			{
				// A missing vBackup is never sent to the API: status becomes 2204, and the check
				// below throws it as a VaultSoapException. Otherwise only FileName and Description
				// are used.
				if (vBackup != null)
					status = VaultAdminServiceAPI.CreateBackup(vBackup.FileName, vBackup.Description);
				else 
					status = 2204;
			}
			catch (VaultDbException exc)
			{
				throw new VaultSoapException(exc.StatusCode);
			}
			catch(Exception exc)
			{
				throw new VaultSoapException(exc.Message);
			}
			
			if (status != VaultClientException.Success)
			{
				throw new VaultSoapException(status);
			}

			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Message, "Admin ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " finished.");

			return status;
		}


		/// <summary>
		/// Delete a backup
		/// </summary>
		/// <param name="vBackup">Backup info</param>
		[SoapHeader("_authHdr", Direction=SoapHeaderDirection.In, Required=true)]
		[WebMethod(EnableSession=true, Description="Delete a backup")]
		public int DeleteBackup(VaultBackup vBackup)
		{
			int status = (int)VaultClientException.ObjectNotFound;

			int nUserID = VaultServiceAPISystem.GetSessionUserID();

			try
			{
				VaultServiceSystem.ValidateToken(_authHdr);
				if (!(bool)Session["SessionAdmin"])
					throw new VaultAuthException(VaultClientException.NoPermissionForOperation);
			}
			catch (VaultAuthException exc)
			{
				throw new VaultSoapException(exc.StatusCode);
			}

			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Message, "Admin ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " started.");


			try
			{
				// vBackup is dereferenced here. A null object raises NullReferenceException, which
				// the general catch turns into a fault with that message. Only FileName identifies
				// the backup to delete.
				status = VaultAdminServiceAPI.DeleteBackup(vBackup.FileName);
			}
			catch (VaultDbException exc)
			{
				throw new VaultSoapException(exc.StatusCode);
			}
			catch(Exception exc)
			{
				throw new VaultSoapException(exc.Message);
			}
			
			if (status != VaultClientException.Success)
			{
				throw new VaultSoapException(status);
			}

			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Message, "Admin ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " finished.");

			return status;
		}

		/// <summary>
		/// Return the public RSA exponent and modulus as a comma delimited string.
		/// </summary>
		/// <param name="strKey">Output string</param>
		/// <returns>Return status</returns>
		[SoapHeader("_authHdr", Direction=SoapHeaderDirection.In, Required=true)]
		[WebMethod(EnableSession=true, Description="Retrieve public RSA key")]
		public int GetRSAKey(ref string strKey)
		{
			int status = (int)VaultClientException.ObjectNotFound;

			try
			{
				VaultServiceSystem.ValidateToken(_authHdr);
				if (!(bool)Session["SessionAdmin"])
					throw new VaultAuthException(VaultClientException.NoPermissionForOperation);
			}
			catch (VaultAuthException exc)
			{
				throw new VaultSoapException(exc.StatusCode);
			}

			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Message, "Admin ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " started.");

			
			try
			{
				// A VaultSoapException from the key lookup is rethrown so its status is kept. Any
				// other exception is wrapped with its message.
				status = VaultServiceAPISystem.GetRSAKey(ref strKey);
			}
			catch (VaultSoapException exc)
			{
				throw exc;
			}
			catch(Exception exc)
			{
				throw new VaultSoapException(exc.Message);
			}
			
			// Success alone is not enough. A null or empty key is turned into status 1002 and
			// thrown, so a client never receives an empty key together with a success code.
			if (status != VaultClientException.Success)
			{
				throw new VaultSoapException(status);
			}
			else if ((strKey == null) || (strKey.Length == 0))
			{
				status = 1002;
				throw new VaultSoapException(status);
			}

			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Message, "Admin ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " finished.");

			return status;
		}

		/// <summary>
		/// Restore from a backup of the vault database
		/// </summary>
		/// <param name="vRestore">restore info</param>
		[SoapHeader("_authHdr", Direction=SoapHeaderDirection.In, Required=true)]
		[WebMethod(EnableSession=true, Description="Restore from backup")]
		public int Restore(VaultRestore vRestore)
		{
			int status = (int)VaultClientException.ObjectNotFound;
			string logEvent = null;

			// This line is written before any validation, so it appears for every Restore call,
			// including ones later rejected by the token or admin checks.
			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Message, "Restoring Database.");

			int nUserID = VaultServiceAPISystem.GetSessionUserID();


			try
			{
				VaultServiceSystem.ValidateToken(_authHdr);
				if (!(bool)Session["SessionAdmin"])
					throw new VaultAuthException(VaultClientException.NoPermissionForOperation);
			}
			catch (VaultAuthException exc)
			{
				throw new VaultSoapException(exc.StatusCode);
			}

			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Message, "Admin ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " started.");

			
			try
			{
				// The whole VaultRestore object is forwarded. Database exceptions keep their
				// status code and any other exception keeps its message.
				status = VaultAdminServiceAPI.Restore(vRestore);
			}
			catch (VaultDbException exc)
			{
				throw new VaultSoapException(exc.StatusCode);
			}
			catch (Exception exc)
			{
				throw new VaultSoapException(exc.Message);
			}

            // Unlike most methods here, the outcome is logged under the Restore event text before
            // the status test. A failed restore therefore leaves an Error entry as well as
            // producing the fault.
            logEvent = VaultServiceAPISystem.GetLogEvent("Restore") + VaultServiceAPISystem.GetErrorString(status);
            VaultServiceAPISystem.LogMessage((VaultLogEntryType)((status == VaultClientException.Success) ? VaultLogEntryType.Message : VaultLogEntryType.Error), logEvent);

            if (status != VaultClientException.Success)
            {
                throw new VaultSoapException(status);
            }

            VaultServiceAPISystem.LogMessage(VaultLogEntryType.Message, "Admin ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " finished.");

			return status;
		}


		/// <summary>
		/// Undo checkout for an array of checked-out files.
		/// </summary>
		/// <param name="nRepID">the repository containing the files</param>
		/// <param name="requests">the files we want removed from the server</param>
		[WebMethod(EnableSession=true, Description="Unlock the specified files.")]
		[SoapHeader("_authHdr", Direction=SoapHeaderDirection.In, Required=true)]
		public int UndoCheckOut(int nRepID, ref VaultRequestUndoCheckOut[] requests)
		{
			int status = 1005;

			// User id and host name come from VaultLoginInfo.Current instead of GetSessionUserID.
			// They are read before the token check, so LoginVaultUser must be present or the read
			// throws before any validation runs.
			VaultLoginInfo vli = VaultLoginInfo.Current;

			int nUserID = vli.LoginVaultUser.UserID;
			string strHostname = vli.LoginHostname;

			try
			{
				VaultServiceSystem.ValidateToken(_authHdr);
				if (!(bool)Session["SessionAdmin"])
					throw new VaultAuthException(VaultClientException.NoPermissionForOperation);
			}
			catch (VaultAuthException exc)
			{
				throw new VaultSoapException(exc.StatusCode);
			}

			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Message, "Admin ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " started.");


			try
			{
				// The logged-in user's id and host name are passed with the repository. requests
				// is a ref array, so any changes the API makes to it go back to the client.
				status = VaultAdminServiceAPI.UndoCheckOut(nUserID, nRepID, strHostname, ref requests);
			}
			catch (VaultDbException exc)
			{
				throw new VaultSoapException(exc.StatusCode);
			}
			
			if (status != VaultClientException.Success)
			{
				throw new VaultSoapException(status);
			}

			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Message, "Admin ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " finished.");

			return status;
		}


		/// <summary>
		/// GetConnectString returns our current connect string, we're passed back
		/// our saved RSA key
		/// </summary>
		/// <returns></returns>
		[WebMethod(EnableSession=true, Description="Unlock the specified files.")]
		[SoapHeader("_authHdr", Direction=SoapHeaderDirection.In, Required=true)]
		public int GetConnectString(string strKey, ref byte[] bufBob)
		{
			int status = 1005;

			int nUserID = VaultServiceAPISystem.GetSessionUserID();

			try
			{
				VaultServiceSystem.ValidateToken(_authHdr);
				if (!(bool)Session["SessionAdmin"])
					throw new VaultAuthException(VaultClientException.NoPermissionForOperation);
			}
			catch (VaultAuthException exc)
			{
				throw new VaultSoapException(exc.StatusCode);
			}

			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Message, "Admin ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " started.");

			
			try
			{
				// strKey and the bufBob buffer go straight to the API, which can write into bufBob
				// through the ref parameter. The status is returned as is, without the non-success
				// test the neighbouring methods apply.
				status = VaultAdminServiceAPI.GetConnectString(strKey, ref bufBob);
			}
			catch (VaultDbException exc)
			{
				throw new VaultSoapException(exc.StatusCode);
			}
			catch (Exception exc)
			{
				throw new VaultSoapException(exc.Message);
			}
			

			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Message, "Admin ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " finished.");

			return status;

		}

		/// <summary>
		/// Add a new serial # to the server
		/// </summary>
		/// <param name="SN">the Serial # to add</param>
		[SoapHeader("_authHdr", Direction=SoapHeaderDirection.In, Required=true)]
		[WebMethod(EnableSession=true, Description="Add a Serial Number")]
		public int AddSerialNum(string SN)
		{
			int status = (int)VaultClientException.ObjectNotFound;

			int nUserID = VaultServiceAPISystem.GetSessionUserID();

			try
			{
				VaultServiceSystem.ValidateToken(_authHdr);
				if (!(bool)Session["SessionAdmin"])
					throw new VaultAuthException(VaultClientException.NoPermissionForOperation);
			}
			catch (VaultAuthException exc)
			{
				throw new VaultSoapException(exc.StatusCode);
			}

			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Message, "Admin ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " started.");

			
			try
			{
				status = VaultAdminServiceAPI.AddSerialNum(SN);
			}
			catch (VaultDbException exc)
			{
				// A database exception is folded into status rather than thrown here. It then
				// takes the same path as a returned non-success code: one VaultSoapException built
				// from that code. Other exception types are not caught.
				status = exc.StatusCode;
			}
			
			if (status != VaultClientException.Success)
			{
				throw new VaultSoapException(status);
			}

			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Message, "Admin ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " finished.");

			return status;

		}


		/// <summary>
		/// Delete an existing serial #
		/// </summary>
		/// <param name="SN">the serial # to delete</param>
		[WebMethod(EnableSession=true, Description="Delete a Serial Number")]
		[SoapHeader("_authHdr", Direction=SoapHeaderDirection.In, Required=true)]
		public int DeleteSerialNum(string SN)
		{
			int status = (int)VaultClientException.ObjectNotFound;

			int nUserID = VaultServiceAPISystem.GetSessionUserID();

			try
			{
				VaultServiceSystem.ValidateToken(_authHdr);
				if (!(bool)Session["SessionAdmin"])
					throw new VaultAuthException(VaultClientException.NoPermissionForOperation);
			}
			catch (VaultAuthException exc)
			{
				throw new VaultSoapException(exc.StatusCode);
			}

			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Message, "Admin ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " started.");

			
			try
			{
				status = VaultAdminServiceAPI.DeleteSerialNum(SN);
			}
			catch (VaultDbException exc)
			{
				// Same folding as AddSerialNum. A database failure and a returned error code reach
				// the client the same way.
				status = exc.StatusCode;
			}

			if (status != VaultClientException.Success)
			{
				throw new VaultSoapException(status);
			}
			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Message, "Admin ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " finished.");


			return status;

		}


		/// <summary>
		/// The the list of users that have access to a repository.
		/// </summary>
		/// <param name="nRepID">the repository id to list</param>
		/// <param name="bActiveUsersOnly">if tre, only enabled users are returned</param>
		/// <param name="vUsers">the array of users that have access</param>
		/// <returns>an integer relating to the status</returns>
		[SoapHeader("_authHdr", Direction=SoapHeaderDirection.In, Required=true)]
		[WebMethod(EnableSession=true, 
			 Description="Get a list of users for a repository.")]
		public int GetRepositoryUserAccessList(int nRepID, bool bActiveUsersOnly, out VaultUser[] vUsers)
		{
			string logEvent = null;
			int status = 1100;
			// vUsers starts as null and stays null unless the API succeeds with at least one user.
			// An empty result therefore reaches the client as a null array, not an empty one.
			vUsers = null;
			int nUserID = VaultServiceAPISystem.GetSessionUserID();

			try
			{
				VaultServiceSystem.ValidateToken(_authHdr);
				if (!(bool)Session["SessionAdmin"])
				{
					status = VaultClientException.NoPermissionForOperation;
					logEvent = VaultServiceAPISystem.GetErrorString(status);
					VaultServiceAPISystem.LogMessage(VaultLogEntryType.Error, logEvent);
					throw new VaultAuthException(status);
				}
			}
			catch(VaultAuthException exc)
			{
				logEvent = VaultServiceAPISystem.GetErrorString(exc.StatusCode);
				VaultServiceAPISystem.LogMessage(VaultLogEntryType.Error, logEvent);
				// Auth failures are rethrown as VaultAuthException rather than VaultSoapException,
				// after the error string is logged.
				throw new VaultAuthException(status);
			}

			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Message, "Admin ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " started.");
			
			try
			{
				VaultUserColl vColl = null;
				// The repository id and bActiveUsersOnly are forwarded. The third argument is
				// fixed to true from this entry point.
				status = VaultAdminServiceAPI.GetRepositoryUsers(nRepID, bActiveUsersOnly, true, out vColl);
				if (status == VaultClientException.Success && vColl != null && vColl.Count > 0)
				{
					vUsers = (VaultUser[])vColl.ToArray(typeof(VaultUser));
				}
			}
            catch (Exception exc)
            {
                // Any exception, database errors included, is logged in full through LogException
                // and rethrown carrying only its message. A VaultDbException's status code is not
                // kept in the fault.
                VaultServiceAPISystem.LogException(exc);
                throw new VaultSoapException(exc.Message);
            }

			logEvent = VaultServiceAPISystem.GetLogEvent("GetRepositoryUserAccessList") + VaultServiceAPISystem.GetErrorString(status);
			VaultServiceAPISystem.LogMessage((VaultLogEntryType)((status == VaultClientException.Success)?VaultLogEntryType.Message:VaultLogEntryType.Error), logEvent);

			if (status != VaultClientException.Success)
			{
				throw new VaultSoapException(status);
			}
			
			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Message, "Admin ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " finished.");

			return status;
		}

		/// <summary>
		/// The the list of repositories that a user has access to.
		/// </summary>
		/// <param name="nUserID">the user id to list</param>
		/// <param name="vriArray">the array of users repositories</param>
		/// <returns>an integer relating to the status</returns>
		[WebMethod(EnableSession=true, 
			 Description="Get a list of repositories for a user.")]
		[SoapHeader("_authHdr", Direction=SoapHeaderDirection.In, Required=true)]
		public int GetUserRepositoriesAccessList(int nUserID, out VaultRepositoryInfo[] vriArray)
		{
			string logEvent = null;
			int status = 1100;
			vriArray = null;
			// The parameter nUserID is the user being queried. The caller's own session user id is
			// read separately into nLoginUserID.
			int nLoginUserID = VaultServiceAPISystem.GetSessionUserID();

			try
			{
				VaultServiceSystem.ValidateToken(_authHdr);
				if (!(bool)Session["SessionAdmin"])
				{
					status = VaultClientException.NoPermissionForOperation;
					logEvent = VaultServiceAPISystem.GetErrorString(status);
					VaultServiceAPISystem.LogMessage(VaultLogEntryType.Error, logEvent);
					throw new VaultAuthException(status);
				}
			}
			catch(VaultAuthException exc)
			{
				logEvent = VaultServiceAPISystem.GetErrorString(exc.StatusCode);
				VaultServiceAPISystem.LogMessage(VaultLogEntryType.Error, logEvent);
				throw new VaultAuthException(status);
			}

			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Message, "Admin ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " started.");
			
			try
			{
				VaultRepositoryInfoColl vColl = null;
				status = VaultAdminServiceAPI.GetUserRepositories(nUserID, out vColl);
				if (status == VaultClientException.Success && vColl != null && vColl.Count > 0)
				{
					// Same rule as the user list: vriArray is filled only for Success with a
					// non-empty collection, and stays null otherwise.
					vriArray = (VaultRepositoryInfo[])vColl.ToArray(typeof(VaultRepositoryInfo));
				}
			}
            catch (Exception exc)
            {
                VaultServiceAPISystem.LogException(exc);
                throw new VaultSoapException(exc.Message);
            }

			// The event key is the same text GetRepositoryUserAccessList uses, so entries from
			// both methods appear under one event name.
			logEvent = VaultServiceAPISystem.GetLogEvent("GetRepositoryUserAccessList") + VaultServiceAPISystem.GetErrorString(status);
			VaultServiceAPISystem.LogMessage((VaultLogEntryType)((status == VaultClientException.Success)?VaultLogEntryType.Message:VaultLogEntryType.Error), logEvent);

			if (status != VaultClientException.Success)
			{
				throw new VaultSoapException(status);
			}
			
			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Message, "Admin ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " finished.");

			return status;
		}

		/// <summary>
		/// Assign a user or group access to a repository
		/// </summary>
		/// <param name="nRepID">the target repository id</param>
		/// <param name="nUserIDorGroupID">the target user or group id</param>
		/// <returns>an integer relating to the status</returns>
		[WebMethod(EnableSession=true, 
			 Description="Add a user to a repository")]
		[SoapHeader("_authHdr", Direction=SoapHeaderDirection.In, Required=true)]
		public int AddRepositoryAccess(int nRepID, int nUserIDorGroupID, bool isGroup, VaultRepositoryAccess accessLevel)
		{
			string logEvent = null;
			int nUserID = VaultServiceAPISystem.GetSessionUserID();
			// status starts as NoPermissionForOperation so the admin check can throw it directly.
			// The catch then replaces it with the code the exception carries, so a token failure
			// keeps its own code.
			int status = (int)VaultClientException.NoPermissionForOperation;

			try
			{
				VaultServiceSystem.ValidateToken(_authHdr);
				if (!(bool)Session["SessionAdmin"])
				{
					logEvent = VaultServiceAPISystem.GetErrorString(status);
					VaultServiceAPISystem.LogMessage(VaultLogEntryType.Error, logEvent);
					throw new VaultAuthException(status);
				}
			}
			catch (VaultAuthException exc)
			{
				status = exc.StatusCode;
				logEvent = VaultServiceAPISystem.GetErrorString(status);
				VaultServiceAPISystem.LogMessage(VaultLogEntryType.Error, logEvent);
				throw new VaultAuthException(status);
			}


			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Message, "Admin ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " started.");
			try
			{
				// isGroup tells the API whether nUserIDorGroupID names a group or a user.
				// accessLevel is forwarded unchanged.
				status = VaultAdminServiceAPI.AddRepositoryAccess(nRepID, nUserIDorGroupID, isGroup, accessLevel);
			}
			catch (VaultDbException exc)
			{
				throw new VaultSoapException(exc.StatusCode);
			}

			// The AddRepositoryAccess event line is written before the status test, so both
			// success and failure leave a log entry with the matching level.
			logEvent = VaultServiceAPISystem.GetLogEvent("AddRepositoryAccess") + VaultServiceAPISystem.GetErrorString(status);
			VaultServiceAPISystem.LogMessage((VaultLogEntryType)((status == VaultClientException.Success)?VaultLogEntryType.Message:VaultLogEntryType.Error), logEvent);
			if (status != VaultClientException.Success)
			{
				throw new VaultSoapException(status);
			}
			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Message, "Admin ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " finished.");

			return status;
		}

		/// <summary>
		/// Remove a user's or group's access from a repository
		/// </summary>
		/// <param name="nRepID">the target repositoryid</param>
		/// <param name="nUserIDorGroupID">the target user or group id</param>
		/// <returns>an integer relating to the status</returns>
		[SoapHeader("_authHdr", Direction=SoapHeaderDirection.In, Required=true)]
		[WebMethod(EnableSession=true, 
			 Description="remove a user from a repository")]
		public int RemoveRepositoryAccess(int nRepID, int nUserIDorGroupID, bool isGroup)
		{
			string logEvent = null;

			int nUserID = VaultServiceAPISystem.GetSessionUserID();
			int status = (int)VaultClientException.NoPermissionForOperation;

			try
			{
				VaultServiceSystem.ValidateToken(_authHdr);
				if (!(bool)Session["SessionAdmin"])
				{
					logEvent = VaultServiceAPISystem.GetErrorString(status);
					VaultServiceAPISystem.LogMessage(VaultLogEntryType.Error, logEvent);
					throw new VaultAuthException(status);
				}
			}
			catch (VaultAuthException exc)
			{
				status = exc.StatusCode;
				logEvent = VaultServiceAPISystem.GetErrorString(status);
				VaultServiceAPISystem.LogMessage(VaultLogEntryType.Error, logEvent);
				throw new VaultAuthException(status);
			}


			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Message, "Admin ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " started.");
			try
			{
				// Same id convention as AddRepositoryAccess: isGroup selects group or user for
				// nUserIDorGroupID. No access level is needed for removal.
				status = VaultAdminServiceAPI.RemoveRepositoryAccess(nRepID, nUserIDorGroupID, isGroup);
			}
			catch(VaultDbException exc)
			{
				throw new VaultSoapException(exc.StatusCode);
			}
			logEvent = VaultServiceAPISystem.GetLogEvent("RemoveRepositoryAccess") + VaultServiceAPISystem.GetErrorString(status);
			VaultServiceAPISystem.LogMessage((VaultLogEntryType)((status == VaultClientException.Success)?VaultLogEntryType.Message:VaultLogEntryType.Error), logEvent);
			if (status != VaultClientException.Success)
			{
				throw new VaultSoapException(status);
			}
			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Message, "Admin ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " finished.");

			return status;
		}


        /// <summary>
        /// Adds a new plugin to the server's database
        /// </summary>
        /// <param name="strPluginServerCallbackURL">the url where soap calls should be sent</param>
        /// <param name="strName">a unique name for the plugin</param>
        /// <returns>an integer relating to the status</returns>
        [SoapHeader("_authHdr", Direction = SoapHeaderDirection.In, Required = true)]
        [WebMethod(EnableSession = true, Description = "Add plugin info to the vault database")]
        public int RegisterPluginNotification(string strPluginServerCallbackURL, string strName, UInt64[] arTriggerEvents )
		{
			string logEvent = null;

			int nUserID = VaultServiceAPISystem.GetSessionUserID();
			int status = (int)VaultClientException.NoPermissionForOperation;

			try
			{
				VaultServiceSystem.ValidateToken(_authHdr);
				if (!(bool)Session["SessionAdmin"])
				{
					logEvent = VaultServiceAPISystem.GetErrorString(status);
					VaultServiceAPISystem.LogMessage(VaultLogEntryType.Error, logEvent);
				    throw new VaultAuthException(status);
				}
			}
			catch (VaultAuthException exc)
			{
				status = exc.StatusCode;
				logEvent = VaultServiceAPISystem.GetErrorString(status);
				VaultServiceAPISystem.LogMessage(VaultLogEntryType.Error, logEvent);
				throw new VaultAuthException(status);
			}


			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Message, "Admin ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " started.");
			
			// The API call is not wrapped in a try, so any exception from it propagates unchanged
			// to the web service runtime, which reports it as a SOAP fault. Only the returned
			// status is logged and mapped.
			status = VaultAdminServiceAPI.RegisterPluginNotification(strPluginServerCallbackURL, strName, arTriggerEvents);
			
			logEvent = VaultServiceAPISystem.GetLogEvent("RegisterPluginNotification") + VaultServiceAPISystem.GetErrorString(status);
			VaultServiceAPISystem.LogMessage((VaultLogEntryType)((status == VaultClientException.Success)?VaultLogEntryType.Message:VaultLogEntryType.Error), logEvent);
			if (status != VaultClientException.Success)
			{
				throw new VaultSoapException(status);
			}
			
			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Message, "Admin ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " finished.");

			return status;
		}


        /// <summary>
        /// Sets the trigger events of a plugin in the server's database
        /// </summary>
        /// <param name="strPluginServerCallbackURL">the url where soap calls should be sent</param>
        /// <param name="strName">a unique name for the plugin</param>
        /// <returns>an integer relating to the status</returns>
        [SoapHeader("_authHdr", Direction = SoapHeaderDirection.In, Required = true)]
        [WebMethod(EnableSession = true, Description = "Configure plugin info within the vault database")]
		public int SetPluginNotificationTriggers(string strPluginServerCallbackURL, string strName, UInt64[] arTriggerEvents )
		{
			string logEvent = null;

			int nUserID = VaultServiceAPISystem.GetSessionUserID();
			int status = (int)VaultClientException.NoPermissionForOperation;

			try
			{
				VaultServiceSystem.ValidateToken(_authHdr);
				if (!(bool)Session["SessionAdmin"])
				{
					logEvent = VaultServiceAPISystem.GetErrorString(status);
					VaultServiceAPISystem.LogMessage(VaultLogEntryType.Error, logEvent);
				    throw new VaultAuthException(status);
				}
			}
			catch (VaultAuthException exc)
			{
				status = exc.StatusCode;
				logEvent = VaultServiceAPISystem.GetErrorString(status);
				VaultServiceAPISystem.LogMessage(VaultLogEntryType.Error, logEvent);
				throw new VaultAuthException(status);
			}


			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Message, "Admin ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " started.");
			
			// Takes the same identity pair as RegisterPluginNotification, the callback URL and the
			// name, plus the new trigger list. The trigger list is forwarded as an array of UInt64
			// values.
			status = VaultAdminServiceAPI.SetPluginNotificationTriggers(strPluginServerCallbackURL, strName, arTriggerEvents);
			
			logEvent = VaultServiceAPISystem.GetLogEvent("SetPluginNotificationTriggers") + VaultServiceAPISystem.GetErrorString(status);
			VaultServiceAPISystem.LogMessage((VaultLogEntryType)((status == VaultClientException.Success)?VaultLogEntryType.Message:VaultLogEntryType.Error), logEvent);
			if (status != VaultClientException.Success)
			{
				throw new VaultSoapException(status);
			}
			
			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Message, "Admin ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " finished.");

			return status;
		}


        /// <summary>
        /// Removes a plugin from the server's database
        /// </summary>
        /// <param name="strPluginServerCallbackURL">the url where soap calls should be sent</param>
        /// <param name="strName">a unique name for the plugin</param>
        /// <returns>an integer relating to the status</returns>
        [SoapHeader("_authHdr", Direction = SoapHeaderDirection.In, Required = true)]
        [WebMethod(EnableSession = true, Description = "Remove plugin info to the vault database")]
		public int UnregisterPluginNotification(string strPluginServerCallbackURL, string strName)
		{
			string logEvent = null;

			int nUserID = VaultServiceAPISystem.GetSessionUserID();
			int status = (int)VaultClientException.NoPermissionForOperation;

			try
			{
				VaultServiceSystem.ValidateToken(_authHdr);
				if (!(bool)Session["SessionAdmin"])
				{
					logEvent = VaultServiceAPISystem.GetErrorString(status);
					VaultServiceAPISystem.LogMessage(VaultLogEntryType.Error, logEvent);
					throw new VaultAuthException(status);
				}
			}
			catch (VaultAuthException exc)
			{
				status = exc.StatusCode;
				logEvent = VaultServiceAPISystem.GetErrorString(status);
				VaultServiceAPISystem.LogMessage(VaultLogEntryType.Error, logEvent);
				throw new VaultAuthException(status);
			}


			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Message, "Admin ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " started.");
			
			// The plugin is identified by the callback URL and name pair. As with registration,
			// exceptions from the API are not caught here.
			status = VaultAdminServiceAPI.UnregisterPluginNotification(strPluginServerCallbackURL, strName);
			
			logEvent = VaultServiceAPISystem.GetLogEvent("UnregisterPluginNotification") + VaultServiceAPISystem.GetErrorString(status);
			VaultServiceAPISystem.LogMessage((VaultLogEntryType)((status == VaultClientException.Success)?VaultLogEntryType.Message:VaultLogEntryType.Error), logEvent);
			if (status != VaultClientException.Success)
			{
				throw new VaultSoapException(status);
			}
			
			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Message, "Admin ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " finished.");

			return status;
		}


        /// <summary>
        /// Registers an external source item (usually related to an integration item.)
        /// </summary>
        /// <param name="source">the name of the source</param>
        /// <returns>an integer relating to the status</returns>
        [SoapHeader("_authHdr", Direction = SoapHeaderDirection.In)]
        [WebMethod(EnableSession = true, Description = "Remove plugin info to the vault database")]
		public int AddExternalSource(ref VaultExternalSource source)
		{
			string logEvent = null;

			int nUserID = VaultServiceAPISystem.GetSessionUserID();
			int status = (int)VaultClientException.NoPermissionForOperation;

			try
			{
				// The header attribute on this method omits Required=true. A request may arrive
				// without the header, and _authHdr is then null when passed to ValidateToken.
				VaultServiceSystem.ValidateToken(_authHdr);
				if (!(bool)Session["SessionAdmin"])
				{
					logEvent = VaultServiceAPISystem.GetErrorString(status);
					VaultServiceAPISystem.LogMessage(VaultLogEntryType.Error, logEvent);
					throw new VaultAuthException(status);
				}
			}
			catch (VaultAuthException exc)
			{
				status = exc.StatusCode;
				logEvent = VaultServiceAPISystem.GetErrorString(status);
				VaultServiceAPISystem.LogMessage(VaultLogEntryType.Error, logEvent);
				throw new VaultAuthException(status);
			}
			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Message, "Admin ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " started.");
			// This calls VaultServiceAPI rather than the admin API. source is passed by reference,
			// so whatever the API writes into it is returned to the client.
			status = VaultServiceAPI.AddOrEditExternalSource(ref source);
			
			if (status != VaultClientException.Success)
			{
				throw new VaultSoapException(status);
			}
			
			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Message, "Admin ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " finished.");

			return status;
		}
		#endregion

		#region Server functionality

        /// <summary>
        /// Get the RSA public key for the server.
        /// </summary>
		[SoapHeader("_authHdr", Direction=SoapHeaderDirection.In, Required=true)]
		[WebMethod(EnableSession=true, Description="Get the public key for the server.")]
		public int GetPublicKey(ref byte[] publicKey, ref byte[] exponent)
		{
			// No token or admin check is made in this method body. The status and both byte arrays
			// come straight from VaultServiceAPISystem.GetPublicKey.
			return VaultServiceAPISystem.GetPublicKey(ref publicKey, ref exponent);
		}

        /// <summary>
        /// Get the objids array, the txids array and the branch objids and txids array
        /// of an objid and tx.
        /// </summary>
		[SoapHeader("_authHdr", Direction=SoapHeaderDirection.In, Required=true)]
		[WebMethod(EnableSession=true, Description="Retrieve folder objects, txids, and 'top level branch info' for folder export.")]
		public int GetInfoForFolderExport(int nRepID, long nTxID, long nFolderObjID, bool bGetDeletedItems, 
											out long[] arObjIDs, out VaultFolderExportTxInfo[] arTxIDs, out string[][] arBranchObjIDsTxIDs)
		{
			string logEvent = null;			

			int nUserID = VaultServiceAPISystem.GetSessionUserID();
			int status = (int)VaultClientException.NoPermissionForOperation;

			// The out arrays get empty defaults before validation. The API call below then assigns
			// all three through its own out parameters.
			arObjIDs = new long[0];
			arTxIDs = new VaultFolderExportTxInfo[0];
			arBranchObjIDsTxIDs	= null;

			try
			{
				VaultServiceSystem.ValidateToken(_authHdr);
				if (!(bool)Session["SessionAdmin"])
				{
					logEvent = VaultServiceAPISystem.GetErrorString(status);
					VaultServiceAPISystem.LogMessage(VaultLogEntryType.Error, logEvent);
					throw new VaultAuthException(status);
				}
			}
			catch (VaultAuthException exc)
			{
				status = exc.StatusCode;
				logEvent = VaultServiceAPISystem.GetErrorString(status);
				VaultServiceAPISystem.LogMessage(VaultLogEntryType.Error, logEvent);
				throw new VaultAuthException(status);
			}

			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Message, "Admin ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " started.");
			// The session user id is passed with the repository, transaction, folder object and
			// deleted-items flag. Exceptions from this call are not caught here.
			status = VaultAdminServiceAPI.GetInfoForFolderExport(nUserID, nRepID, nTxID, nFolderObjID, bGetDeletedItems, out arObjIDs, out arTxIDs, out arBranchObjIDsTxIDs);

			logEvent = VaultServiceAPISystem.GetLogEvent("GetInfoForFolderExport") + VaultServiceAPISystem.GetErrorString(status);
			VaultServiceAPISystem.LogMessage((VaultLogEntryType)((status == VaultClientException.Success)?VaultLogEntryType.Message:VaultLogEntryType.Error), logEvent);
			if (status != VaultClientException.Success)
			{
				throw new VaultSoapException(status);
			}
			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Message, "Admin ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " finished.");

			return status;
		}


        /// <summary>
        /// Get the repository changes between two txs as an object (as a delta).  Without recursion.
        /// </summary>
		[SoapHeader("_authHdr", Direction=SoapHeaderDirection.In, Required=true)]
		[WebMethod(EnableSession=true, Description="Get a delta describing the changes made for two given revisions based on what folder export needs.")]
		public int GetRepositoryDeltaForFolderExport(int nRepID, long nBaseRevision, long nTargetRevision, out VaultRepositoryDelta rd)
		{
			string logEvent = null;
			int status = 1005;
			rd = null;

			try
			{
				// Only the token is checked inside this try. The admin test below does not throw,
				// so a non-admin gets past this point.
				VaultServiceSystem.ValidateToken(_authHdr);
			}
			catch (VaultAuthException exc)
			{
				logEvent = VaultServiceAPISystem.GetErrorString(exc.StatusCode);
				VaultServiceAPISystem.LogMessage(VaultLogEntryType.Error, logEvent);
				throw new VaultSoapException(exc.StatusCode);
			}

			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Message, "Admin ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " started.");

			//Get the session id for effecient varification calls
			VaultServiceAPISystem.GetSessionUserID(); 
			bool bIsSessionAdmin = false;

			// A missing SessionAdmin entry is read as false instead of being unboxed, so this
			// method does not fail on a session that lacks the flag.
			if (Session["SessionAdmin"] != null)
				bIsSessionAdmin = (bool)Session["SessionAdmin"];

			// A non-admin skips the API entirely. status keeps its starting value 1005, which is
			// logged as an error and thrown below, so non-admins still get a fault, only with code
			// 1005 instead of NoPermissionForOperation.
			if (bIsSessionAdmin) //Have to check like this to support unit tests
			{
				try 
				{
					VaultServiceAPISystem.LogMessage(VaultLogEntryType.Message, "Getting Vault Folder Export delta -> Rep ID: " + nRepID.ToString() + 
						" Base: " + nBaseRevision.ToString() + " Target: " + nTargetRevision.ToString());

					// Session.SessionID is passed with the repository and the two revision
					// numbers. The delta comes back through the out parameter rd.
					status = VaultAdminServiceAPI.GetFolderExportRepositoryDelta(Session.SessionID, nRepID, nBaseRevision, nTargetRevision, out rd);
				}
				catch (VaultDbException exc)
				{
					status = exc.StatusCode;
					logEvent = VaultServiceAPISystem.GetErrorString(exc.StatusCode);
					VaultServiceAPISystem.LogMessage(VaultLogEntryType.Error, logEvent);
					throw new VaultSoapException(exc.StatusCode);
				}
				catch(VaultTreeException exc)
				{
					// Tree errors and other exceptions are logged in full through LogException and
					// rethrown carrying only the message. A database exception keeps its status
					// code instead.
					status = 1008;
					VaultServiceAPISystem.LogException(exc);
					throw new VaultSoapException(exc.Message);
				}
				catch(Exception exc)
				{
					status = 1108;
					VaultServiceAPISystem.LogException(exc);
					throw new VaultSoapException(exc.Message);
				}
			}

			logEvent = VaultServiceAPISystem.GetLogEvent("GetFolderExportRepositoryDelta") + VaultServiceAPISystem.GetErrorString(status);
			VaultServiceAPISystem.LogMessage(status == (int)VaultClientException.Success ? VaultLogEntryType.Message : VaultLogEntryType.Error, logEvent);
			if (status != (int)VaultClientException.Success)
			{
				throw new VaultSoapException(status);
			}

			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Message, "Admin ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " finished.");
			return status;
		}


        /// <summary>
        /// Get the promotions made to a labelid.
        /// </summary>
		[SoapHeader("_authHdr", Direction=SoapHeaderDirection.In, Required=true)]
		[WebMethod(EnableSession=true, Description="Get the promotions made to the requested label's id.")]
		public int GetLabelPromotionsForFolderExport(int nRepID, long nLabelID, out VaultLabelPromotion[] vlpPromotions)
		{
			string logEvent = null;
			int status = 1005;
			vlpPromotions = null;

			try
			{
				VaultServiceSystem.ValidateToken(_authHdr);
			}
			catch (VaultAuthException exc)
			{
				logEvent = VaultServiceAPISystem.GetErrorString(exc.StatusCode);
				VaultServiceAPISystem.LogMessage(VaultLogEntryType.Error, logEvent);
				throw new VaultSoapException(exc.StatusCode);
			}

			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Message, "Admin ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " started.");

			//Get the session id for effecient varification calls
			VaultServiceAPISystem.GetSessionUserID(); 
			bool bIsSessionAdmin = false;

			if (Session["SessionAdmin"] != null)
				bIsSessionAdmin = (bool)Session["SessionAdmin"];

			// Same soft admin gate as the delta method: a non-admin leaves status at 1005 and ends
			// in a fault.
			if (bIsSessionAdmin) //Have to check like this to support unit tests
			{
				try 
				{
					VaultServiceAPISystem.LogMessage(VaultLogEntryType.Message, "Getting Label Promotions -> Rep ID: " + nRepID.ToString() + " LabelID: " + nLabelID.ToString());
		
					ArrayList arrPromotions = null;
					// The promotions come back as an untyped ArrayList and are copied into a typed
					// array only on Success. Otherwise vlpPromotions stays null.
					status = VaultAdminServiceAPI.GetLabelPromotions(nRepID, nLabelID, out arrPromotions);
					if (status == (int)VaultClientException.Success)
						vlpPromotions = (VaultLabelPromotion[])arrPromotions.ToArray(typeof(VaultLabelPromotion));

				}
				catch (VaultDbException exc)
				{
					status = exc.StatusCode;
					logEvent = VaultServiceAPISystem.GetErrorString(exc.StatusCode);
					VaultServiceAPISystem.LogMessage(VaultLogEntryType.Error, logEvent);
					throw new VaultSoapException(exc.StatusCode);
				}
				catch(VaultTreeException exc)
				{
					status = 1008;
					VaultServiceAPISystem.LogException(exc);
					throw new VaultSoapException(exc.Message);
				}
				catch(Exception exc)
				{
					status = 1108;
					VaultServiceAPISystem.LogException(exc);
					throw new VaultSoapException(exc.Message);
				}
			}

			// The event key logged here is GetFolderExportRepositoryDelta, the same text the delta
			// method uses.
			logEvent = VaultServiceAPISystem.GetLogEvent("GetFolderExportRepositoryDelta") + VaultServiceAPISystem.GetErrorString(status);
			VaultServiceAPISystem.LogMessage(status == (int)VaultClientException.Success ? VaultLogEntryType.Message : VaultLogEntryType.Error, logEvent);
			if (status != (int)VaultClientException.Success)
			{
				throw new VaultSoapException(status);
			}

			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Message, "Admin ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " finished.");
			return status;
		}


        /// <summary>
        /// Open the query on the server based on the specified parameters to get labels in the form of the folder export
        /// object format to promote.
        /// </summary>
		[SoapHeader("_authHdr", Direction=SoapHeaderDirection.In, Required=true)]
		[WebMethod( EnableSession=true, Description="Open a query on the server for labels")]
		public int BeginLabelQueryForFolderExport(int nRepID, short nLabelTreeType, string strItemPath, long nObjID, bool bGetRecursive, 
													bool bGetInherited, ushort nObjTypeFlags, long nRowLimit, 
													out long nRowsRetrieved, out long nRowsRetrievedRecursive, out string strQryToken)
		{
			string logEvent = string.Empty;
			int status = 1005;

			try
			{
				VaultServiceSystem.ValidateToken(_authHdr);
				if (!(bool)Session["SessionAdmin"])
					throw new VaultAuthException(VaultClientException.NoPermissionForOperation);
			}
			catch (VaultAuthException exc)
			{
				logEvent = VaultServiceAPISystem.GetErrorString(exc.StatusCode);
				VaultServiceAPISystem.LogMessage(VaultLogEntryType.Error, logEvent);
				throw new VaultSoapException(exc.StatusCode);
			}


			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Message, "Admin ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " started.");

			// The query is opened against Session.SessionID and the session user id, and its token
			// comes back in strQryToken. nRowLimit and the filters are forwarded unchanged, and
			// the two row counts are reported through out parameters.
			status = VaultServiceAPI.BeginLabelQuery( Session.SessionID, nRepID, VaultServiceAPISystem.GetSessionUserID(), nLabelTreeType, 
														strItemPath, nObjID, bGetRecursive, bGetInherited, 
														nObjTypeFlags, nRowLimit, 
														out nRowsRetrieved, out nRowsRetrievedRecursive, out strQryToken );
			
			logEvent = VaultServiceAPISystem.GetLogEvent("BeginLabelQuery") + VaultServiceAPISystem.GetErrorString(status);
			VaultServiceAPISystem.LogMessage((VaultLogEntryType)((status == VaultClientException.Success)?VaultLogEntryType.Message:VaultLogEntryType.Error), logEvent);
			
			if (status != VaultClientException.Success)
			{
				throw new VaultSoapException(status);
			}
			
			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Message, "Admin ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " finished.");

			return status;
		}


        /// <summary>
        /// Promote a set of labels that have already been pushed down to the server
        /// </summary>
		[SoapHeader("_authHdr", Direction=SoapHeaderDirection.In, Required=true)]
		[WebMethod(EnableSession=true, Description="Label Promotion from Folder Import")]
		public int PromoteLabelItemsForFolderImport(int nRepID, string strItemPath, long nLabelID, string strLabelName, VaultLabelPromotionItem[] vlpi, ref VaultDateTime dtLastChange, out int nIdxFailed, out string strRootPathConflict)
		{
			//Set out vars
			nIdxFailed = -1;
			strRootPathConflict = string.Empty;

			string logEvent = null;
			int status = 1005;

			try
			{
				VaultServiceSystem.ValidateToken(_authHdr);
				if (!(bool)Session["SessionAdmin"])
					throw new VaultAuthException(VaultClientException.NoPermissionForOperation);
			}
			catch (VaultAuthException exc)
			{
				logEvent = VaultServiceAPISystem.GetErrorString(exc.StatusCode);
				VaultServiceAPISystem.LogMessage(VaultLogEntryType.Error, logEvent);
				throw new VaultSoapException(exc.StatusCode);
			}


			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Message, "Admin ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " started.");
	
			int nUserID = VaultServiceAPISystem.GetSessionUserID(); 
			// The item path, label id, name and promotion items are forwarded with the fixed
			// arguments false, VaultDate.EmptyDate() and false. dtLastChange travels by reference.
			// A non-success status is logged as an error but returned, not thrown, so the client
			// reads nIdxFailed and strRootPathConflict together with that status.
			status = VaultServiceAPI.PromoteLabelItems(nUserID, nRepID, strItemPath, false, nLabelID, strLabelName, vlpi, VaultDate.EmptyDate(), false, 
														ref dtLastChange, out nIdxFailed, out strRootPathConflict);
			logEvent = VaultServiceAPISystem.GetLogEvent("PromoteLabelItems") + VaultServiceAPISystem.GetErrorString(status);
			VaultServiceAPISystem.LogMessage((VaultLogEntryType)((status == VaultClientException.Success)?VaultLogEntryType.Message:VaultLogEntryType.Error), logEvent);

			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Message, "Admin ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " finished.");

			return status;
		}


        /// <summary>
        /// Get the folder info for objects from the tree for the
        /// client to use to fill the txid array on the client.
        /// Go from tree obj ids to even get deleted items.
        /// </summary>
		[SoapHeader("_authHdr", Direction=SoapHeaderDirection.In, Required=true)]
		[WebMethod(EnableSession=true, Description="Retrieve folder objects and txids for folder export.")]
		public int GetInfoForIndirectFoldersExport(int nRepID, long nTxID, long[] arFolderObjIDs,
											out VaultFolderExportTxInfo[] arTxIDs, out string[][] arBranchObjIDsTxIDs)
		{
			string logEvent = null;			

			int nUserID = VaultServiceAPISystem.GetSessionUserID();
			int status = (int)VaultClientException.NoPermissionForOperation;

			arTxIDs = new VaultFolderExportTxInfo[0];
			arBranchObjIDsTxIDs	= null;

			try
			{
				VaultServiceSystem.ValidateToken(_authHdr);
				if (!(bool)Session["SessionAdmin"])
				{
					logEvent = VaultServiceAPISystem.GetErrorString(status);
					VaultServiceAPISystem.LogMessage(VaultLogEntryType.Error, logEvent);
					throw new VaultAuthException(status);
				}
			}
			catch (VaultAuthException exc)
			{
				status = exc.StatusCode;
				logEvent = VaultServiceAPISystem.GetErrorString(status);
				VaultServiceAPISystem.LogMessage(VaultLogEntryType.Error, logEvent);
				throw new VaultAuthException(status);
			}

			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Message, "Admin ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " started.");
			// Unlike GetInfoForFolderExport, the caller supplies the folder object ids as an
			// array. Only the transaction info and branch arrays come back.
			status = VaultAdminServiceAPI.GetInfoForIndirectFoldersExport(nUserID, nRepID, nTxID, arFolderObjIDs, out arTxIDs, out arBranchObjIDsTxIDs);
			
			logEvent = VaultServiceAPISystem.GetLogEvent("GetInfoForFolderExport") + VaultServiceAPISystem.GetErrorString(status);
			VaultServiceAPISystem.LogMessage((VaultLogEntryType)((status == VaultClientException.Success)?VaultLogEntryType.Message:VaultLogEntryType.Error), logEvent);

			if (status != VaultClientException.Success)
			{
				throw new VaultSoapException(status);
			}
			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Message, "Admin ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " finished.");

			return status;
		}


        /// <summary>
        /// GetInfoForFolderExport uses GetObjVerIDsByObjID to find a list of items.
        /// have a secondary function... use this function to find the first parent path.
        /// </summary>
		[SoapHeader("_authHdr", Direction=SoapHeaderDirection.In, Required=true)]
		[WebMethod(EnableSession=true, Description="Get a branch delta from baseline nothing")]
		public int GetParentPathsFromFolderEntriesByObjVerID(int nRepID, long nObjVerID, long nTxID, out VaultFolderDelta[] vfDeltas)
		{
			string logEvent = null;
			int status = 1005;
			vfDeltas = null;

			// do low level init stuff
			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Message, "VaultAdminService::GetParentPathsFromFolderEntries() started.");

			VaultServiceAPISystem.GetSessionUserID();
			// status is set to NoPermissionForOperation before the checks, so a failed admin test
			// can throw it directly.
			status = (int)VaultClientException.NoPermissionForOperation;

			//Do security
			try
			{
				VaultServiceSystem.ValidateToken(_authHdr);
				if (!(bool)Session["SessionAdmin"])
				{
					logEvent = VaultServiceAPISystem.GetErrorString(status);
					VaultServiceAPISystem.LogMessage(VaultLogEntryType.Error, logEvent);
					throw new VaultAuthException(status);
				}
			}
			catch (VaultAuthException exc)
			{
				status = exc.StatusCode;
				logEvent = VaultServiceAPISystem.GetErrorString(status);
				VaultServiceAPISystem.LogMessage(VaultLogEntryType.Error, logEvent);
				throw new VaultAuthException(status);
			}


			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Message, "Admin ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " started.");
			try 
			{
				// The second argument is fixed at zero from this entry point. nObjVerID and nTxID
				// are forwarded as given.
				status = VaultAdminServiceAPI.GetParentPathsFromFolderEntries(nRepID, (long)0, nObjVerID, nTxID, out vfDeltas);
			}
			catch (VaultDbException exc)
			{
				status = exc.StatusCode;

			} 
			catch (Exception exc) 
			{
				// A non-database exception is logged but not rethrown. status then still holds
				// NoPermissionForOperation from above, so the check below throws a
				// VaultSoapException with that code.
				VaultServiceAPISystem.LogException(exc);
			}
			logEvent = VaultServiceAPISystem.GetLogEvent("GetParentPathsFromFolderEntries") + VaultServiceAPISystem.GetErrorString(status);
			VaultServiceAPISystem.LogMessage((VaultLogEntryType)((status == VaultClientException.Success)?VaultLogEntryType.Message:VaultLogEntryType.Error), logEvent);
			if (status != VaultClientException.Success)
			{
				throw new VaultSoapException(status);
			}
			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Message, "Admin ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " finished.");

			return status;

		}


        /// <summary>
        /// Gets VaultTxDetailHistoryItems from the tables for a given transaction
        /// </summary>
		[SoapHeader("_authHdr", Direction=SoapHeaderDirection.In, Required=true)]
		[WebMethod(EnableSession=true, Description="Get the detail about a repository's transaction")]
		public int GetTxItemDetailForFolderExport(int nRepID, long nTxID, out int nTxUserID, out string strTxUserLogin, out string strChangeSetComment, out VaultTxDetailHistoryItem[] vtdhiItems)
		{
			//Terminating error condition
			int status = 1005;
			string strLogEvent = string.Empty;
			VaultTxDetailHistoryItemColl colTxDetailItems = null;

			//out var init
			nTxUserID = 0;
			strTxUserLogin = strChangeSetComment = string.Empty;
			vtdhiItems = null;

			//Do security
			try
			{
				VaultServiceSystem.ValidateToken(_authHdr);
			}
			catch (VaultAuthException exc)
			{
				strLogEvent = VaultServiceAPISystem.GetErrorString(exc.StatusCode);
				VaultServiceAPISystem.LogMessage(VaultLogEntryType.Error, strLogEvent);
				// A token failure here is rethrown using the exception's message rather than its
				// status code.
				throw new VaultSoapException(exc.Message);
			}


			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Message, "Admin ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " started.");
	
			int nUserID = VaultServiceAPISystem.GetSessionUserID();

			//Get the session id for effecient varification calls
			bool bIsSessionAdmin = false;

			if (Session["SessionAdmin"] != null)
				bIsSessionAdmin = (bool)Session["SessionAdmin"];

			// Non-admins skip the lookup. status stays 1005, and the method ends with that fault
			// after logging it as an error.
			if (bIsSessionAdmin) //Have to check like this to support unit tests
			{
				//Init terminating vars
				VaultDateTime dtLastChange = VaultDate.EmptyDate();
				VaultDateTime dtTxDate = VaultDate.EmptyDate();

				// bIsSessionAdmin is always true at this point. dtLastChange and dtTxDate come
				// back from the API but are not passed on to the client.
				status = VaultServiceAPI.GetTxItemDetail(bIsSessionAdmin, nRepID, nUserID, nTxID, out dtLastChange, out dtTxDate, 
					out nTxUserID, out strTxUserLogin, out strChangeSetComment, out colTxDetailItems );

				// vtdhiItems stays null unless the lookup succeeds and yields a collection.
				if((status == VaultClientException.Success) && (colTxDetailItems != null))
					vtdhiItems = (VaultTxDetailHistoryItem[])colTxDetailItems.ToArray( typeof(VaultTxDetailHistoryItem) );
			}

			strLogEvent = VaultServiceAPISystem.GetLogEvent("GetTxItemDetail") + VaultServiceAPISystem.GetErrorString(status);
			VaultServiceAPISystem.LogMessage((VaultLogEntryType)((status == VaultClientException.Success)?VaultLogEntryType.Message:VaultLogEntryType.Error), strLogEvent);
			
			if (status != VaultClientException.Success)
			{
				throw new VaultSoapException(status);
			}

			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Message, "Admin ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " finished.");

			return status;
		}

        /// <summary>
        /// Create a new integration definition
        /// </summary>
		/// <param name="nIntegID">the id of the new integration</param>
		[SoapHeader("_authHdr", Direction=SoapHeaderDirection.In, Required=true)]
		[WebMethod(EnableSession=true, Description="Add a definition for integration of a 3rd-party tool")]
        public int AddIntegration(int nTypeID, int nRepID, string strConnectString, bool bActive, bool bReadOnly, ref int nIntegID)
		{
			int status = 1005;

			try
			{
				VaultServiceSystem.ValidateToken(_authHdr);
				if (!(bool)Session["SessionAdmin"])
					throw new VaultAuthException(VaultClientException.NoPermissionForOperation);
			}
			catch (VaultAuthException exc)
			{
				VaultServiceAPISystem.LogMessage(VaultLogEntryType.Error, VaultServiceAPISystem.GetErrorString(exc.StatusCode));
				throw new VaultSoapException(exc.StatusCode);
			}

			// The started line uses the prefix "ASMX:" while the finished line uses "Admin ASMX:",
			// so a log search on one prefix does not find both.
			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Message, "ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " started.");

			// nIntegID is set to -1 before the call. The API assigns it through its out parameter,
			// and the ref parameter returns the new id to the client.
			nIntegID = -1;
			
			try
			{
				status = VaultAdminServiceAPI.AddIntegration(nTypeID, nRepID, strConnectString, bActive, bReadOnly, out nIntegID);
			}
			catch (VaultDbException exc)
			{
				VaultServiceAPISystem.LogMessage(VaultLogEntryType.Error, VaultServiceAPISystem.GetErrorString(exc.StatusCode));
				throw new VaultSoapException(exc.StatusCode);
			}
			
			// A non-success status is logged at Error level and thrown here, so the summary line
			// below is reached only on Success.
			if (status != VaultClientException.Success)
			{
				VaultServiceAPISystem.LogMessage(VaultLogEntryType.Error, VaultServiceAPISystem.GetErrorString(status));
				throw new VaultSoapException(status);
			}

			string strEvent = "AddIntegration returned:  " + VaultServiceAPISystem.GetErrorString(status);
			VaultServiceAPISystem.LogMessage((VaultLogEntryType)((status == VaultClientException.Success)?VaultLogEntryType.Message:VaultLogEntryType.Error), strEvent);
			if (status != VaultClientException.Success)
			{
				throw new VaultSoapException(status);
			}

			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Message, "Admin ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " finished.");

			return status;
		}

        /// <summary>
        /// Edit an existing integration defininition
        /// </summary>
        [SoapHeader("_authHdr", Direction=SoapHeaderDirection.In, Required=true)]
		[WebMethod(EnableSession=true, Description="Edit an existing definition for integration of a 3rd-party tool")]
		public int EditIntegration(int nIntegrationID, string strConnectString, bool bActive, bool bReadOnly, ref bool bSuccess)
		{
			int status = 1005;

			try
			{
				VaultServiceSystem.ValidateToken(_authHdr);
				if (!(bool)Session["SessionAdmin"])
					throw new VaultAuthException(VaultClientException.NoPermissionForOperation);
			}
			catch (VaultAuthException exc)
			{
				VaultServiceAPISystem.LogMessage(VaultLogEntryType.Error, VaultServiceAPISystem.GetErrorString(exc.StatusCode));
				throw new VaultSoapException(exc.StatusCode);
			}

			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Message, "ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " started.");

			// bSuccess defaults to false and is then set by the API. Both it and the status are
			// sent back, and bSuccess is reported separately from the status code.
			bSuccess = false;

			try
			{
				status = VaultAdminServiceAPI.EditIntegration(nIntegrationID, strConnectString, bActive, bReadOnly, out bSuccess);
			}
			catch (VaultDbException exc)
			{
				VaultServiceAPISystem.LogMessage(VaultLogEntryType.Error, VaultServiceAPISystem.GetErrorString(exc.StatusCode));
				throw new VaultSoapException(exc.StatusCode);
			}
			
			if (status != VaultClientException.Success)
			{
				VaultServiceAPISystem.LogMessage(VaultLogEntryType.Error, VaultServiceAPISystem.GetErrorString(status));
				throw new VaultSoapException(status);
			}

			string strEvent = "EditIntegration returned:  " + VaultServiceAPISystem.GetErrorString(status);
			VaultServiceAPISystem.LogMessage((VaultLogEntryType)((status == VaultClientException.Success)?VaultLogEntryType.Message:VaultLogEntryType.Error), strEvent);
			if (status != VaultClientException.Success)
			{
				throw new VaultSoapException(status);
			}

			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Message, "Admin ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " finished.");
			
			return status;
		}

		/// <summary>
		/// Delete an existing integration definition
		/// </summary>
		/// <param name="bSuccess">true iff we deleted a definition</param>
		[SoapHeader("_authHdr", Direction=SoapHeaderDirection.In, Required=true)]
		[WebMethod(EnableSession=true, Description="Delete an existing definition for integration of a 3rd-party tool")]
		public int DeleteIntegration(int nIntegrationID, ref bool bSuccess)
		{
			int status = 1005;

			try
			{
				VaultServiceSystem.ValidateToken(_authHdr);
				if (!(bool)Session["SessionAdmin"])
					throw new VaultAuthException(VaultClientException.NoPermissionForOperation);
			}
			catch (VaultAuthException exc)
			{
				VaultServiceAPISystem.LogMessage(VaultLogEntryType.Error, VaultServiceAPISystem.GetErrorString(exc.StatusCode));
				throw new VaultSoapException(exc.StatusCode);
			}

			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Message, "ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " started.");

			bSuccess = false;

			try
			{
				// bSuccess reports whether a definition was removed, separately from the status. A
				// non-success status still ends in a fault before it is returned.
				status = VaultAdminServiceAPI.DeleteIntegration(nIntegrationID, out bSuccess);
			}
			catch (VaultDbException exc)
			{
				VaultServiceAPISystem.LogMessage(VaultLogEntryType.Error, VaultServiceAPISystem.GetErrorString(exc.StatusCode));
				throw new VaultSoapException(exc.StatusCode);
			}
			
			if (status != VaultClientException.Success)
			{
				VaultServiceAPISystem.LogMessage(VaultLogEntryType.Error, VaultServiceAPISystem.GetErrorString(status));
				throw new VaultSoapException(status);
			}

			string strEvent = "DeleteIntegration returned:  " + VaultServiceAPISystem.GetErrorString(status);
			VaultServiceAPISystem.LogMessage((VaultLogEntryType)((status == VaultClientException.Success)?VaultLogEntryType.Message:VaultLogEntryType.Error), strEvent);
			if (status != VaultClientException.Success)
			{
				throw new VaultSoapException(status);
			}

			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Message, "Admin ASMX: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " finished.");


			return status;
		}
		
		#endregion

	}
}
