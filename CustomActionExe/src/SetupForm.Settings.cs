using System;
using System.IO;
using System.Reflection;
using System.Xml;
using Microsoft.Web.Administration;
using Microsoft.Win32;
using VaultLib;

namespace CustomActionExe
{
	/// <summary>
	/// What the configuration keeps: the installation's settings in the registry, the sites'
	/// web.config settings, the home page and the admin shortcut.
	/// </summary>
	public partial class SetupForm
	{
		/// <summary>
		/// Reads the saved settings; the SQL Server and its authentication replace the options'.
		/// False when there are none.
		/// </summary>
		private bool GetInstallationSettings(out string sitePath, out string websitename)
		{
			sitePath = null;
			websitename = null;
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(_SGKEY))
			{
				if (key == null || key.GetValue("SQLServer") == null)
				{
					return false;
				}
				sitePath = (string)key.GetValue("SitePath");
				websitename = (string)key.GetValue("WebSiteName");
				_sqlServer = (string)key.GetValue("SQLServer");
				_bWindowsAuth = (string)key.GetValue("WindowsAuth") == "1";
				return true;
			}
		}

		/// <summary>
		/// Saves the SQL Server, its authentication and (IIS 5/6) the site's path.
		/// </summary>
		private void SetInstallationSettings(string sitePath)
		{
			using (RegistryKey key = Registry.LocalMachine.CreateSubKey(_SGKEY))
			{
				key.SetValue("SQLServer", _sqlServer);
				key.SetValue("WindowsAuth", _bWindowsAuth ? "1" : "0");
				if (sitePath != null)
				{
					key.SetValue("SitePath", sitePath);
				}
			}
		}

