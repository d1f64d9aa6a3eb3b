using System;
using System.Web;
using VaultLib;
using VaultServiceAPILib;
using VaultServiceBase;

namespace VaultWebLib
{
	/// <summary>
	/// What the admin pages ask of the login of their session, and the names, users and
	/// addresses they show.
	/// </summary>
	public sealed class Helpers
	{
		private Helpers() {}

		/// <summary>
		/// Ends the request with 403 unless the session's login (to the version control or the
		/// admin service) is the admin's.
		/// </summary>
		public static void RequireGlobalAdmin()
		{
			int nUserID;
			try
			{
				nUserID = LoggedInUserID();
			}
			catch (NoLoginInfoException)
			{
				Refuse("Log in as the administrator first.");
				return;
			}
			if (!VaultServiceAPISystem.IsAdmin(nUserID))
				Refuse("Only the administrator may open this page.");
		}

		private static void Refuse(string strMessage)
		{
			HttpResponse response = HttpContext.Current.Response;
			response.StatusCode = 403;
			response.Write(HttpUtility.HtmlEncode(strMessage));
			response.End();
		}

		/// <summary>
		/// A repository or project has no administrator of its own: its pages are the admin's.
		/// </summary>
		public static void RequireRepositoryAdmin()
		{
			RequireGlobalAdmin();
		}

		public static void RequireProjectAdmin()
		{
			RequireGlobalAdmin();
		}

		public static int LoggedInUserID()
		{
			return VaultServiceAPISystem.GetSessionUserID();
		}

		public static string RepName(int nRepID)
		{
			VaultRepositoryInfo ri;
			return VaultServiceAPI.GetRepositoryInfo(0, nRepID, out ri) == VaultClientException.Success ? ri.RepName : nRepID.ToString();
		}

		/// <summary>
		/// Projects are the work item tracker's, which keeps their names: a project is shown by
		/// its ID, as its groups' owner is.
		/// </summary>
		public static string ProjectName(int nProjectID)
		{
			return nProjectID.ToString();
		}

		public static VaultUser User(int nUserID)
		{
			VaultUserColl users = new VaultUserColl();
			int nStatus = VaultServiceAPI.GetUserList(ref users);
			if (nStatus != VaultClientException.Success)
				throw new Exception(ErrorMessage(nStatus));
			foreach (VaultUser u in users)
			{
				if (u.UserID == nUserID)
					return u;
			}
			throw new HttpException(404, "There is no user " + nUserID + ".");
		}

		public static string ErrorMessage(int nStatus)
		{
			return VaultServiceAPISystem.GetErrorString(nStatus);
		}

		/// <summary>
		/// The address of the server the request came to, as "http://host:port/".
		/// </summary>
		public static string ServerUrl()
		{
			return HttpContext.Current.Request.Url.GetLeftPart(UriPartial.Authority) + "/";
		}

		/// <summary>
		/// The ID of the session's login, which the server's sessionless calls take as their
		/// security token (strName: what the caller calls it).
		/// </summary>
		public static Guid GetSecurityToken(string strName)
		{
			return VaultLoginInfo.Current.SessionID;
		}

		/// <summary>
		/// The index service runs beside the server, under /VaultIndexService/.
		/// </summary>
		public static string GetVaultIndexServiceURL(HttpRequest request)
		{
			return request.Url.GetLeftPart(UriPartial.Authority) + "/VaultIndexService/VaultIndexService.asmx";
		}
	}
}
