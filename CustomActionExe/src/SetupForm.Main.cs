/*
 * Holds the installer step's constants, option fields and run state, the entry point and the
 * install sequence. Main maps each command-line option onto a field of the form, runs the form,
 * and returns its ExitCode. Install either takes the upgrade path or runs the fresh-install order:
 * identity, SQL connection, version check, admin password, databases, folder access, IIS,
 * registry, then web.config settings. A failure keeps the first non-zero code set by a step (200
 * for the connection, 210 for the version) or falls back to -1001, and a cancel before completion
 * gives -150. ProgressText sends every message both to the form's text box and to the Console,
 * which PrepareLog can redirect to a log file.
 */
using System;
using System.Collections;
using System.Data.SqlClient;
using System.IO;
using System.Windows.Forms;
using VaultLib;

namespace CustomActionExe
{
	/// <summary>
	/// The server configuration step of the installer: its options, its start and the form's
	/// progress.
	/// </summary>
	public partial class SetupForm
	{
		private const string MSGBOXTITLE = Brander.ProductName + " Server Configuration";
		private const string STARTPROGRAMFOLDER = Brander.ProductName + " Server";
		private const string MASTER_DB = "master";
		private const string USE_MASTER_DB = "USE master";
		private const string _SGMASTER_DB_NAME = "sgmaster";
		private const string _SGVAULT_DB_NAME = "sgvault";
		private const string _SGDRAGNET_DB_NAME = "sgdragnet";
		private const string _SGVAULTINDEX_DB_NAME = "sgvaultindex";
		private const string _SGNOTIFY_DB_NAME = "sgnotify";
		private const string _SGVAULTUSER = "sgvaultuser";
		private const int SQL_TIMEOUT = 600;
		/// <summary>
		/// Compared with the major part of the connection's ServerVersion; for example, "9.00.1399"
		/// gives 9, which passes.
		/// </summary>
		private const int SQL_SERVER_2005 = 9;
		private const int SQL_SERVER_2008 = 10;
		// Schema versions (tblschemaversions without its dots) that older databases are checked against.
		private const int DBVERSION_UPGRADE_FIX_SHARES = 306;
		private const int DBVERSION_UPGRADE_3_1 = 310;
		private const int DBVERSION_UPGRADE_3_5 = 350;
		private const int DBVERSION_UPGRADE_4_0 = 400;

		private const string _SGKEY = @"SOFTWARE\DorlaRen\VaultPro Server";
		private const string _FORTRESS_SGKEY = @"SOFTWARE\DorlaRen\Fortress Server";
		private const string _SW_WOW_SGKEY64 = @"SOFTWARE\Wow6432Node\DorlaRen\VaultPro Server";
		private const string _SW_WOW_FORTRESS_SGKEY64 = @"SOFTWARE\Wow6432Node\DorlaRen\Fortress Server";

		private const string VAULTPRO_VIRTUALFOLDER_NAME = Brander.VirtualWorkItemDirName;
		private const string VAULTPRO_APPLICATION_NAME = Brander.VirtualWorkItemDirName;
		private const string VAULT_APPPOOL_NAME = "VaultAppPool";
		private const string SHADOW_APPPOOL_NAME = "VaultShadowFolderAppPool";
		private const string INDEX_APPPOOL_NAME = "VaultIndexAppPool";
		private const string NOTIFY_APPPOOL_NAME = "VaultNotifyAppPool";
		private const string TELRARA_APPPOOL_NAME = "TelraRaAppPool";
		/// <summary>
		/// This forms the pool's virtual account, for example IIS APPPOOL\VaultAppPool.
		/// </summary>
		private const string VAULT_APPPOOL_USER = @"IIS APPPOOL\" + VAULT_APPPOOL_NAME;
		private const string INDEX_APPPOOL_USER = @"IIS APPPOOL\" + INDEX_APPPOOL_NAME;
		private const string NOTIFY_APPPOOL_USER = @"IIS APPPOOL\" + NOTIFY_APPPOOL_NAME;
		private const string CURRENT_DOTNET_RUNTIME_VERSION = "v4.0.30319";

		/// <summary>
		/// The process's exit code: 0 when the configuration succeeded.
		/// </summary>
		public int ExitCode;

