using System;
using System.Data.SqlClient;
using System.Windows.Forms;
using VaultLib;

namespace CustomActionExe
{
	/// <summary>
	/// The SQL Server side of the configuration: the connection, the databases, the logins and
	/// their access.
	/// </summary>
	public partial class SetupForm
	{
		/// <summary>
		/// Connects to master on the SQL Server, with Windows authentication or the SQL login of
		/// the options. A failure is shown and sets exit code 200.
		/// </summary>
		private bool ConnectToDatabase(string server, bool bWindowsAuth)
		{
			ProgressText(false, "Connecting to SQL Server {0}...", server);
			SqlConnectionStringBuilder csb = new SqlConnectionStringBuilder();
			csb.DataSource = server;
			csb.InitialCatalog = MASTER_DB;
			csb.IntegratedSecurity = bWindowsAuth;
			csb.Pooling = false;
			if (!bWindowsAuth)
			{
				csb.UserID = _sqlUser;
				csb.Password = _sqlPw;
			}
			try
			{
				_myConn = new SqlConnection(csb.ConnectionString);
				_myConn.Open();
			}
			catch (Exception e)
			{
				ProgressText(true, "Failed");
				ProgressText(true, "Unable to connect to SQL Server {0}: {1}", server, e.Message);
				ExitCode = 200;
				return false;
			}
			ProgressText(true, "OK");
			return true;
		}

		/// <summary>
		/// Connects with the SQL Server and authentication of the options.
		/// </summary>
		private bool ConnectToDatabase()
		{
			return ConnectToDatabase(_sqlServer, _bWindowsAuth);
		}

		/// <summary>
		/// Reads the server's major version; a server older than SQL Server 2005 sets exit code 210.
		/// </summary>
		private void CheckSQLRequirements(out int nMajorVersion)
		{
			nMajorVersion = 0;
			try
			{
				nMajorVersion = new Version(_myConn.ServerVersion).Major;
			}
			catch (Exception e)
			{
				Console.WriteLine("Unable to read the SQL Server version: {0}", e.Message);
			}
			if (nMajorVersion < SQL_SERVER_2005 && ExitCode == 0)
			{
				ProgressText(true, "{0} Server requires SQL Server 2005 or later.", Brander.ProductName);
				ExitCode = 210;
			}
		}

		private bool CheckForExistingDatabase(string dbName)
		{
			SqlCommand cmd = GetSqlCommand("SELECT COUNT(*) FROM master.dbo.sysdatabases WHERE name = @name");
			cmd.Parameters.AddWithValue("@name", dbName);
			return Convert.ToInt32(cmd.ExecuteScalar()) > 0;
		}

		/// <summary>
		/// Whether all (bAll) or any of the databases exist.
		/// </summary>
		private bool CheckForExistingDatabases(string[] dbNames, bool bAll)
		{
			foreach (string dbName in dbNames)
			{
				if (CheckForExistingDatabase(dbName) != bAll)
				{
					return !bAll;
				}
			}
			return bAll;
		}

		/// <summary>
		/// Puts the connection on master and the progress bar at its start.
		/// </summary>
		private void PrepareForSqlCommands()
		{
			progressBar1.Value = 0;
			ExecuteSqlCommand(USE_MASTER_DB);
		}

		/// <summary>
		/// None of the databases exist: the upgrade creates each from its schema, gives the
		/// login its access and sets the admin password.
		/// </summary>
		private void CreateDatabase()
		{
			UpgradeExistingDatabases(true);
		}

		private void DropExistingDatabases()
		{
			PrepareForSqlCommands();
			foreach (string dbName in new string[] { _SGNOTIFY_DB_NAME, _SGVAULTINDEX_DB_NAME, _SGDRAGNET_DB_NAME, _SGVAULT_DB_NAME, _SGMASTER_DB_NAME })
			{
				if (CheckForExistingDatabase(dbName))
				{
					ProgressText(false, "\tDropping the {0} database...", dbName);
					ExecuteSqlCommand(string.Format("ALTER DATABASE {0} SET SINGLE_USER WITH ROLLBACK IMMEDIATE", dbName));
					ExecuteSqlCommand(string.Format("DROP DATABASE {0}", dbName));
					ProgressText(true, "OK");
				}
			}
			SqlCommand cmd = GetSqlCommand("IF EXISTS (SELECT sid FROM master.dbo.syslogins WHERE LOWER(name) = LOWER(@user)) EXEC sp_droplogin @user");
			cmd.Parameters.AddWithValue("@user", _vaultUser);
			cmd.ExecuteNonQuery();
		}

		/// <summary>
		/// Removes the vault login's user from a database; a database without it is left as it is.
		/// </summary>
		private void DropSQLDatabaseUser(string dbName)
		{
			ExecuteSqlCommand("USE " + dbName);
			SqlCommand cmd = GetSqlCommand("EXEC sp_revokedbaccess @user");
			cmd.Parameters.AddWithValue("@user", _vaultUser);
			try
			{
				cmd.ExecuteNonQuery();
			}
			catch (SqlException e) when (e.Number == 15008)
			{
			}
		}

		private bool GrantDBAccessAndAddRoleMember(string dbName, string user)
		{
			try
			{
				GrantExistingSqlLoginDBAccessAndAddRoleMember(user, dbName, true);
				return true;
			}
			catch (Exception e)
			{
				Console.WriteLine("Granting {0} access to {1} failed: {2}", user, dbName, e.Message);
				return false;
			}
		}