		private void RemoveInstallationSettings()
		{
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(_SGKEY, true))
			{
				if (key != null)
				{
					foreach (string name in new string[] { "SQLServer", "WindowsAuth", "SitePath", "WebSiteName", "IP", "host", "port", "IndexServiceURL", "NotifyServiceURL" })
					{
						key.DeleteValue(name, false);
					}
				}
			}
		}

		/// <summary>
		/// The saved binding of the site: its scheme, host name and host with port.
		/// </summary>
		private void GetServerBinding(string sitePath, out string scheme, out string hostNameIIS7, out string webHost)
		{
			scheme = "http";
			hostNameIIS7 = Environment.MachineName;
			string port = "80";
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(_SGKEY))
			{
				if (key != null && !string.IsNullOrEmpty((string)key.GetValue("host")))
				{
					hostNameIIS7 = (string)key.GetValue("host");
				}
				if (key != null && key.GetValue("port") != null)
				{
					port = (string)key.GetValue("port");
				}
			}
			webHost = port == "80" ? hostNameIIS7 : hostNameIIS7 + ":" + port;
		}

		/// <summary>
		/// The site's address; webHost comes back in lower case, and the server's address is kept
		/// for the admin shortcut.
		/// </summary>
		private string MakeUrl(string scheme, string hostName, ref string webHost)
		{
			webHost = webHost.ToLowerInvariant();
			string url = string.Format("{0}://{1}", scheme, webHost);
			hostPathComplete = url + "/VaultService/";
			return url;
		}

		/// <summary>
		/// _nMajor: the major version of the server already installed.
		/// </summary>
		private void GetAssemblyVersion()
		{
			_nMajor = AssemblyName.GetAssemblyName(Path.Combine(_strVaultServiceDir, "bin", "VaultService.dll")).Version.Major;
		}

		/// <summary>
		/// A page at the root of the chosen site that leads to the server.
		/// </summary>
		private void CreateHomePage(string webHost)
		{
			using (ServerManager sm = new ServerManager())
			{
				string websitename = (string)Registry.LocalMachine.OpenSubKey(_SGKEY).GetValue("WebSiteName");
				Site site = websitename == null ? null : sm.Sites[websitename];
				VirtualDirectory root = site?.Applications["/"]?.VirtualDirectories["/"];
				if (root != null && Directory.Exists(root.PhysicalPath))
				{
					File.WriteAllText(Path.Combine(root.PhysicalPath, "VaultHome.html"), string.Format(
						"<html><body><a href=\"http://{0}/VaultService/\">{1} Server</a></body></html>", webHost, Brander.ProductName));
				}
			}
		}

		private void CreateAdminShortcut(string url)
		{
			string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Programs), STARTPROGRAMFOLDER);
			Directory.CreateDirectory(dir);
			File.WriteAllText(Path.Combine(dir, Brander.ProductName + " Server Admin.url"), "[InternetShortcut]\r\nURL=" + url + "\r\n");
		}

		/// <summary>
		/// Saves where the server finds its index and notification services.
		/// </summary>
		private void RegisterIndexAndNotifyPlugins(string hostPath, string hostName)
		{
			using (RegistryKey key = Registry.LocalMachine.CreateSubKey(_SGKEY))
			{
				key.SetValue("IndexServiceURL", hostPath + "/VaultIndexService/VaultIndexService.asmx");
				key.SetValue("NotifyServiceURL", hostPath + "/VaultNotifyService/VaultNotifyService.asmx");
			}
		}

		private void ModifyWebDotConfig()
		{
			string dir = Path.Combine(Path.GetTempPath(), "sgvault");
			SetAppSettings(_strVaultServiceDir, "LogFile", Path.Combine(dir, "sgvault.log"), "BackupFolder", Path.Combine(dir, "Backups"));
		}

		private void ModifyDragnetWebConfig()
		{
			SetAppSettings(_strVaultProDir, "LogDirectory", Path.Combine(Path.GetTempPath(), "sgdragnet"));
		}

		private void ModifyIndexServiceWebConfig(bool bIntegrated, string identityUser, string identityPw, string proto, string hostName, string connectString, string login, string password)
		{
			SetServiceSettings(_strIndexServiceDir, bIntegrated, identityUser, identityPw, proto, hostName, connectString, login, password);
		}

		private void ModifyNotifyServiceWebConfig(bool bIntegrated, string identityUser, string identityPw, string proto, string hostName, string connectString, string login, string password)
		{
			SetServiceSettings(_strNotifyServiceDir, bIntegrated, identityUser, identityPw, proto, hostName, connectString, login, password);
		}

		/// <summary>
		/// How a plug-in service reaches the server and the database.
		/// </summary>
		private void SetServiceSettings(string dir, bool bIntegrated, string identityUser, string identityPw, string proto, string hostName, string connectString, string login, string password)
		{
			SetAppSettings(dir, "VaultServerURL", string.Format("{0}://{1}/VaultService/", proto, hostName), "IntegratedAuth", bIntegrated.ToString(),
				"IdentityUser", identityUser, "IdentityPassword", identityPw, "ConnectionString", connectString, "VaultUser", login, "VaultPassword", password);
		}

		private void ModifyShadowFolderConfig(bool bSecure, string hostPath)
		{
			SetAppSettings(_strVaultShadowFolderDir, "VaultServerURL", hostPath + "/VaultService/");
		}

		private void UpdateShadowFolderWebConfig()
		{
			SetAppSettings(_strVaultShadowFolderDir, "CacheDirectory", _strVaultShadowFolderCacheDir);
		}

		/// <summary>
		/// The server's connection string to sgvault, from its web.config or the file that names.
		/// </summary>
		private string GetConnectStringFromVaultServiceWebConfig()
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(Path.Combine(_strVaultServiceDir, "Web.config"));
			XmlElement section = (XmlElement)doc.SelectSingleNode("/configuration/connectionStrings");
			if (section != null && section.HasAttribute("configSource"))
			{
				doc.Load(Path.Combine(_strVaultServiceDir, section.GetAttribute("configSource")));
				section = doc.DocumentElement;
			}
			XmlElement add = (XmlElement)section?.SelectSingleNode("add[@name='sgvault']");
			return add?.GetAttribute("connectionString");
		}

		/// <summary>
		/// A changed web.config restarts the server's application.
		/// </summary>
		private void TouchWebConfig()
		{
			string path = Path.Combine(_strVaultServiceDir, "Web.config");
			if (File.Exists(path))
			{
				File.SetLastWriteTimeUtc(path, DateTime.UtcNow);
			}
		}

		/// <summary>
		/// Sets appSettings keys (name, value, ...) in a site's Web.config; a site not installed
		/// here is skipped.
		/// </summary>
		private void SetAppSettings(string dir, params string[] namesAndValues)
		{
			string path = dir == null ? null : Path.Combine(dir, "Web.config");
			if (path == null || !File.Exists(path))
			{
				Console.WriteLine("No web.config in {0}; its settings are skipped.", dir);
				return;
			}
			XmlDocument doc = new XmlDocument();
			doc.PreserveWhitespace = true;
			doc.Load(path);
			XmlElement settings = (XmlElement)doc.SelectSingleNode("/configuration/appSettings");
			if (settings == null)
			{
				settings = (XmlElement)doc.DocumentElement.PrependChild(doc.CreateElement("appSettings"));
			}
			for (int i = 0; i < namesAndValues.Length; i += 2)
			{
				XmlElement add = (XmlElement)settings.SelectSingleNode(string.Format("add[@key='{0}']", namesAndValues[i]));
				if (add == null)
				{
					add = (XmlElement)settings.AppendChild(doc.CreateElement("add"));
					add.SetAttribute("key", namesAndValues[i]);
				}
				add.SetAttribute("value", namesAndValues[i + 1] ?? string.Empty);
			}
			doc.Save(path);
		}
	}
}
