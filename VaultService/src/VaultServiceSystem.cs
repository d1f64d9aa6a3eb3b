using System;
using VaultLib;
using VaultServiceBase;

namespace VaultService
{
	/// <summary>
	/// Checks of the web methods' callers.
	/// </summary>
	public sealed class VaultServiceSystem
	{
		private VaultServiceSystem() {}

		/// <summary>
		/// Throws VaultAuthException unless the header carries the token of the session's login.
		/// </summary>
		public static void ValidateToken(VaultAuth authHdr)
		{
			VaultLoginInfo info;
			try
			{
				info = VaultLoginInfo.Current;
			}
			catch (NoLoginInfoException)
			{
				throw new VaultAuthException(VaultClientException.NotLoggedIn);
			}
			if (authHdr == null || authHdr.Token != info.Token)
				throw new VaultAuthException(VaultClientException.NotLoggedIn);
		}
	}
}
