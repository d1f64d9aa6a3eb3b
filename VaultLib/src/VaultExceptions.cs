using System;

namespace VaultLib
{
	/// <summary>
	/// The status codes of the database work of a web method.
	/// </summary>
	public sealed class VaultError
	{
		public const int E_SUCCESS = VaultClientException.Success;
		public const int E_DB_TRAN_FAILURE = 1101;
		public const int E_DB_COMMIT_FAILURE = 1102;

		private VaultError() {}
	}

	/// <summary>
	/// The result of a web method that did its work.
	/// </summary>
	public sealed class SoapErrors
	{
		public const int OK = VaultClientException.Success;

		private SoapErrors() {}
	}

	/// <summary>
	/// Reads a fault the server threw: its message is "status: text" on the first line.
	/// </summary>
	public sealed class SoapExceptions
	{
		private SoapExceptions() {}

		private static System.Text.RegularExpressions.Match Read(Exception ex)
		{
			return System.Text.RegularExpressions.Regex.Match(ex.Message, @"^(?:.*?: )?(\d+): (.*)$", System.Text.RegularExpressions.RegexOptions.Multiline);
		}

		/// <summary>
		/// The fault's status, or Fail when its message has none.
		/// </summary>
		public static int GetSoapExceptionStatusCodeInt(Exception ex)
		{
			System.Text.RegularExpressions.Match m = Read(ex);
			return m.Success ? int.Parse(m.Groups[1].Value) : VaultClientException.Fail;
		}

		public static string GetSoapExceptionErrorMessage(Exception ex)
		{
			System.Text.RegularExpressions.Match m = Read(ex);
			return m.Success ? m.Groups[2].Value.TrimEnd() : ex.Message;
		}
	}

	/// <summary>
	/// The status of a web method that did its work, as an enumeration.
	/// </summary>
	public enum VaultStatusCode
	{
		S_OK = VaultClientException.Success
	}

	/// <summary>
	/// The status codes the server returns, and an exception carrying one.
	/// </summary>
	public class VaultClientException : Exception
	{
		public const int Success = 0;
		public const int InvalidLogin = 1001;
		public const int NotLoggedIn = 1002;
		public const int InactiveUser = 1003;
		public const int InvalidRequest = 1007;
		public const int Fail = 1005;
		public const int TreeError = 1008;
		public const int SessionLost = 1011;
		public const int NoPermissionForOperation = 1012;
		public const int ObjectNotFound = 1013;
		public const int InvalidRepository = 1014;
		public const int DuplicateName = 1015;
		public const int InvalidSerialNumber = 1016;
		public const int DatabaseError = 1100;
		public const int ServerError = 1108;
		public const int RepositoryLockFailed = 1202;
		public const int CheckedOutByAnotherUser = 1203;
		public const int ItemPinned = 1204;
		public const int TransactionInProgress = 1300;
		public const int TransactionNotFound = 1301;
		public const int TransactionOpenFailed = 1302;
		public const int DownloadInProgress = 1305;

		private int _nStatusCode;

		public VaultClientException(int nStatusCode) : base(nStatusCode.ToString())
		{
			_nStatusCode = nStatusCode;
		}

		public VaultClientException(int nStatusCode, string strMessage) : base(strMessage)
		{
			_nStatusCode = nStatusCode;
		}

		public int StatusCode
		{
			get { return _nStatusCode; }
		}
	}

	/// <summary>
	/// The caller is not logged in, or may not do what it asked.
	/// </summary>
	public class VaultAuthException : VaultClientException
	{
		public VaultAuthException(int nStatusCode) : base(nStatusCode) {}
	}

	/// <summary>
	/// A database call failed.
	/// </summary>
	public class VaultDbException : VaultClientException
	{
		public VaultDbException(int nStatusCode) : base(nStatusCode) {}
		public VaultDbException(int nStatusCode, string strMessage) : base(nStatusCode, strMessage) {}
	}

	/// <summary>
	/// The user's rights do not allow the operation.
	/// </summary>
	public class VaultSecurityException : VaultClientException
	{
		public VaultSecurityException(int nStatusCode) : base(nStatusCode) {}
	}
}
