using System;
using System.Web.UI;
using MantisServiceLib;
using MantisControlsLib;

namespace Mantis
{
	/// <summary>
	/// ListDatabaseOpts shows all the database ids that are used throughout the app
	/// </summary>
    public class ListDatabaseOpts : DragnetPage
    {
        protected ServerHomeMenu sidebar;
        protected Footer Footer1;

        /// <summary>
        /// The page has no code-behind logic; its content comes entirely from markup and controls.
        /// </summary>
        private void Page_Load(object sender, System.EventArgs e)
        {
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
