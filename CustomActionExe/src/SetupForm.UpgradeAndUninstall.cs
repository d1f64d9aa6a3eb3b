using System;
using System.Data;
using System.Data.SqlClient;
using System.DirectoryServices;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Net.NetworkInformation;
using Microsoft.Win32;
using VaultLib;


namespace CustomActionExe
{
	public partial class SetupForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// UpgradeInstallation()
		/// </summary>
		/// <param name="hostName"></param>
		private void UpgradeInstallation(ref string hostName)
		{
			try
			{
				bool found64 = false;
				bool found = false;
				bool fortComplete = false;
				bool fortComplete64 = false;

				RegistryKey key = null;
				RegistryValueKind regValKind = RegistryValueKind.Unknown;
				object value = null;
				object obj = new object();

				// We are using the VaultPro Server registry key now.
				try
				{
					//Check for VaultPro SGKey. 
					using (key = Registry.LocalMachine.OpenSubKey(_SGKEY))
					{
						if ((key != null) && (key.GetValue("CryptoInitVector") != null))
						{
							found = true;
						}
					}

					// Check if Fortress SGKey is set, so we need to copy from Fortress to VaultPro
					if (!found)
					{
						using (key = Registry.LocalMachine.OpenSubKey(_FORTRESS_SGKEY))
						{
							if ((key != null) && (key.GetValue("CryptoInitVector") != null))
							{
								//now create a new key to copy over fortress registry keys
								using (RegistryKey sgKeyVaultPro = Registry.LocalMachine.CreateSubKey(_SGKEY))
								{
									if (sgKeyVaultPro != null)
									{
										// The flag starts true and any value that cannot be read
										// or copied clears it. Only a fully copied Fortress key is
										// deleted later, so a partial copy leaves the source in
										// place.
										fortComplete = true;

										//Copy keys from fortress to VaultPro
										//Check each key name and then copy over Fortress value to VaultPro
										foreach (string keyName in key.GetValueNames())
										{
											try
											{
												regValKind = key.GetValueKind(keyName);
												// The shared object is passed as the default so a
												// missing value comes back as that same reference;
												// the reference comparison below tells "absent"
												// apart from a real null or empty value.
												value = key.GetValue(keyName, obj);

												//Copy only if value is valid
												if (value != obj)
												{
													//Writing the keys to VaultPro
													sgKeyVaultPro.SetValue(keyName, value, regValKind);
												}
												else
												{
													// A value that vanished between listing and reading
													// counts as a failed copy, which keeps the Fortress
													// key.
													fortComplete = false;
												}
											}
											catch
											{
												// Failures are swallowed per value so one bad entry
												// does not stop the rest from copying.
												fortComplete = false;
											}
										}
									}
								}
							}
						}
					}
				}
				catch //Fortress key does not need to be completed.
				{
				}

				//Check for VaultPro registry on WOW64
				try
				{
					using (key = Registry.LocalMachine.OpenSubKey(_SW_WOW_SGKEY64))
					{
						if ((key != null) && (key.GetValue("CryptoInitVector") != null))
						{
							found64 = true;
						}
					}

					// Check if Fortress SGKey is set, so we need to copy from Fortress to VaultPro
					if (!found64)
					{
						using (key = Registry.LocalMachine.OpenSubKey(_SW_WOW_FORTRESS_SGKEY64))
						{
							if ((key != null) && (key.GetValue("CryptoInitVector") != null))
							{
								//now create a new key to copy over fortress registry keys
								using (RegistryKey sgKeyVaultPro = Registry.LocalMachine.CreateSubKey(_SW_WOW_SGKEY64))
								{
									if (sgKeyVaultPro != null)
									{
										// Same all-or-nothing rule as the non-WOW copy; this flag
										// guards deletion of the WOW64 Fortress key.
										fortComplete64 = true;

										//Copy keys from fortress to VaultPro
										//Check each key name and then copy over Fortress value to VaultPro
										foreach (string keyName in key.GetValueNames())
										{
											try
											{
												regValKind = key.GetValueKind(keyName);
												value = key.GetValue(keyName, obj);

												//Copy only if value is valid
												if (value != obj)
												{
													//Writing the keys to VaultPro
													sgKeyVaultPro.SetValue(keyName, value, regValKind);
												}
												else
												{
													fortComplete64 = false;
												}
											}
											catch
											{
												fortComplete64 = false;
											}
										}
									}
								}
							}
						}
					}
				}
				catch
				{ //Fortress key does not need to be completed.
				}

				string		sitePath = null;
				string		prevSitePath = null;
				string		websitename = null;

				try
				{
					GetAssemblyVersion();

					Console.WriteLine("Current version installed is {0}:", _nMajor);
				}
				catch
				{
					Console.WriteLine("Unable to determine current version");
				}

				if (!RequestIISProcessUser())
				{
					return;
				}

				bool			bGotSettings = GetInstallationSettings(out sitePath, out websitename);

				prevSitePath = ConfigureIISForUpgrade(websitename, out sitePath);

				// Saved settings, when present, pick the SQL server and auth mode; otherwise the
				// user is asked.
				if (bGotSettings)
					ConnectToDatabase(_sqlServer, _bWindowsAuth);
				else
					ConnectToDatabase();

				CheckSQLRequirements(out _nSQLServerMajorVer);

				// CheckSQLRequirements reports an unmet requirement through ExitCode, not by
				// throwing.
				if (ExitCode != 0)
					return;

				if (!CheckForExistingDatabases(new string[] { _SGMASTER_DB_NAME, _SGVAULT_DB_NAME }, false))
				{
					// With no databases there is nothing to check the password against, so a new
					// one is set and fresh databases are created.
					ProgressText(true, "No database found during an Upgrade. This is unusual.");

					if (!AskAdminPassword(false))
						return;

					CreateDatabase();
				}
				else
				{
					const int			MAX_TRIES = 10;

					string		connDbPw = null;

					connDbPw = GetHashedPwFromDb();

					int			nAttempts = 0;
					bool		bGotIt = false;

					// Post-increment allows at most MAX_TRIES prompts, and the logged try number
					// runs 1 to 10. A Cancel in the prompt leaves the upgrade at once without
					// setting ExitCode.
					while (nAttempts ++ < MAX_TRIES && !bGotIt)
					{
						if (!AskAdminPassword(true))
							return;

						// The hash read from the database is compared as a string with
						// _adminPwHashed, so both must use the same hashing and encoding.
						if (connDbPw != _adminPwHashed)
						{
							MessageBox.Show(this, "Sorry, your password is not valid.");
							System.Console.WriteLine("Sorry, your password is not valid - try #{0}", nAttempts);
						}
						else
						{
							System.Console.WriteLine("Passwords matched!");
							bGotIt = true;
						}
					}

					if (!bGotIt)
					{
						ProgressText(true, "Sorry, you are not authorized to do this upgrade.");
						MessageBox.Show(this, "Sorry, you are not authorized to do this upgrade.");
						// A distinct code lets the caller tell a refused password from a general
						// failure (-1001).
						ExitCode = -100;
						return;
					}

					UpgradeExistingDatabases(false);
				}

				GrantPermissions();

				string		scheme;
				string		hostNameIIS7;
				string		webHost;

				GetServerBinding(prevSitePath, out scheme, out hostNameIIS7, out webHost);
				
				string hostPath = MakeUrl(scheme, hostNameIIS7, ref webHost);

				// _nMajor comes from GetAssemblyVersion above. If that call failed, the value in
				// _nMajor is used as it stands.
				if (_nMajor < 2)
				{
					ModifyShadowFolderConfig(false, hostPath);
				}

				SetInstallationSettings(prevSitePath);

				ModifyWebDotConfig();
				ModifyDragnetWebConfig();

				// The Fortress key is removed only when VaultPro had no key of its own and every
				// value was copied. Otherwise the old settings stay as the only full copy.
				if (!found)
				{
					if (fortComplete)
					{
						try
						{
							// Deletion errors are ignored; a leftover Fortress key is harmless
							// because the VaultPro key now has CryptoInitVector and is found first
							// next time.
							Registry.LocalMachine.DeleteSubKey(_FORTRESS_SGKEY);
						}
						catch { }
					}
				}

				if (!found64)
				{
					if (fortComplete64)
					{
						try
						{
							Registry.LocalMachine.DeleteSubKey(_SW_WOW_FORTRESS_SGKEY64);
						}
						catch { }
					}
				}

				// configure notify webservice
				string connectString = GetConnectStringFromVaultServiceWebConfig();
				// Auth type 2 is treated as integrated Windows authentication for both web
				// services.
				bool bIntegrated = (_nAuthType == 2);
				string proto;
				// The scheme comes from the first six characters, compared without case. "https:"
				// gives https; anything else, "http:/" included, gives http.
				if (string.Compare(hostPath.Substring(0, 6), "https:", true) == 0)
					proto = "https";
				else
					proto = "http";

				ModifyNotifyServiceWebConfig(bIntegrated, _netIdentityUser, _netIdentityPwd, proto, hostNameIIS7, connectString, "admin", _adminPw);

				// configure webservices
				ModifyIndexServiceWebConfig(bIntegrated, _netIdentityUser, _netIdentityPwd, proto, hostNameIIS7, connectString, "admin", _adminPw);

				//  ShadowFolder web.config
				UpdateShadowFolderWebConfig();

				GrantPermissionsToShadowFolderCacheDirectory(_strVaultShadowFolderCacheDir);
				CreateHomePage(webHost);

				// The caller gets back the host name as rewritten by MakeUrl.
				hostName = webHost;

				CreateAdminShortcut(hostPathComplete);

				RegisterIndexAndNotifyPlugins(hostPath, hostNameIIS7/*VaultProServerName*/);

				ProgressText(true, "Your Server configuration has been successfully upgraded.");
				installSucceeded = true;
			}
			catch (System.Exception f)
			{
				// A specific code set earlier is kept; -1001 only marks failures that set none.
				if (ExitCode == 0)
					ExitCode = -1001;

				ProgressText(true, f.Message);
				ProgressText(false, 
					"{0} Upgrade Setup is exiting due to a failure or cancellation. Error Code = {1}",
					Brander.ProductName, ExitCode);
				_bDone = true;
				buttonCancel.Text = "Exit";
			}
		}

