/*
 * Renders the top tab bar that links to item tracking, source control and admin. A page sets
 * SelectedLink to mark one tab as on and the others as off, and the same call picks the targets of
 * the three hyperlinks. Page_Load hides the whole bar unless it sits on a DragnetPage, and hides
 * the admin tab unless the session turns it on.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Data.SqlClient;
using MantisLib;
using MantisServiceLib;

namespace Mantis
{
    public class FortressMainTabs : System.Web.UI.UserControl
    {
        protected HtmlGenericControl bugtracking;
        protected HyperLink HyperLinkBugTracking;
        protected HtmlGenericControl scc;
        protected HyperLink HyperLinkSCC;
        protected HtmlGenericControl admin;
        protected HyperLink HyperLinkAdmin;

        /// <summary>
        /// The getter always returns an empty string, so a caller can't read back which tab was
        /// selected.
        /// </summary>
        public string SelectedLink
        {
            get
            {
                return string.Empty;
            }
            set
            {
                // set the default links for admin and src control
                HyperLinkAdmin.NavigateUrl = "../Admin/Default.aspx";
                // Relative defaults; only the item-tracking branch below replaces them with rooted
                // paths.
                HyperLinkSCC.NavigateUrl = "../VaultWeb/Default.aspx";

                // The three checks are independent, so every call gives each tab a class. A value
                // that matches none of them, such as "", leaves all three as menu_off and doesn't
                // touch the bug-tracking link.
                if (value == "itemtracking")
                {
                    this.bugtracking.Attributes.Add("class", "menu_on");
                    HyperLinkBugTracking.NavigateUrl = Helpers.GenerateURL("Default.aspx", null);

                    // see FB0000248, so we assume nothing about security
                    HyperLinkAdmin.NavigateUrl = "/VaultService/Admin/Default.aspx";
                    HyperLinkSCC.NavigateUrl = "/VaultService/VaultWeb/Default.aspx";
                }
                else
                {
                    this.bugtracking.Attributes.Add("class", "menu_off");
                }

                if (value == "scc")
                {
                    this.scc.Attributes.Add("class", "menu_on");
                    // Outside item tracking, the bug-tracking link is rooted at the branded
                    // virtual directory name and doesn't go through Helpers.
                    HyperLinkBugTracking.NavigateUrl = "/" + VaultLib.Brander.VirtualWorkItemDirName + "/Default.aspx";
                }
                else
                {
                    this.scc.Attributes.Add("class", "menu_off");
                }

                if (value == "admin")
                {
                    this.admin.Attributes.Add("class", "menu_on");
                    HyperLinkBugTracking.NavigateUrl = "/" + VaultLib.Brander.VirtualWorkItemDirName + "/Default.aspx";
                }
                else
                {
                    this.admin.Attributes.Add("class", "menu_off");
                }
            }
        }

        protected void Page_Load(object sender, System.EventArgs e)
        {
            // hide this tab bar if the control is put on other page
            if (!(this.Page is DragnetPage))
            {
                this.Visible = false;
            }

            // The null test comes first because unboxing a missing session value to bool would
            // throw. Any value other than true hides the admin tab.
            if (Session["EnableAdminTab"] == null || (bool)Session["EnableAdminTab"] == false)
            {
                this.admin.Visible = false;
            }
        }

    }
}
