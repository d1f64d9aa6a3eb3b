using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Principal;
using System.Threading;
using MantisLib;

namespace MantisServiceAPI
{
	/// <summary>
	/// How much the tracker logs: an entry is written when its type's value is at most the level's.
	/// </summary>
	public enum DNLogLevel
	{
		None = 0,
		Quiet = 1,
		Normal = 3,
		Verbose = 5,
		Debug = 10
	}

	/// <summary>
	/// What happens to the last log at start-up when it is not kept: Archive renames it with the
	/// time, Overwrite deletes it.
	/// </summary>
	public enum DNLogArchiveType
	{
		Archive = 0,
		Overwrite = 1
	}

	public class DNLogEntry
	{
		public DNLogEntryType Type = DNLogEntryType.Information;
		public string Misc = string.Empty;
		public DateTime Time = DateTime.Now;
	}

	/// <summary>
	/// The tracker's log file, written by its own thread from a queue of entries.
	/// </summary>
	public class DNLogManager_File
	{
		public const string LogFileName = "sgdragnet.log";

		private readonly string _fileName;
		private readonly Queue<DNLogEntry> _queue = new Queue<DNLogEntry>();
		private bool _bExit;

		private DNLogManager_File(string fileName, DNLogLevel logLevel, bool reverseDNS)
		{
			_fileName = fileName;
			LogLevel = logLevel;
			UseReverseDNS = reverseDNS;
		}

		public static string DefaultLogDirectory
		{
			get { return Path.Combine(Path.GetTempPath(), "sgdragnet"); }
		}

		public DNLogLevel LogLevel { get; private set; }

		public bool UseReverseDNS { get; private set; }

		/// <summary>
		/// Opens the log: with overwriteOnStart the last log is archived or deleted as logArchType
		/// says. Null when the folder can't be made.
		/// </summary>
		public static DNLogManager_File CreateDNLogManager_File(string fileName, DNLogLevel logLevel, DNLogArchiveType logArchType,
			bool reverseDNS, bool overwriteOnStart, WindowsIdentity identity)
		{
			try
			{
				Directory.CreateDirectory(Path.GetDirectoryName(fileName));
				if (overwriteOnStart && File.Exists(fileName))
				{
					if (logArchType == DNLogArchiveType.Archive)
						File.Move(fileName, Path.ChangeExtension(fileName, DateTime.Now.ToString("yyyyMMddHHmmss") + ".log"));
					else
						File.Delete(fileName);
				}
				return new DNLogManager_File(fileName, logLevel, reverseDNS);
			}
			catch (Exception)
			{
				return null;
			}
		}

		public void EnqueLogEntry(DNLogEntry entry)
		{
			if ((int)entry.Type > (int)LogLevel)
				return;
			lock (_queue)
			{
				_queue.Enqueue(entry);
				Monitor.Pulse(_queue);
			}
		}

		public void StartLogManagerThread()
		{
			Thread t = new Thread(WriteEntries);
			t.IsBackground = true;
			t.Start();
		}

		public void SetExitFlag()
		{
			lock (_queue)
			{
				_bExit = true;
				Monitor.Pulse(_queue);
			}
		}

		private void WriteEntries()
		{
			while (true)
			{
				List<DNLogEntry> entries = new List<DNLogEntry>();
				lock (_queue)
				{
					while (_queue.Count == 0 && !_bExit)
						Monitor.Wait(_queue);
					entries.AddRange(_queue);
					_queue.Clear();
				}
				try
				{
					using (StreamWriter w = File.AppendText(_fileName))
					{
						foreach (DNLogEntry e in entries)
							w.WriteLine("{0:yyyy-MM-dd HH:mm:ss} {1}: {2}", e.Time, e.Type, e.Misc);
					}
				}
				catch (Exception)
				{
				}
				if (_bExit)
					return;
			}
		}
	}
}
