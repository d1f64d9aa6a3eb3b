using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Resources;
using System.Security.Cryptography;
using System.Text;
using System.Web.SessionState;
using VaultLib;
using VaultServiceBase;
using VaultServiceSQL;
using VaultLib.WebProvider;
using Vault;

namespace VaultServiceAPILib
{
	/// <summary>
	/// The server's own services: settings, the log, status texts, database connections, the
	/// login of sessions and the server's RSA key.
	/// Settings (Web.config): connection strings "sgmaster" and "sgvault"; appSettings
	/// "LogFile" (no log when absent) and "LogLevel" (a VaultLogEntryType name, default
	/// Information).
	/// </summary>
	public sealed class VaultServiceAPISystem
	{
		private static readonly object _logLock = new object();
		private static readonly RSACryptoServiceProvider _rsa = new RSACryptoServiceProvider(1024);

		private static readonly Dictionary<int, string> _errors = new Dictionary<int, string> {
			{ VaultClientException.Success, "Success" },
			{ VaultClientException.InvalidLogin, "Invalid user name or password" },
			{ VaultClientException.NotLoggedIn, "The session is not logged in" },
			{ VaultClientException.InactiveUser, "The user is inactive" },
			{ VaultClientException.Fail, "Failure" },
			{ VaultClientException.TreeError, "The repository tree could not be read" },
			{ VaultClientException.SessionLost, "The server lost the session; log in again" },
			{ VaultClientException.NoPermissionForOperation, "No permission for this operation" },
			{ VaultClientException.ObjectNotFound, "No such object" },
			{ VaultClientException.InvalidRepository, "No such repository" },
			{ VaultClientException.DuplicateName, "The name is already used" },
			{ VaultClientException.InvalidSerialNumber, "The serial number is not valid" },
			{ VaultClientException.DatabaseError, "Database error" },
			{ VaultClientException.ServerError, "Server error" },
			{ VaultClientException.RepositoryLockFailed, "The repository could not be locked" },
			{ VaultClientException.TransactionInProgress, "A transaction is already open on this session" },
			{ VaultClientException.TransactionOpenFailed, "The transaction could not be opened" },
			{ VaultClientException.InvalidRequest, "The request is not valid or not supported" },
			{ VaultClientException.CheckedOutByAnotherUser, "Another user has the file checked out" },
			{ VaultClientException.ItemPinned, "The item is pinned" },
			{ VaultClientException.TransactionNotFound, "No such transaction on this session" },
			{ VaultClientException.DownloadInProgress, "A download is already open on this session" },
			{ VaultResponseCode.DBL_EXEC_TX_BEGIN_FAILED, "The database transaction could not begin" },
			{ VaultResponseCode.DBL_EXEC_TX_COMMIT_FAILED, "The database transaction could not be committed" },
			{ VaultResponseCode.DBL_REPOSITORY_ACCESS_ERROR, "The repository's check-outs could not be read" },
			{ VaultResponseCode.DBL_REPOSITORY_XML_ERROR, "The check-outs could not be written" },
		};
		private static readonly ResourceManager _strings = new ResourceManager("VaultServiceAPILib.Strings", typeof(VaultServiceAPISystem).Assembly);
		private static readonly VaultLogManager _logManager = new VaultLogManager();

		public const int VAULT_OK = VaultClientException.Success;

		private VaultServiceAPISystem()
		{
		}

		/// <summary>
		/// How many requests of a label download are checked in one query.
		/// </summary>
		public static int GetFileCheckBatchSize()
		{
			return 100;
		}

		/// <summary>
		/// How many bytes of a shelveset's content are written to the database at a time.
		/// </summary>
		public static int GetDBBufferSize()
		{
			return 65536;
		}

		#region Log
		/// <summary>
		/// The most detailed VaultLogEntryType that the log keeps, as a number.
		/// </summary>
		public static int GetLogLevel()
		{
			VaultLogEntryType level;
			string s = ConfigurationManager.AppSettings["LogLevel"];
			return (int)((s != null && Enum.TryParse(s, true, out level)) ? level : VaultLogEntryType.Information);
		}

		public static void LogMessage(VaultLogEntryType type, string strMessage)
		{
			string strFile = ConfigurationManager.AppSettings["LogFile"];
			if (string.IsNullOrEmpty(strFile) || (int)type > GetLogLevel())
				return;
			lock (_logLock)
			{
				File.AppendAllText(strFile, string.Format("{0:yyyy-MM-dd HH:mm:ss} {1} {2}{3}", DateTime.Now, type, strMessage, Environment.NewLine));
			}
		}

