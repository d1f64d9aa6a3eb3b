/*
 * Replaces the page output with a small RSS 2.0 feed that reports an error. The feed holds one
 * item, and the item's description is the "error" query-string value. After writing the XML to the
 * output stream, the page deletes the session.
 */
using System;
using System.Text;
using System.Web.UI;
using System.Xml;
using MantisServiceLib;
using MantisLib;
using MantisServiceAPI;
using VaultLib;

namespace Mantis.Feeds
{
	public class FeedError : Page
	{
		//Overridden OnInit
		protected override void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
		}
		private void InitializeComponent()
		{
			this.Load += new System.EventHandler(this.Page_Load);
		}

		void Page_Load(Object sender, EventArgs e)
		{
			string error = Request.QueryString["error"];
			string title = Brander.ProductName;

			// Clears anything already buffered so the response body holds only the XML written
			// below.
			Response.ClearContent();
			Response.ContentEncoding = Encoding.UTF8;
			Response.ContentType = "application/rss+xml";

			XmlTextWriter writer = new XmlTextWriter(Response.OutputStream, Encoding.UTF8);

			writer.WriteStartDocument();
			writer.WriteStartElement("rss");
			writer.WriteAttributeString("version", "2.0");
			// Declares the dc prefix on the root element, so the creator element written later
			// comes out as dc:creator.
			writer.WriteAttributeString("xmlns", "dc", null, "http://purl.org/dc/elements/1.1/");
			writer.WriteStartElement("channel");

			writer.WriteElementString("title", title + " Feed Error");
			writer.WriteElementString("link", Request.Url.AbsoluteUri);
			writer.WriteElementString("description", title + " Feed Error");
			writer.WriteStartElement("item");
			writer.WriteElementString("title", title + " Feed Error");
			writer.WriteElementString("link", Helpers.GetServerBaseUrl(Request));
			writer.WriteElementString("description", error);
			// The "r" format gives an RFC 1123 date such as "Mon, 02 Jan 2006 15:04:05 GMT".
			writer.WriteElementString("pubDate", DateTime.UtcNow.ToString("r"));
			writer.WriteElementString("creator", "http://purl.org/dc/elements/1.1/", "XY");
			writer.WriteEndElement();

			writer.WriteEndElement();
			writer.WriteEndElement();
			writer.WriteEndDocument();

			// Flush is needed because the writer is never closed, and unflushed XML would not
			// reach the output stream.
			writer.Flush();
			Helpers.DeleteSession(Session);
		}
	}
}
