/*
 * Sends the browser to the web help page for the topic named by the "hid" query value. It maps
 * that value to a help file name through the HelpStrings resources and falls back to Overview.html
 * when the lookup throws.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Resources;

namespace Mantis
{
	/// <summary>
	/// Summary description for Help.
	/// </summary>
	public class Help : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.PlaceHolder PlaceHolder1;

		protected System.Web.UI.HtmlControls.HtmlGenericControl frameset1 = new HtmlGenericControl("frameset");
		protected System.Web.UI.HtmlControls.HtmlGenericControl noframes = new HtmlGenericControl("noframes");
		protected System.Web.UI.HtmlControls.HtmlGenericControl frameset2 = new HtmlGenericControl("frameset");
		protected System.Web.UI.HtmlControls.HtmlGenericControl right = new HtmlGenericControl("frame");
		protected System.Web.UI.HtmlControls.HtmlGenericControl top = new HtmlGenericControl("frame");
		protected System.Web.UI.HtmlControls.HtmlGenericControl toc = new HtmlGenericControl("frame");

		private string _strHelpPage = string.Empty;

		private void Page_Load(object sender, System.EventArgs e)
		{
			string hid = Request.QueryString["hid"];
			// An absent or empty hid leaves _strHelpPage as an empty string for the lookup.
			if (hid != null && hid != string.Empty) _strHelpPage = hid;
			string helpPage = string.Empty;
			// Any exception from the resource lookup is swallowed and replaced by the overview
			// page.
			try
			{
				helpPage = (string) Resources.HelpStrings.GetString(_strHelpPage);
			}
			catch
			{
				helpPage = "Overview.html";
			}
			// For example, a lookup result of "Intro.html" gives the target
			// "help/itemtrackingwebhelp.html?turl=Intro.html".
			string strHelp = "help/itemtrackingwebhelp.html?turl=" + helpPage;
			Response.Redirect(strHelp);
			this.PlaceHolder1.Controls.Add(this.frameset1);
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
            this.Load += new System.EventHandler(this.Page_Load);
            this.PreRender += new System.EventHandler(this.Help_PreRender);
		}
		#endregion

		private void Help_PreRender(object sender, System.EventArgs e)
		{
		}


	}

}
