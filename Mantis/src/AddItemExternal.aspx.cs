/*
 * Lets a visitor submit a new item to the project named by the pid query string. Page_Load shows
 * the two custom-field rows when their application-wide settings allow external submission, adds
 * required-field validators for them when needed, and records the project ID. On a valid submit,
 * btnSubmit_Click builds a MantisItem from the form and GetAttachment adds at most one uploaded
 * file to it. The item is then sent through the service helper, and the result or failure is shown
 * in LabelError.
 */
namespace Mantis
{
	using System;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using MantisLib;
	using MantisServiceLib;
	using MantisServiceAPI;


	public class AddItemExternal : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.Label LabelError;
		protected System.Web.UI.WebControls.ValidationSummary ValidationSummary1;
		protected System.Web.UI.WebControls.RequiredFieldValidator rfvDesc;
		protected System.Web.UI.WebControls.TextBox txtDesc;
		protected System.Web.UI.WebControls.RequiredFieldValidator rfvDetails;
		protected System.Web.UI.WebControls.TextBox txtDetails;
		protected System.Web.UI.WebControls.TextBox txtVersion;
		protected System.Web.UI.WebControls.Label lblCust1;
		protected System.Web.UI.WebControls.TextBox txtCust1;
		protected System.Web.UI.WebControls.Label lblCust2;
		protected System.Web.UI.WebControls.TextBox txtCust2;
		protected System.Web.UI.WebControls.TextBox txtAttachDesc;
		protected System.Web.UI.WebControls.Button btnSubmit;
		protected System.Web.UI.WebControls.Button btnCancel;
		protected MantisControlsLib.TypeListBox TypeListBox1;
		protected MantisControlsLib.CategoriesListBox CategoriesListBox1;
		protected MantisControlsLib.PlatformListBox PlatformListBox1;
		protected System.Web.UI.HtmlControls.HtmlInputFile fileUpload;
		protected System.Web.UI.HtmlControls.HtmlTableRow trCustom1;
		protected System.Web.UI.HtmlControls.HtmlTableRow trCustom2;
		/// <summary>
		/// Project ID from the pid query string. It stays 0 when pid is absent or empty, and the
		/// submit handler treats 0 as an unknown project.
		/// </summary>
		private int _nPID;
		protected System.Web.UI.WebControls.PlaceHolder PlaceHolderC1;
		protected System.Web.UI.WebControls.PlaceHolder PlaceHolderC2;
		/// <summary>
		/// Item built by the submit handler. GetAttachment writes into it, so it must be created
		/// before that call.
		/// </summary>
		private MantisItem _mItem;
		
		private void Page_Load(object sender, System.EventArgs e)
		{
			string strPID = Request.QueryString["pid"];
			MantisCustomLabel custom1, custom2;
			// Both settings are read from application state and used without a null check, so they
			// must already be stored there when this page runs.
			custom1 = (MantisCustomLabel)Application["custom1"];
			custom2 = (MantisCustomLabel)Application["custom2"];
			this.Page.Title = "Add an Item";
			
			if(custom1.UseWithExternalSubmission)
			{
				trCustom1.Visible = true;

				if(custom1.RequiredField)
				{					
					// Created on every request, postbacks included, because dynamically added
					// controls are not restored from view state. Validation for the submit runs
					// after Load, so Page.IsValid includes this check.
					RequiredFieldValidator rfv = new RequiredFieldValidator();
					rfv.ControlToValidate = this.txtCust1.ID;
					rfv.ErrorMessage = String.Format("{0} is a required field", custom1.LabelHtml);
					rfv.Text = "*";
					PlaceHolderC1.Controls.Add(rfv);
				}
			}

			if(custom2.UseWithExternalSubmission)
			{
				trCustom2.Visible = true;

				if(custom2.RequiredField)
				{
					RequiredFieldValidator rfv = new RequiredFieldValidator();
					rfv.ControlToValidate = this.txtCust2.ID;
					rfv.ErrorMessage = String.Format("{0} is a required field", custom2.LabelHtml);
					rfv.Text = "*";
					PlaceHolderC2.Controls.Add(rfv);
				}
			}

			this.lblCust1.Text = custom1.Label + ":";
			this.lblCust2.Text = custom2.Label + ":";

			if(strPID != null && strPID != String.Empty)
			{
				// A non-numeric pid makes int.Parse throw during load.
				_nPID = int.Parse(strPID);
			}
						
			this.txtDesc.Focus();
		}

		#region Web Form Designer generated code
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
			this.btnSubmit.Click +=new EventHandler(this.btnSubmit_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		private void btnSubmit_Click(object sender, System.EventArgs e)
		{
			if(this.Page.IsValid)
			{
				if(_nPID != 0)
				{
					try
					{
						_mItem = new MantisItem();
						_mItem.ProjectID = _nPID;
						_mItem.Description = this.txtDesc.Text;
						// The three list boxes must hold numeric values. A parse failure is caught
						// below and shown as the generic message.
						_mItem.CategoryID = int.Parse(CategoriesListBox1.SelectedValue);
						_mItem.Details = this.txtDetails.Text;
						_mItem.Version = this.txtVersion.Text;
						_mItem.PlatformID = int.Parse(PlatformListBox1.SelectedValue);
						_mItem.TypeID = int.Parse(TypeListBox1.SelectedValue);
						_mItem.Custom1 = txtCust1.Text;
						_mItem.Custom2 = txtCust2.Text;
						
						GetAttachment(); //fills Attachment collection if there is one
                       
						// The success message reads _mItem.ID after this call returns.
						MantisServiceLib.Helpers.AddItemExternal(this.Page, _mItem);
						LabelError.Text = String.Format("Your Item has been added sucessfully.  The new Item ID is {0}.", _mItem.ID);
					}
					catch
					{
						LabelError.Text = "Unable to Add Item";
					}
				}
				else
				{
					LabelError.Text = "Unable to determine project";
				}
			}
		}
		
		private void GetAttachment()
		{
			//if we have an attachment let's start the process
			if(fileUpload.Value != String.Empty)
			{
				MantisItemAttachmentFullDetail att = new MantisItemAttachmentFullDetail();
				att.AttStream = fileUpload.PostedFile.InputStream as System.IO.Stream;
				att.ContentType = fileUpload.PostedFile.ContentType;
				att.FileCRC = 0;
				att.FileLength = fileUpload.PostedFile.ContentLength;			
				att.Description = txtAttachDesc.Text;
				
				// Keeps only the last path segment, whichever of the two separators the browser
				// sent. For example, "C:\docs\log.txt" splits into C:, docs and log.txt, which
				// gives log.txt. Trimming first stops a trailing slash from leaving an empty last
				// segment.
				string[] path = fileUpload.PostedFile.FileName.Trim('\\','/').Split('\\', '/');
				att.FileName = path[path.Length - 1];
				MantisItemAttachmentFullDetailColl atts = new MantisItemAttachmentFullDetailColl(); // we output a collection
				atts.Add(att);
				// Replaces the collection rather than appending, so only one attachment is sent
				// per item.
				_mItem.AddedAttachments = atts;
			}
		}
	}
}
