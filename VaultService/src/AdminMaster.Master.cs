using System.Web.UI;

namespace VaultService
{
	/// <summary>
	/// The master page of the admin pages: the page's title over its content.
	/// </summary>
	public class AdminMaster : MasterPage
	{
		public string InnerPageTitle { get; set; }
	}
}
