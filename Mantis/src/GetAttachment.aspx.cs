using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace Mantis {
	/// <summary>
	/// Code behind for GetAttachment.aspx
	/// </summary>
	public class GetAttachment : MantisServiceLib.DragnetPage {
		protected System.Web.UI.WebControls.Label Label1;
	
		#region Page Members

		/// <summary>
		/// Handle page load
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Page_Load(object sender, System.EventArgs e) {
			// Get params
			string strBug = (string) Request.QueryString["msgid"];
			string strAttid = (string) Request.QueryString["attid"];			
			System.Net.HttpStatusCode status = System.Net.HttpStatusCode.BadRequest;
			
			if(strBug != null && strBug.Length > 0 &&
			   strAttid != null && strAttid.Length > 0) {

				int bugid = 0;
				int attid = 0;	
				
				try {
					bugid = Convert.ToInt32(strBug);
					attid = Convert.ToInt32(strAttid);
					status = System.Net.HttpStatusCode.OK;
				} catch( Exception ex) {
					MantisServiceLib.Helpers.LogException("GetAttachment::Page_Load - Convert to Int32", ex, 1);				
				}

				MantisLib.MantisItemAttachmentFullDetail detail = null;
				int return_value = 0;							
				if(status == System.Net.HttpStatusCode.OK) {
					try {

						return_value = MantisServiceLib.Helpers.ListAttachmentInfo(this.Page, bugid, attid, out detail); 	
						if(return_value != 0) {
							status = System.Net.HttpStatusCode.Unauthorized;
						}
					} // end try
					catch( Exception ex2) {
						MantisServiceLib.Helpers.LogException("GetAttachment::Page_Load - ListAttachmentInfo()", ex2, 1);
						status = System.Net.HttpStatusCode.InternalServerError;
					} // end catch
				}

				if(status == System.Net.HttpStatusCode.OK) {
				
					// Now Get the detail						

					Response.BufferOutput = false;
					Response.StatusCode = (int)status;
					// setting ContentType to the detail.ContentType, however if the non-critical storage qualification failed it will
					// be null, then default immediately
					Response.ContentType = (detail.ContentType != null && detail.ContentType.Length >= 0)
								?detail.ContentType:"application/octet-stream"; 
					Response.AddHeader("Content-Length",detail.FileLength.ToString());
					Response.AddHeader("content-disposition", "filename=" + Server.UrlEncode(detail.FileName));

					// Direct the output to the response object stream
					System.IO.Stream stream;
					
					try {

						stream = Response.OutputStream;						
						
						return_value = MantisServiceLib.Helpers.GetAttachment(this.Page, bugid, attid, 256*1024, ref stream);	

						switch(return_value) {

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
						}
					}	// end try
					catch(Exception ex3) {
						MantisServiceLib.Helpers.LogException("GetAttachment::Page_Load - GetAttachment()", ex3, 1);
						status = System.Net.HttpStatusCode.InternalServerError;						
					} // end catch
				} // end if	
			}	// end if

			// For now just clear buffer
			if(status != System.Net.HttpStatusCode.OK) {
					Response.Clear();
					Response.StatusCode = (int)status;
			} // end if

			Response.End();
		} // end method

		#endregion // Page Members

		#region Page Definition

		/// <summary>
		/// Init handler
		/// </summary>
		/// <param name="e"></param>
		override protected void OnInit(EventArgs e) {		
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
		private void InitializeComponent() {    
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion // Page Definition
	}
}
