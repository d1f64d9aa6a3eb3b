using System.Web.UI;

namespace VaultWebLib
{
	/// <summary>
	/// The page that the server's admin pages derive from.
	/// </summary>
	public class VaultPage : Page
	{
	}
}
