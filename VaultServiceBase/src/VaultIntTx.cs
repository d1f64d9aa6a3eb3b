using System;
using System.Collections.Generic;
using VaultLib;

namespace VaultServiceBase
{
	/// <summary>
	/// A transaction begun on a session and not yet ended: the repository, the user, the
	/// comment and the requests, each with the server's response, and the file contents
	/// uploaded for the requests, by their position (0-based).
	/// </summary>
	[Serializable]
	public class VaultIntTx : IDisposable
	{
		public string TxSessionID;
		public int RepID;
		public int UserID;
		public string Comment;
		public VaultRequestItem[] Items;
		/// <summary>
		/// For an imported transaction, the date and user it had in its source; empty and 0
		/// otherwise.
		/// </summary>
		public VaultDateTime ImportTxBegin = VaultDate.EmptyDate();
		public int ImportUserID;
		public readonly Dictionary<int, byte[]> Uploads = new Dictionary<int, byte[]>();

		public void Dispose()
		{
			lock (Uploads)
				Uploads.Clear();
		}
	}

	[Serializable]
	public class VaultStringColl : System.Collections.ArrayList {}
}
