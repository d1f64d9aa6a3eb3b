using System;
using System.IO;
using VaultLib;

namespace VaultServiceAPILib
{
	/// <summary>
	/// A shelveset being saved on a session (BeginSaveShelveSet to EndSaveShelveSet), with the
	/// files uploaded for its items.
	/// </summary>
	[Serializable]
	public class VaultIntShelve : IDisposable
	{
		public readonly string ShelveSessionID = Guid.NewGuid().ToString();
		public readonly ShelvesetDetails ShelvesetDetails;

		public VaultIntShelve(ShelvesetDetails ss)
		{
			ShelvesetDetails = ss;
		}

		public int RepID
		{
			get { return ShelvesetDetails.RepositoryId; }
		}

		/// <summary>
		/// The item whose file is uploaded under the token (an item without a file has none), or
		/// null.
		/// </summary>
		public ShelvesetItem Lookup(string strFileToken)
		{
			return Array.Find(ShelvesetDetails.Items, i => i.FileToken == strFileToken);
		}

		/// <summary>
		/// Deletes the files uploaded for the items.
		/// </summary>
		public void Dispose()
		{
			foreach (ShelvesetItem i in ShelvesetDetails.Items)
			{
				if (i.UploadedFilename != null && File.Exists(i.UploadedFilename))
					File.Delete(i.UploadedFilename);
			}
		}
	}
}
