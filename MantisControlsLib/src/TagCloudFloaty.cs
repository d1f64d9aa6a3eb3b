using System.Collections;
using System.Web.UI;
using System.Web.UI.WebControls;
using MantisLib;

namespace MantisControlsLib
{
	/// <summary>
	/// A cloud of tags (a div the page can float), in rows of TagsPerPage. What it shows is kept
	/// in view state.
	/// </summary>
	public class TagCloudFloaty : WebControl
	{
		/// <summary>
		/// Gives a tag's link, or the script its click runs.
		/// </summary>
		public delegate string TagToStringFunction(CloudItem tag);

		public TagCloudFloaty() : base(HtmlTextWriterTag.Div) {}

		/// <summary>
		/// The tags in a row; 10 unless set.
		/// </summary>
		public int TagsPerPage
		{
			get { return (int)(ViewState["TagsPerPage"] ?? 10); }
			set { ViewState["TagsPerPage"] = value; }
		}

		/// <summary>
		/// Shows the cloud, each row alphabetical and each tag sized by its number of items; url
		/// and onClick (either may be null) give the tags' links and click scripts.
		/// </summary>
		public void Populate(Cloud cloud, TagToStringFunction url, TagToStringFunction onClick)
		{
			Show(cloud == null ? null : cloud.PagedBy(TagsPerPage), url, onClick, true);
		}

		/// <summary>
		/// Shows the cloud's tags in the order they are in, all of one size.
		/// </summary>
		public void Populate_Flat(Cloud cloud, TagToStringFunction url, TagToStringFunction onClick)
		{
			Show(cloud == null ? null : cloud.PagedBy(TagsPerPage, true), url, onClick, false);
		}

		/// <summary>
		/// Keeps, per row, each tag's name, link, click script and font size ("" for none).
		/// </summary>
		private void Show(CloudItem[][] rows, TagToStringFunction url, TagToStringFunction onClick, bool bSized)
		{
			ArrayList shown = new ArrayList();
			if (rows != null)
			{
				int nMax = 1;
				foreach (CloudItem[] row in rows)
				{
					foreach (CloudItem tag in row)
						nMax = tag.Size > nMax ? tag.Size : nMax;
				}
				foreach (CloudItem[] row in rows)
				{
					ArrayList tags = new ArrayList();
					foreach (CloudItem tag in row)
					{
						tags.Add(new string[] { tag.Name, url != null ? url(tag) : string.Empty, onClick != null ? onClick(tag) : string.Empty,
							bSized ? (100 + 100 * tag.Size / nMax) + "%" : string.Empty });
					}
					shown.Add(tags);
				}
			}
			ViewState["Tags"] = shown;
		}

		protected override void RenderContents(HtmlTextWriter writer)
		{
			ArrayList shown = ViewState["Tags"] as ArrayList;
			if (shown == null)
				return;
			foreach (ArrayList tags in shown)
			{
				writer.RenderBeginTag(HtmlTextWriterTag.Div);
				foreach (string[] tag in tags)
				{
					if (tag[1].Length > 0)
						writer.AddAttribute(HtmlTextWriterAttribute.Href, tag[1]);
					if (tag[2].Length > 0)
						writer.AddAttribute(HtmlTextWriterAttribute.Onclick, tag[2]);
					if (tag[3].Length > 0)
						writer.AddStyleAttribute(HtmlTextWriterStyle.FontSize, tag[3]);
					writer.RenderBeginTag(HtmlTextWriterTag.A);
					writer.WriteEncodedText(tag[0]);
					writer.RenderEndTag();
					writer.Write(" ");
				}
				writer.RenderEndTag();
			}
		}
	}
}
