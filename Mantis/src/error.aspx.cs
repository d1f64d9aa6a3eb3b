/*
 * Picks a readable message for the error page from two sources, in order: an exception the
 * application saved in the session under error, then the server's last unhandled error. The
 * session error is cleared after use and the server error through ClearError, so each is shown
 * only once. SQL errors and HTTP errors get messages chosen by number. Some cases also log the
 * exception and show a login link back to the referring page.
 */
namespace Mantis
{
	using System;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
    using System.Data.SqlClient;


	/// <summary>
	///		Shows a readable message for the last error.
	/// </summary>
	public class Error : System.Web.UI.Page
	{
		protected System.Web.UI.HtmlControls.HtmlGenericControl h1;
		protected MantisControlsLib.Footer Footer1;
		protected Mantis.Header Header1;
		protected HyperLink LinkLogin;
		protected Button ButtonRemoveAutoLogin;
		protected Label LabelMessage;

		private void Page_Load(object sender, System.EventArgs e)
		{	
			// Reading the session is wrapped so that a page without session state still goes on to
			// check the server error.
			Exception err = null;
			try
			{
				err = (Exception)Session["error"];
			}
			catch{}
			
			if (err != null)
			{
				// Numbers 547 and 2627 get fixed messages that include the number; any other
				// number shows the driver's own message.
				if (err is SqlException)
				{
					// Handle SQL error
					SqlException sqle = (SqlException)err;
					int errNumber = sqle.Number;
                    switch (errNumber)
                    {
                        case 547:
                            LabelMessage.Text = String.Format("Error: {0}, The action can not be performed.  Other items in the database depend on the value you are modifying", sqle.Number);
                            break;
                        case 2627:
                            LabelMessage.Text = String.Format("Error: {0}, the value already exists in the database", sqle.Number);                            
                            break;
                        default:
                            LabelMessage.Text = String.Format("The following database error has occured: {0}", sqle.Message);                            
                            break;
                    }
				}
				else
				{				
					try
					{
						if (err != null)
							LabelMessage.Text = err.Message;
						else
							LabelMessage.Text = MantisServiceLib.Helpers.GetErrorString("Unknown");
					}
					catch
					{					
						LabelMessage.Text = MantisServiceLib.Helpers.GetErrorString("Unknown");
					}
				}
				Session["error"] = null;
				return;
			}
				
			Exception ex = null;
			try
			{
				ex = Server.GetLastError();
			}
			catch{}
			if (ex != null)
			{
				if (ex is HttpException)
				{
					HttpException hex = (HttpException)ex;
					// An inner DragnetException gives an application error text with its
					// ErrorCode. Code 1004 instead logs the exception, deletes the session and
					// points the login link at the referrer's path and query.
					if (hex.InnerException != null && hex.InnerException is MantisServiceLib.DragnetException)
					{
						MantisServiceLib.DragnetException dex = (MantisServiceLib.DragnetException)hex.InnerException;
						string s = "Application error :" + dex.ErrorCode.ToString() + " " + dex.Message;
						if (dex.ErrorCode == 1004)
						{
							LinkLogin.Visible = true;
							if (this.Request.UrlReferrer != null)
								LinkLogin.NavigateUrl = this.Request.UrlReferrer.PathAndQuery;
							MantisServiceLib.Helpers.LogException(s, dex, dex.ErrorCode);
							MantisServiceLib.Helpers.DeleteSession(Session);
							LabelMessage.Text = String.Format("Application Error {0}: The Server is unable to process your request, click the login button to go back to the login page", dex.ErrorCode);
						}
						else
							LabelMessage.Text = s;
					}

					// This if/else runs after the DragnetException check, so its message replaces
					// the one set there. Validation failures, whether wrapped or direct, get a
					// fixed text, and every other HttpException gets one chosen by status code.
					if ((hex.InnerException != null && hex.InnerException is HttpRequestValidationException) || 
						ex is HttpRequestValidationException)
					{
						LabelMessage.Text = "One of the values entered in an input field is not valid.  This could occur if you entered an &lt; or &gt; sign in an input field that does not allow HTML markup.";                        
					}
					else
					{
						// Status 500 logs the inner exception and shows the login link; any other
						// status shows the code, a colon and the message, for example "404: "
						// followed by the text.
						int nErrorCode = hex.GetHttpCode();
						switch(nErrorCode)
						{
							case 500: 
								LinkLogin.Visible = true;
								if (this.Request.UrlReferrer != null)
									LinkLogin.NavigateUrl = this.Request.UrlReferrer.PathAndQuery;
								MantisServiceLib.Helpers.LogException("Server error 500", hex.InnerException, hex.GetHttpCode());
								LabelMessage.Text = "Error 500: The Server is unable to process your request, click the login button to go back to the login page";
								break;
							default:
								string s = hex.GetHttpCode().ToString() + ": " + hex.Message;
								LabelMessage.Text = s;
								break;
						}
					}
				}
				else if (ex != null)	
				{
					LabelMessage.Text = ex.Message;
				}
				else
				{
					LabelMessage.Text = "An unknown error has occurred";
				}

				// Clearing the error stops ASP.NET from treating it as still pending after this
				// page.
				Server.ClearError();
				return;
			}

			// Reached only when neither source holds an exception.
			LabelMessage.Text = "An unknown error has occurred.";			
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
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}


		#endregion
	}
}