		private void GrantExistingSqlLoginDBAccessAndAddRoleMember(string user, string dbName)
		{
			GrantExistingSqlLoginDBAccessAndAddRoleMember(user, dbName, true);
		}

		private void GrantExistingSqlLoginDBAccessAndAddRoleMember(string user, string[] dbNames, bool bOwner)
		{
			foreach (string dbName in dbNames)
			{
				GrantExistingSqlLoginDBAccessAndAddRoleMember(user, dbName, bOwner);
			}
		}

		/// <summary>
		/// Makes the login a user of the database, in db_owner (bOwner) or else in the reader and
		/// writer roles.
		/// </summary>
		private void GrantExistingSqlLoginDBAccessAndAddRoleMember(string user, string dbName, bool bOwner)
		{
			ExecuteSqlCommand("USE " + dbName);
			SqlCommand cmd = GetSqlCommand("EXEC sp_grantdbaccess @user");
			cmd.Parameters.AddWithValue("@user", user);
			cmd.ExecuteNonQuery();
			foreach (string role in bOwner ? new string[] { "db_owner" } : new string[] { "db_datareader", "db_datawriter" })
			{
				cmd = GetSqlCommand("EXEC sp_addrolemember @role, @user");
				cmd.Parameters.AddWithValue("@role", role);
				cmd.Parameters.AddWithValue("@user", user);
				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Windows authentication: the account gets a login of the server.
		/// </summary>
		private void GrantLogin()
		{
			ExecuteSqlCommand(USE_MASTER_DB);
			SqlCommand cmd = GetSqlCommand("IF NOT EXISTS (SELECT sid FROM master.dbo.syslogins WHERE LOWER(name) = LOWER(@user)) EXEC sp_grantlogin @user");
			cmd.Parameters.AddWithValue("@user", _vaultUser);
			cmd.ExecuteNonQuery();
		}

		/// <summary>
		/// Makes a database trustworthy for the install and reports what it was before. The owner
		/// is not changed.
		/// </summary>
		private void SetSQLDatabaseOptionsForInstall(string dbName, ref bool newTrustworthyOption, ref bool previousTrustworthyOption, ref bool previousDbOwner)
		{
			SqlCommand cmd = GetSqlCommand("SELECT is_trustworthy_on FROM master.sys.databases WHERE name = @name");
			cmd.Parameters.AddWithValue("@name", dbName);
			previousTrustworthyOption = Convert.ToBoolean(cmd.ExecuteScalar());
			previousDbOwner = true;
			newTrustworthyOption = true;
			if (!previousTrustworthyOption)
			{
				ExecuteSqlCommand(string.Format("ALTER DATABASE {0} SET TRUSTWORTHY ON", dbName));
			}
		}

		private void ResetSQLOptionsAfterInstall(string dbName, bool newTrustworthyOption, bool previousTrustworthyOption, bool previousDbOwner)
		{
			if (newTrustworthyOption != previousTrustworthyOption && CheckForExistingDatabase(dbName))
			{
				ExecuteSqlCommand(string.Format("ALTER DATABASE {0} SET TRUSTWORTHY {1}", dbName, previousTrustworthyOption ? "ON" : "OFF"));
			}
		}

		private string ExecuteSQLStatementWhichReturnsAString(string sql)
		{
			object o = GetSqlCommand(sql).ExecuteScalar();
			return o == null || o == DBNull.Value ? null : (string)o;
		}

		/// <summary>
		/// The hash of the admin's (user 1's) password in sgmaster.
		/// </summary>
		private string GetHashedPwFromDb()
		{
			return ExecuteSQLStatementWhichReturnsAString("SELECT password FROM sgmaster.dbo.users WHERE userid = 1");
		}

		/// <summary>
		/// The admin password comes from the options; a silent run has no one to ask again, and
		/// a shown one asks. Cancel returns false.
		/// </summary>
		private bool AskAdminPassword(bool bExisting)
		{
			if (_adminPwHashed != null || string.IsNullOrEmpty(_adminPw))
			{
				if (_bSilent)
				{
					ProgressText(true, "The admin password is missing or not valid.");
					return false;
				}
				using (Form prompt = new Form())
				{
					TextBox pw = new TextBox { UseSystemPasswordChar = true, Left = 12, Top = 36, Width = 260 };
					Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Left = 116, Top = 66 };
					Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Left = 197, Top = 66 };
					prompt.Text = MSGBOXTITLE;
					prompt.ClientSize = new System.Drawing.Size(284, 100);
					prompt.Controls.AddRange(new Control[] { new Label { Text = bExisting ? "The admin password:" : "A new admin password:", Left = 12, Top = 12, Width = 260 }, pw, ok, cancel });
					prompt.AcceptButton = ok;
					prompt.CancelButton = cancel;
					if (prompt.ShowDialog(this) != DialogResult.OK)
					{
						return false;
					}
					_adminPw = pw.Text;
				}
			}
			_adminPwHashed = VaultPasswordHash.Compute(_adminPw);
			return true;
		}

		private void UpdateUpgradeHistoryTable(DateTime dateStart, DateTime dateEnd)
		{
			SqlCommand cmd = GetSqlCommand("INSERT INTO sgvault.dbo.tblupgradehistory (upgradestart, upgradeend, schemaversion) SELECT CAST(@start AS timestamp), CAST(@end AS timestamp), schemaversion FROM sgvault.dbo.tblschemaversions");
			cmd.Parameters.AddWithValue("@start", dateStart.ToString("s"));
			cmd.Parameters.AddWithValue("@end", dateEnd.ToString("s"));
			cmd.ExecuteNonQuery();
		}
	}
}