		/// <summary>
		/// ConfigureIISForUpgrade
		/// </summary>
		/// <param name="sitePath"></param>
		private string ConfigureIISForUpgrade(string websitename, out string sitePath)
		{
			sitePath = null;

			// This is for IIS 7 and Vista WebServer
			if (Helpers.UseIIS7Config())
			{
				ConfigureIIS7(websitename);
				// Under IIS 7 the site path is never filled in, so the caller gets null as the
				// previous site path.
				return sitePath;
			}

			string sib;

			// From here on, we're dealing with a pre-IIS7 webserver.

			Console.WriteLine("Setting up websites for IIS versions <=6");

			_webSites = WebSites();

			string			path;

			if (_webSites != null && _webSites.Count == 1)
			{
				DirectoryEntry	site = (DirectoryEntry) _webSites[0];

				// The chained assignment changes the DirectoryEntry's own Path, so the entry in
				// _webSites now points at the site's Root.
				path = sitePath = site.Path = site.Path + "/Root";

				CreateVirDir(sitePath, _strVaultServiceDir,	"VaultService", "VaultService", out sib);
				CreateVirDir(sitePath, _strVaultProDir, VAULTPRO_VIRTUALFOLDER_NAME, VAULTPRO_APPLICATION_NAME, out sib);
				CreateVirDir(sitePath, _strVaultShadowFolderDir, "VaultShadowFolder", "VaultShadowFolder", out sib);
				CreateVirDir(sitePath, _strIndexServiceDir,		"VaultIndexService", "VaultIndexService", out sib);
				CreateVirDir(sitePath, _strNotifyServiceDir, "VaultNotifyService", "VaultNotifyService", out sib);
				CreateVirDir(sitePath, _strWebDavDir,			"TelraRa",			"TelraRa", out sib);
			}
			else
			{
				// Loop through the sites looking for one having our virdierctories
				bool				bFound = false;

				foreach (DirectoryEntry dirEntry in _webSites)
				{
					// Each entry's Path gains "/Root" while scanning, including sites that are
					// then skipped.
					path = dirEntry.Path = dirEntry.Path + "/Root";

					// "Directory.Exists()" -- works on Vista & Win7 for directories with ACLs
					if (VirDirExists(path + "\\VaultService"))
					{
						sitePath = path;

						CreateVirDir(sitePath, _strVaultServiceDir, "VaultService", "VaultService", out sib);
						CreateVirDir(sitePath, _strVaultProDir, VAULTPRO_VIRTUALFOLDER_NAME, VAULTPRO_APPLICATION_NAME, out sib);
						CreateVirDir(sitePath, _strVaultShadowFolderDir, "VaultShadowFolder", "VaultShadowFolder", out sib);
						CreateVirDir(sitePath, _strIndexServiceDir, "VaultIndexService", "VaultIndexService", out sib);
						CreateVirDir(sitePath, _strNotifyServiceDir, "VaultNotifyService", "VaultNotifyService", out sib);
						CreateVirDir(sitePath, _strWebDavDir, "TelraRa", "TelraRa", out sib);

						bFound = true;

						//Reset the IIS to make sure .NEt Framework is actually pointing to 4.0.30319 in Azure
						string sPath = string.Empty;
						sPath = path + "/VaultService";
                        
                        /*Note!
                        IIS 7 and above can run both .Net 4.0 & 2.0 at the same time with different App Pools.
                        Looks like ASP.Net 2.0 does not currently work with creating new app pool.
                        For now defaulting to use the default .Net Framework 4.0.30319*/                        

                        if (IsWindows64orVista()) break; //Nothing to do in IIS 7.   
						// Reached only on systems where IsWindows64orVista is false. aspnet_regiis
						// -s re-registers the runtime for this virtual directory only.
						Console.WriteLine("Verifying that " + sPath + " is using the correct .NET framework version ("
							+ CURRENT_DOTNET_RUNTIME_VERSION + ")");                        
	                    //NOTE: Successful operation returns string "Completed <Application Name>" on standard output.
						ExecInstallProcess(GetASPNetRegIISStartInfo(CURRENT_DOTNET_RUNTIME_VERSION), string.Format("-s {0}", NormalizePath(sPath)));
						Console.WriteLine(".NET framework version (" + CURRENT_DOTNET_RUNTIME_VERSION + ") verified");

						break;
					}

					// A site holding only the VaultPro folder is taken as it stands, without
					// recreating its virtual directories.
					if (VirDirExists(path + "\\" + VAULTPRO_VIRTUALFOLDER_NAME))
					{
						sitePath = path;
						bFound = true;
						break;
					}
				}

				// cannot find vaultpro site, so grab first one
				if (!bFound)
				{
					// With no match, the user picks a site; in silent mode, or with a single site,
					// the first one is used.
					sitePath = GetWebSitePath();

					if (sitePath == null)
						MessageBox.Show(this, "You will need to create a Virtual Directory manually.", MSGBOXTITLE);
					else
					{
						CreateVirDir(sitePath, _strVaultServiceDir, "VaultService", "VaultService", out sib);
						CreateVirDir(sitePath, _strVaultProDir, VAULTPRO_VIRTUALFOLDER_NAME, VAULTPRO_APPLICATION_NAME, out sib);
						CreateVirDir(sitePath, _strVaultShadowFolderDir, "VaultShadowFolder", "VaultShadowFolder", out sib);
						CreateVirDir(sitePath, _strIndexServiceDir, "VaultIndexService", "VaultIndexService", out sib);
						CreateVirDir(sitePath, _strNotifyServiceDir, "VaultNotifyService", "VaultNotifyService", out sib);
						CreateVirDir(sitePath, _strWebDavDir, "TelraRa", "TelraRa", out sib);
					}
				}

				// regardless of whether we're creating or updating, need to set the virdir settings for both
				// create the virtual directories that require optional features
				CreateAppPool(sitePath, VAULT_APPPOOL_NAME);
				CreateAppPool(sitePath, SHADOW_APPPOOL_NAME);
				CreateAppPool(sitePath, INDEX_APPPOOL_NAME);
				CreateAppPool(sitePath, NOTIFY_APPPOOL_NAME);
				CreateAppPool(sitePath, TELRARA_APPPOOL_NAME);

				// Pools are created first because an assignment names a pool that must already
				// exist. VaultService and VaultPro share one pool.
				AssignAppPool(string.Format(@"{0}/{1}", sitePath, "VaultService"), VAULT_APPPOOL_NAME, "VaultService");
				AssignAppPool(string.Format(@"{0}/{1}", sitePath, VAULTPRO_VIRTUALFOLDER_NAME), VAULT_APPPOOL_NAME, VAULTPRO_APPLICATION_NAME);
				AssignAppPool(string.Format(@"{0}/{1}", sitePath, "VaultShadowFolder"), SHADOW_APPPOOL_NAME, "VaultShadowFolder");
				AssignAppPool(string.Format(@"{0}/{1}", sitePath, "VaultIndexService"), INDEX_APPPOOL_NAME, "VaultIndexService");
				AssignAppPool(string.Format(@"{0}/{1}", sitePath, "VaultNotifyService"), NOTIFY_APPPOOL_NAME, "VaultNotifyService");
				AssignAppPool(string.Format(@"{0}/{1}", sitePath, "TelraRa"), TELRARA_APPPOOL_NAME, "TelraRa");
			}
			return sitePath;
		}

