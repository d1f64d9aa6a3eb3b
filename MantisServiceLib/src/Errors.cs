using MantisLib;

namespace MantisServiceLib
{
	/// <summary>
	/// The codes the tracker's web services return and put in their faults.
	/// </summary>
	public sealed class Errors
	{
		public const int ET_OK = MantisStatusCode.Success;
		public const int ET_OPERATION_FAILED = MantisStatusCode.Failure;
		public const int ET_BAD_AUTH_TICKET = MantisStatusCode.FailInvalidAuthToken;

		private Errors() {}
	}
}
