namespace VaultServiceSQL
{
	/// <summary>
	/// A user's rights in the folders of a repository; the service's callers that hold none
	/// pass null, and the lists are then given unfiltered.
	/// </summary>
	public class VaultUserSecurityRights {}
}
