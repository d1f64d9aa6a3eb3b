using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace Mantis
{
	/// <summary>
	///		Summary description for GotoControl.
	/// </summary>
	public class GoToControl : System.Web.UI.UserControl
	{
		protected System.Web.UI.WebControls.TextBox txtGoto;
		protected System.Web.UI.WebControls.Button btnGoto;

		/// <summary>
		/// field for the current project id
		/// </summary>
		private string _strPID = string.Empty;
		
		/// <summary>
		/// gets the unique id of the goto textbox
		/// </summary>
		public string TextBoxID {
			get {
				return this.txtGoto.UniqueID;
			} // end gets method
		} // end TextBoxID Property

		/// <summary>
		/// gets the client id of the text
		/// </summary>
		public string TxtClientID {
			get {
				return this.txtGoto.ClientID;
			}
		}
		/// <summary>
		/// gets the goto button id
		/// </summary>
		public string GotoButtonID {
			get {
				return this.btnGoto.ID ;
			}
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			// Records on the document which element holds focus, and clears it on blur, for client
			// script to read.
			txtGoto.Attributes.Add("onFocus", "document.hasFocus=this;");
			txtGoto.Attributes.Add("onBlur", "document.hasFocus=null;");
			// Focus is set only on the first request, so postbacks do not pull focus back to the
			// box.
			if (!this.Page.IsPostBack) txtGoto.Focus();
			
			//GETTING PID
			_strPID = Request.QueryString["pid"];
		}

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
			this.btnGoto.Click += new System.EventHandler(this.btnGoto_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}

		#region Keyword query
		/// <summary>
		/// Method to create & submit a keyword query
		/// </summary>
		/// <param name="s"></param>
		private void DoKeywordQuery(string s) {
			// Drops any earlier query object before the new filter is built.
			Session["query_object"] = null;

			// look for a project ID
			int pid = 0;
			
			// An absent or empty pid leaves pid at 0; a non-numeric one makes Int32.Parse throw.
			string strP = Request.QueryString["pid"];
			if (strP != "" && strP != null) {
				pid = Int32.Parse(strP);
			} // end if 
				
			// If there wasn't one, test our Project Context
			if (pid == 0)
			{
				// PID from project NavProject
				MantisLib.MantisProject proj = (MantisLib.MantisProject) Session["CurrentProject"];
				// With no pid, the session's current project is used; if none is set, the search
				// spans all projects.
				if(proj != null)
					pid = proj.ID;
			}
			// Setup the item query stuff
			// Create the ItemQueryFilter object
			MantisLib.MantisItemQueryFilter iqf = new MantisLib.MantisItemQueryFilter();

			// Attach the sort, checking first for project id
			MantisLib.MantisItemQuerySort sort = new MantisLib.MantisItemQuerySort("Priority", false);
			// Item ID orders items that tie on Priority.
			MantisLib.MantisItemQuerySort sort2 = new MantisLib.MantisItemQuerySort("Item ID", true);
			iqf.Sorts = new MantisLib.MantisItemQuerySort[] { sort, sort2 };

			// For keyword queries
			iqf.KeywordAreas = (byte) 15;
			iqf.Keywords = s;
	
			// pid 0 means no project restriction, and Projects is left unset.
			if (pid == 0) {
				iqf.ProjectLevelFilterID = 0;
			} // end if
			else
			{
				iqf.ProjectLevelFilterID = pid;
				iqf.Projects = new int[] { pid };
			} // end else

			// Generate a query ID and save the query stuff to session
			Guid query_id = System.Guid.NewGuid();
			// Each search stores its filter under a new Guid key, which travels as qg so the
			// target page can find it.
			Session[query_id.ToString()] = iqf;
		
			// The redirect target follows the same pid decision as the filter.
			if (pid == 0) {
				Response.Redirect(MantisServiceLib.Helpers.GenerateURL("ListItemsAllProjects.aspx", new string[] {"qg=" + query_id.ToString()}));
			} // end if
			else {
				Response.Redirect(MantisServiceLib.Helpers.GenerateProjURL("ListItems.aspx", pid.ToString(), new string[] {"qg=" + query_id.ToString()}));
			} // end else
		}
		#endregion

		/// <summary>
		/// handles the keypress on the bugid box -- enter goes to the bug
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btnGoto_Click(object sender, System.EventArgs e) {
			Page.Session["item_list"] = null;
			string tempTxt = this.txtGoto.Text;
			bool isKeywordQuery = false;

            // Empty input does nothing further, though item_list has already been cleared above.
            if (string.IsNullOrEmpty(this.txtGoto.Text))
            {
                return;
            }

			// See if we have an id to go to an item
			try {
				int.Parse(tempTxt);
			} catch {
				// It's not a goto - ASSUME THAT IT'S A KEYWORD QUERY
				isKeywordQuery = true;
			} 
			
			if (isKeywordQuery) {
				DoKeywordQuery(tempTxt);
			} // end if
			else {
				// Numeric text is sent unchanged as itemid with project "0"; passing true ends the
				// current response.
				Page.Response.Redirect(MantisServiceLib.Helpers.GenerateProjURL("ShowItem.aspx", "0", 
					new string[] { "itemid=" + tempTxt }), true);
			} // end else
		}
	}
}
