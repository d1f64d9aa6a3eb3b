namespace DragnetLib
{
	/// <summary>
	/// The status codes of the tracker's calls.
	/// </summary>
	public enum ErrorConstants
	{
		ERROR_SUCCESS = 0
	}
}
