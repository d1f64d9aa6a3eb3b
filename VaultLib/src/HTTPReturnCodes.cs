namespace VaultLib
{
	/// <summary>
	/// The status codes of the file transfers that run outside the SOAP calls.
	/// </summary>
	public enum HTTPReturnCodes
	{
		INVALID_SESSION = 1601,
		NO_CURRENT_SESSION = 1602,
		INVALID_DOWNLOAD_ID = 1603
	}
}
