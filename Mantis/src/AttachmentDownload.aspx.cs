using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using MantisServiceLib;

namespace Mantis
{
	/// <summary>
	/// Code behind for the AttachmentDownload.aspx page
	/// </summary>
	public class AttachmentDownload : System.Web.UI.Page
	{

		#region private vars
		// represents the (session + header) cookie created in the auth_get_token_from_credentials web method
		private const string sessionHdr = "_sessionHdr";
		#endregion


		/// <summary>
		/// modified from GetAttachment.Page_Load
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Page_Load(object sender, System.EventArgs e)
		{
			bool authenticated = false;

			Response.Clear();
			// default res code to OK
			Response.StatusCode = (int)System.Net.HttpStatusCode.OK;

			Helpers.LogMessage(MantisLib.DNLogEntryType.DataAccess, "Receiving an uploaded file.");
			
			// This section purely authenticates the user
			if (Request.Cookies != null && sessionHdr != null)
			{
				HttpCookie cookie = Request.Cookies[sessionHdr];
				if (cookie != null)
				{
					try
					{
						string user;
						authenticated = (MantisServiceAPI.MantisServiceAPI.CheckAuth(cookie.Value, out user) != 0);
					} // end try
					catch
					{
						authenticated = false;
					} // end catch
				}
			}
			
			// This section sends the attachment after authentication 
			if (authenticated)
			{
				// Authenticated so start processing the attachment
				// Get params
				string strBug = (string)Request.QueryString["msgid"];
				string strAttid = (string)Request.QueryString["attid"];
				string uid = (string)Request.QueryString["uid"];
				System.Net.HttpStatusCode status = System.Net.HttpStatusCode.BadRequest;
			
				if (strBug != null && strBug.Length > 0 &&
					strAttid != null && strAttid.Length > 0 &&
					uid != null && uid.Length > 0)
				{
					int bugid = 0;
					int attid = 0;
					int user_id = 0;
				
					try
					{
						bugid = Int32.Parse(strBug);
						attid = Int32.Parse(strAttid);
						user_id = Int32.Parse(uid);
						status = System.Net.HttpStatusCode.OK;
					} // end try
					catch (Exception ex)
					{
						Helpers.LogException("AttachmentDownload::Page_Load - Convert to Int32", ex, 1);
					} // end catch

					MantisLib.MantisItemAttachmentFullDetail detail = null;
					int return_value = 0;
					if (status == System.Net.HttpStatusCode.OK)
					{
						try
						{
							// ListAttachmentInfo doesn't seem to care what project we're in... and maybe
							// it shouldn't.  It certainly has the potential to crash and not be useless
							// if invoked outside the context of a project.						
							return_value = Helpers.ListAttachmentInfo(user_id, bugid, attid, out detail);
							if (return_value != 0)
							{
								status = System.Net.HttpStatusCode.Unauthorized;
							} // end if
						} // end try
						catch (Exception ex2)
						{
							Helpers.LogException("DownloadAttachment::Page_Load - ListAttachmentInfo()", ex2, 1);
							status = System.Net.HttpStatusCode.InternalServerError;
						} // end catch    
					} // end if

					if (status == System.Net.HttpStatusCode.OK)
					{
						// Now Get the detail						

						Response.BufferOutput = false;
						Response.StatusCode = (int)status;
						// setting ContentType to the detail.ContentType, however if the non-critical storage qualification failed it will
						// be null, then default immediately
						Response.ContentType = (detail.ContentType != null && detail.ContentType.Length >= 0)
									? detail.ContentType : "application/octet-stream";
						Response.AddHeader("Content-Length", detail.FileLength.ToString());
						Response.AddHeader("content-disposition", "filename=" + Server.UrlEncode(detail.FileName));

						// Direct the output to the response object stream
						System.IO.Stream stream;

						try
						{
							stream = Response.OutputStream;

							return_value = Helpers.GetAttachment(user_id, bugid, attid, 256 * 1024, ref stream);

							switch (return_value)
							{
								case (int)MantisServiceLib.DragnetException.VaultFileNotFound:
								case (int)MantisServiceLib.DragnetException.UIFileNotFound:

									Response.StatusCode = 404;
									break;

								case (int)MantisServiceLib.DragnetException.FileSystemPermission:
									Response.StatusCode = 403;
									break;

								case (int)MantisServiceLib.DragnetException.OperationFailed:
									Response.StatusCode = 500;
									break;
							} // end switch
						}	// end try
						catch (Exception ex3)
						{
							Helpers.LogException("GetAttachment::Page_Load - GetAttachment()", ex3, 1);
							status = System.Net.HttpStatusCode.InternalServerError;
						} // end catch
					} // end if	
				}	// end if

				// For now just clear buffer
				if (status != System.Net.HttpStatusCode.OK)
				{
					Response.Clear();
					Response.StatusCode = (int)status;
				} // end if

				Response.End();
			} // end if authenticated
		} // end method

		#region Page Definition

		/// <summary>
		/// Init handler
		/// </summary>
		/// <param name="e"></param>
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
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion // Page Definition
	}
}
