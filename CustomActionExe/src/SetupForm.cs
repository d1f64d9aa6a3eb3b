/*
 * Upgrades five SQL Server databases in place: sgmaster, sgvault, sgdragnet, sgvaultindex and
 * sgnotify. Any that are missing are first created from DDL scripts, and then upgrade,
 * stored-procedure and seed-data scripts run against them. UpgradeExistingDatabases drives the
 * sequence: it reads the sgvault schema version, holds sgvault in single-user mode while it
 * rebuilds logins and database users, then restores multi-user mode, the starting database and
 * per-database options. Script text passes through DoSqlCommandsFromFile, which patches in
 * collation clauses or repository filters, splits the text with GetSqlCommandsFromFile and runs
 * each batch through ExecuteSqlCommand on the shared _myConn. The cached collation fields must be
 * set before the DDL scripts run, so that their placeholders get replaced.
 */
using System;
using System.Collections;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Management;
using System.Text;
using System.Windows.Forms;
using System.DirectoryServices;
using Microsoft.Web.Administration;


namespace CustomActionExe
{
    #region SetupForm
    /// <summary>
    /// Summary description for SetupForm.
    /// </summary>
    public partial class SetupForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// This method is called ONLY IN THE FIRST phase of an upgrade.  
        /// </summary>
        private void UpgradeExistingDatabases(bool bOverwriteUserInfo)
        {
            // Start time in UTC, kept so that UpdateUpgradeHistoryTable can record how long the
            // whole upgrade ran once every step has succeeded.
            System.DateTime dateStart = System.DateTime.UtcNow;

            ProgressText(true, "Upgrading the existing source control database...");
            ProgressText(true, "This may take a long time. Do NOT stop this process!");

            // Called before the first query below runs on _myConn.
            PrepareForSqlCommands();


            // figure out which databases exist and which databases we have to create

            String sSQL = String.Empty;

            // This index order is fixed for all five parallel arrays in this method: 0 sgmaster, 1
            // sgvault, 2 sgdragnet, 3 sgvaultindex, 4 sgnotify. Reordering one array without the
            // others would pair a database with another database's saved options.
            bool[] databaseExists = 
			{
				CheckForExistingDatabase(_SGMASTER_DB_NAME),
				CheckForExistingDatabase(_SGVAULT_DB_NAME),
				CheckForExistingDatabase(_SGDRAGNET_DB_NAME),
				CheckForExistingDatabase(_SGVAULTINDEX_DB_NAME),
				CheckForExistingDatabase(_SGNOTIFY_DB_NAME)
			};

            // we need to save the options for which sql databases were "trustworthy" so we can restore them after the upgrade.
            bool[] newTrustworthyOption = new bool[5];
            // Filled through ref by SetSQLDatabaseOptionsForInstall and handed back to
            // ResetSQLOptionsAfterInstall at the end. Entries for databases that did not exist at
            // the start keep their default false.
            bool[] previousTrustworthyOption = new bool[5];
            bool[] previousDbOwner = new bool[5];
            // Flags databases whose schema is created during this run, so that only those receive
            // the *_data.sql seed scripts near the end.
            bool[] databaseIsNew = new bool[] { false, false, false, false, false };    // will be set to true below for when specific databases are new.


            // Records the connection's current database so it can be switched back with USE after
            // the upgrade, because the scripts and USE statements below change it.
            string strCurrentDBName = null;
            try
            {
                SqlCommand theDBNameCmd = new SqlCommand("SELECT DB_NAME()", _myConn);
                strCurrentDBName = (string)theDBNameCmd.ExecuteScalar();
            }
            catch
            {
                // If the query fails, MASTER_DB is taken as the database to return to.
                strCurrentDBName = MASTER_DB;
            }


            // Options are captured only when the server major version is 9 or higher, and only for
            // databases that already exist. The same version test guards the restore at the end.
            if (_nSQLServerMajorVer >= 9)
            {
                if (databaseExists[0])
                {
                    SetSQLDatabaseOptionsForInstall(_SGMASTER_DB_NAME, ref newTrustworthyOption[0], ref previousTrustworthyOption[0], ref previousDbOwner[0]);
                }
                if (databaseExists[1])
                {
                    SetSQLDatabaseOptionsForInstall(_SGVAULT_DB_NAME, ref newTrustworthyOption[1], ref previousTrustworthyOption[1], ref previousDbOwner[1]);
                }
                if (databaseExists[2])
                {
                    SetSQLDatabaseOptionsForInstall(_SGDRAGNET_DB_NAME, ref newTrustworthyOption[2], ref previousTrustworthyOption[2], ref previousDbOwner[2]);
                }
                if (databaseExists[3]) 
                {
                    SetSQLDatabaseOptionsForInstall(_SGVAULTINDEX_DB_NAME, ref newTrustworthyOption[3], ref previousTrustworthyOption[3], ref previousDbOwner[3]);
                }
                if (databaseExists[4])
                {
                    SetSQLDatabaseOptionsForInstall(_SGNOTIFY_DB_NAME, ref newTrustworthyOption[4], ref previousTrustworthyOption[4], ref previousDbOwner[4]);
                }
            }
            //
            // for sgvault and sgdragnet, we need to check that the collations of the two databases are the same
            // if they are different, Vault installation must fail
            //
            if (databaseExists[1] && databaseExists[2])
            {
                // Switches the connection to master before reading properties of the other
                // databases.
                sSQL = "USE master";
                ExecuteSqlCommand(sSQL);
                string strVaultCollation = null;
                string strDragnetCollation = null;
                // Read failures are swallowed, leaving the collation string null for the
                // comparison below.
                sSQL = "SELECT DATABASEPROPERTYEX ('sgvault','Collation')";
                SqlCommand cmd = GetSqlCommand(sSQL);
                try
                {
                    strVaultCollation = (string)cmd.ExecuteScalar();
                }
                catch (System.Exception)
                {
                }
                sSQL = "SELECT DATABASEPROPERTYEX ('sgdragnet','Collation')";
                cmd = GetSqlCommand(sSQL);
                try
                {
                    strDragnetCollation = (string)cmd.ExecuteScalar();
                }
                catch (System.Exception)
                {
                }
                // The two collations are compared case-insensitively. If both reads failed, both
                // are null and compare equal, so the upgrade continues. If only one failed, they
                // differ and the upgrade stops here.
                if (0 != string.Compare(strDragnetCollation, strVaultCollation, true))
                {
                    string strCollationErrorMsg = string.Format("Upgrade failed. The sgvault and sgdragnet databases " +
                        "must have the same SQL Collation.  This must be fixed before upgrading the databases to {0}.  ", VaultLib.Brander.ProductName);
                    ProgressText(true, strCollationErrorMsg);
                    Console.WriteLine(strCollationErrorMsg);
                    Console.Out.Flush();
                    // Set before throwing so the process reports this step's failure. The version
                    // read below uses the same code, and the share repair uses 453.
                    ExitCode = 450;
                    throw new Exception("SQL Collations must be the same for the sgvault and sgdragnet databases");
                }
            }
            //
            // Get the version number of the database here so we can use it later.
            //		
            string vaultDbVersionNumberpre = null;
            int vaultDbVersionuninit = 0;
            {
                // A missing sgvault is created first because the version query below reads its
                // tblschemaversions table. databaseExists[1] stays false, so the sgmaster move
                // further down is skipped for a newly created sgvault.
                if (!databaseExists[1])	// sgvault
                {
                    DoSqlCommandsFromFile("vault_ddl.sql", "\tCreating DorlaRen source control database schema...");

                    // A failed grant here is only logged; the grants further down try again for
                    // every database.
                    if (!GrantDBAccessAndAddRoleMember(_SGVAULT_DB_NAME, GetSqlString(_vaultUser)))
                    {
                        Console.WriteLine("After running vault_ddl.sql, the user, " + GetSqlString(_vaultUser) + ", was not granted access to sgvault");
                    }
                    databaseIsNew[1] = true; // sgvault
                }

                ProgressText("\tChecking the installed database version...");
                sSQL = string.Format("SELECT schemaversion FROM {0}.dbo.tblschemaversions", _SGVAULT_DB_NAME);
                SqlCommand theCmd = GetSqlCommand(sSQL);
                try
                {
                    vaultDbVersionNumberpre = (string)theCmd.ExecuteScalar();
                    // The version is stored as dotted text, and removing the dots gives a
                    // comparable integer; for example "4.1.2" becomes "412". Any read or parse
                    // failure is logged and rethrown with ExitCode 450.
                    vaultDbVersionuninit = System.Convert.ToInt32(vaultDbVersionNumberpre.Replace(".", ""));
                }
                catch (System.Exception e)
                {
                    ProgressText(true, "Upgrade failed.");
                    Console.WriteLine("UpgradeExistingDatabases (version retrieval) failed: \r\n\t{0}:{1}", e.Message, e.GetType().ToString());
                    Console.Out.Flush();
                    ExitCode = 450;
                    throw e;
                }

                Console.WriteLine(" {0}", vaultDbVersionNumberpre);

                // Older databases get a modal warning; the upgrade does not continue until the
                // user clicks OK.
                if (vaultDbVersionuninit < DBVERSION_UPGRADE_3_5)
                {
                    System.Windows.Forms.MessageBox.Show(this, "Upgrading the database may take a very long time depending on the size of the database. Do not interrupt the database upgrade.",
                            SetupForm.MSGBOXTITLE, System.Windows.Forms.MessageBoxButtons.OK,
                            System.Windows.Forms.MessageBoxIcon.Exclamation);
                }

                ProgressText(true, "OK");

                // When an older sgvault exists alongside an sgmaster, the old sgmaster files are
                // moved aside and databaseExists[0] is cleared. The schema step below then builds
                // a fresh sgmaster from master_ddl.sql.
                if ((databaseExists[1]) && (vaultDbVersionuninit < DBVERSION_UPGRADE_4_0) && (databaseExists[0]))
                {
                    ProgressText(true, "\tFound existing sgvault database earlier than Vault 4/Fortress 1 and found existing sgmaster database");
                    ProgressText("\tDetaching and renaming existing sgmaster database files...");
                    MoveExtraneousSgmasterDB();
                    databaseExists[0] = false;
                    ProgressText(true, "OK");
                }


                //
                // Touch the web.config file now, before the upgrade begins.
                //

                TouchWebConfig();


                System.Console.WriteLine("Putting sgvault database in single-user mode.");
                // ROLLBACK IMMEDIATE disconnects other sessions and rolls back their open
                // transactions, giving this connection sole use. Every path after this point sets
                // MULTI_USER again, whether it succeeds or fails.
                ExecuteSqlCommand("ALTER DATABASE sgvault SET SINGLE_USER WITH ROLLBACK IMMEDIATE");
                // Any exception in this try reaches the catch below, which returns sgvault to
                // multi-user mode and rethrows, so the database is not left locked to one user.
                try
                {

                // Collations are looked up only when not already cached. The case-sensitive one is
                // taken from sgvaultindex when available; otherwise it is made by swapping _CI_
                // for _CS_, so SQL_Latin1_General_CP1_CI_AS becomes SQL_Latin1_General_CP1_CS_AS.
                // Both must be set before the DDL scripts below run.
                if (null == _strDbCaseInsensitiveCollation)
                {
                    Console.WriteLine("getting the collation of the current source control database");
                    _strDbCaseInsensitiveCollation = ExecuteSQLStatementWhichReturnsAString("SELECT DATABASEPROPERTYEX('sgvault', 'Collation')");
                    Console.WriteLine("the Vault database has the collation {0}", _strDbCaseInsensitiveCollation);

                    _strDbCaseSensitiveCollation = ExecuteSQLStatementWhichReturnsAString("SELECT DATABASEPROPERTYEX('sgvaultindex', 'Collation')");
                    if (string.IsNullOrEmpty(_strDbCaseSensitiveCollation))
                    {
                        _strDbCaseSensitiveCollation = _strDbCaseInsensitiveCollation.Replace("_CI_", "_CS_");
                    }
                }

                // Each missing database gets its schema from its own DDL script and is flagged in
                // databaseIsNew. Existing databases are left for the upgrade scripts further down.
                if (!databaseExists[0])	// sgmaster
                {
                    DoSqlCommandsFromFile("master_ddl.sql", "\tCreating DorlaRen master database schema...");
                    databaseIsNew[0] = true;    // sgmaster
                }

                if (!databaseExists[3])	// index
                {
                    DoSqlCommandsFromFile("index_ddl.sql", "\tCreating DorlaRen indexing database schema...");
                    databaseIsNew[3] = true;
                }

                if (!databaseExists[4])	// sgnotify
                {
                    DoSqlCommandsFromFile("notify_ddl.sql", "\tCreating DorlaRen notification schema...");
                    databaseIsNew[4] = true;
                }

                if (!databaseExists[2])	// sgdragnet
                {
                    DoSqlCommandsFromFile("dragnet_ddl.sql", "\tCreating DorlaRen work item tracking database schema...");
                    databaseIsNew[2] = true;    // sgdragnet
                }


                //
                // What we are going to do here is unconditionally drop and recreate the users.
                // The only reason we attempt to use the same database names is because pre-existing objects
                // may depend on the names.  If there are no pre-existing objects, it really doesn't matter
                // what names we use.
                //
                Console.WriteLine("Upgrading existing database user information with a new install.");
                // Each database is checked again here instead of reading databaseExists, because
                // the DDL steps above may have just created some. Any failure in this block is
                // logged, and the upgrade continues.
                try
                {
                    if (CheckForExistingDatabase(_SGVAULT_DB_NAME))
                    {
                        DropSQLDatabaseUser(_SGVAULT_DB_NAME);
                    }
                    if (CheckForExistingDatabase(_SGMASTER_DB_NAME))
                    {
                        DropSQLDatabaseUser(_SGMASTER_DB_NAME);
                    }
                    if (CheckForExistingDatabase(_SGDRAGNET_DB_NAME))
                    {
                        DropSQLDatabaseUser(_SGDRAGNET_DB_NAME);
                    }
                    if (CheckForExistingDatabase(_SGVAULTINDEX_DB_NAME))
                    {
                        DropSQLDatabaseUser(_SGVAULTINDEX_DB_NAME);
                    }
                    if (CheckForExistingDatabase(_SGNOTIFY_DB_NAME))
                    {
                        DropSQLDatabaseUser(_SGNOTIFY_DB_NAME);
                    }
                }
                catch (System.Exception e)
                {
                    Console.WriteLine("Non Fatal Error:  UpgradeExistingDatabases (revoke) failed for {0}: \r\n\t{3}\r\n\t{1}. {2}", _SGVAULTUSER, e.Message, e.StackTrace, sSQL);
                    Console.Out.Flush();
                }

                try
                {
                    // Drops the sgvaultuser login, if one exists, matching the name
                    // case-insensitively. Errors are logged and ignored.
                    sSQL = "IF ( EXISTS (SELECT sid FROM master.dbo.syslogins WHERE LOWER(name) = LOWER('sgvaultuser')) ) ";
                    sSQL += "EXEC sp_droplogin N'sgvaultuser'";
                    ExecuteSqlCommand(sSQL);
                }
                catch (System.Exception e)
                {
                    Console.WriteLine("Non Fatal Error:  UpgradeExistingDatabases (dropuser): \r\n\t{0}:{1}", e.Message, e.GetType().ToString());
                    Console.Out.Flush();
                }

                // With SQL authentication, the _vaultUser login is given the admin password if it
                // exists; otherwise it is created with sgvault as its default database and
                // password policy checks turned off.
                if (!_bWindowsAuth)
                {
                    ProgressText(true, "\tEnsuring that {0} has access to the database...", GetSqlString(_vaultUser));
                    // Note that we use the sqlAccount and sqlPassword here, because
                    // we want to be sure it's the same login we've used before (if
                    // it exists), or create one which will match what we need.
                    sSQL = "IF ( EXISTS (SELECT sid FROM master.dbo.syslogins WHERE LOWER(name) = LOWER('sgvaultuser')) ) ";
                    sSQL += string.Format(" ALTER LOGIN {0} WITH PASSWORD = N'{1}' ", GetSqlString(_vaultUser), GetSqlString(_adminPw));
                    // GetSqlString doubles single quotes so the login name and password fit inside
                    // the quoted literals.
                    sSQL += string.Format(" ELSE CREATE LOGIN {0} WITH PASSWORD = N'{1}', DEFAULT_DATABASE = {2}, CHECK_POLICY = OFF ", GetSqlString(_vaultUser), GetSqlString(_adminPw), _SGVAULT_DB_NAME);
                    ExecuteSqlCommand(sSQL);
                }
                else
                {
                    // With Windows authentication, GrantLogin sets up the login instead.
                    GrantLogin();
                }

                ProgressText(false, "\tGrant database access to {0}...", _vaultUser);
                try
                {
                    // Four databases are granted in one call and sgdragnet through the other
                    // overload. Each grant sits in its own try, so a failure on one is logged
                    // without stopping the rest.
                    GrantExistingSqlLoginDBAccessAndAddRoleMember(GetSqlString(_vaultUser), new string[] { _SGVAULT_DB_NAME, _SGMASTER_DB_NAME, _SGVAULTINDEX_DB_NAME, _SGNOTIFY_DB_NAME }, true);
                }
                catch (System.Exception e)
                {
                    Console.WriteLine("The user, {0}, was not granted access to {1}, {2}, {3}, {4}.  Error: {5}", _vaultUser, _SGMASTER_DB_NAME, _SGVAULT_DB_NAME, _SGVAULTINDEX_DB_NAME, _SGNOTIFY_DB_NAME, e.Message);
                }
                try
                {
                    GrantExistingSqlLoginDBAccessAndAddRoleMember(GetSqlString(_vaultUser), _SGDRAGNET_DB_NAME);
                }
                catch (System.Exception e)
                {
                    Console.WriteLine("The user, {0}, was not granted access to {1}.  Error: {2}", _vaultUser, _SGDRAGNET_DB_NAME, e.Message);
                }

                // Add in IIS7 identities for the VaultAppPool and VaultAppPool defaults, just in case they're actually being used	

                if (Helpers.GetIISMajorVersion() >= 7)
                {
                    // On IIS 7 or later, the IIS user and three application-pool identities are
                    // also granted database access. Each grant failure is only logged.
                    string iis7Iuser = Helpers.GetIIS7IUserName();
                    try
                    {
                        GrantExistingSqlLoginDBAccessAndAddRoleMember(GetSqlString(iis7Iuser), new string[] { _SGVAULT_DB_NAME, _SGMASTER_DB_NAME, _SGVAULTINDEX_DB_NAME, _SGNOTIFY_DB_NAME }, false);
                    }
                    catch (System.Exception e)
                    {
                        Console.WriteLine("The user, {0}, was not granted access to {1}, {2}, {3}, {4}.  Error: {5}", iis7Iuser, _SGMASTER_DB_NAME, _SGVAULT_DB_NAME, _SGVAULTINDEX_DB_NAME, _SGNOTIFY_DB_NAME, e.Message);
                    }
                    try
                    {
                        GrantExistingSqlLoginDBAccessAndAddRoleMember(GetSqlString(iis7Iuser), _SGDRAGNET_DB_NAME);
                    }
                    catch (System.Exception e)
                    {
                        Console.WriteLine("The user, {0}, was not granted access to {1}.  Error: {2}", iis7Iuser, _SGDRAGNET_DB_NAME, e.Message);
                    }

                    try
                    {
                        GrantExistingSqlLoginDBAccessAndAddRoleMember(GetSqlString(VAULT_APPPOOL_USER), new string[] { _SGVAULT_DB_NAME, _SGMASTER_DB_NAME, _SGVAULTINDEX_DB_NAME, _SGNOTIFY_DB_NAME }, false);
                    }
                    catch (System.Exception e)
                    {
                        Console.WriteLine("The user, {0}, was not granted access to {1}, {2}, {3}, {4}.  Error: {5}", VAULT_APPPOOL_USER, _SGMASTER_DB_NAME, _SGVAULT_DB_NAME, _SGVAULTINDEX_DB_NAME, _SGNOTIFY_DB_NAME, e.Message);
                    }
                    try
                    {
                        GrantExistingSqlLoginDBAccessAndAddRoleMember(GetSqlString(VAULT_APPPOOL_USER), _SGDRAGNET_DB_NAME);
                    }
                    catch (System.Exception e)
                    {
                        Console.WriteLine("The user, {0}, was not granted access to {1}.  Error: {2}", VAULT_APPPOOL_USER, _SGDRAGNET_DB_NAME, e.Message);
                    }

                    try
                    {
                        // The index pool identity is granted only sgvault and sgvaultindex.
                        GrantExistingSqlLoginDBAccessAndAddRoleMember(GetSqlString(INDEX_APPPOOL_USER), new string[] { _SGVAULT_DB_NAME, _SGVAULTINDEX_DB_NAME }, false);
                    }
                    catch (System.Exception e)
                    {
                        Console.WriteLine("The user, {0}, was not granted access to {1}, {2}.  Error: {3}", INDEX_APPPOOL_USER, _SGVAULT_DB_NAME, _SGVAULTINDEX_DB_NAME, e.Message);
                    }

                    try
                    {
                        // The notify pool identity is granted sgvault, sgmaster and sgnotify here,
                        // and sgdragnet in the next call.
                        GrantExistingSqlLoginDBAccessAndAddRoleMember(GetSqlString(NOTIFY_APPPOOL_USER), new string[] { _SGVAULT_DB_NAME, _SGMASTER_DB_NAME, _SGNOTIFY_DB_NAME }, false);
                    }
                    catch (System.Exception e)
                    {
                        Console.WriteLine("The user, {0}, was not granted access to {1}, {2}, {3}.  Error: {4}", NOTIFY_APPPOOL_USER, _SGMASTER_DB_NAME, _SGVAULT_DB_NAME, _SGNOTIFY_DB_NAME, e.Message);
                    }

                    try
                    {
                        GrantExistingSqlLoginDBAccessAndAddRoleMember(GetSqlString(NOTIFY_APPPOOL_USER), _SGDRAGNET_DB_NAME);
                    }
                    catch (System.Exception e)
                    {
                        Console.WriteLine("The user, {0}, was not granted access to {1}.  Error: {2}", NOTIFY_APPPOOL_USER, _SGDRAGNET_DB_NAME, e.Message);
                    }
                }

                // Add "NT AUTHORITY\NETWORK SERVICE" again nomatter what...  It may have been overwritten by back-dated upgrade "ASPNET"
                if (String.Compare(_vaultUser, _netIdentityUserIIS6, true) == 0)
                {
                    // This runs only when _vaultUser matches _netIdentityUserIIS6
                    // case-insensitively and the _netIdentityUserIIS5 account exists on this
                    // machine. That account then gets the same five databases; a failure is only
                    // logged.
                    if (Permissions.UserAccountExistsOnLocalMachine(_netIdentityUserIIS5))
                    {
                        try
                        {
                            Console.WriteLine("Adding role for ASPNET in addition to NET AUTHORITY user");
                            GrantExistingSqlLoginDBAccessAndAddRoleMember(GetSqlString(_netIdentityUserIIS5), new string[] { _SGVAULT_DB_NAME, _SGMASTER_DB_NAME, _SGVAULTINDEX_DB_NAME, _SGNOTIFY_DB_NAME }, true);
                            Console.WriteLine(String.Format("Adding NET AUTHORITY user {0} SQL permissions", VaultLib.Brander.ProductName));
                            GrantExistingSqlLoginDBAccessAndAddRoleMember(GetSqlString(_netIdentityUserIIS5), _SGDRAGNET_DB_NAME);
                        }
                        catch
                        {
                            Console.WriteLine("Unable to add extrea role for ASPNET");
                        }
                    }
                }
                ProgressText(true, "OK");


                // Note:  All files methods leave the database connection open and create the connection one way or the 
                //        other.

                //
                // 1.  update this database to support the later version
                //

                DoSqlCommandsFromFile("master_upgrade.sql", "\tUpgrading DorlaRen master database schema...");
                // Upgrade scripts run in a fixed order, starting with master_upgrade.sql just
                // above. A failing batch throws out of DoSqlCommandsFromFile and reaches the outer
                // catch, which restores multi-user mode.
                DoSqlCommandsFromFile("vault_upgrade.sql", "\tUpgrading DorlaRen source control database schema...");
                DoSqlCommandsFromFile("dragnet_upgrade.sql", "\tUpgrading DorlaRen work item tracking database schema...");
                DoSqlCommandsFromFile("index_upgrade.sql", "\tUpgrading DorlaRen indexing database schema...");
                DoSqlCommandsFromFile("notify_upgrade.sql", "\tUpgrading DorlaRen notification database schema...");
                //
                // Since the upgrade process actually terminates the connection to the database
                // and attaches new stored procedures for each database, we should leave a small
                // delay here in order to give the SQL server a chance to release the connection.
                // In the case of the "sgvaultindex" database, we ran into conditions where the
                // upgrade attempted to set the database in single user mode on a second instance
                // of SQL 2000/2005.
                //
                if (_nSQLServerMajorVer < SQL_SERVER_2008)
                {
                    // For servers below SQL_SERVER_2008, polls CheckForConnToSgvaultDB up to 121
                    // times with a 500 ms sleep each time, about 60.5 seconds in total. The loop
                    // stops early once the count is 0. A connection that is still open is reported
                    // but not treated as an error.
                    int cConn = 1;
                    ProgressText("\tWaiting for upgrade connection to sgvault database to be released...");
                    for (int i = 0; (cConn > 0) && (i <= 120); i++)
                    {
                        cConn = CheckForConnToSgvaultDB();
                        System.Threading.Thread.Sleep(500);
                    }

                    if (0 == cConn)
                    {
                        ProgressText(true, "OK");
                    }
                    else
                    {
                        ProgressText(true, "Waited more than 1 minute, sgvault connection still active");
                    }
                }

                //
                // This is the database portion of INIT_Bug17193
                //
                DoSqlCommandsFromFile("master_sp.sql", "\tUpgrading DorlaRen master stored procedures...");
                // Runs after master_sp.sql has been applied. When bOverwriteUserInfo is true, the
                // password of user id 1 is reset to the hashed admin password.
                if (bOverwriteUserInfo)
                {
                    // Admin password gets overwritten on every upgrade.  Personal information doesn't.
                    sSQL = string.Format("EXEC [sgmaster].dbo.spchangepassword @userid=1, @password=N'{0}'", GetSqlString(_adminPwHashed));
                    ExecuteSqlCommand(sSQL);
                }

                // The query returns the repids text from fixshares_3100 only if that table exists.
                // Otherwise there is no result set, and ExecuteScalar yields null.
                if (vaultDbVersionuninit < DBVERSION_UPGRADE_FIX_SHARES || vaultDbVersionuninit < DBVERSION_UPGRADE_3_1)
                {
                    try
                    {
                        // We want a longer timeout since this could take a long time.
                        sSQL = "USE sgvault; IF EXISTS (SELECT * FROM dbo.sysobjects WHERE id = OBJECT_ID(N'[dbo].[fixshares_3100]') and OBJECTPROPERTY(id, N'IsTable') = 1) SELECT repids FROM dbo.fixshares_3100";
                        SqlCommand cmd = GetSqlCommand(sSQL);
                        cmd.CommandTimeout = SQL_TIMEOUT;
                        string shareRepids = (string)cmd.ExecuteScalar();
                        // Never go back and fix shares if the database already has shares fixed.
                        if ((vaultDbVersionuninit < DBVERSION_UPGRADE_FIX_SHARES) || (shareRepids != null))
                        {
                            // Drops up to three sgvault triggers, each only if it exists.
                            // vault_upgrade.sql runs again after the checks below.
                            ExecuteSqlCommand("USE sgvault; IF EXISTS (SELECT * FROM dbo.sysobjects WHERE id = object_id(N'[dbo].[triginsfsobjectversions]') and OBJECTPROPERTY(id, N'IsTrigger') = 1) DROP TRIGGER [dbo].[triginsfsobjectversions]; IF EXISTS (SELECT * FROM dbo.sysobjects WHERE id = OBJECT_ID(N'[dbo].[trigupdtrepositories]') and OBJECTPROPERTY(id, N'IsTrigger') = 1) DROP TRIGGER [dbo].[trigupdtrepositories]; IF EXISTS (SELECT * FROM dbo.sysobjects WHERE id = OBJECT_ID(N'[dbo].[trigupdttransactions]') and OBJECTPROPERTY(id, N'IsTrigger') = 1) DROP TRIGGER [dbo].[trigupdttransactions]");
                            // Runs as a separate command because CREATE TRIGGER must be the first
                            // statement in its batch. This trigger copies each row inserted into
                            // tblfsobjectversions into tbltransactionfsobjectversions, and it is
                            // dropped right after the two check scripts.
                            ExecuteSqlCommand("CREATE TRIGGER [triginsfsobjectversions_3100] ON [sgvault].[dbo].[tblfsobjectversions] AFTER INSERT AS BEGIN SET NOCOUNT ON; INSERT INTO tbltransactionfsobjectversions ( txid, objid, lastobjversion ) SELECT origintxid, objid, objversion FROM INSERTED; SET NOCOUNT OFF; END;");
                            DoSqlCommandsFromFile("check-shares.sql", "\tChecking Vault share information...", shareRepids);
                            DoSqlCommandsFromFile("check-folder-entries.sql", "\tChecking Vault folder entry information...", shareRepids);
                            ExecuteSqlCommand("USE sgvault; IF EXISTS (SELECT * FROM dbo.sysobjects WHERE id = object_id(N'[dbo].[triginsfsobjectversions_3100]') and OBJECTPROPERTY(id, N'IsTrigger') = 1) DROP TRIGGER [dbo].[triginsfsobjectversions_3100]");
                            // Update pre-triggers if we aren't doing all upgrade steps.
                            DoSqlCommandsFromFile("vault_upgrade.sql", "\tRunning upgrade DorlaRen source control database schema after checking shares and folder entries...");
                            // The same fixshares query runs again after the repair. A non-null
                            // result means repositories are still listed, which fails the upgrade
                            // with ExitCode 453.
                            cmd.CommandTimeout = SQL_TIMEOUT;
                            shareRepids = (string)cmd.ExecuteScalar();
                            if (shareRepids != null)
                            {
                                shareRepids = "UpgradeExistingDatabases (Vault 3.1 Upgrade) failed: \r\n\t" + "There was a problem encountered while checking shared items.  Please contact DorlaRen Technical Support.";
                                Console.WriteLine(shareRepids);
                                Console.Out.Flush();
                                // 
                                // 5.  Put database in Multi User Mode.
                                //
                                Console.WriteLine("Putting sgvault database in back in multi-user mode.");
                                // This throw is caught by the catch just below, which sets
                                // multi-user mode and touches web.config again before rethrowing.
                                ExecuteSqlCommand("ALTER DATABASE sgvault SET MULTI_USER");
                                TouchWebConfig();
                                ExitCode = 453;
                                throw new Exception(shareRepids);
                            }
                        }
                    }
                    catch (System.Exception e)
                    {
                        // Every failure in the share repair is logged, sgvault is returned to
                        // multi-user mode, and the exception continues to the outer catch, which
                        // tries the same restore once more.
                        Console.WriteLine("UpgradeExistingDatabases (Vault 3.1 Upgrade) failed: \r\n\t{0}:{1}", e.Message, e.GetType().ToString());
                        Console.Out.Flush();
                        //
                        // 4.  Put database in Multi User Mode.
                        //
                        Console.WriteLine("Putting sgvault database in back in multi-user mode.");
                        ExecuteSqlCommand("ALTER DATABASE sgvault SET MULTI_USER");
                        TouchWebConfig();
                        ExitCode = 453;
                        throw e;
                    }
                }

                //
                // This is the database portion of INIT_Bug17193
                //
                if (_nSQLServerMajorVer < SQL_SERVER_2008)
                {
                    // Repeats the earlier polling before the sgvault stored procedure script runs.
                    int cConn = 1;
                    ProgressText("\tWaiting again for upgrade connection to sgvault database to be released...");
                    for (int i = 0; (cConn > 0) && (i <= 120); i++)
                    {
                        cConn = CheckForConnToSgvaultDB();
                        System.Threading.Thread.Sleep(500);
                    }
                    if (0 == cConn)
                    {
                        ProgressText(true, "OK");
                    }
                    else
                    {
                        ProgressText(true, "Waited more than 1 minute, sgvault connection still active");
                    }
                }
                // Stored procedures are refreshed for every database. Seed-data scripts run only
                // for databases created in this run, as flagged in databaseIsNew.
                DoSqlCommandsFromFile("vault_sp.sql", "\tUpgrading DorlaRen source control stored procedures...");
                DoSqlCommandsFromFile("dragnet_sp.sql", "\tUpgrading DorlaRen work item tracking stored procedures...");
                if (databaseIsNew[2]) // new sgdragnet
                {
                    DoSqlCommandsFromFile("dragnet_data.sql", "\tAdding Data to DorlaRen work item tracking database...");
                }
                DoSqlCommandsFromFile("index_sp.sql", "\tUpgrading the DorlaRen indexing stored procedures...");
                if (databaseIsNew[3])
                {
                    DoSqlCommandsFromFile("index_data.sql", "\tAdding Data to DorlaRen indexing database...");
                }
                DoSqlCommandsFromFile("notify_sp.sql", "\tUpgrading the DorlaRen notification stored procedures...");
                if (databaseIsNew[4])
                {
                    DoSqlCommandsFromFile("notify_data.sql", "\tAdding Data to DorlaRen notification database...");
                }

                DateTime dateEnd = System.DateTime.UtcNow;
                // The history row is written only when every step above has succeeded, because
                // this is the last statement in the try.
                UpdateUpgradeHistoryTable(dateStart, dateEnd);
                }
                catch
                {
                    // Best-effort cleanup: errors while restoring multi-user mode are swallowed so
                    // that throw; rethrows the original exception with its stack trace.
                    Console.WriteLine("Putting sgvault database in back in multi-user mode.");
                    try
                    {
                        ExecuteSqlCommand("ALTER DATABASE sgvault SET MULTI_USER");
                        TouchWebConfig();
                    }
                    catch
                    {
                    }
                    throw;
                }

                // 
                // 5.  Put database in Multi User Mode.
                //
                Console.WriteLine("Putting sgvault database in back in multi-user mode.");
                // On success, multi-user mode is restored and web.config is touched again,
                // matching the step taken before single-user mode.
                ExecuteSqlCommand("ALTER DATABASE sgvault SET MULTI_USER");
                TouchWebConfig();

                try
                {
                    // Switches back to the database recorded at the start; a failing USE is
                    // ignored.
                    SqlCommand changeDBCmd = new SqlCommand(string.Format("USE {0};", strCurrentDBName), _myConn);
                    changeDBCmd.ExecuteNonQuery();
                }
                catch
                {
                }



                // we need to restore the databases that we made "trustworthy" earlier back to their current state.

                if (_nSQLServerMajorVer >= 9)
                {
                    // Hands each database its saved values, in the same index order as
                    // databaseExists.
                    ResetSQLOptionsAfterInstall(_SGMASTER_DB_NAME, newTrustworthyOption[0], previousTrustworthyOption[0], previousDbOwner[0]);
                    ResetSQLOptionsAfterInstall(_SGVAULT_DB_NAME, newTrustworthyOption[1], previousTrustworthyOption[1], previousDbOwner[1]);
                    ResetSQLOptionsAfterInstall(_SGDRAGNET_DB_NAME, newTrustworthyOption[2], previousTrustworthyOption[2], previousDbOwner[2]);
                    ResetSQLOptionsAfterInstall(_SGVAULTINDEX_DB_NAME, newTrustworthyOption[3], previousTrustworthyOption[3], previousDbOwner[3]);
                    ResetSQLOptionsAfterInstall(_SGNOTIFY_DB_NAME, newTrustworthyOption[4], previousTrustworthyOption[4], previousDbOwner[4]);
                }
                ProgressText(true, "Database upgrade succeeded!");
            }
        }