		/// <summary>
		/// Uninstall()
		/// </summary>
		private void Uninstall()
		{
			Console.WriteLine("Entered Uninstall...");

			string sitePath = null;
			string websitename = null;
			bool bGotSettings = GetInstallationSettings(out sitePath, out websitename);

			progressBar1.Value = 0;
			// The SQL_SERVER_2008 constant doubles as the progress range; the step comments count
			// toward it.
			progressBar1.Maximum = SQL_SERVER_2008;

			// An empty upgrade argument means a real uninstall rather than the removal step of an
			// upgrade.
			if (_upgrade == null || _upgrade.Length == 0)
			{
				Console.WriteLine("Performing full uninstall...");
				_bRegularUninstall = true;

				// DELETE the vaultpro start menu shortcut
				try
				{
					// Assume its a single user installation.
					string startmenuPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Programs), STARTPROGRAMFOLDER);

					if (Directory.Exists(startmenuPath)) // Found it so delete.
					{
						DirectoryInfo dirInfo = new DirectoryInfo(startmenuPath);
						foreach (FileInfo f in dirInfo.GetFiles()) { f.Delete(); }
							Directory.Delete(startmenuPath);
					}
				}
				catch
				{
					// We fail to delete the menu shortcut, nothing to do.
				}

			bool			bGotIt = true;

