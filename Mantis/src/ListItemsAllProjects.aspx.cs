using System;
using System.Data.SqlClient;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using MantisControlsLib;
using MantisLib;
using MantisServiceLib;


namespace Mantis
{
    public class ListItemsAllProjects : DragnetPage
    {
        protected LinkButton ButtonCustomize;
        protected HtmlGenericControl body;
        protected HtmlForm Form1;
        protected ServerHomeMenu sidebar;
        protected Footer Footer1;
        protected HyperLink ButtonPrintable;
        protected ProjectNavBar ProjectNavBar1;
        protected SaveQueryControl SaveQueryControl1;

        protected SortByMilestoneControl SortByMilestoneControl1 =  new SortByMilestoneControl();
        protected string _pid = string.Empty;

        /// <summary>
        /// The query values and master reference are read but not used beyond this method; only the
        /// title is set.
        /// </summary>
        private void Page_Load(object sender, System.EventArgs e)
        {

            // get query guid from the querystring
            string strQueryGuid = Request.QueryString["qg"];

            // get the query id from the query string (it can be null; I have no
            // darn idea what it is)
            string strQueryId = Request.QueryString["qid"];


            // load the query filter.
            FortressMain fMaster = (FortressMain)this.Master.Master;

            this.Page.Title = "Items";
            return;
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

        /// <summary>
        /// Resets the save-query buttons after the sort control reports a change to the saved
        /// query.
        /// </summary>
        private void SortByMilestoneControl1_NotifySavedQueryChanged(object sender, System.EventArgs e)
        {
            SaveQueryControl1.UpdateButtons("Save Query");
        }

        private void ButtonCustomize_Click(object sender, EventArgs e)
        {
            // _pid is never assigned from the query string in this class, so it stays empty here.
            Response.Redirect(Helpers.GenerateProjURL("DisplayPrefs.aspx", _pid, "prev=ListItemsAllProjects.aspx"));
        }
    }
}
