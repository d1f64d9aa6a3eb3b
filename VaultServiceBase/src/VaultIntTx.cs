using System;
using VaultLib;

namespace VaultServiceBase
{
	/// <summary>
	/// A transaction begun on a session and not yet ended: the repository, the user, the
	/// comment and the requests, each with the server's response.
	/// </summary>
	[Serializable]
	public class VaultIntTx
	{
		public string TxID;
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
	}

	/// <summary>
	/// A download prepared on a session and fetched outside the SOAP call, by its ID.
	/// </summary>
	[Serializable]
	public class VaultIntDnld
	{
		public Guid DownloadID = Guid.NewGuid();
	}
}
