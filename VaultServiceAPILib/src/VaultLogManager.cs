using System;
using VaultServiceBase;
using VaultServiceAPILib;

namespace VaultLib.WebProvider
{
	/// <summary>
	/// Writes to the server's log (VaultServiceAPISystem.LogMessage).
	/// </summary>
	public class VaultLogManager
	{
		public void LogMessage(VaultLogEntryType type, string strMessage)
		{
			VaultServiceAPISystem.LogMessage(type, strMessage);
		}
	}
}
