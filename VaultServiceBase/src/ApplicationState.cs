using System;
using System.Collections;
using VaultLib;

namespace VaultServiceBase
{
	/// <summary>
	/// What the server keeps for all sessions while it runs (the tree manager, ...), by name.
	/// </summary>
	public sealed class ApplicationState
	{
		private static readonly ApplicationState _instance = new ApplicationState();
		private readonly Hashtable _values = Hashtable.Synchronized(new Hashtable());

		private ApplicationState() {}

		public static ApplicationState Instance
		{
			get { return _instance; }
		}

		public object this[string strName]
		{
			get { return _values[strName]; }
			set { _values[strName] = value; }
		}
	}

	/// <summary>
	/// The kinds of log entry. Several names stand for one level: the lower the value, the more
	/// important the entry; a log keeps the entries at or below its level.
	/// </summary>
	public enum VaultLogEntryType
	{
		Critical = 0,
		Error = 1, ERROR = Error, error = Error, ErrorMessage = Error,
		Warning = 2,
		Information = 3, Info = Information, Message = Information, MESSAGE = Information, EVENT = Information, Attempt = Information,
		Verbose = 4,
		Debug = 5
	}

	/// <summary>
	/// Log levels, as the numbers GetLogLevel gives.
	/// </summary>
	public enum LogLevels
	{
		Verbose = VaultLogEntryType.Verbose
	}

	/// <summary>
	/// The return value of a web method that succeeded.
	/// </summary>
	public sealed class VaultRetVals
	{
		public const int Success = VaultClientException.Success;

		private VaultRetVals() {}
	}

	/// <summary>
	/// The server's status codes as its web methods name them, and the width log lines pad a
	/// status to.
	/// </summary>
	public sealed class VaultError
	{
		public const int E_SUCCESS = VaultClientException.Success;
		public const int E_NO_SUCH_OBJECT = VaultClientException.ObjectNotFound;
		public const int E_DB_TRAN_FAILURE = VaultLib.VaultError.E_DB_TRAN_FAILURE;
		public const int E_DB_COMMIT_FAILURE = VaultLib.VaultError.E_DB_COMMIT_FAILURE;
		public const int E_SHELVESET_ALREADY_EXISTS = VaultClientException.DuplicateName;
		public const int E_INVALID_SHELVESET_ITEM = VaultClientException.InvalidRequest;
		public const int Success = VaultClientException.Success;
		public const int NoSession = VaultClientException.NotLoggedIn;
		public const int FuncFail = VaultClientException.Fail;
		public const int BadTree = VaultClientException.TreeError;
		public const int CheckinClientPrivileges = VaultClientException.NoPermissionForOperation;
		public const int CheckoutBegin = VaultClientException.DownloadInProgress;
		public const int APIPadLeft = 12;

		private VaultError() {}

		public static bool Succeeded(int nStatus)
		{
			return nStatus == Success;
		}

		public static bool Failed(int nStatus)
		{
			return nStatus != Success;
		}
	}
}
