namespace VaultLib
{
	/// <summary>
	/// The edition of the product this build is, and its name.
	/// </summary>
	public sealed class Brander
	{
		public const string ShortProductName = "Vault";

		private Brander() {}

		/// <summary>
		/// Whether the version control server's pages show the work item tracker's projects. This
		/// build keeps the two apart.
		/// </summary>
		public static bool IsVaultPro()
		{
			return false;
		}
	}
}
