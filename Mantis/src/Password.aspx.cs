/*
 * Lets a signed-in user change their password. The submit handler acts only when the page's
 * validators pass, then calls Helpers.ModifyPassword with the old and new text and shows a
 * confirmation.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using MantisLib;
using MantisServiceLib;
using MantisControlsLib;


namespace Mantis
{
    /// <summary>
    /// Summary description for Password.
    /// </summary>
    public class Password : DragnetPage
    {

        protected MantisControlsLib.PreferenceTabs sidebar;
        protected MantisControlsLib.Footer Footer1;
        protected System.Web.UI.WebControls.TextBox TextBoxOld;
        protected System.Web.UI.WebControls.TextBox TextBoxNew;
        protected System.Web.UI.WebControls.Button buttonSubmit;
        protected System.Web.UI.WebControls.Label LabelMessage;
        /// <summary>
        /// The comparison, regular-expression and summary validators configured in the markup
        /// decide the Page.IsValid result checked on submit.
        /// </summary>
        protected System.Web.UI.WebControls.CompareValidator CompareValidator1;
        protected System.Web.UI.WebControls.TextBox TextboxRetype;
        protected MantisControlsLib.ProjectTitle ProjectTitle1;
        protected System.Web.UI.WebControls.RegularExpressionValidator RegularExpressionValidator4;
        protected System.Web.UI.WebControls.RegularExpressionValidator RegularExpressionValidator1;
        protected System.Web.UI.WebControls.ValidationSummary ValidationSummary1;
      

        private void Page_Load(object sender, System.EventArgs e)
        {
			 string strPID = Request.QueryString["pid"];
			this.Page.Title = "Change Password";

        }

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>

		private void InitializeComponent()
		{    
			this.buttonSubmit.Click += new System.EventHandler(this.buttonSubmit_Click);
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion

        private void buttonSubmit_Click(object sender, System.EventArgs e)
        {
            // Nothing is sent when any validator fails, so the user sees the validation summary
            // instead.
            if (Page.IsValid)
            {
                string strPasswordOld = TextBoxOld.Text;
                string strPasswordNew = TextBoxNew.Text;
                // The confirmation is set right after this call returns; this handler performs no
                // check of its own on whether the old password matched.
                MantisServiceLib.Helpers.ModifyPassword(this.Page, strPasswordOld, strPasswordNew);
                this.LabelMessage.Text = "Your password has been changed";
            }

        }


    }
}
