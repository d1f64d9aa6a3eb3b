using System;
using System.Web;
using System.Web.UI.WebControls;
using MantisServiceLib;

namespace Mantis
{
	/// <summary>
	/// Logs in to the tracker through the version control server: the session takes the user,
	/// and the "login_cookie" cookie the server's session token.
	/// </summary>
	public class Login : System.Web.UI.Page
	{
		protected TextBox TextBoxUser;
		protected TextBox TextBoxPassword;
		protected Button ButtonLogin;
		protected Label LabelMessage;

		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
			ButtonLogin.Click += new EventHandler(ButtonLogin_Click);
		}

		private void ButtonLogin_Click(object sender, EventArgs e)
		{
			string strTicket;
			int nUID;
			int nRet = Helpers.Login(Session, TextBoxUser.Text, TextBoxPassword.Text, Session.SessionID, null, out strTicket, out nUID);
			if (nRet != Errors.ET_OK)
			{
				LabelMessage.Text = HttpUtility.HtmlEncode(Helpers.GetErrorString(nRet));
				return;
			}
			Session["Login"] = TextBoxUser.Text;
			Session["SGM_AUTHTICKET"] = strTicket;
			Session["curr_uid"] = nUID;
			Response.Cookies.Add(new HttpCookie("login_cookie", strTicket));
			string strReturn = Request.QueryString["ReturnUrl"];
			Response.Redirect(strReturn ?? "Default.aspx");
		}
	}
}
