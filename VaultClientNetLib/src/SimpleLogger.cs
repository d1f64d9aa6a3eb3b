using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace VaultClientNetLib
{
	/// <summary>
	/// The client's trace: lines of the classes enabled (e.g. "connection") go to Trace.
	/// </summary>
	public class SimpleLogger
	{
		public static readonly SimpleLogger Log = new SimpleLogger();
		private readonly HashSet<string> _enabled = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

		public void EnableClass(string strClass)
		{
			_enabled.Add(strClass);
		}

		public bool IsClassEnabled(string strClass)
		{
			return _enabled.Contains(strClass);
		}

		public void WriteLine(string strClass, string strFormat, params object[] args)
		{
			if (IsClassEnabled(strClass))
				Trace.WriteLine(strClass + ": " + string.Format(strFormat, args));
		}
	}
}