        /// <summary>
        /// Loads a script with GetFile, patches its text, splits it into batches and runs them in
        /// order, advancing progressBar1 by one per batch. The placeholder --INSTALL_USE CCCCCCCC
        /// starts with --, so when left unreplaced it is a SQL comment and the server default
        /// collation applies. A failing batch is logged with its text and rethrown, so later
        /// batches in the file do not run.
        /// </summary>
        private void DoSqlCommandsFromFile(string filename, string label, string strMisc)
        {
            Console.WriteLine("Executing commands in " + filename);

            string sSqlText = GetFile(filename);
            StringBuilder strBuilder = new StringBuilder();
            strBuilder.Append(sSqlText);
            // The vault, master, dragnet and notify DDL scripts receive the case-insensitive
            // collation, but only when one is known.
            if ((string.Compare(filename, "vault_ddl.sql", true) == 0)
                || (0 == string.Compare(filename, "master_ddl.sql", true))
                || (0 == string.Compare(filename, "dragnet_ddl.sql", true)
                    || (0 == string.Compare(filename, "notify_ddl.sql", true))))
            {
                if (!string.IsNullOrEmpty(_strDbCaseInsensitiveCollation))
                {
                    Console.WriteLine(" substituting collation for {0} with collation {1}", filename, _strDbCaseInsensitiveCollation);
                    strBuilder.Replace("--INSTALL_USE CCCCCCCC", string.Format(" COLLATE {0}", _strDbCaseInsensitiveCollation));
                }
            }
            else if (0 == string.Compare(filename, "index_ddl.sql", true))
            {
                string strCollation = null;
                // index_ddl.sql uses the case-sensitive collation only if fn_helpcollations lists
                // that exact name. A null name is sent as DBNull, so the query still runs and
                // finds nothing.
                SqlCommand cmd = new SqlCommand("SELECT name FROM ::fn_helpcollations() WHERE name = @name", _myConn);
                cmd.Parameters.AddWithValue("@name", (object)_strDbCaseSensitiveCollation ?? DBNull.Value);
                try
                {
                    strCollation = (string)cmd.ExecuteScalar();
                }
                catch (System.Exception)
                {
                    strCollation = null;
                    Console.WriteLine(" Could not ascertain validity of collation {0}.  Using {1} (case insensitive) collation instead.", _strDbCaseSensitiveCollation, _strDbCaseInsensitiveCollation);
                }
                // Falls back to the case-insensitive collation when the lookup returned nothing or
                // failed. For example, if the _CS_ name is not installed on the server,
                // strCollation is null here and the _CI_ name is patched in.
                strCollation = (string.IsNullOrEmpty(strCollation)) ? _strDbCaseInsensitiveCollation : _strDbCaseSensitiveCollation;
                if (!string.IsNullOrEmpty(strCollation))
                {
                    Console.WriteLine(" substituting collation for {0} with collation {1}", filename, strCollation);
                    strBuilder.Replace("--INSTALL_USE CCCCCCCC", string.Format(" COLLATE {0}", strCollation));
                }
            }
            else if ((strMisc != null) && (strMisc.Length > 0))
            {
                // Filters apply only to the two check scripts and only with a non-empty repid
                // list; strMisc "3,7" turns the marked SELECT into one ending in WHERE r.repid IN
                // (3,7). The search text must match the script exactly for the replacement to
                // happen.
                if (0 == string.Compare(filename, "check-shares.sql", true))
                {
                    strBuilder.Replace("/*FILTER_REPOSITORIES*/ SELECT r.repid, r.currenttxid FROM tblrepositories r", "/*FILTER_REPOSITORIES*/ SELECT r.repid, r.currenttxid FROM tblrepositories r WHERE r.repid IN (" + strMisc + ")");
                    strBuilder.Replace("/*FILTER_REPOSITORIES*/ DELETE FROM s FROM dbo.tblfsobjectshares s INNER JOIN dbo.tblfsobjects r ON (r.objid = s.objid)", "/*FILTER_REPOSITORIES*/ DELETE FROM s FROM dbo.tblfsobjectshares s INNER JOIN dbo.tblfsobjects r ON (r.objid = s.objid) WHERE r.repid IN (" + strMisc + ")");
                }
                else if (0 == string.Compare(filename, "check-folder-entries.sql", true))
                {
                    strBuilder.Replace("/*FILTER_REPOSITORIES*/ SELECT r.repid FROM tblrepositories r", "/*FILTER_REPOSITORIES*/ SELECT r.repid FROM tblrepositories r WHERE r.repid IN (" + strMisc + ")");
                }
            }
            string strSQL = strBuilder.ToString();
            ArrayList arrSQL = GetSqlCommandsFromFile(strSQL);
            // The bar's range is the batch count, so it fills exactly once per file.
            progressBar1.Maximum = arrSQL.Count;
            progressBar1.Value = 0;
            ProgressText(label);
            foreach (string sql in arrSQL)
            {
                try
                {
                    ExecuteSqlCommand(sql);
                }
                catch (Exception e)
                {
                    Console.WriteLine("Error executing SQL command in " + filename + "-------\r\n " + sql + " \r\n--------");
                    Console.WriteLine(e.Message);
                    throw;
                }
                progressBar1.Value++;
                // Repaints the progress box so each finished batch shows while the UI thread is
                // busy.
                textBoxProgress.Update();
            }
            ProgressText(true, "OK");
            Console.WriteLine("DoSqlCommandsFromFile completed successfully.");
        }

