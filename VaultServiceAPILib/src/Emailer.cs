using System.Net;
using System.Net.Mail;
using VaultLib;

namespace VaultServiceAPILib
{
	/// <summary>
	/// Sends the server's mail through the SMTP server its settings name.
	/// </summary>
	public sealed class Emailer
	{
		private Emailer() {}

		/// <summary>
		/// A server URL without the spaces and slashes around it.
		/// </summary>
		public static string CleanURL(string strURL)
		{
			return (strURL ?? string.Empty).Trim().TrimEnd('/');
		}

		public static void Send(VaultServerEmailOptions options, string strTo, string strSubject, string strBody)
		{
			using (SmtpClient client = new SmtpClient(options.SMTPServer, options.SMTPPort))
			{
				client.EnableSsl = options.SMTPUseSSL;
				if (!string.IsNullOrEmpty(options.SMTPAuthUserName))
					client.Credentials = new NetworkCredential(options.SMTPAuthUserName, options.SMTPAuthPassWord);
				client.Send(new MailMessage(options.SMTPFromAddress, strTo, strSubject, strBody));
			}
		}
	}
}
