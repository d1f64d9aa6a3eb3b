/*
 * Shows which repositories, folders and projects a chosen user can access, for global
 * administrators only. Page_Load titles the page with the user's login and copies that title into
 * the AdminMaster header. It shows the project section only on the Pro edition and sorts the
 * repository grid by name on first load. The grids are bound through their object data sources,
 * and Done returns to the user list.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using VaultServiceAPILib;
using VaultServiceSQLLib;
using VaultLib;
using VaultWebLib;
using DragnetLib;

namespace VaultService.Admin
{
    public class UserAccessRights : VaultWebLib.VaultPage
    {
        protected CustomCaption cc1;
        protected GridView GridViewRepositories;
        protected CustomCaption cc2;
        protected GridView GridViewFolders;
        protected HtmlGenericControl spanProjectAccess;
        protected CustomCaption cc3;
        protected GridView GridViewProjects;
        protected Button ButtonDone;
        protected ObjectDataSource ObjectDataSourceRepositories;
        protected ObjectDataSource ObjectDataSourceFolders;
        protected ObjectDataSource ObjectDataSourceProjects;

        protected void Page_Load(object sender, EventArgs e)
        {
            VaultWebLib.Helpers.RequireGlobalAdmin();

            VaultUser vaultuser = VaultWebLib.Helpers.User(RequestedUID);
            
            this.Title = vaultuser.Login + " Access Rights";

            spanProjectAccess.Visible = Brander.IsVaultPro();

            AdminMaster master = Page.Master as AdminMaster;
            master.InnerPageTitle = this.Title;

            if (!IsPostBack)
            {
                // Sorted only on the first request; later postbacks keep whatever sort the grid
                // holds.
                GridViewRepositories.Sort("Name", SortDirection.Ascending);
            }
        }

        protected void ButtonDone_Click(object sender, EventArgs e)
        {
            Response.Redirect("Users.aspx", true);
        }
    }
}