			if (bGotSettings)
				bGotIt = ConnectToDatabase(_sqlServer, _bWindowsAuth);
			else
				bGotIt = ConnectToDatabase();

			if (bGotIt)		// 6
			{
				string [] databases = {_SGMASTER_DB_NAME, _SGVAULT_DB_NAME, _SGDRAGNET_DB_NAME, _SGVAULTINDEX_DB_NAME, _SGNOTIFY_DB_NAME};
				
				if (CheckForExistingDatabases(databases, false))
				{
					Console.WriteLine("A db was found, asking to keep or drop.");
					// Silent mode never prompts; the databases are dropped only when _bDropDb is
					// set.
					if (_bSilent)
					{
						if (_bDropDb)
							DropExistingDatabases();	// 7 - 9
					}
					else
					{
						string msg = string.Format("Do you want to keep the {0} database on {1}?", Brander.ProductName, _sqlServer);
						// Yes keeps the databases. No asks again with No as the default, so Enter
						// keeps them.
						DialogResult			dr = MessageBox.Show(this,
							msg, MSGBOXTITLE,
							MessageBoxButtons.YesNoCancel,
							MessageBoxIcon.Question,
							MessageBoxDefaultButton.Button1);

						if (dr == DialogResult.No)
						{
							Console.WriteLine("\tUser said to drop it. Asking for confirmation.");
							string msg2 = string.Format("Are you sure you want to drop your {0} database? \nChoosing 'Yes' will permanently remove the database; 'No' will keep the existing database, and 'Cancel' will cancel the uninstall.", Brander.ProductName);
							dr = MessageBox.Show(this, msg2, MSGBOXTITLE, MessageBoxButtons.YesNoCancel,
								MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2);
							if (dr == DialogResult.Yes)
							{
								Console.WriteLine("\tUser wanted to drop the existing database and user.");
								DropExistingDatabases();		// 99.99 right now -- positioning is poor
								progressBar1.Value += 1;		// 7

							}
							else if (dr == DialogResult.Cancel )
							{
								Console.WriteLine("\tUser canceled the dropping of the database.");
								Console.Out.Flush();
								
								ExitCode = -150;
								// The exception reaches SetupForm_Shown, whose handler replaces
								// -150 with -1000.
								throw new Exception("Canceling the uninstall without dropping the existing database.");
							}
						}
						else if (dr == DialogResult.Cancel)
						{
							Console.WriteLine("\tUser requested to cancel the installation without dropping the database.");
							Console.Out.Flush();
							ExitCode = -150;
							throw new Exception("Canceling the uninstall without dropping the existing database.");
						}
					}
				}
			}


