/*
 * Lets a global administrator edit the server's outgoing email settings and send a test message.
 * First load reads the stored options from the admin API into the form. Save re-reads the options,
 * overwrites them with the form fields and writes them back. The test button applies the form
 * values to a freshly read copy and sends through it without storing anything. Each handler starts
 * from the stored options, so fields not on the form keep their stored values, and an empty
 * password box keeps the stored password.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using VaultLib;
using VaultServiceAPILib;
using VaultWebLib;

namespace VaultService
{
    public class EmailSettings : VaultWebLib.VaultPage
    {
        protected TextBox TextBoxSMTPServer;
        protected TextBox TextBoxSMTPPort;
        protected CheckBox CheckBoxUseSSL;
        protected TextBox TextBoxSMTPAuthUser;
        protected TextBox TextBoxSMTPPassword;
        protected TextBox TextBoxFromAddress;
        protected TextBox TextBoxServerURL;
        protected TextBox TextBoxDigestSendTime;
        protected Button ButtonSave;
        protected LinkButton LinkButtonOpenTestEmail;
        protected Panel PanelTestEmail;
        protected TextBox TestEmailAddress;
        protected Button ButtonSendTestEmail;
        protected Button ButtonCancelTestEmail;
        protected AjaxControlToolkit.AnimationExtender AnimationExtender2;
        protected AjaxControlToolkit.ModalPopupExtender PanelTestEmail_ModalPopupExtender;
        
        protected void Page_Load(object sender, EventArgs e)
        {
            VaultWebLib.Helpers.RequireGlobalAdmin();
            // Client helpers that show one element and hide another by ID, using the ASP.NET AJAX
            // $get function. They are registered as a startup script under the key Updating on
            // every request, postbacks included.
            string itemScript =
                @"
<script type='text/javascript' language='javascript'>
    function hideBox(comp1)
     {
        
        var p = $get(comp1);
      
        p.style.display = 'none';

     }
    function onUpdating(nameofprogdiv, nameofdivtohide){
        // get the update progress div
        var updateProgressDiv = $get(nameofprogdiv); 

        
        // make it visible        
        updateProgressDiv.style.display = '';	    
        // get the update progress div
        var updateProgressDiv = $get(nameofdivtohide); 

        
        // make it visible        
        updateProgressDiv.style.display = 'none';	            
           
    }

    function onUpdated(nameofprogdiv) {
        // get the update progress div
        var updateProgressDiv = $get(nameofprogdiv) ;
        // make it invisible
        updateProgressDiv.style.display = 'none';


    }
</script>";
            this.Page.ClientScript.RegisterStartupScript(GetType(), "Updating", itemScript);

            if (!IsPostBack)
            {
                VaultServerEmailOptions SEO;
                // Unlike the button handlers, a failed read here throws an exception instead of
                // showing a message.
                int api_retval = VaultServiceAPILib.VaultAdminServiceAPI.GetServerEmailOptions(out SEO);
                if (api_retval != (int)DragnetLib.ErrorConstants.ERROR_SUCCESS)
                {
                    throw new Exception("An error occurred loading Email Options: "
                        + Helpers.ErrorMessage(api_retval));
                }
                
                TextBoxSMTPServer.Text = SEO.SMTPServer;
                TextBoxSMTPPort.Text = SEO.SMTPPort.ToString();
                TextBoxSMTPAuthUser.Text = SEO.SMTPAuthUserName;
                CheckBoxUseSSL.Checked = SEO.SMTPUseSSL;
                // The stored password is never sent to the browser. Leaving the field empty
                // when saving keeps the stored password.
                TextBoxSMTPPassword.Text = String.Empty;
                TextBoxFromAddress.Text = SEO.SMTPFromAddress;
                TextBoxServerURL.Text = SEO.ServerURL;

                // The digest time is stored as a full date and time, but only hour and minute are
                // shown. If the value prints as 1/1/1900 9:30:00 PM, splitting on spaces gives the
                // date, 9:30:00 and PM; splitting the second part on colons gives 9, 30 and 00, so
                // the box shows 9:30 PM.
                string[] TimeStringArray = SEO.DigestSendTime.ToString().Split(new char[] { ' ' });
                string[] ParsedTimeArray = TimeStringArray[1].Split(new char[] { ':' });

                TextBoxDigestSendTime.Text = ParsedTimeArray[0] + ":" + ParsedTimeArray[1];
                // AM or PM is appended only when a third token exists and is one of those two. A
                // 24-hour format prints two tokens, so 21:30:00 yields just 21:30.
                if (TimeStringArray.Length >= 3)
                {
                    if (TimeStringArray[2].ToUpper() == "AM" || TimeStringArray[2].ToUpper() == "PM")
                    {
                        TextBoxDigestSendTime.Text += ' ' + TimeStringArray[2];
                    }
                }
            }
        }

        protected void ButtonSave_Click(Object sender, EventArgs e)
        {
            VaultServerEmailOptions SEO;
            int nStatus = VaultServiceAPILib.VaultAdminServiceAPI.GetServerEmailOptions(out SEO);
            if (nStatus != (int)DragnetLib.ErrorConstants.ERROR_SUCCESS)
            {
                this.ShowErrorMessage("An error occurred: " + Helpers.ErrorMessage(nStatus));
                return;
            }
            
            SEO.SMTPServer = TextBoxSMTPServer.Text;
            // Here a non-numeric port throws out of the handler; the test handler below catches
            // the same case and shows a message.
            SEO.SMTPPort = int.Parse(TextBoxSMTPPort.Text);
            SEO.SMTPAuthUserName = TextBoxSMTPAuthUser.Text;
            // An empty box leaves the stored password as read above, matching the blank field the
            // page loads with.
            if (!String.IsNullOrEmpty(TextBoxSMTPPassword.Text))
            {
                SEO.SMTPAuthPassWord = TextBoxSMTPPassword.Text;
            }
            SEO.SMTPFromAddress = TextBoxFromAddress.Text;
            SEO.SMTPUseSSL = CheckBoxUseSSL.Checked;
            SEO.ServerURL = TextBoxServerURL.Text;
            // The entered time is parsed against the fixed date 1/1/1900, so only its time of day
            // matters; 9:30 PM becomes 1/1/1900 21:30 in local time. Text that does not parse as a
            // time makes Convert.ToDateTime throw.
            SEO.DigestSendTime = new VaultLib.VaultDateTime(Convert.ToDateTime("1/1/1900 " + TextBoxDigestSendTime.Text),VaultLib.VaultDateTime.LocalKind);

            // Writes the whole options object, including fields this page never shows.
            nStatus = VaultServiceAPILib.VaultAdminServiceAPI.SetServerEmailOptions(SEO);
            if (nStatus != (int)DragnetLib.ErrorConstants.ERROR_SUCCESS)
            {
                this.ShowErrorMessage("An error occurred: " + Helpers.ErrorMessage(nStatus));
                return;
            }
            this.ShowFeedbackMessage(FeedbackMessageType.Success, "The settings have been saved.");
        }

        protected void ButtonSendTestEmail_Click(Object sender, EventArgs e)
        {
            int nStatus = 1;
            VaultServerEmailOptions SEO;
            nStatus = VaultServiceAPILib.VaultAdminServiceAPI.GetServerEmailOptions(out SEO);
            if (nStatus != (int)DragnetLib.ErrorConstants.ERROR_SUCCESS)
            {
                this.ShowErrorMessage("An error occurred: " + Helpers.ErrorMessage(nStatus));
                return;
            }
            // The form values go onto the fetched copy only for this send. SetServerEmailOptions
            // is not called, so nothing is stored, and the digest time stays as stored.
            SEO.SMTPServer = TextBoxSMTPServer.Text;
            try
            {
                SEO.SMTPPort = int.Parse(TextBoxSMTPPort.Text); 
            }
            catch
            {
                this.ShowErrorMessage("Please enter a valid SMTP port. The default port for SMTP is 25.");
                return;
            }

            SEO.SMTPAuthUserName = TextBoxSMTPAuthUser.Text;
            if (!String.IsNullOrEmpty(TextBoxSMTPPassword.Text))
            {
                SEO.SMTPAuthPassWord = TextBoxSMTPPassword.Text;
            }
            SEO.SMTPFromAddress = TextBoxFromAddress.Text;
            SEO.SMTPUseSSL = CheckBoxUseSSL.Checked;
            SEO.ServerURL = TextBoxServerURL.Text;

            // Checks run in the order server, recipient, port, and only the first failure is
            // shown.
            if (SEO.SMTPServer == null || SEO.SMTPServer == String.Empty)
            {
                this.ShowErrorMessage("Please enter a valid SMTP server address. ");
                return;
            }

            if (TestEmailAddress.Text == null || TestEmailAddress.Text == String.Empty)
            {
                this.ShowErrorMessage("Please enter a valid email address to send a test email. ");
                return;
            }

            // A port of 0 passes int.Parse, so it is rejected separately; negative numbers are not
            // checked here.
            if (SEO.SMTPPort == 0)
            {
                this.ShowErrorMessage("Please enter a valid SMTP port. The default port for SMTP is 25.");
                return;
            }
            // SendTestEmail reports success as the literal string OK; any other string is shown as
            // the error text.
            string strError = VaultServiceAPILib.VaultAdminServiceAPI.SendTestEmail(SEO, TestEmailAddress.Text);
            if (strError != "OK")
            {
                this.ShowErrorMessage("An error occurred: " + strError);
                return;
            }
            this.ShowFeedbackMessage(FeedbackMessageType.Success, "The email was successfully sent.");
        }
    }
}
