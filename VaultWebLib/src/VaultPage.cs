using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Web;
using System.Web.UI;

namespace VaultWebLib
{
	public enum FeedbackMessageType
	{
		Information,
		Success
	}

	/// <summary>
	/// The page that the server's admin pages derive from: the repository, project, group and
	/// user the query string names (repid, pid, gid, uid; -1 when it names none, and gid=new
	/// -2), what the page keeps on the session, and the messages shown above its form.
	/// </summary>
	public class VaultPage : Page
	{
		private readonly StringBuilder _messages = new StringBuilder();

		private int QueryID(string strName)
		{
			int n;
			return int.TryParse(Request.QueryString[strName], out n) ? n : -1;
		}

		public int RepID { get { return QueryID("repid"); } }
		public int PID { get { return QueryID("pid"); } }
		public int RequestedUID { get { return QueryID("uid"); } }
		public int GID { get { return string.Equals(Request.QueryString["gid"], "new", StringComparison.OrdinalIgnoreCase) ? -2 : QueryID("gid"); } }

		/// <summary>
		/// What this page keeps across requests of the session.
		/// </summary>
		public IDictionary PageState
		{
			get
			{
				string strKey = "PageState:" + Request.Path;
				IDictionary state = Session[strKey] as IDictionary;
				if (state == null)
					Session[strKey] = state = new Hashtable();
				return state;
			}
		}

		public void ShowErrorMessage(string strFormat, params object[] args)
		{
			_messages.Append("<div class=\"error\">" + HttpUtility.HtmlEncode(args.Length == 0 ? strFormat : string.Format(strFormat, args)) + "</div>");
		}

		public void ShowFeedbackMessage(FeedbackMessageType type, string strMessage)
		{
			_messages.Append("<div class=\"" + type.ToString().ToLowerInvariant() + "\">" + HttpUtility.HtmlEncode(strMessage) + "</div>");
		}

		/// <summary>
		/// The messages are written first in the form. They are not controls of the page, so
		/// the controls keep the same places, and their view state, from request to request.
		/// </summary>
		protected override void Render(HtmlTextWriter writer)
		{
			StringWriter page = new StringWriter();
			base.Render(new HtmlTextWriter(page));
			string strPage = page.ToString();
			int nForm = strPage.IndexOf("<form", StringComparison.Ordinal);
			writer.Write(nForm < 0 ? strPage : strPage.Insert(strPage.IndexOf('>', nForm) + 1, _messages.ToString()));
		}
	}
}
