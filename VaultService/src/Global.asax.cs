using System;
using System.Web;
using VaultLib;
using VaultServiceAPILib;
using VaultServiceBase;
using VaultServiceSQL;

namespace VaultService
{
	/// <summary>
	/// Starts the server: the tree manager all sessions share, the server's options, and the log and user
	/// logins of the data layer.
	/// </summary>
	public class Global : HttpApplication
	{
		protected void Application_Start(object sender, EventArgs e)
		{
			ApplicationState.Instance["TreeManager"] = new VaultTreeManager();
			VaultSqlConn.Logger = VaultServiceAPISystem.LogMessage;
			VaultSqlSCC.UserLogin = VaultServiceAPISystem.GetUserLogin;
			VaultServerOptions options;
			VaultAdminServiceSystem.ListServerOptions(true, out options);
			VaultServiceAPISystem.LogMessage(VaultLogEntryType.Information, "Server started.");
		}
	}
}
