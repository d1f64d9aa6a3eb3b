using System;
using System.Collections;

namespace VaultLib
{
	/// <summary>
	/// A group of users.
	/// </summary>
	[Serializable]
	public class VaultGroup
	{
		public int GroupID;
		public string Name;
		public string Description;
	}

	[Serializable]
	public class VaultGroupColl : ArrayList {}

	/// <summary>
	/// A group as a repository sees it: owned by it ('R', OwnerID the repository, 0: global) or
	/// shared with it, and with what permission.
	/// </summary>
	[Serializable]
	public class VaultGroupSummary
	{
		public int GroupID;
		public string Name;
		public string Description;
		public char OwnerType;
		public int OwnerID;
		public VaultGroupSharePermission Permission;
	}

	public enum VaultGroupSharePermission
	{
		NoAccess = 0,
		ReadOnly = 1,
		ReadWrite = 2
	}

	/// <summary>
	/// A group shared with a repository ('R') or project ('P') that does not own it.
	/// </summary>
	[Serializable]
	public class VaultGroupShare
	{
		public char ShareType;
		public int ShareID;
		public VaultGroupSharePermission SharePermission;
	}

	[Serializable]
	public class VaultGroupDetails
	{
		public int GroupID;
		public string Name;
		public string Description;
		public char OwnerType;
		public int OwnerID;
		public string OwnerName;
		public VaultUser[] GroupMembers = new VaultUser[0];
		public VaultGroupShare[] Shares = new VaultGroupShare[0];

		/// <summary>
		/// What the owner of that type and ID may do with the group: the owner (and anyone with a
		/// global group) everything, a share its permission, others nothing.
		/// </summary>
		public VaultGroupSharePermission Permission(char cType, int nID)
		{
			if (OwnerID == 0 || (OwnerType == cType && OwnerID == nID))
				return VaultGroupSharePermission.ReadWrite;
			foreach (VaultGroupShare s in Shares)
			{
				if (s.ShareType == cType && s.ShareID == nID)
					return s.SharePermission;
			}
			return VaultGroupSharePermission.NoAccess;
		}
	}

	/// <summary>
	/// Who may reach a repository.
	/// </summary>
	public enum VaultRepositoryAccess
	{
		NoAccess = 0,
		ReadOnly = 1,
		ReadWrite = 2
	}

	/// <summary>
	/// Rights of a user or group (IsGroup) on a folder of a repository; Inherited when they are
	/// set on a folder above the one asked about.
	/// </summary>
	[Serializable]
	public class VaultFolderRightsItem
	{
		public int RepID;
		public string Path;
		public int ID;
		public bool IsGroup;
		public string Name;
		public int Rights;
		public bool Inherited;
	}

	[Serializable]
	public class VaultFolderRightsItemColl : ArrayList {}

	/// <summary>
	/// A repository's options. MaxRequestLengthBytes and IntegrationConnections are the
	/// server's, given out with them.
	/// </summary>
	[Serializable]
	public class VaultRepositoryOptions
	{
		public int RepID;
		public bool SecurityEnabled;
		public long MaxRequestLengthBytes;
		public string[] IntegrationConnections;
	}

	/// <summary>
	/// Settings of the server. MaxRequestLength is in kilobytes.
	/// </summary>
	[Serializable]
	public class VaultServerOptions
	{
		public string MaxRequestLength = "4096";
		public bool StrictCheckoutListFiltering;
	}

	/// <summary>
	/// How the server sends mail, and when the daily digest goes out.
	/// </summary>
	[Serializable]
	public class VaultServerEmailOptions
	{
		public string SMTPServer = string.Empty;
		public int SMTPPort = 25;
		public string SMTPAuthUserName = string.Empty;
		public string SMTPAuthPassWord = string.Empty;
		public string SMTPFromAddress = string.Empty;
		public bool SMTPUseSSL;
		public string ServerURL = string.Empty;
		public VaultDateTime DigestSendTime = new VaultDateTime(new DateTime(1900, 1, 1), VaultDateTime.LocalKind);
	}

	/// <summary>
	/// A backup of the source control database, a file in the server's backup folder.
	/// </summary>
	[Serializable]
	public class VaultBackup
	{
		public string FileName;
		public string Description;
		public VaultDateTime BackupDate;
		public long Size;
	}

	[Serializable]
	public class VaultBackupColl : ArrayList {}

	/// <summary>
	/// Which backup to bring back.
	/// </summary>
	[Serializable]
	public class VaultRestore
	{
		public string FileName;
	}

	/// <summary>
	/// A source outside the server that items come from, such as an integration's; ID 0 adds it.
	/// </summary>
	[Serializable]
	public class VaultExternalSource
	{
		public int ID;
		public string Name;
	}

	/// <summary>
	/// A transaction of a folder's history, for folder export.
	/// </summary>
	[Serializable]
	public class VaultFolderExportTxInfo
	{
		public long TxID;
		public long Revision;
		public VaultDateTime TxDate;
		public string UserLogin;
		public string Comment;
	}

	/// <summary>
	/// A label item moved from one version of its object to another.
	/// </summary>
	[Serializable]
	public class VaultLabelPromotion
	{
		public long LabelID;
		public long ObjID;
		public long FromObjVerID;
		public long ToObjVerID;
		public string UserLogin;
		public VaultDateTime PromotionDate;
	}

	/// <summary>
	/// The version a label item is to point at.
	/// </summary>
	[Serializable]
	public class VaultLabelPromotionItem
	{
		public long ObjID;
		public long ObjVerID;
		public string ItemPath;
	}

	/// <summary>
	/// A version of an object that a transaction made.
	/// </summary>
	[Serializable]
	public class VaultTxDetailHistoryItem
	{
		public long ObjID;
		public long ObjVerID;
		public long Version;
		public string ItemPath;
		public bool IsFolder;
	}

	[Serializable]
	public class VaultTxDetailHistoryItemColl : ArrayList {}
}
