/*
 * Holds integer result codes as constants in a sealed class that cannot be instantiated. The codes
 * are grouped by range: small values for general outcomes, then blocks of a hundred for
 * authentication and logging, database work, missing IDs, files and attachments, summary columns,
 * sync, and deletion conflicts.
 */
using System.Web;
using MantisLib;
using VaultLib;
using System.Xml.Schema;

namespace MantisLib
{
	public sealed class MantisStatusCode
	{
		/// <summary>
		/// Success is 0, and Invalid is -1, below every other code.
		/// </summary>
		public const int Invalid = -1;
		public const int Success = 0;
		public const int Failure = 1;
		public const int FeatureNotImplemented = 2;
		public const int InvalidData = 3;

		/// <summary>
		/// The 1000s cover sign-in, session, mail server, permission, log file, licence and serial
		/// failures.
		/// </summary>
		public const int FailIncorrectPassword = 1001;
		public const int FailInvalidUser = 1002;
		public const int FailNotAuthenticated = 1003;
		public const int FailSessionTimeout = 1004;
		public const int FailInactiveUser = 1005;
		public const int FailInvalidAuthToken = 1006;
		public const int FailInvalidSmtpServer = 1007;
		public const int FailInvalidCredentials = 1008;
		public const int FailProjectPermissionDenied = 1009;
		public const int FailLogDirectory = 1010;
		public const int FailLogRename = 1011;
		public const int FailLogArchive = 1012;
		public const int FailLogOverwriteOnStartup = 1013;
		public const int FailLogEntry = 1014;
		public const int FailNotEnoughLicenses = 1015;
		public const int FailInvalidSerial = 1016;
		
		/// <summary>
		/// The 1100s cover database connection, transaction, read, write and name-conflict
		/// failures.
		/// </summary>
		public const int FailDBConn = 1101;
		public const int FailDBInsert = 1102;
		public const int FailDBDelete = 1103;
		public const int FailDBTransaction = 1104;
		public const int FailDBReader = 1105;
		public const int FailDBUpdate = 1106;
		public const int FailDBDeleteSystemItem = 1107;
		public const int FailDBNameConflict = 1108;

		/// <summary>
		/// The 1400s mean a looked-up ID was not found, with one code per kind of record.
		/// </summary>
		public const int FailIDNotFound = 1401;
		public const int FailItemIDNotFound = 1402;
		public const int FailMsgIDNotFound = 1403;
		public const int FailAttIDNotFound = 1404;
		public const int FailGroupIDNotFound = 1405;
		public const int FailUserIDNotFound = 1406;
		public const int FailProjectIDNotFound = 1407;
		
		/// <summary>
		/// The 1500s cover file stream and attachment storage failures.
		/// </summary>
		public const int FailDBFileStream = 1501;
		public const int FailInvalidFileStream = 1502;
		public const int FailDBAttachmentInsert = 1503;

		public const int FailInvalidSummaryColumn = 1601;
		
		//Sync Tool Exceptions 1700's
		public const int FailItemNotInProject = 1701;
		public const int FailOpenItemModifiedToInactiveMilestoneID = 1702;

		//Delete Milestone, Priority, Category exceptions 18 and 19's
		public const int FailMilestoneNotInProject = 1801;
		public const int FailMilestonesAssignedToOpenItems = 1802;
		public const int FailDbValueAssignedToItems = 1803;
		public const int FailConflictingDeletedSystemValueUndeletedInstead = 1804;
		public const int FailCategoryNotInProject = 1901;

		/// <summary>
		/// A private constructor means the class serves only its constants.
		/// </summary>
		private MantisStatusCode()
		{
		}
    }
}
