using System;
using System.Security.Principal;
using Microsoft.Win32;

namespace CustomActionExe
{
	/// <summary>
	/// What the machine's IIS is: its version, as its setup records it in the registry, and
	/// the accounts its applications run as.
	/// </summary>
	public static class Helpers
	{
		/// <summary>
		/// The major version of IIS; 0 when none is installed.
		/// </summary>
		public static int GetIISMajorVersion()
		{
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\InetStp"))
			{
				return key == null ? 0 : Convert.ToInt32(key.GetValue("MajorVersion", 0));
			}
		}

		/// <summary>
		/// IIS 7 and later are configured through Microsoft.Web.Administration.
		/// </summary>
		public static bool UseIIS7Config()
		{
			return GetIISMajorVersion() >= 7;
		}

		/// <summary>
		/// The account ASP.NET runs as: Network Service from IIS 6 on, ASPNET before.
		/// </summary>
		public static string GetLocalIISUserName()
		{
			return GetIISMajorVersion() >= 6 ? @"NT AUTHORITY\NETWORK SERVICE" : Environment.MachineName + @"\ASPNET";
		}

		/// <summary>
		/// IIS 7's anonymous user.
		/// </summary>
		public static string GetIIS7IUserName()
		{
			return "IUSR";
		}
	}

	/// <summary>
	/// The machine's accounts.
	/// </summary>
	public static class Permissions
	{
		public static bool UserAccountExistsOnLocalMachine(string user)
		{
			try
			{
				new NTAccount(user).Translate(typeof(SecurityIdentifier));
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}
	}
}
