/*
 * Creates or edits a user group. Its scope comes from the request IDs: a repository ID makes it
 * repository-specific, otherwise a project ID makes it project-specific, otherwise it is global,
 * and a GID of -2 marks a new group. Page_Load redirects old-style links and enforces the admin
 * level the scope requires. It then fills the user list boxes and loads the group, using ownership
 * and share permission to choose between full editing, read-only, or the inaccessible view. Owner
 * type and ID are kept in hidden fields and ownership in view state, so postbacks and grid row
 * binding can use them. Submit validates the name, then adds the group or re-fetches it and edits
 * it, sending members from the right-hand list box and, for owners, shares from the two grids'
 * dropdowns, before redirecting to the groups list for the same scope.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Linq;
using VaultServiceBase;
using VaultLib;
using VaultWebLib;


namespace VaultService
{
	public partial class Group : VaultWebLib.VaultPage
	{
        #region members

        enum PageTypes
		{
			Global = 0,
			RepositorySpecific = 1,
            ProjectSpecific = 2,
		}
		#endregion members

		#region Properties

		/// <summary>
		/// -1 means the ID is absent; RepID is tested first, so if both IDs were set the scope
		/// would be repository, but Page_Load redirects that case away.
		/// </summary>
		private PageTypes PageType
		{
			get
			{
				if(RepID!=-1)
				{
					return PageTypes.RepositorySpecific;
				}
                if (PID != -1)
                {
                    return PageTypes.ProjectSpecific;
                }
				return PageTypes.Global;
			}
		}

        /// <summary>
        /// -2 marks add mode; a GID of -1 never reaches the form, because Page_Load redirects it to
        /// gid=new.
        /// </summary>
        private bool IsAdd
        {
            get
            {
                return GID == -2;
            }
        }

        /// <summary>
        /// Add mode and global scope always count as owner; otherwise the value comes from view
        /// state, set in Page_Load, and reads false when never stored, for example after the group
        /// details failed to load.
        /// </summary>
        private bool IsOwner
        {
            get
            {
                if (IsAdd || PageType == PageTypes.Global)
                {
                    return true;
                }
                if (ViewState["IsOwner"] == null)
                {
                    return false;
                }
                return (bool)ViewState["IsOwner"];
            }
            set
            {
                ViewState["IsOwner"] = value;
            }
        }

        /// <summary>
        /// Reads the first character of the hidden field, which Page_Load sets to "R" or "P"; an
        /// empty field throws here.
        /// </summary>
        private char OwnerType
        {
            get
            {
                return HiddenFieldOwnerType.Value[0];
            }
        }

        /// <summary>
        /// Parses the hidden owner ID; new global groups get "0" in Page_Load, which is what
        /// IsGlobalGroup tests.
        /// </summary>
        private int OwnerID
        {
            get
            {
                return Int32.Parse(HiddenFieldOwnerID.Value);
            }
        }

        private bool IsGlobalGroup
        {
            get
            {
                return OwnerID == 0;
            }
        }
        #endregion Properties

        #region Private Methods
        
        /// <summary>
        /// Stores the title in view state so that Page_Load can restore it on postbacks, and also
        /// puts it in the cc1 caption.
        /// </summary>
        private void SetTitle(string s)
		{
			ViewState["Title"] = s;
			Title = s;
			this.cc1.Text = s;
		}

        protected void Page_Load(object sender, System.EventArgs e)
        {
            // Old links to this page had both repid and pid specified.
            if (this.RepID != -1 && this.PID != -1)
            {
                // Only gid is kept, so the page reloads in global scope; passing true ends the
                // current response at once.
                Response.Redirect("Group.aspx?gid=" + Request["gid"], true);
            }

            // A GID of -1 is redirected to gid=new, keeping whichever scope parameter was given.
            if (this.GID == -1)
            {
                // Old-style new group.
                switch (PageType)
                {
                    case PageTypes.RepositorySpecific:
                        Response.Redirect("Group.aspx?gid=new&repid=" + Request["repid"], true);
                        break;
                    case PageTypes.ProjectSpecific:
                        Response.Redirect("Group.aspx?gid=new&pid=" + Request["pid"], true);
                        break;
                    default:
                        Response.Redirect("Group.aspx?gid=new", true);
                        break;
                }
            }


            // Do user level check here because:
            // a) user can only be in page if they user has the admin role
            // b) so when we are coming here from a potentially bad link, the
            // user sees an accurate error message.
            switch (PageType)
            {
                case PageTypes.RepositorySpecific:
                    Helpers.RequireRepositoryAdmin();
                    break;
                case PageTypes.ProjectSpecific:
                    Helpers.RequireProjectAdmin();
                    break;
                default:
                    Helpers.RequireGlobalAdmin();
                    break;
            }

            // Restored on every load, because Title itself is not kept across postbacks.
            if (ViewState["Title"] != null)
            {
                this.Title = (string)ViewState["Title"];
            }
            if (!IsPostBack)
            {
                // All users start in the not-in-group list, with user IDs as item values; for an
                // existing group, the UsersInGroup setter later moves the members across.
                VaultUserColl users = GetUsers();
                foreach (VaultUser u in users)
                {
                    ListBoxUsersNotInGroup.Items.Add(new ListItem(u.Login, u.UserID.ToString()));
                }
              
                // In add mode, a new global group is stored with owner type "R" and owner ID "0",
                // the same pair the submit code sends to AddGroup.
                if (IsAdd)
                {
                    // For new groups, just set the title.
                    switch (PageType)
                    {
                        case PageTypes.RepositorySpecific:
                            SetTitle("New Group - " + Helpers.RepName(RepID));
                            this.LabelOwner.Text = Helpers.RepName(RepID);
                            this.HiddenFieldOwnerType.Value = "R";
                            this.HiddenFieldOwnerID.Value = RepID.ToString();
                            break;
                        case PageTypes.ProjectSpecific:
                            SetTitle("New Group - " + Helpers.ProjectName(PID));
                            this.LabelOwner.Text = Helpers.ProjectName(PID);
                            this.HiddenFieldOwnerType.Value = "P";
                            this.HiddenFieldOwnerID.Value = PID.ToString();
                            break;
                        default:
                            SetTitle("New Group");
                            this.LabelOwner.Text = "Global";
                            this.HiddenFieldOwnerType.Value = "R";
                            this.HiddenFieldOwnerID.Value = "0";
                            break;
                    }
                }
                else
                {
                    // Load the group info to show its current state.
                    VaultGroupDetails gd;
                    // On failure the whole MultiView is hidden and loading stops; IsOwner stays
                    // unset and so reads false.
                    int ret = VaultServiceAPILib.VaultAdminServiceAPI.GetGroupDetails(GID, out gd);
                    if (ret != 0)
                    {
                        ShowErrorMessage("An error occurred loading the group details: " + Helpers.ErrorMessage(ret));
                        MultiViewGroup.Visible = false;
                        return;
                    }

                    // Ownership needs the group's owner type and ID to match the page scope
                    // exactly. For example, with repid=3, a group owned by ('R', 3) is owned,
                    // while one owned by ('R', 0) is not and falls through to the share permission
                    // check.
                    IsOwner = ((PageType == PageTypes.RepositorySpecific && gd.OwnerType == 'R' && gd.OwnerID == RepID)
                        || (PageType == PageTypes.ProjectSpecific && gd.OwnerType == 'P' && gd.OwnerID == PID));

                    if (!IsOwner)
                    {
                        // Find the strongest permission the user has for editing
                        // this group.
                        switch (PageType)
                        {
                            case PageTypes.RepositorySpecific:
                                {
                                    // NoAccess switches to view index 1, the inaccessible message,
                                    // and returns before the fields are filled; ReadOnly disables
                                    // editing but keeps loading; any other permission leaves
                                    // editing on.
                                    VaultGroupSharePermission perm = gd.Permission(
                                        'R', RepID);
                                    switch (perm)
                                    {
                                        case VaultGroupSharePermission.NoAccess:
                                            this.LabelType.Text = "repository";
                                            this.MultiViewGroup.ActiveViewIndex = 1;
                                            return;
                                        case VaultGroupSharePermission.ReadOnly:
                                            DisableEditing();
                                            break;
                                        default:
                                            break;
                                    }
                                }
                                break;
                            case PageTypes.ProjectSpecific:
                                switch (gd.Permission('P', PID))
                                {
                                    case VaultGroupSharePermission.NoAccess:
                                        this.LabelType.Text = "project";
                                        this.MultiViewGroup.ActiveViewIndex = 1;
                                        return;
                                    case VaultGroupSharePermission.ReadOnly:
                                        DisableEditing();
                                        break;
                                    default:
                                        break;
                                }
                                break;
                            default:
                                break;
                        }
                    }
                   
                    // The title combines group name and scope; for example, group "Devs" in
                    // repository "Main" gives "Devs - Main".
                    switch (this.PageType)
                    {
                        case PageTypes.RepositorySpecific:
                            SetTitle(gd.Name + " - " + Helpers.RepName(this.RepID));
                            break;
                        case PageTypes.ProjectSpecific:
                            SetTitle(gd.Name + " - " + Helpers.ProjectName(PID));
                            break;
                        default:
                            SetTitle(gd.Name);
                            break;
                    }


                    this.TextBoxName.Text = gd.Name;
                    this.TextBoxDescription.Text = gd.Description;
                    this.LabelOwner.Text = gd.OwnerName;
                    // The owner is kept in hidden fields so that row binding and share collection
                    // on later postbacks can compare against it.
                    this.HiddenFieldOwnerType.Value = new string(gd.OwnerType, 1);
                    this.HiddenFieldOwnerID.Value = gd.OwnerID.ToString();
                    // The setter moves each member from the left list to the right, so it relies
                    // on the left list having been filled above.
                    this.UsersInGroup = gd.GroupMembers;

                    // Public groups cannot be renamed or redescribed.
                    if (GID == 1)
                    {
                        TextBoxName.Enabled = false;
                        TextBoxDescription.Enabled = false;
                    }
                }
            }

            // The share grids are shown only to owners of non-global groups, and this is
            // re-evaluated on every load.
            trGroupShares.Visible = IsOwner && !IsGlobalGroup;

            // only show this in Vault Pro.
            spanProjects.Visible = Brander.IsVaultPro();
        }

        /// <summary>
        /// Read-only mode: Submit is hidden and Cancel becomes "OK", which still redirects back to
        /// the groups list.
        /// </summary>
        private void DisableEditing()
        {
            TextBoxName.Enabled = false;
            TextBoxDescription.Enabled = false;
            ListBoxUsersNotInGroup.Enabled = false;
            ButtonArrowRight.Enabled = false;
            ButtonArrowLeft.Enabled = false;
            ListBoxUsersInGroup.Enabled = false;
            ButtonSubmit.Visible = false;
            ButtonCancel.Text = "OK";
        }

       

        /// <summary>
        /// The dropdown index and VaultGroupSharePermission are converted by integer cast, here and
        /// in GroupShares. A global group forces index 1 and locks the dropdown, the owning
        /// repository forces index 2 and locks it, and any other row shows its stored level, locked
        /// for non-owners.
        /// </summary>
        protected void GridViewRepositories_RowDataBound(Object sender, GridViewRowEventArgs e)
        {
            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                DropDownList ddl = (DropDownList)e.Row.FindControl("DropDownListAccessLevel");

                if (this.IsGlobalGroup)
                {
                    ddl.SelectedIndex = 1;
                    ddl.Enabled = false;
                    return;
                }

                // do not allow changing the owner repo
                GroupShareData sd = (GroupShareData)e.Row.DataItem;

                if (sd.ID == this.OwnerID && this.OwnerType == 'R')
                {
                    ddl.SelectedIndex = 2;
                    ddl.Enabled = false;
                }
                else
                {
                    ddl.SelectedIndex = (int)sd.AccessLevel;

                    if (!IsOwner)
                    {
                        ddl.Enabled = false;
                    }
                }
            }
        }

        /// <summary>
        /// Same rules as the repository grid, but the owner match uses type 'P'.
        /// </summary>
        protected void GridViewProjects_RowDataBound(Object sender, GridViewRowEventArgs e)
        {
            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                DropDownList ddl = (DropDownList)e.Row.FindControl("DropDownListAccessLevel");

                if (this.IsGlobalGroup)
                {
                    ddl.SelectedIndex = 1;
                    ddl.Enabled = false;
                    return;
                }

                // do not allow changing the owner project
                GroupShareData sd = (GroupShareData)e.Row.DataItem;

                if (sd.ID == this.OwnerID && this.OwnerType == 'P')
                {
                    ddl.SelectedIndex = 2;
                    ddl.Enabled = false;
                }
                else
                {
                    ddl.SelectedIndex = (int)sd.AccessLevel;

                    if (!IsOwner)
                    {
                        ddl.Enabled = false;
                    }
                }
            }
        }

		protected void ButtonCancel_OnClick(object sender, System.EventArgs e)
		{
			RedirectToGroupsPage();
	    }

		protected void ButtonSubmit_Click(object sender, System.EventArgs e)
		{
            // The trimmed name must be non-empty and use only letters, digits, spaces, "-" and
            // "_"; "QA Team-1" passes and "QA.Team" fails. The trimmed copy is used only for this
            // check, and the raw text box value is what gets saved.
            string name = TextBoxName.Text.Trim();
            if (name == String.Empty)
            {
                ShowErrorMessage("You must enter a group name.");
                return;
            }

            foreach (Char chr in name)
            {
                if((!Char.IsLetterOrDigit(chr)) && chr != ' ' && chr != '-' && chr != '_')
                {
                    ShowErrorMessage("Group names can only consist of alphanumeric" +
                           " characters, spaces, dashes, and underscores.");
                        return;
                }
            }

            if(IsAdd)
            {
				// Creating a new group.

                int ownerID;
                bool isRepo;
                // Maps the scope to AddGroup's owner arguments: repository gives (RepID, true),
                // project gives (PID, false), and global gives (0, true), matching the hidden
                // fields set in add mode.
                switch (PageType)
                {
                    case PageTypes.RepositorySpecific:
                        ownerID = RepID;
                        isRepo = true;
                        break;
                    case PageTypes.ProjectSpecific:
                        ownerID = PID;
                        isRepo = false;
                        break;
                    default:
                        ownerID = 0;
                        isRepo = true;
                        break;
                }

                int ret = VaultServiceAPILib.VaultAdminServiceAPI.AddGroup(
					ownerID, // owner
					isRepo, // isRepo
					this.TextBoxName.Text,
					this.TextBoxDescription.Text,
					this.UsersInGroup,
					this.GroupShares);

                if(ret!=0)
                {
                    ShowErrorMessage("An error occurred: "+Helpers.ErrorMessage(ret));
                    return;
                }
			}
			else
			{
                // Details are fetched again rather than reused from the first load, so fields this
                // page does not edit are sent back as they are now. Shares are replaced only for
                // owners; otherwise gd keeps the shares the server returned.
                VaultGroupDetails gd;
                int ret = VaultServiceAPILib.VaultAdminServiceAPI
                    .GetGroupDetails(GID, out gd);
                if (ret != 0)
                {
                    ShowErrorMessage("An error occurred: " + Helpers.ErrorMessage(ret));
                    return;
                }
				// Editing an existing group
				gd.Name = TextBoxName.Text;
				gd.Description = TextBoxDescription.Text;
				gd.GroupMembers = this.UsersInGroup;

                if (IsOwner)
                {
                    gd.Shares = this.GroupShares;
                }


				ret = VaultServiceAPILib.VaultAdminServiceAPI.EditGroup(gd);

				if(ret!=0)
				{
					ShowErrorMessage("An error occurred: "+Helpers.ErrorMessage(ret));
					return;
				}
			}

			RedirectToGroupsPage();
        }

        /// <summary>
        /// Clearing the selection in the target list first means the third loop sees only the
        /// just-moved items as selected. Removal happens in a separate loop because changing a
        /// collection during its own foreach throws. For example, with alice and bob selected on
        /// the left, both are added on the right and then removed from the left.
        /// </summary>
        protected void ButtonArrowRight_Click(object sender, EventArgs e)
        {
            foreach (ListItem l in ListBoxUsersInGroup.Items)
            {
                l.Selected = false;
            }
            foreach (ListItem l in ListBoxUsersNotInGroup.Items)
            {
                if(l.Selected)
                {
                    ListBoxUsersInGroup.Items.Add(l);
                }
            }
            foreach (ListItem l in ListBoxUsersInGroup.Items)
            {
                if(l.Selected)
                {
                    ListBoxUsersNotInGroup.Items.Remove(l);
                }
            }
        }

        /// <summary>
        /// Mirror of the right arrow: moves the selected members back to the not-in-group list.
        /// </summary>
        protected void ButtonArrowLeft_Click(object sender, EventArgs e)
        {
            foreach (ListItem l in ListBoxUsersNotInGroup.Items)
            {
                l.Selected = false;
            }
            foreach (ListItem l in ListBoxUsersInGroup.Items)
            {
                if (l.Selected)
                {
                    ListBoxUsersNotInGroup.Items.Add(l);
                }
            }
            foreach (ListItem l in ListBoxUsersNotInGroup.Items)
            {
                if (l.Selected)
                {
                    ListBoxUsersInGroup.Items.Remove(l);
                }
            }
        }

        /// <summary>
        /// A nonzero return code becomes an exception carrying the mapped message; neither
        /// Page_Load nor UsersInGroup catches it.
        /// </summary>
        private VaultUserColl GetUsers()
        {
            VaultUserColl coll = new VaultUserColl();

            int nResult = VaultServiceAPILib.VaultAdminServiceAPI.GetUserList(ref coll);
            if(nResult!=0)
            {
                throw new Exception(Helpers.ErrorMessage(nResult));
            }
            
            return coll;
        }

        /// <summary>
        /// The getter turns each right-hand item's value into the full VaultUser from a freshly
        /// fetched list, in list order; an ID that is no longer present makes FindUser throw.
        /// </summary>
        private VaultUser[] UsersInGroup
        {
            get
            {
                VaultUser[] retval;
                int nCount = ListBoxUsersInGroup.Items.Count;
                retval = new VaultUser[nCount];
                VaultUserColl users = this.GetUsers();
                for(int i=0; i<nCount; ++i)
                {
                    retval[i] = FindUser(users, 
                        ListBoxUsersInGroup.Items[i].Value);
                }
                return retval;
            }
            set
            {
                // Each member's list item is found by its user ID and moved from the left list to
                // the right.
                VaultUser[] users = (VaultUser[])value;
                foreach(VaultUser u in users)
                {
                    ListItem li = ListBoxUsersNotInGroup.Items.FindByValue(
                        u.UserID.ToString());
                    ListBoxUsersNotInGroup.Items.Remove(li);
                    ListBoxUsersInGroup.Items.Add(li);
                }
            }
        }

        /// <summary>
        /// Linear search by numeric ID; a non-numeric id makes Int32.Parse throw before the search
        /// starts.
        /// </summary>
        private VaultUser FindUser(VaultUserColl users, string id)
        {
            int nId = Int32.Parse(id);
            foreach(VaultUser u in users)
            {
                if(u.UserID == nId)
                {
                    return u;
                }
            }
            throw new Exception("Unable to find user " + id);
        }

        /// <summary>
        /// A global group gets no shares. Otherwise each data row of both grids becomes a share,
        /// except the page's own scope entry, with the permission cast from the dropdown index. For
        /// example, on repository page 3 with repository rows 3 and 5, only 5 is sent, along with
        /// every project row.
        /// </summary>
        private VaultGroupShare[] GroupShares
        {
            get
            {
                ArrayList arr = new ArrayList();

                if (this.IsGlobalGroup)
                {
                    return new VaultGroupShare[] { };
                }

                // add all the repo's
                foreach (GridViewRow g in this.GridViewRepositories.Rows)
                {
                    if (g.RowType == DataControlRowType.DataRow)
                    {
                        HiddenField hf = (HiddenField)g.FindControl("HiddenFieldRepID");
                        int nRepID = Int32.Parse(hf.Value);

                        if ((this.PageType != PageTypes.RepositorySpecific)
                            || (nRepID != RepID))
                        {
                            VaultGroupShare gs = new VaultGroupShare();
                            gs.ShareType = 'R';
                            gs.ShareID = nRepID;

                            DropDownList ddl =
                                (DropDownList)g.FindControl("DropDownListAccessLevel");
                            gs.SharePermission =
                                (VaultGroupSharePermission)ddl.SelectedIndex;

                            arr.Add(gs);

                        }
                    }
                }

                // add all hte projects
                foreach (GridViewRow g in this.GridViewProjects.Rows)
                {
                    if (g.RowType == DataControlRowType.DataRow)
                    {
                        HiddenField hf = (HiddenField)g.FindControl("HiddenFieldPID");
                        int pID = Int32.Parse(hf.Value);

                        if ((this.PageType != PageTypes.ProjectSpecific)
                            || (pID != PID))
                        {
                            VaultGroupShare gs = new VaultGroupShare();
                            gs.ShareType = 'P';
                            gs.ShareID = pID;

                            DropDownList ddl =
                                (DropDownList)g.FindControl("DropDownListAccessLevel");
                            gs.SharePermission =
                                (VaultGroupSharePermission)ddl.SelectedIndex;

                            arr.Add(gs);

                        }
                    }
                }

                return (VaultGroupShare[])arr.ToArray(typeof(VaultGroupShare));
            }
        }

		/// <summary>
		/// Returns to Groups.aspx with the same scope parameter; passing true ends the response, so
		/// the break statements are never reached.
		/// </summary>
		private void RedirectToGroupsPage()
		{
			switch(this.PageType)
        {
        case PageTypes.RepositorySpecific:
            Response.Redirect("Groups.aspx?repid=" + RepID.ToString(), true);
            break;
		case PageTypes.ProjectSpecific:
			Response.Redirect("Groups.aspx?pid=" + PID.ToString(), true);
			break;
        default:
            Response.Redirect("Groups.aspx?", true);
            break;
        }
		}

		#endregion Private Methods
	}
}
