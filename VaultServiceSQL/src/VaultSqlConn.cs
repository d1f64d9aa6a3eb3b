using System;
using System.Data.Common;
using Npgsql;
using VaultLib;
using VaultServiceBase;

namespace VaultServiceSQL
{
	/// <summary>
	/// An open connection to one of the server's databases, with at most one transaction on it.
	/// Commands take their values as parameters @p0, @p1, ... in the order given.
	/// </summary>
	public class VaultSqlConn : IDisposable
	{
		/// <summary>
		/// Where LogMessage writes; set by the server when it starts.
		/// </summary>
		public static Action<VaultLogEntryType, string> Logger;

		private NpgsqlConnection _conn;
		private NpgsqlTransaction _tx;

		public VaultSqlConn(string strConnectionString)
		{
			try
			{
				_conn = new NpgsqlConnection(strConnectionString);
				_conn.Open();
			}
			catch (Exception e)
			{
				throw new VaultDbException(VaultClientException.DatabaseError, e.Message);
			}
		}

		public bool BeginTransaction()
		{
			_tx = _conn.BeginTransaction();
			return true;
		}

		/// <summary>
		/// Commits the open transaction; false when it fails (it is then gone).
		/// </summary>
		public bool CommitTransaction()
		{
			return EndTransaction(true);
		}

		/// <summary>
		/// Rolls the open transaction back, if there is one; false when that fails.
		/// </summary>
		public bool RollbackTransaction()
		{
			return _tx == null || EndTransaction(false);
		}

		private bool EndTransaction(bool bCommit)
		{
			try
			{
				if (bCommit)
					_tx.Commit();
				else
					_tx.Rollback();
				return true;
			}
			catch (Exception e)
			{
				LogException(e);
				return false;
			}
			finally
			{
				_tx = null;
			}
		}

		public void LogMessage(VaultLogEntryType type, string strMessage)
		{
			if (Logger != null)
				Logger(type, strMessage);
		}

		public void LogException(Exception e)
		{
			LogMessage(VaultLogEntryType.Error, e.Message + Environment.NewLine + e.StackTrace);
		}

		private NpgsqlCommand Command(string strSql, object[] values)
		{
			NpgsqlCommand cmd = new NpgsqlCommand(strSql, _conn, _tx);
			for (int i = 0; i < values.Length; i++)
				cmd.Parameters.AddWithValue("p" + i, values[i] ?? DBNull.Value);
			return cmd;
		}

		/// <summary>
		/// Runs a command, turning a database failure into a VaultDbException.
		/// </summary>
		private T Execute<T>(string strSql, object[] values, Func<NpgsqlCommand, T> run)
		{
			try
			{
				return run(Command(strSql, values));
			}
			catch (NpgsqlException e)
			{
				throw new VaultDbException(VaultClientException.DatabaseError, e.Message);
			}
		}

		public DbDataReader ExecuteReader(string strSql, params object[] values)
		{
			return Execute(strSql, values, cmd => (DbDataReader)cmd.ExecuteReader());
		}

		public object ExecuteScalar(string strSql, params object[] values)
		{
			return Execute(strSql, values, cmd => cmd.ExecuteScalar());
		}

		public int ExecuteNonQuery(string strSql, params object[] values)
		{
			return Execute(strSql, values, cmd => cmd.ExecuteNonQuery());
		}

		/// <summary>
		/// Writes a table's rows in PostgreSQL's COPY text form, one line a row.
		/// </summary>
		public void CopyOut(string strTable, System.IO.TextWriter w)
		{
			using (System.IO.TextReader r = _conn.BeginTextExport("COPY " + strTable + " TO STDOUT"))
			{
				string line;
				while ((line = r.ReadLine()) != null)
					w.WriteLine(line);
			}
		}

		/// <summary>
		/// Adds rows given in PostgreSQL's COPY text form to a table.
		/// </summary>
		public void CopyIn(string strTable, System.Collections.Generic.IEnumerable<string> lines)
		{
			using (System.IO.TextWriter w = _conn.BeginTextImport("COPY " + strTable + " FROM STDIN"))
			{
				foreach (string line in lines)
					w.Write(line + "\n");
			}
		}

		public void CloseConn()
		{
			RollbackTransaction();
			_conn.Dispose();
		}

		public void Dispose()
		{
			CloseConn();
		}
	}

	public sealed class VaultServiceSQLSystem
	{
		private VaultServiceSQLSystem() {}

		/// <summary>
		/// A repository path as the queries take it: trimmed, with forward slashes and no
		/// trailing slash.
		/// </summary>
		public static string MakeCheckedPath(string strPath)
		{
			return strPath.Trim().Replace('\\', '/').TrimEnd('/');
		}
	}
}
