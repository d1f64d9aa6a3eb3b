using System;
using System.Collections;

namespace VaultLib
{
	/// <summary>
	/// A user of the server.
	/// </summary>
	[Serializable]
	public class VaultUser
	{
		public int UserID;
		public string Login;
		public string Name;
		public string Email;
		/// <summary>
		/// Only set when a user is added or the password changed; never sent back.
		/// </summary>
		public string Password;
		public bool isActive = true;
	}

	[Serializable]
	public class VaultUserColl : ArrayList {}

	/// <summary>
	/// A repository: its ID, name, whether folder security is on, and its current revision.
	/// </summary>
	[Serializable]
	public class VaultRepositoryInfo
	{
		public int RepID;
		public string RepName;
		public bool SecurityEnabled;
		public long RevID;
	}

	[Serializable]
	public class VaultRepositoryInfoColl : ArrayList {}

	/// <summary>
	/// One version of a file or folder: its name then, and the transaction that made it.
	/// </summary>
	[Serializable]
	public class VaultObjectVersionInfo
	{
		public long ObjID;
		public long ObjVerID;
		public long Version;
		public string Name;
		public long TxID;
		public VaultDateTime TxDate;
		public string UserLogin;
		public string Comment;
	}

	[Serializable]
	public class VaultObjectVersionInfoColl : ArrayList {}

	/// <summary>
	/// An object whose last version the transaction TxID deleted from the folder it stood in.
	/// </summary>
	[Serializable]
	public class VaultDeletedObject
	{
		public long ObjID;
		public string FullPath;
		public bool IsFolder;
		public long TxID;
		public VaultDateTime DeletedDate;
		public string UserLogin;
	}

	[Serializable]
	public class VaultDeletedObjectColl : ArrayList {}

	/// <summary>
	/// Where an object was branched from: the object and version it was copied from, and the
	/// transaction that branched it.
	/// </summary>
	[Serializable]
	public class VaultBranchPointInfo
	{
		public long ObjID;
		public long FromObjID;
		public long FromObjVersion;
		public long TxID;
	}

	[Serializable]
	public class VaultBranchPointInfoColl : ArrayList {}

	/// <summary>
	/// The version of the server.
	/// </summary>
	[Serializable]
	public class VaultServiceVersionBase
	{
		public int Major;
		public int Minor;
		public int Build;
		public int Revision;
	}

	/// <summary>
	/// Names, each with its values.
	/// </summary>
	public class VaultNameValueCollection : System.Collections.Specialized.NameValueCollection
	{
		/// <summary>
		/// The names and their values as two arrays of the same length, a value of several
		/// values joined with commas.
		/// </summary>
		public string[][] GetNameValuesArray()
		{
			string[] values = new string[Count];
			for (int i = 0; i < Count; i++)
				values[i] = Get(i);
			return new string[][] { AllKeys, values };
		}
	}

	/// <summary>
	/// A file or folder as one of its versions stands.
	/// </summary>
	[Serializable]
	public class VaultObjectProperties
	{
		public long ObjID;
		public long ObjVerID;
		public long Version;
		public string ItemPath;
		public bool IsFolder;
		public long FileLength;
		public string MD5;
		public VaultDateTime ModifiedDate;
	}

	/// <summary>
	/// What the product an object was imported from holds of it.
	/// </summary>
	[Serializable]
	public class VaultItemExternInfo {}

	/// <summary>
	/// A change of an imported object, as the product it came from holds it.
	/// </summary>
	[Serializable]
	public class VaultExternalHistoryItem {}
}
