using System;
using VaultLib;

namespace VaultServiceBase
{
	/// <summary>
	/// A repository tree could not be read or changed.
	/// </summary>
	public class VaultTreeException : Exception
	{
		public VaultTreeException(string strMessage) : base(strMessage) {}
	}

	/// <summary>
	/// A repository tree could not be built from the database.
	/// </summary>
	public class VaultBuildTreeException : VaultClientException
	{
		public VaultBuildTreeException(int nStatusCode, string strMessage) : base(nStatusCode, strMessage) {}
	}

	/// <summary>
	/// The session holds no login: it was never logged in, or the server lost its state.
	/// </summary>
	public class NoLoginInfoException : Exception
	{
		public NoLoginInfoException() : base("No login information in this session.") {}
	}
}
