using System;
using System.Xml.Serialization;

namespace VaultLib
{
	/// <summary>
	/// A shelveset: changes a user keeps on the server under a name, without checking them in.
	/// CommonAncestorPath is the deepest folder that holds all its items.
	/// </summary>
	[Serializable]
	public class ShelvesetSummary
	{
		public long ShelvesetId;
		public int CreatorId;
		public string Name;
		public string CommonAncestorPath;
	}

	/// <summary>
	/// A shelveset with its items; CommonAncestorObjPath is the IDs of the objects along
	/// CommonAncestorPath ("1/5"). ContentsPartiallyBlocked is set when the reader may not see
	/// some of its items, which are left out.
	/// </summary>
	[Serializable]
	public class ShelvesetDetails : ShelvesetSummary
	{
		public int RepositoryId;
		public string CommonAncestorObjPath;
		public bool ContentsPartiallyBlocked;
		public ShelvesetItem[] Items = new ShelvesetItem[0];
	}

	/// <summary>
	/// A change of a shelveset: Type is its kind (0, 3, 5 and 6 carry the file uploaded under
	/// FileToken; 5 removes it), SerializedContents the change as the client keeps it, and
	/// ObjFullPath the IDs of the objects along RepositoryPath as far as they exist.
	/// </summary>
	[Serializable]
	public class ShelvesetItem
	{
		public string Name;
		public string RepositoryPath;
		public string Details;
		public int Type;
		public string Comment;
		public long ObjId;
		public long ObjVerId;
		public string ObjFullPath;
		public VaultDateTime ModifiedDate;
		public int IDEClientRowNum;
		public byte[] SerializedContents = new byte[0];
		public string FileToken;
		/// <summary>
		/// Where the server keeps the file uploaded for the item until the shelveset is saved.
		/// </summary>
		[XmlIgnore]
		public string UploadedFilename;
	}

	/// <summary>
	/// A search for the version of object ObjID whose content has the CRC-32 CRC; the server
	/// fills in ObjVerID and Version (0 when no version has it).
	/// </summary>
	[Serializable]
	public class VaultVersionByCRCRequest
	{
		public long ObjID;
		public uint CRC;
		public long ObjVerID;
		public long Version;
	}
}
