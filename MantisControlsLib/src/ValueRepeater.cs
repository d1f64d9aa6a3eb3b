using System;
using System.Collections;
using System.Collections.Specialized;
using System.Web.UI;
using System.Web.UI.WebControls;
using MantisLib;

namespace MantisControlsLib
{
	/// <summary>
	/// The values of a field of items, in the request's project, each a submit button; the one
	/// clicked raises LinkClick with its ID in Value.
	/// </summary>
	public class ValueRepeater : WebControl, IPostBackDataHandler
	{
		public ValueRepeater() : base(HtmlTextWriterTag.Ul) {}

		/// <summary>
		/// The field whose values are shown, given in the markup (Type="Status").
		/// </summary>
		public RepeaterType Type
		{
			get { return (RepeaterType)(ViewState["Type"] ?? RepeaterType.None); }
			set { ViewState["Type"] = value; }
		}

		/// <summary>
		/// The ID of the value clicked.
		/// </summary>
		public string Value { get; private set; }

		public event EventHandler LinkClick;

		bool IPostBackDataHandler.LoadPostData(string strPostDataKey, NameValueCollection postCollection)
		{
			Value = postCollection[strPostDataKey];
			return true;
		}

		void IPostBackDataHandler.RaisePostDataChangedEvent()
		{
			if (LinkClick != null)
				LinkClick(this, EventArgs.Empty);
		}

		protected override void RenderContents(HtmlTextWriter writer)
		{
			IEnumerable values = FieldValues.Get(Type, FieldValues.RequestPID());
			if (values == null)
				return;
			foreach (ItemFieldBase f in values)
			{
				writer.RenderBeginTag(HtmlTextWriterTag.Li);
				writer.AddAttribute(HtmlTextWriterAttribute.Type, "submit");
				writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
				writer.AddAttribute(HtmlTextWriterAttribute.Value, f.ID.ToString());
				writer.RenderBeginTag(HtmlTextWriterTag.Button);
				writer.WriteEncodedText(f.Label);
				writer.RenderEndTag();
				writer.RenderEndTag();
			}
		}
	}

	/// <summary>
	/// A ValueRepeater in the drop-down menu of a list of items.
	/// </summary>
	public class DropDownRepeater : ValueRepeater {}
}
