using System.Collections.Generic;
using System.Collections.Specialized;
using System.Web.UI;
using System.Web.UI.WebControls;
using MantisServiceLib;

namespace MantisControlsLib
{
	/// <summary>
	/// A text with its item references ("#123") made links to the items and, in modify mode, a
	/// box to edit the text in.
	/// </summary>
	public class LinkNotationViewer : WebControl, IPostBackDataHandler
	{
		public LinkNotationViewer() : base(HtmlTextWriterTag.Div) {}

		public string Text
		{
			get { return (string)ViewState["Text"] ?? string.Empty; }
			set { ViewState["Text"] = value; }
		}

		/// <summary>
		/// Whether the text is plain, to be encoded; else it is HTML.
		/// </summary>
		public bool Escape
		{
			get { return (bool)(ViewState["Escape"] ?? true); }
			set { ViewState["Escape"] = value; }
		}

		/// <summary>
		/// Whether the edit box is shown.
		/// </summary>
		public bool ModifyMode
		{
			get { return (bool)(ViewState["ModifyMode"] ?? true); }
			set { ViewState["ModifyMode"] = value; }
		}

		/// <summary>
		/// The text posted from the edit box; null when none was.
		/// </summary>
		public string TextBoxText { get; private set; }

		// The client IDs of the page's editing controls (the comment box, other controls edited
		// with it, the modify and cancel buttons) and of the details' popup, for its scripts.
		public string CommentDiv { get; set; }
		public string ExtraTargets { get; set; }
		public string ModifyControlIdValue { get; set; }
		public string CancelControlIdValue { get; set; }
		public string PopUpControlID { get; set; }
		public string DyanamicControlID { get; set; }

		public void UpdateText(string strText, bool bEscape)
		{
			Text = strText;
			Escape = bEscape;
		}

		bool IPostBackDataHandler.LoadPostData(string strPostDataKey, NameValueCollection postCollection)
		{
			TextBoxText = postCollection[strPostDataKey];
			return false;
		}

		void IPostBackDataHandler.RaisePostDataChangedEvent() {}

		protected override void RenderContents(HtmlTextWriter writer)
		{
			List<Helpers.NotationMatches> matches;
			writer.RenderBeginTag(HtmlTextWriterTag.Div);
			writer.Write(Helpers.ParseNotation(Text, out matches, true, !Escape));
			writer.RenderEndTag();
			if (ModifyMode)
			{
				writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
				writer.AddAttribute(HtmlTextWriterAttribute.Rows, "10");
				writer.AddAttribute(HtmlTextWriterAttribute.Cols, "80");
				writer.RenderBeginTag(HtmlTextWriterTag.Textarea);
				// A newline first, as browsers drop the one that starts a text area.
				writer.WriteLine();
				writer.WriteEncodedText(Text);
				writer.RenderEndTag();
			}
		}
	}
}