		public static void LogMessage(VaultLogEntryType type, string strFormat, params object[] args)
		{
			LogMessage(type, string.Format(strFormat, args));
		}

		public static void LogMessage(VaultLogEntryType type, Exception e, string strFormat, params object[] args)
		{
			LogMessage(type, string.Format(strFormat, args) + Environment.NewLine + e.Message);
		}

		public static void LogException(Exception e)
		{
			LogMessage(VaultLogEntryType.Error, e.Message + Environment.NewLine + e.StackTrace);
		}

		public static VaultLogManager GetVaultLogManager()
		{
			return _logManager;
		}

		/// <summary>
		/// Plug-ins are told of events through the log.
		/// </summary>
		public static void GenerateEventTriggerPlugins(VaultTriggerEvent e)
		{
			LogMessage(VaultLogEntryType.Information, "Event " + e);
		}
		#endregion

		#region Texts
		public static string GetErrorString(int nStatusCode)
		{
			string s;
			return _errors.TryGetValue(nStatusCode, out s) ? s : "Error " + nStatusCode;
		}

		/// <summary>
		/// The text a log line of an event starts with.
		/// </summary>
		public static string GetLogEvent(string strEvent)
		{
			return strEvent + ": ";
		}

		/// <summary>
		/// A text of the resource Strings.resx.
		/// </summary>
		public static string GetResourceString(string strName)
		{
			return _strings.GetString(strName);
		}
		#endregion

		#region Settings
		/// <summary>
		/// Whether EndTx reads each new tree back to compare it (appSettings
		/// "VerifyTreeIntegrity", default false).
		/// </summary>
		public static bool GetVerifyTreeIntegrity()
		{
			bool b;
			return bool.TryParse(ConfigurationManager.AppSettings["VerifyTreeIntegrity"], out b) && b;
		}

		public static VaultServerOptions GetServerOptions()
		{
			VaultServerOptions options;
			int nStatus = VaultAdminServiceSystem.ListServerOptions(true, out options);
			if (nStatus != VaultClientException.Success)
				throw new VaultDbException(nStatus);
			return options;
		}
		#endregion

		#region Database
		private static int OpenConn(string strName, out VaultSqlConn conn)
		{
			conn = null;
			try
			{
				conn = new VaultSqlConn(ConfigurationManager.ConnectionStrings[strName].ConnectionString);
				return VaultClientException.Success;
			}
			catch (VaultDbException e)
			{
				LogMessage(VaultLogEntryType.Error, e.Message);
				return e.StatusCode;
			}
		}

		/// <summary>
		/// Opens a connection to the source control database.
		/// </summary>
		public static int GetOpenSqlConn(out VaultSqlConn conn)
		{
			return OpenConn("sgvault", out conn);
		}

		/// <summary>
		/// Opens a connection to the master database (users, sessions).
		/// </summary>
		public static int GetOpenMasterSqlConn(out VaultSqlConn conn)
		{
			return OpenConn("sgmaster", out conn);
		}

		/// <summary>
		/// The latest tree of a repository, through the server's tree manager.
		/// </summary>
		public static void GetCurrentTree(VaultSqlConn conn, int nRepID, ref VaultRepository rep)
		{
			rep = ((VaultTreeManager)ApplicationState.Instance["TreeManager"]).GetRepository(conn, nRepID, 0);
			if (rep == null)
				throw new VaultBuildTreeException(VaultClientException.InvalidRepository, GetErrorString(VaultClientException.InvalidRepository));
		}
		#endregion

		#region Login
		/// <summary>
		/// The admin is user 1.
		/// </summary>
		public static bool IsAdmin(int nUserID)
		{
			return nUserID == 1;
		}

		/// <summary>
		/// The server's RSA public key, which a client encrypts the password of a login with.
		/// </summary>
		public static int GetPublicKey(ref byte[] publicKey, ref byte[] exponent)
		{
			RSAParameters p = _rsa.ExportParameters(false);
			publicKey = p.Modulus;
			exponent = p.Exponent;
			return VaultClientException.Success;
		}