				// A nonzero code here stops the removal of IIS settings before the form is marked
				// done.
				if (ExitCode != 0)
				{
					return;		// 10
				}

				// handle virtual folders differently depending on iis version
				if (Helpers.UseIIS7Config())
				{
					// Under IIS 7 the same routine that configures IIS is called here with the
					// saved site name.
					ConfigureIIS7(websitename);
				}
				else
				{
					// fix the virtual directory links.
					DeleteVirDir(sitePath, "VaultService");
					progressBar1.Value += 1;		// 8
					DeleteVirDir(sitePath, VAULTPRO_VIRTUALFOLDER_NAME);
					progressBar1.Value += 1;		// 8

					DeleteVirDir(sitePath, "TelraRa");
					progressBar1.Value += 1;		// 8

					DeleteVirDir(sitePath, "VaultShadowFolder");
					progressBar1.Value += 1;		// 8

					DeleteVirDir(sitePath, "VaultIndexService");
					progressBar1.Value += 1;		// 8

					DeleteVirDir(sitePath, "VaultNotifyService");
					progressBar1.Value += 1;		// 8

					// delete the app pools
					DeleteAppPool(sitePath, TELRARA_APPPOOL_NAME);
					DeleteAppPool(sitePath, NOTIFY_APPPOOL_NAME);
					DeleteAppPool(sitePath, INDEX_APPPOOL_NAME);
					DeleteAppPool(sitePath, SHADOW_APPPOOL_NAME);
					DeleteAppPool(sitePath, VAULT_APPPOOL_NAME);

					RemoveInstallationSettings();

					// final bit of progress bar in deleting the vdirs
					progressBar1.Value += 1;		// 9
				}
			}

			// The bar is forced full because the increments above do not add up to the maximum.
			progressBar1.Value = progressBar1.Maximum;		// 10
			buttonCancel.Text = "OK";

			_bDone = true;
			// ExitCode is reset to 0 here after the uninstall steps have run.
			ExitCode = 0;

			ProgressText(false, "Your {0} Server Configuration has been successfully uninstalled.", Brander.ProductName);
		}

		/// <summary>
		/// main entry point into setup
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void SetupForm_Shown(object sender, System.EventArgs e)
		{
			// branding
			this.Icon = System.Drawing.Icon.FromHandle(((Bitmap)Brander.getInstance().getIconBitmap16()).GetHicon());
			this.Text = string.Format("{0} Server Configuration", Brander.ProductName);

			this.BringToFront();
			this.Refresh();

			if (_bSkipMe)
			{
				ExitCode = 0;
				return;
			}

			// additional data gathering - if we're uninstalling we don't need to test IIS Version
			if (_bUninstall && _upgrade != null && _upgrade.Length > 0)
			{
				// Uninstall as part of an upgrade needs no work here; the upgrade install redoes
				// the configuration.
				ExitCode = 0;
				Application.Exit();
				return;
			}

			try
			{
				ProgressText(true, "Looking for IIS Version ");

				Console.WriteLine("Determining IIS Version");

				int version = Helpers.GetIISMajorVersion();
				// Only the version-6 threshold is kept; the exact version is not stored.
				_bIsIIS6OrLater = version >= 6;
			}
			catch (Exception ex)
			{
				Console.WriteLine("Error looking for IIS version: \r\n\t" + ex.Message);
				Console.Out.Flush();
				ProgressText(true, "Failed");
				ExitCode = 800;
				// An IIS detection failure is rethrown with code 800 rather than shown in a
				// message box.
				throw ex;
			}

			try
			{
				if (!_bUninstall)
				{
					PrepareLog(true);
					_netIdentityUserIIS6 = Helpers.GetLocalIISUserName();
					Install();
				}
				else
				{
					PrepareLog(false);
					_netIdentityUserIIS6 = Helpers.GetLocalIISUserName();
					Uninstall();
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine("Unhandled Exception: {0}", ex.Message);

				MessageBox.Show(this, "Installation caught an exception.  Installation cannot continue.  Please contact technical support at  http://support.dorlaren.com  -- " + ex.Message);
				// Every unhandled failure ends as -1000, replacing any code set before the throw.
				ExitCode = -1000;
			}

			Console.WriteLine("ExitCode on exit: {0}", ExitCode);

			// Console output was redirected to the log; flush it and restore the original writer.
			if (_stdOut != null)
			{
				Console.Out.Flush();
				Console.SetOut(_stdOut);
			}

			// Let's call the Close() here.
			if (_bSilent)
			{
				// Silent runs have no user to press Exit, so the form closes itself.
				Close();
				Application.Exit();
			}
		}

		/// <summary>
		/// Renames an existing customactions.dll that
		/// is being used, so that it can colde be
		/// rewritten to the dir.
		/// </summary>
		private void Hack()
		{

			// A loaded DLL cannot be overwritten but can be renamed, which frees the name for the
			// new file.
			string sBinDir = Path.Combine(_strVaultServiceDir, @"bin\customactions.dll");
			string sBinDestDir = Path.Combine(_strVaultServiceDir, @"bin\customactions.bak");
            
			try
			{
				// Any older .bak is removed first because File.Move fails if the target exists.
				if (sBinDestDir != null)
					if (File.Exists(sBinDestDir))
						File.Delete(sBinDestDir);

				if (sBinDir != null)
					if (File.Exists(sBinDir))
						File.Move(sBinDir, sBinDestDir);

			}
			catch (Exception e)
			{
				Console.WriteLine("Error trying to move/delete the old customactions.dll: {0}",
						  e.Message);
			}

		}

		/// <summary>
		/// Returns the number of connections to the
		/// sgvault database, not including this user.
		/// </summary>
		/// <returns></returns>
		private int CheckForConnToSgvaultDB()
		{
			SqlDataReader		reader = null;
			int					nDbCnt = 0;

			try
			{
				SqlCommand			cmd = new SqlCommand("EXEC sp_who", _myConn);
				reader = cmd.ExecuteReader();

				while (reader.Read())
				{
					string			db;

					// Column 6 of sp_who is dbname. Every session in that database is counted, the
					// current one included if it uses it.
					if (!reader.IsDBNull(6))
						db = reader.GetString(6);
					else
						db = "NULL";

					if (db.Equals(_SGVAULT_DB_NAME))
					{
						nDbCnt++;
					}
				}
			}
			catch (Exception e)
			{
				System.Console.WriteLine("Exception encountered: {0}", e.Message);
				Console.Out.Flush();
			}

			finally
			{
				if (reader != null)
				{
					reader.Close();		// this throws an exception if I close it twice?
				}
			}

			return nDbCnt;
		}

		private void MoveExtraneousSgmasterDB()
		{
			SqlDataReader		reader = null;
			int					nDbCnt = 0;
			string				strData;
			string				strMathStr = "";
			string				strLogStr = "";

			try
			{

				// sp_helpfile returns logical name in column 0 and physical file path in column 2;
				// the data and log files are named sgmaster and sgmaster_log.
				SqlCommand			cmd = new SqlCommand("USE sgmaster; EXEC sp_helpfile", _myConn);
				reader = cmd.ExecuteReader();

				while (reader.Read())
				{
					string			db;

					if (!reader.IsDBNull(0))
					{
						db = reader.GetString(0);
						if (db == _SGMASTER_DB_NAME)
						{
							strMathStr = !reader.IsDBNull(2) ? reader.GetString(2) : "NULL";
							nDbCnt++;
						}
						else if (db == _SGMASTER_DB_NAME + "_log")
						{
							strLogStr = !reader.IsDBNull(2) ? reader.GetString(2) : "NULL";
							nDbCnt++;
						}
					}
				}

				reader.Close();

				// The connection must leave sgmaster before it can be detached.
				strData = USE_MASTER_DB;
				ExecuteSqlCommand(strData);

				// Files are moved only when both the data and the log file were found.
				if (nDbCnt == 2)
				{
					// "hh" is the 12-hour clock, so morning and evening runs of the same hour give
					// the same suffix.
					string		strDateSuffix = System.DateTime.Now.ToString("yyyyMMddhhmm");
					ExecuteSqlCommand("EXEC sp_detach_db 'sgmaster'");

					// Trimming 4 characters drops the extension, e.g. X:\data\sgmaster.mdf becomes
					// X:\data\sgmaster_<stamp>.mdf.
					string		strMathStrNew = strMathStr.Substring(0, strMathStr.Length - 4);
					strMathStrNew = strMathStrNew + "_" + strDateSuffix + ".mdf";
					string		strLogStrNew = strLogStr.Substring(0, strLogStr.Length - 4);
					strLogStrNew = strLogStrNew + "_" + strDateSuffix + ".LDF";

					System.IO.File.Move(strMathStr, strMathStrNew);
					System.IO.File.Move(strLogStr, strLogStrNew);
				}

			}

			catch (Exception e)
			{
				System.Console.WriteLine("Exception encountered: {0}", e.Message);
				Console.Out.Flush();
			}

			finally
			{
				if (reader != null)
				{
					reader.Close();		// this throws an exception if I close it twice?
				}
			}
		}

		/// <summary>
		/// Get the website to use for our virdirs
		/// </summary>
		/// <returns></returns>
		private string GetWebSitePath()
		{
			ProgressText(true, "{0}Pre-Website Check...", System.Environment.NewLine);
			// The site list is refreshed only when empty.
			if (_webSites == null || (_webSites != null && _webSites.Count == 0))
			{
				ProgressText(true, "{0}Entering Website Check...", System.Environment.NewLine);
				WebSites();
				ProgressText(true, "{0}Successfully exited Website Check...", System.Environment.NewLine);
			}

			System.Console.WriteLine("Found {0} websites.", _webSites.Count);
			if (_webSites.Count == 0)
			{
				ProgressText(true, "Error: Unable to locate any websites on this machine. You will need to create the Virtual Directories manually.");
				return null;
			}

			if (_webSites.Count == 1 || _bSilent)
			{
				DirectoryEntry		site = (DirectoryEntry) _webSites[0];

				// The returned path is also written back into the entry, so the entry now points
				// at Root.
				if (!site.Path.EndsWith("/Root", StringComparison.OrdinalIgnoreCase))
					site.Path = site.Path + "/Root";
				return site.Path;
			}

			FormWebsite			formWeb = new FormWebsite();
			formWeb.WebSites = _webSites;
			DialogResult		dr = formWeb.ShowDialog(this);

			// Cancel returns null, which callers treat as "create the directories by hand".
			if (dr == DialogResult.Cancel)
				return null;

			string		webSiteToUse = formWeb.ChosenSite;

			ProgressText(true, "You chose to put {0} on website: '{1}'", Brander.ProductName, webSiteToUse);
			return webSiteToUse;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="sm"></param>
		/// <returns></returns>
		private Microsoft.Web.Administration.Site GetIIS7WebSite(Microsoft.Web.Administration.ServerManager sm)
		{
			Microsoft.Web.Administration.Site		result = null;

			if (sm != null && sm.Sites != null)
			{
				int count = 0;

				// Silent mode or a single site takes the first site without asking.
				if (0 < (count = sm.Sites.Count))	// find us a website, pref vaultSite
				{
					if (count == 1 || _bSilent)
					{
						result = sm.Sites[0];
					}
					else		// ask user find us a website, pref vaultSite
					{
						FormIIS7Website		formIIS7Web = new FormIIS7Website();
						formIIS7Web.WebSites = sm.Sites;
						DialogResult		dr = formIIS7Web.ShowDialog(this);

						// A cancelled dialog returns null without the error message below.
						if (dr != DialogResult.Cancel)
						{
							result = formIIS7Web.ChosenSite;
							ProgressText(true, "You chose website: '{0}'", result.Name);
						}
						formIIS7Web.Dispose();
					}

					return result;
				}
			}

			ProgressText(true, "Error: Unable to locate any websites on this machine. You will need to create the IIS virtual directories manually.");

			return result;
		}

		#region VaultPro Server key in registry reads and writes
		/// <summary>
		/// DO NOT --> ONLY FOR IIS7 SITES <--
		/// </summary>
		private void SetInstallationSettings(string websitename, string ip, string host, int port)
		{
			string generalKey = _SGKEY;
			RegistryKey SGKEY = null;
			try
			{
				SGKEY = Registry.LocalMachine.CreateSubKey(generalKey);
				SGKEY.SetValue("WebSiteName", websitename);
				SGKEY.SetValue("IP", ip);
				SGKEY.SetValue("host", host);
				SGKEY.SetValue("port", port.ToString());	// changed this to a string, as GetInstallationSettings() reads this back in as a string.
			}
			catch (Exception e)
			{
				ExitCode = 301;
				Console.WriteLine("Error saving iis7 registry keys: {0}", e.Message);
				Console.Out.Flush();
				throw e;
			}
			finally
			{
				if (SGKEY != null)
					SGKEY.Close();
			}
			Console.WriteLine("Exit SetInstallationSettings() success");
		}

		/// <summary>
		/// DO NOT --> ONLY FOR IIS7 SITES <--
		/// </summary>
		/// <param name="site"></param>
		private void SaveIIS7Settings(Microsoft.Web.Administration.Site site)
		{
			Microsoft.Web.Administration.Binding httpBinding = null;
			Microsoft.Web.Administration.Binding httpsBinding = null;

			// Search for the first http binding. If found, stop searching.
			foreach (Microsoft.Web.Administration.Binding binding in site.Bindings)
			{
				if (string.Compare(binding.Protocol, "http", true) == 0) // case-insensitive
				{
					httpBinding = binding;
					break;
				}
				else if (string.Compare(binding.Protocol, "https", true) == 0) // case-insensitive
				{
					httpsBinding = binding;
				}
			}

			string progressMsg;
			if (null == httpBinding)
			{
				if (null != httpsBinding)
				{
					// Only the address and port are kept, so the https binding stands in for http.
					httpBinding = httpsBinding; // Save the https since we know no http exists so we can get at least get the IP.
					progressMsg = "Could not find a site binding for HTTP. Using HTTPS in its place.";
					ProgressText(true, progressMsg);
					Console.WriteLine(progressMsg);
				}
				else // Don't find either an http or https, create an http
				{
					progressMsg = "Could not find a site binding for HTTP or HTTPS. Creating a new binding for http on port 80...";
					ProgressText(false, progressMsg);
					Console.Write(progressMsg);
					// "*:80:" binds all addresses on port 80 with no host header.
					httpBinding = site.Bindings.Add("*:80:","http");
					progressMsg = "OK";
					ProgressText(true, progressMsg);
					Console.WriteLine(progressMsg);
				}
			}
			// The address is stored as text; an all-address binding gives the wildcard address.
			SetInstallationSettings(site.Name, httpBinding.EndPoint.Address.ToString(), httpBinding.Host, httpBinding.EndPoint.Port);
		}
		#endregion
	}
}
