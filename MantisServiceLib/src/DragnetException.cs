using System;

namespace MantisServiceLib
{
	/// <summary>
	/// A failure of the tracker, with its code: a MantisStatusCode or one of the file codes here.
	/// </summary>
	public class DragnetException : ApplicationException
	{
		public const int OperationFailed = 1;
		public const int VaultFileNotFound = 1404;
		public const int UIFileNotFound = 1502;
		public const int FileSystemPermission = 1009;

		public DragnetException(int nErrorCode, string strMessage) : base(strMessage)
		{
			ErrorCode = nErrorCode;
		}

		public int ErrorCode { get; private set; }
	}
}