		/// <summary>
		/// A new RSA key pair, as XML, that the admin keeps and hands back to GetConnectString.
		/// </summary>
		public static int GetRSAKey(ref string strKey)
		{
			using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(1024))
				strKey = rsa.ToXmlString(true);
			return VaultClientException.Success;
		}

		/// <summary>
		/// Logs a session in. The password is plain when strRMKey is empty; otherwise strRMKey is
		/// the base64 modulus of the server key (GetPublicKey) and the password the base64 of its
		/// UTF-8 text encrypted with that key (PKCS#1 v1.5). bAdminLogin admits only the admin.
		/// On success the session holds the login and strAuthToken the token for the SOAP header.
		/// </summary>
		public static int DoLogin(bool bRemoted, bool bAdminLogin, HttpSessionState session, string strHostname, string strUsername,
			string strEncryptedPassword, string strRMKey, ref string strAuthToken)
		{
			string strPassword = strEncryptedPassword;
			if (!string.IsNullOrEmpty(strRMKey))
			{
				if (strRMKey != Convert.ToBase64String(_rsa.ExportParameters(false).Modulus))
					return VaultClientException.InvalidLogin;
				try
				{
					strPassword = Encoding.UTF8.GetString(_rsa.Decrypt(Convert.FromBase64String(strEncryptedPassword), false));
				}
				catch (Exception)
				{
					return VaultClientException.InvalidLogin;
				}
			}

			VaultSqlConn conn;
			int nStatus = GetOpenMasterSqlConn(out conn);
			if (nStatus != VaultClientException.Success)
				return nStatus;
			using (conn)
			{
				string strHash;
				VaultUser user = VaultSqlMaster.GetUser(conn, strUsername, out strHash);
				if (user == null || strHash != VaultPasswordHash.Compute(strPassword))
					nStatus = VaultClientException.InvalidLogin;
				else if (!user.isActive)
					nStatus = VaultClientException.InactiveUser;
				else if (bAdminLogin && !IsAdmin(user.UserID))
					nStatus = VaultClientException.NoPermissionForOperation;
				if (nStatus != VaultClientException.Success)
				{
					LogMessage(VaultLogEntryType.Error, "Login of " + strUsername + " refused: " + GetErrorString(nStatus));
					return nStatus;
				}

				Guid sessionID = Guid.NewGuid();
				strAuthToken = VaultToken.Create(sessionID);
				VaultSqlMaster.OpenSession(conn, sessionID, user.UserID, strHostname);
				session[VaultLoginInfo.SessionKey] = new VaultLoginInfo(user, sessionID, strAuthToken, strHostname);
				session["SessionAdmin"] = IsAdmin(user.UserID);
				session["BeginDownload"] = new object();
				session["EndDownload"] = new object();
				LogMessage(VaultLogEntryType.Information, "Login of " + user.Login + " from " + strHostname);
			}
			return VaultClientException.Success;
		}

		/// <summary>
		/// Ends the session's login.
		/// </summary>
		public static int DoLogout(HttpSessionState session, bool bRemoted)
		{
			VaultLoginInfo info = session[VaultLoginInfo.SessionKey] as VaultLoginInfo;
			if (info == null)
				return VaultClientException.NotLoggedIn;
			VaultSqlConn conn;
			int nStatus = GetOpenMasterSqlConn(out conn);
			if (nStatus == VaultClientException.Success)
			{
				using (conn)
					VaultSqlMaster.CloseSession(conn, info.SessionID);
			}
			session.Remove(VaultLoginInfo.SessionKey);
			session.Remove("SessionAdmin");
			return nStatus;
		}

		/// <summary>
		/// The user logged in on the current session; throws NoLoginInfoException if none.
		/// </summary>
		public static int GetSessionUserID()
		{
			return VaultLoginInfo.Current.LoginVaultUser.UserID;
		}

		public static string GetLogin()
		{
			return VaultLoginInfo.Current.LoginVaultUser.Login;
		}

		/// <summary>
		/// The login of a user ("" when there is none).
		/// </summary>
		public static string GetUserLogin(int nUserID)
		{
			VaultSqlConn conn;
			int nStatus = GetOpenMasterSqlConn(out conn);
			if (nStatus != VaultClientException.Success)
				throw new VaultDbException(nStatus);
			using (conn)
			{
				VaultUser user = VaultSqlMaster.GetUsers(conn).Find(u => u.UserID == nUserID);
				return user == null ? "" : user.Login;
			}
		}
		#endregion
	}
}
