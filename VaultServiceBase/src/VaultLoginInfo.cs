using System;
using System.Web;
using VaultLib;

namespace VaultServiceBase
{
	/// <summary>
	/// Who is logged in on the current session: the user, the session's ID and token, and the
	/// host the client runs on.
	/// </summary>
	[Serializable]
	public class VaultLoginInfo
	{
		public const string SessionKey = "LoginInfo";

		private VaultUser _user;
		private Guid _sessionID;
		private string _strToken;
		private string _strHostname;

		public VaultLoginInfo(VaultUser user, Guid sessionID, string strToken, string strHostname)
		{
			_user = user;
			_sessionID = sessionID;
			_strToken = strToken;
			_strHostname = strHostname;
		}

		public VaultUser LoginVaultUser { get { return _user; } }
		public Guid SessionID { get { return _sessionID; } }
		public string Token { get { return _strToken; } }
		public string LoginHostname { get { return _strHostname; } }

		/// <summary>
		/// The login of the current request's session; throws NoLoginInfoException if it has none.
		/// </summary>
		public static VaultLoginInfo Current
		{
			get
			{
				HttpContext ctx = HttpContext.Current;
				VaultLoginInfo info = (ctx != null && ctx.Session != null) ? ctx.Session[SessionKey] as VaultLoginInfo : null;
				if (info == null)
					throw new NoLoginInfoException();
				return info;
			}
		}
	}
}