		// The installer's options (see Main).
		private bool _bUninstall;
		private string _upgrade;
		private bool _bSilent;
		private bool _bSkipMe;
		private bool _bDropDb;
		private string _sqlServer;
		private bool _bWindowsAuth;
		private string _sqlUser;
		private string _sqlPw;
		private int _nAuthType;
		/// <summary>
		/// This holds unless /vaultuser replaces it. It is the login that is granted, revoked and
		/// dropped in the database code.
		/// </summary>
		private string _vaultUser = _SGVAULTUSER;
		private string _adminPw;
		private string _adminPwHashed;
		private string _netIdentityUser;
		private string _netIdentityPwd;
		private string _netIdentityUserIIS5 = "ASPNET";
		/// <summary>
		/// ConfigureIIS7 compares the identity with this value, ignoring case, to pick the built-in
		/// Network Service identity.
		/// </summary>
		private string _netIdentityUserIIS6 = @"NT AUTHORITY\NETWORK SERVICE";
		private string _strVaultServiceDir;
		private string _strVaultProDir;
		private string _strVaultShadowFolderDir;
		private string _strVaultShadowFolderCacheDir;
		private string _strIndexServiceDir;
		private string _strNotifyServiceDir;
		private string _strWebDavDir;

		// The run's state.
		private bool _bDone;
		private bool _bRegularUninstall;
		private bool _bIsIIS6OrLater;
		private bool installSucceeded;
		private int _nMajor;
		private int _nSQLServerMajorVer;
		private SqlConnection _myConn;
		private SqlCommand _myCommand;
		private string _strDbCaseInsensitiveCollation;
		private string _strDbCaseSensitiveCollation;
		private ArrayList _webSites;
		private TextWriter _stdOut;
		private string hostPathComplete;

		public SetupForm()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Options, each as /name or /name=value: /uninstall, /upgrade=version, /silent, /skip,
		/// /dropdb, /sqlserver=, /windowsauth, /sqluser=, /sqlpw=, /authtype=, /vaultuser=,
		/// /adminpw=, /identity=, /identitypw=, and the sites' folders /vaultdir=, /vaultprodir=,
		/// /shadowdir=, /shadowcachedir=, /indexdir=, /notifydir=, /webdavdir=. The exit code is
		/// the form's ExitCode.
		/// </summary>
		[STAThread]
		static int Main(string[] args)
		{
			Application.EnableVisualStyles();
			SetupForm form = new SetupForm();
			foreach (string arg in args)
			{
				// The split happens at the first '=', so a value may itself contain '='. For
				// example, "/sqlpw=a=b" gives the name "sqlpw" and the value "a=b".
				int i = arg.IndexOf('=');
				// Leading '/' and '-' are trimmed and case is ignored, so "-SILENT" and "/silent"
				// are the same option.
				string name = (i < 0 ? arg : arg.Substring(0, i)).TrimStart('/', '-').ToLowerInvariant();
				// An option with no '=' gets a null value, so "/sqlserver" on its own stores null.
				string value = i < 0 ? null : arg.Substring(i + 1);
				switch (name)
				{
					case "uninstall": form._bUninstall = true; break;
					case "upgrade": form._upgrade = value; break;
					case "silent": form._bSilent = true; break;
					case "skip": form._bSkipMe = true; break;
					case "dropdb": form._bDropDb = true; break;
					case "sqlserver": form._sqlServer = value; break;
					case "windowsauth": form._bWindowsAuth = true; break;
					case "sqluser": form._sqlUser = value; break;
					case "sqlpw": form._sqlPw = value; break;
					// int.Parse throws on a missing or non-numeric value, and that exception
					// leaves Main.
					case "authtype": form._nAuthType = int.Parse(value); break;
					case "vaultuser": form._vaultUser = value; break;
					case "adminpw": form._adminPw = value; break;
					case "identity": form._netIdentityUser = value; break;
					case "identitypw": form._netIdentityPwd = value; break;
					case "vaultdir": form._strVaultServiceDir = value; break;
					case "vaultprodir": form._strVaultProDir = value; break;
					case "shadowdir": form._strVaultShadowFolderDir = value; break;
					case "shadowcachedir": form._strVaultShadowFolderCacheDir = value; break;
					case "indexdir": form._strIndexServiceDir = value; break;
					case "notifydir": form._strNotifyServiceDir = value; break;
					case "webdavdir": form._strWebDavDir = value; break;
					// An unknown option ends the process with 1 before the form is shown.
					default: Console.WriteLine("Unknown option {0}", arg); return 1;
				}
			}
			// Run blocks until the form closes, so ExitCode is read only after all work and any
			// cancel are done.
			Application.Run(form);
			return form.ExitCode;
		}

		private void buttonCancel_Click(object sender, EventArgs e)
		{
			// Once _bDone is set, the button reads OK or Exit and only closes the form; the code
			// set by the run is kept.
			if (!_bDone && ExitCode == 0)
			{
				ExitCode = -150;
			}
			Close();
		}

