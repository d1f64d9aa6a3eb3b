/*
 * Configures the web server for the server's sites in one of two ways. On IIS 7 and later,
 * ConfigureIIS7 uses ServerManager and the alias/folder/pool table from IIS7Applications. On older
 * IIS, the metabase helpers create and remove virtual directories and application pools through
 * ADSI paths, and NormalizePath turns those paths into the W3SVC form that aspnet_regiis takes.
 * GrantPermissions walks the same table to give _netIdentityUser modify access to each folder. All
 * of this reads the option fields filled in Main, so RequestIISProcessUser has to run first to
 * make sure the identity is set.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.DirectoryServices;
using System.IO;
using System.Security.AccessControl;
using Microsoft.Web.Administration;

namespace CustomActionExe
{
	/// <summary>
	/// The web server side of the configuration: the sites' applications and pools (IIS 7 and
	/// later through Microsoft.Web.Administration, older ones through the metabase) and the
	/// folders' access.
	/// </summary>
	public partial class SetupForm
	{
		/// <summary>
		/// The applications: alias, folder and application pool.
		/// </summary>
		private string[][] IIS7Applications()
		{
			// Each row holds the alias (the application path is "/" plus the alias), the physical
			// folder (null when its option was not given) and the pool name. The first two rows
			// share VaultAppPool.
			return new string[][]
			{
				new string[] { "VaultService", _strVaultServiceDir, VAULT_APPPOOL_NAME },
				new string[] { VAULTPRO_VIRTUALFOLDER_NAME, _strVaultProDir, VAULT_APPPOOL_NAME },
				new string[] { "VaultShadowFolder", _strVaultShadowFolderDir, SHADOW_APPPOOL_NAME },
				new string[] { "VaultIndexService", _strIndexServiceDir, INDEX_APPPOOL_NAME },
				new string[] { "VaultNotifyService", _strNotifyServiceDir, NOTIFY_APPPOOL_NAME },
				new string[] { "TelraRa", _strWebDavDir, TELRARA_APPPOOL_NAME },
			};
		}

		/// <summary>
		/// IIS 7 and later: puts the applications of the folders given, each in its pool, on the
		/// named site (or the one chosen), and saves the site's binding; an uninstall removes them
		/// and the saved settings.
		/// </summary>
		private void ConfigureIIS7(string websitename)
		{
			// Changes to sites and pools only take effect at CommitChanges; the manager is
			// disposed when the block ends.
			using (ServerManager sm = new ServerManager())
			{
				// A null name, or a name that matches no site, falls back to GetIIS7WebSite. If no
				// site comes back, the method returns without any change or progress text and
				// ExitCode stays the same.
				Site site = websitename == null ? null : sm.Sites[websitename];
				if (site == null)
				{
					site = GetIIS7WebSite(sm);
				}
				if (site == null)
				{
					return;
				}
				ProgressText(false, "\tConfiguring the applications of website '{0}'...", site.Name);
				foreach (string[] app in IIS7Applications())
				{
					// The existing application is removed first so that the later Add does not hit
					// a path that already exists. A reinstall therefore rebuilds the application
					// with the current folder and pool.
					Application application = site.Applications["/" + app[0]];
					if (application != null)
					{
						site.Applications.Remove(application);
					}
					ApplicationPool pool = sm.ApplicationPools[app[2]];
					if (_bUninstall)
					{
						if (pool != null)
						{
							sm.ApplicationPools.Remove(pool);
						}
						continue;
					}
					// A folder option that was not given leaves the application removed. For
					// example, an install without /vaultdir removes an existing VaultService
					// application and adds nothing back.
					if (app[1] == null)
					{
						continue;
					}
					if (pool == null)
					{
						pool = sm.ApplicationPools.Add(app[2]);
					}
					// This runs on every pass, so existing pools are switched to the 4.0 runtime
					// as well.
					pool.ManagedRuntimeVersion = "v4.0";
					// The comparison ignores case. Network Service gets the built-in identity,
					// which needs no password; any other non-empty name becomes a specific user
					// with the /identitypw password. An empty name leaves the pool's identity
					// untouched.
					if (string.Compare(_netIdentityUser, _netIdentityUserIIS6, true) == 0)
					{
						pool.ProcessModel.IdentityType = ProcessModelIdentityType.NetworkService;
					}
					else if (!string.IsNullOrEmpty(_netIdentityUser))
					{
						pool.ProcessModel.IdentityType = ProcessModelIdentityType.SpecificUser;
						pool.ProcessModel.UserName = _netIdentityUser;
						pool.ProcessModel.Password = _netIdentityPwd;
					}
					site.Applications.Add("/" + app[0], app[1]).ApplicationPoolName = app[2];
				}
				// A single commit applies all six applications and their pools together.
				sm.CommitChanges();
				ProgressText(true, "OK");
				// The registry settings are removed or saved only after the IIS changes have been
				// committed.
				if (_bUninstall)
				{
					RemoveInstallationSettings();
				}
				else
				{
					SaveIIS7Settings(site);
				}
			}
		}

		/// <summary>
		/// The identity the applications run as: the one of the options, else Network Service.
		/// </summary>
		private bool RequestIISProcessUser()
		{
			// This always returns true, so the check on it in Install cannot fail. It only fills
			// in Network Service when no identity was given.
			if (string.IsNullOrEmpty(_netIdentityUser))
			{
				_netIdentityUser = _netIdentityUserIIS6;
			}
			return true;
		}

		/// <summary>
		/// IIS 5/6: the web sites of the metabase.
		/// </summary>
		private ArrayList WebSites()
		{
			// The list is replaced on each call. Only the W3SVC root is disposed; the site entries
			// are kept open because their Path is read later.
			_webSites = new ArrayList();
			using (DirectoryEntry w3svc = new DirectoryEntry("IIS://localhost/W3SVC"))
			{
				foreach (DirectoryEntry entry in w3svc.Children)
				{
					// W3SVC also holds children that are not sites, such as AppPools; only
					// IIsWebServer entries are sites.
					if (entry.SchemaClassName == "IIsWebServer")
					{
						_webSites.Add(entry);
					}
				}
			}
			return _webSites;
		}

		private bool VirDirExists(string path)
		{
			// ADSI paths use forward slashes. This check is used for application pools as well as
			// for virtual directories.
			return DirectoryEntry.Exists(path.Replace('\\', '/'));
		}

		private void CreateVirDir(string sitePath, string dir, string name, string appName, out string sib)
		{
			sib = null;
			// A folder that was not given creates nothing, and sib stays null.
			if (dir == null)
			{
				return;
			}
			using (DirectoryEntry site = new DirectoryEntry(sitePath))
			{
				// An existing virtual directory is reused, so a rerun updates its folder and name
				// instead of adding a duplicate.
				DirectoryEntry vdir = VirDirExists(sitePath + "/" + name) ? site.Children.Find(name, "IIsWebVirtualDir") : site.Children.Add(name, "IIsWebVirtualDir");
				vdir.Properties["Path"].Value = dir;
				vdir.Properties["AppFriendlyName"].Value = appName;
				vdir.Invoke("AppCreate", true);
				vdir.CommitChanges();
				sib = vdir.Path;
			}
		}

		private void DeleteVirDir(string sitePath, string name)
		{
			// A null site path means no site was recorded, so there is nothing to delete.
			if (sitePath != null && VirDirExists(sitePath + "/" + name))
			{
				using (DirectoryEntry site = new DirectoryEntry(sitePath))
				{
					site.Children.Remove(site.Children.Find(name, "IIsWebVirtualDir"));
					site.CommitChanges();
				}
			}
		}

		private void CreateAppPool(string sitePath, string poolName)
		{
			using (DirectoryEntry pools = new DirectoryEntry("IIS://localhost/W3SVC/AppPools"))
			{
				// Pools live under W3SVC/AppPools for every site; a pool is added only when it is
				// missing.
				if (!VirDirExists(pools.Path + "/" + poolName))
				{
					pools.Children.Add(poolName, "IIsApplicationPool").CommitChanges();
				}
			}
		}

		private void AssignAppPool(string vdirPath, string poolName, string appName)
		{
			// The assignment is skipped when the virtual directory does not exist, for example
			// when CreateVirDir had no folder.
			if (VirDirExists(vdirPath))
			{
				using (DirectoryEntry vdir = new DirectoryEntry(vdirPath))
				{
					vdir.Properties["AppPoolId"].Value = poolName;
					vdir.CommitChanges();
				}
			}
		}

		private void DeleteAppPool(string sitePath, string poolName)
		{
			using (DirectoryEntry pools = new DirectoryEntry("IIS://localhost/W3SVC/AppPools"))
			{
				if (VirDirExists(pools.Path + "/" + poolName))
				{
					pools.Children.Remove(pools.Children.Find(poolName, "IIsApplicationPool"));
					pools.CommitChanges();
				}
			}
		}

		private bool IsWindows64orVista()
		{
			// True on any 64-bit Windows, and on any Windows whose major version is 6 or later.
			return Environment.Is64BitOperatingSystem || Environment.OSVersion.Version.Major >= 6;
		}

		private ProcessStartInfo GetASPNetRegIISStartInfo(string runtimeVersion)
		{
			// For example, "v4.0.30319" gives the Windows folder plus
			// Microsoft.NET\Framework\v4.0.30319\aspnet_regiis.exe.
			string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), @"Microsoft.NET\Framework", runtimeVersion);
			// Redirecting standard output requires UseShellExecute to be false.
			return new ProcessStartInfo(Path.Combine(dir, "aspnet_regiis.exe")) { UseShellExecute = false, RedirectStandardOutput = true, CreateNoWindow = true };
		}

		private void ExecInstallProcess(ProcessStartInfo startInfo, string arguments)
		{
			startInfo.Arguments = arguments;
			using (Process p = Process.Start(startInfo))
			{
				// The output is read to the end before waiting, so a full pipe cannot stall the
				// child process. The output goes to the Console, which PrepareLog may have pointed
				// at the log file.
				Console.WriteLine(p.StandardOutput.ReadToEnd());
				p.WaitForExit();
			}
		}

		/// <summary>
		/// A metabase path as aspnet_regiis takes it: W3SVC/1/Root/VaultService.
		/// </summary>
		private string NormalizePath(string path)
		{
			int i = path.IndexOf("W3SVC", StringComparison.OrdinalIgnoreCase);
			return (i < 0 ? path : path.Substring(i)).Replace('\\', '/');
		}

		/// <summary>
		/// Gives the applications' identity modify access to the sites' folders; a folder that
		/// cannot take it is reported and left.
		/// </summary>
		private void GrantPermissions()
		{
			// Rows whose folder is null are skipped inside the call.
			foreach (string[] app in IIS7Applications())
			{
				GrantPermissionsToShadowFolderCacheDirectory(app[1]);
			}
		}

		private void GrantPermissionsToShadowFolderCacheDirectory(string dir)
		{
			if (dir == null)
			{
				return;
			}
			try
			{
				DirectorySecurity security = Directory.GetAccessControl(dir);
				// The inherit flags carry Modify down to the subfolders and files, and
				// PropagationFlags.None also applies it to the folder itself. The rule is added to
				// the existing access list; it does not replace it.
				security.AddAccessRule(new FileSystemAccessRule(_netIdentityUser, FileSystemRights.Modify,
					InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.None, AccessControlType.Allow));
				Directory.SetAccessControl(dir, security);
			}
			catch (Exception e)
			{
				// A failure is only logged, and the install carries on.
				Console.WriteLine("Unable to give {0} access to {1}: {2}", _netIdentityUser, dir, e.Message);
			}
		}
	}
}
