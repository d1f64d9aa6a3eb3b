using System;
using System.Net;
using VaultLib;

namespace VaultClientNetLib
{
	/// <summary>
	/// A connection to the version control server and its work item tracker: the login, whose
	/// session the tracker's service is handed, and the repositories.
	/// </summary>
	public partial class VaultConnection
	{
		private ClientService.VaultService _vaultService;
		private ServerAdmin.VaultAdminService _adminService;
		private DragnetService.DragnetWebService _dragnetService;

		/// <summary>
		/// The client of VaultService.asmx, for its calls that the connection doesn't wrap.
		/// </summary>
		public ClientService.VaultService VaultService
		{
			get { return _vaultService; }
		}

		/// <summary>
		/// Logs in to the server at strServerUrl (e.g. http://host:8380/VaultService) as a client
		/// or as the admin; the tracker at the server's host (/VaultPro) then takes the session.
		/// Returns the server's status; a server that can't be reached throws its message.
		/// </summary>
		public int Login(string strServerUrl, string strUser, string strPassword, AccessLevelType access)
		{
			LastAttemptedConnection = strServerUrl;
			string strBase = strServerUrl.TrimEnd('/') + "/";
			string strToken = null;
			int nRet;
			try
			{
				if (access == AccessLevelType.Admin)
				{
					_adminService = new ServerAdmin.VaultAdminService { Url = strBase + "VaultAdminService.asmx", CookieContainer = new CookieContainer(), Timeout = _servicerequestTimeout };
					nRet = _adminService.Login(Dns.GetHostName(), false, strUser, strPassword, string.Empty, ref strToken);
					_adminService.VaultAuthValue.Token = strToken;
				}
				else
				{
					_vaultService = new ClientService.VaultService { Url = strBase + "VaultService.asmx", Timeout = _servicerequestTimeout };
					nRet = _vaultService.Login(Dns.GetHostName(), false, strUser, strPassword, string.Empty, ref strToken);
					_vaultService.VaultAuthValue = new VaultAuth(strToken);
				}
			}
			catch (WebException e)
			{
				throw new Exception(GetNoServerMessage(e));
			}
			if (nRet == VaultClientException.Success)
			{
				Uri server = new Uri(strBase);
				_strDragnetServiceBase = server.GetLeftPart(UriPartial.Authority) + "/" + Brander.VirtualWorkItemDirName;
				_dragnetService = new DragnetService.DragnetWebService { Url = _strDragnetServiceBase + "/DragnetWebService.asmx", CookieContainer = new CookieContainer(), Timeout = _servicerequestTimeout };
				_dragnetService.VaultAuthValue.VaultSessionID = strToken;
			}
			return nRet;
		}

		/// <summary>
		/// The repositories the login may see.
		/// </summary>
		public VaultRepositoryInfo[] ListRepositories()
		{
			VaultRepositoryInfo[] reps = null;
			try
			{
				if (_adminService != null)
					_adminService.GetRepositories(ref reps);
				else
					_vaultService.GetRepositories(ref reps);
			}
			catch (WebException e)
			{
				throw new Exception(GetNoServerMessage(e));
			}
			return reps ?? new VaultRepositoryInfo[0];
		}

		private string GetNoServerMessage(WebException e)
		{
			return string.Format("Unable to connect to {0}. No server was found at the specified URL. {1}", LastAttemptedConnection, e.Message);
		}
	}
}