		/// <summary>
		/// Installs, or upgrades when the installer names the version it upgrades from.
		/// </summary>
		private void Install()
		{
			// The upgrade path runs outside the try below, so its exceptions are not turned into
			// -1001 here.
			if (_upgrade != null && _upgrade.Length > 0)
			{
				string hostName = null;
				UpgradeInstallation(ref hostName);
				_bDone = true;
				buttonCancel.Text = installSucceeded ? "OK" : "Exit";
				return;
			}
			try
			{
				// The identity is settled first because GrantPermissions and the IIS configuration
				// both read _netIdentityUser.
				if (!RequestIISProcessUser() || !ConnectToDatabase(_sqlServer, _bWindowsAuth))
				{
					throw new Exception("Unable to connect to the SQL Server.");
				}
				CheckSQLRequirements(out _nSQLServerMajorVer);
				// Connecting has succeeded at this point, so a non-zero code here is the 210 set
				// by the version check.
				if (ExitCode != 0)
				{
					throw new Exception("The SQL Server does not meet the requirements.");
				}
				if (!AskAdminPassword(false))
				{
					// A cancelled prompt, or a silent run with no usable password, returns with
					// ExitCode still 0 and _bDone false. The button still reads Cancel, so
					// pressing it then sets -150.
					return;
				}
				// Existing databases are kept and brought up to date; the admin password is set either way.
				if (CheckForExistingDatabases(new string[] { _SGMASTER_DB_NAME, _SGVAULT_DB_NAME }, false))
				{
					// With bAll false, this branch runs when either sgmaster or sgvault exists.
					UpgradeExistingDatabases(true);
				}
				else
				{
					// CreateDatabase makes the same UpgradeExistingDatabases(true) call, so both
					// branches do the same database work.
					CreateDatabase();
				}
				GrantPermissions();
				string sitePath = null;
				// sitePath stays null under IIS 7, so SetInstallationSettings writes no SitePath
				// there.
				if (Helpers.UseIIS7Config())
				{
					ConfigureIIS7(null);
				}
				else
				{
					ConfigureIISForUpgrade(null, out sitePath);
				}
				SetInstallationSettings(sitePath);
				ModifyWebDotConfig();
				ModifyDragnetWebConfig();
				ProgressText(true, "Your Server configuration has been successfully installed.");
				installSucceeded = true;
			}
			catch (Exception f)
			{
				// An earlier specific code is kept. For example, a failed connection sets 200 and
				// then throws, and ExitCode stays 200.
				if (ExitCode == 0)
					ExitCode = -1001;
				ProgressText(true, f.Message);
				ProgressText(false, "{0} Setup is exiting due to a failure or cancellation. Error Code = {1}", Brander.ProductName, ExitCode);
			}
			_bDone = true;
			// The button then ends the run and leaves ExitCode as it is.
			buttonCancel.Text = installSucceeded ? "OK" : "Exit";
		}

		private void ProgressText(string text)
		{
			ProgressText(false, text);
		}

		/// <summary>
		/// Shows a line of progress (ended when bNewLine) in the form and writes it to the log.
		/// </summary>
		private void ProgressText(bool bNewLine, string format, params object[] args)
		{
			// Without args the format is used as it is, so braces in a plain message are not
			// parsed; the single-string overload relies on this.
			string text = args.Length == 0 ? format : string.Format(format, args);
			if (bNewLine)
			{
				text += Environment.NewLine;
			}
			textBoxProgress.AppendText(text);
			Console.Write(text);
			textBoxProgress.Update();
			// Work runs on the UI thread. DoEvents lets the form repaint and handle a Cancel click
			// while the work is still going on.
			Application.DoEvents();
		}

		/// <summary>
		/// Sends the console's output to the install or uninstall log in the temporary folder.
		/// </summary>
		private void PrepareLog(bool bInstall)
		{
			// The log is appended to, for example %TEMP%\VaultServerInstall.log. AutoFlush keeps
			// lines that were already written if the process ends abruptly, and _stdOut keeps the
			// original console writer.
			string path = Path.Combine(Path.GetTempPath(), bInstall ? "VaultServerInstall.log" : "VaultServerUninstall.log");
			StreamWriter log = new StreamWriter(path, true);
			log.AutoFlush = true;
			_stdOut = Console.Out;
			Console.SetOut(log);
			Console.WriteLine("{0} {1}", DateTime.Now, bInstall ? "Install" : "Uninstall");
		}

		/// <summary>
		/// The text of a script shipped beside the program.
		/// </summary>
		private string GetFile(string filename)
		{
			// The path is resolved against the program's own folder, not the current directory. A
			// missing file throws.
			return File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, filename));
		}
	}
}
