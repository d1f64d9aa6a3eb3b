using System;
using System.Web;

namespace MantisServiceLib
{
	/// <summary>
	/// The base of the tracker's pages: a request without a logged-in user goes to the login page.
	/// </summary>
	public class DragnetPage : System.Web.UI.Page
	{
		protected override void OnInit(EventArgs e)
		{
			if (Helpers.GetCurrUIDAndUpdateSession(Session) == 0)
				Response.Redirect("Login.aspx?ReturnUrl=" + HttpUtility.UrlEncode(Request.RawUrl), true);
			base.OnInit(e);
		}
	}
}