        private void DoSqlCommandsFromFile(string filename, string label)
        {
            // Passing string.Empty fails the non-empty check, so only collation patching can apply
            // through this overload.
            DoSqlCommandsFromFile(filename, label, string.Empty);
        }

        /// <summary>
        /// Splits on CR LF followed by GO, trimming each piece and skipping empty ones. For
        /// example, "A\r\nGO\r\n\r\nB\r\nGO" yields "A" and then "B".
        /// </summary>
        private ArrayList GetSqlCommandsFromFile(string strSQL)
        {
            ArrayList arrSQL = new ArrayList();
            int i = strSQL.IndexOf("\r\nGO");
            while (-1 != i)
            {
                string strOneCommand = strSQL.Substring(0, i).Trim();
                if (strOneCommand.Length != 0)
                {
                    arrSQL.Add(strOneCommand);
                }
                // Moves past the separator and any leading whitespace, so the next search starts
                // at the next batch's text.
                strSQL = strSQL.Substring(i + "\r\nGO".Length).TrimStart();
                i = strSQL.IndexOf("\r\nGO");
            }
            return arrSQL;
        }

        /// <summary>
        /// Builds a new command on _myConn with SQL_TIMEOUT, used where a result is read back with
        /// ExecuteScalar.
        /// </summary>
        private SqlCommand GetSqlCommand(string strSql)
        {
            SqlCommand cmd = new SqlCommand(strSql, _myConn);
            cmd.CommandTimeout = SQL_TIMEOUT;
            return cmd;
        }

        /// <summary>
        /// Reuses the single _myCommand field for every call: the first call creates it, and later
        /// calls replace its text. The timeout is reapplied each time, and ExecuteNonQuery discards
        /// any rows.
        /// </summary>
        private void ExecuteSqlCommand(string cmd)
        {
            if (_myCommand == null)
            {
                _myCommand = new SqlCommand(cmd, _myConn);
            }
            else
            {
                _myCommand.CommandText = cmd;
            }
            _myCommand.CommandTimeout = SQL_TIMEOUT;
            _myCommand.ExecuteNonQuery();
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a T-SQL string literal; for
        /// example, a'b becomes a''b. A null argument throws NullReferenceException.
        /// </summary>
        private string GetSqlString(string str)
        {
            String retVal = str.Replace("'", "''");
            return retVal;
        }
    }
    #endregion
}
