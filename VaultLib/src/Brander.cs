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

		private static readonly Brander _instance = new Brander();

		private Brander() {}

		public static Brander getInstance()
		{
			return _instance;
		}

		/// <summary>
		/// The product's 16x16 icon: its initial on the product's blue.
		/// </summary>
		public System.Drawing.Bitmap getIconBitmap16()
		{
			System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(16, 16);
			using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bmp))
			using (System.Drawing.Font font = new System.Drawing.Font(System.Drawing.FontFamily.GenericSansSerif, 9, System.Drawing.FontStyle.Bold))
			{
				g.Clear(System.Drawing.Color.SteelBlue);
				g.DrawString(ShortProductName.Substring(0, 1), font, System.Drawing.Brushes.White, 1, 1);
			}
			return bmp;
		}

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
