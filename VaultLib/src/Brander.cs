namespace VaultLib
{
	/// <summary>
	/// The edition of the product this build is, and its name.
	/// </summary>
	public sealed class Brander
	{
		public const string ShortProductName = "Vault";
		public const string ProductName = "Vault";
		public const string FavIconName = "favicon.ico";
		public const string BrandingCSS = "branding.css";
		/// <summary>
		/// The work item tracker's site, beside the server's.
		/// </summary>
		public const string VirtualWorkItemDirName = "VaultPro";

		private Brander() {}

		/// <summary>
		/// Whether the version control server's pages show the work item tracker's projects. This
		/// build keeps the two apart.
		/// </summary>
		public static bool IsVaultPro()
		{
			return false;
		}

		public static bool IsVaultStd()
		{
			return !IsVaultPro();
		}
	}
}
