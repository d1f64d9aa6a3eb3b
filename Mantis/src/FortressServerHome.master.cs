/*
 * Code-behind for a master page that forwards a tab selection to its embedded server-home menu; on
 * load it only reads the menu's saved-query list and link into locals.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace Mantis
{
    /// <summary>
    /// Master page for Server Home Mantis.
    /// </summary>
    public class FortressServerHome : System.Web.UI.MasterPage
    {
        protected MantisControlsLib.ServerHomeMenu ServerHomeMenu1;
        protected System.Web.UI.WebControls.ContentPlaceHolder ContentPlaceHolderButtonsInProject;
        protected System.Web.UI.WebControls.ContentPlaceHolder ContentPlaceHolderBodyInProject;

        protected void Page_Load(object sender, EventArgs e)
        {
            MantisControlsLib.SavedQueryList lst = ServerHomeMenu1.SavedQueryList;
            ImageButton lnk = ServerHomeMenu1.SavedQueryLink;
        }

        /// <summary>
        /// Write-only property: a content page or caller sets it, and the value goes straight to
        /// ServerHomeMenu1.SelectedTab.
        /// </summary>
        public string SelectedTab
        {
            set
            {
                this.ServerHomeMenu1.SelectedTab = value;
            }
        }
    }
}
