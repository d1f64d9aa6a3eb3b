/*
 * User control that collects a subject, a body and an HTML flag, optionally with an attachment
 * row, and passes the submit action to its host page. The host sets IsAttachmentMode and ItemID
 * before the Load event, then reads Subject, Content and UseHTML when SubmitButtonClicked fires.
 * ShowError displays an error row and ClearError hides it again. The control stores nothing
 * itself.
 */
namespace Mantis
{
	using System;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;



/// <summary>
	///		Summary description for AddEditCommentControl.
	/// </summary>
	public class AddEditCommentControl : System.Web.UI.UserControl
	{
		public Button		ButtonUpdate;

		/// <summary>
		/// ButtonUpdate_Click raises this with the button's own event args; if no handler is
		/// attached, a click has no effect.
		/// </summary>
		public event EventHandler SubmitButtonClicked;

		protected CheckBox CheckBoxUseHTML;
		protected System.Web.UI.WebControls.TextBox TextBoxSubject;
		protected System.Web.UI.WebControls.TextBox TextBoxDetails;
		protected System.Web.UI.WebControls.Label LabelHeader;		
		protected System.Web.UI.WebControls.TextBox TextBoxAttDesc;
		protected System.Web.UI.HtmlControls.HtmlTableRow error;
		protected System.Web.UI.HtmlControls.HtmlTableRow AttachmentRow;
		protected System.Web.UI.WebControls.Label LabelError;

		/// <summary>
		/// This flag lives only for the current request, and Page_Load reads it, so the host must
		/// set it before Load on every request, postbacks included.
		/// </summary>
		private bool bIsAttachmentMode;
		protected System.Web.UI.WebControls.FileUpload FileUpload1;
		protected Label LabelBody;

		/// <summary>
		/// Plain field, so the value is lost between requests unless the host sets it again each
		/// time.
		/// </summary>
		private int _nItemID;
		public string ShowError
		{
			set
			{
				error.Visible = true;
				LabelError.Text = value;
			}
		}

		[System.ComponentModel.Browsable(true)]
		public bool IsAttachmentMode
		{
			set
			{
				bIsAttachmentMode = value;
			}
		}
		
		public bool UseHTML
		{
			get
			{
				return CheckBoxUseHTML.Checked;
			}
			set
			{
				CheckBoxUseHTML.Checked = value;
			}
		}

		/// <summary>
		/// The getter trims but the setter stores the value as given, so a subject set to "  a "
		/// reads back as "a"; Content behaves the same way.
		/// </summary>
		public string Subject
		{
			get
			{
				return TextBoxSubject.Text.Trim();
			}
			set
			{
				TextBoxSubject.Text = value;
			}
		}
	
		public string Content
		{
			get
			{
				return TextBoxDetails.Text.Trim();
			}
			set
			{
				TextBoxDetails.Text = value;
			}
		}


		public int ItemID
		{
			get
			{
				return _nItemID;
			}	
			set
			{
				_nItemID = value;
			}
		}

		public void ClearError()
		{
			LabelError.Text = string.Empty;
			error.Visible = false;
		}
		/// <summary>
		/// Attachment mode can only turn the row on; when the flag is false the row keeps whatever
		/// visibility the markup gives it.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
			// Put user code to initialize the page here
			if ( bIsAttachmentMode )
			{
				AttachmentRow.Visible = true;
				LabelBody.Text = "Attachment Description:";
			}
		}

		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);

		}

		protected void ButtonUpdate_Click(object sender, EventArgs e)
		{
			if ( SubmitButtonClicked != null ) SubmitButtonClicked(this, e);
		}
	}
}
