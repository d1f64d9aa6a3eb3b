/*
 * Page names and paths used for navigation, kept as string constants in three groups marked by
 * comments: server level, project level and global level. Most are bare file names, which a
 * browser resolves against the current URL; ADMIN_GROUPS and SECURITY_HOME begin with a slash and
 * so resolve from the site root. The private constructor leaves only the constants usable.
 */
namespace MantisLib
{
  /// <summary>
  /// This class defines constants used for navigating Mantis pages
  /// </summary>
  public sealed class MantisPage
  {
    // server-level page constants
    public const string SERVER_ERROR = "ServerError.aspx";
    /// <summary>
    /// INDEX and PROJECTS both hold "Default.aspx", so either constant leads to the same page.
    /// </summary>
    public const string INDEX = "Default.aspx";
    public const string ADMIN_PROJECTS = "ListProjects.aspx";
    public const string ADMIN_GROUPS = "/VaultService/Admin/Groups.aspx";
    public const string ADMIN_DATABASE = "ListDatabaseOpts.aspx";
    public const string ERROR = "Error.aspx";
    public const string MOD_GROUP = "ModifyGroup.aspx";
    public const string LIST_MILESTONES = "ListMilestones.aspx";
    public const string LIST_ITEMS = "ListItems.aspx";
    public const string LIST_PROJECT_ITEMS = "ListItemsAllProjects.aspx";
    public const string LIST_CATEGORIES = "ListCategories.aspx";

    // project level page constants
    public const string SECURITY_HOME = "/VaultService/Admin/ProjectAccess.aspx";
    public const string PROJ_ADMIN_GROUPS = "ProjectGroups.aspx";
    /// <summary>
    /// Same value as DefaultPrefs.START_PAGE, so the default start page is this page.
    /// </summary>
    public const string TRACKING_HOME = "Recent.aspx";
    public const string MY_RECENT = "MyRecent.aspx";
    public const string MY_OPEN = "MyOpenItems.aspx";
    public const string ADD_ITEM = "AddItem.aspx";
    public const string QUERY = "QueryItems.aspx";
    public const string QUERY_ALL = "QueryAllProjects.aspx";
    public const string SUMMARIES = "Summaries.aspx";
    public const string OPEN_ITEMS = "OpenItems.aspx";
    public const string MODIFY_MILESTONE = "ModifyMilestone.aspx";
    public const string SHOWITEM = "ShowItem.aspx";
    public const string MODIFY_ITEM = "ModifyItem.aspx";
    public const string CUSTOMIZE_QUERY = "CustomizeQuery.aspx";
    public const string ITEMS_GROUPED = "ItemsByMilestone.aspx";
    public const string VIEW_ATTACHMENT = "GetAttachment.aspx";
    public const string AUDIT = "Audit.aspx";
    public const string AUDIT_DETAILS = "AuditDetails.aspx";
    public const string AUDIT_DETAIL_DIFF = "AuditDetailDiff.aspx";
    public const string DISPLAY_PREF = "DisplayPrefs.aspx";
    public const string EMAIL_PREF = "EmailPrefs.aspx";
    public const string PASSWORD = "Password.aspx";
    public const string BATCH_EDIT = "BatchEdit.aspx";
    public const string MY_OPEN_ALL = "MyOpenItemsAllProjects.aspx";
    public const string PROJECTS = "Default.aspx";
    public const string OPEN_ALL = "OpenItemsAllProjects.aspx";
    public const string MANAGE_QUERIES = "ManageQueries.aspx";
    public const string GET_SAVED_RESULTS = "GetSavedResults.aspx";

    // global-level page constants
    public const string GLOBAL_GETATTACHMENTPAGE = "GETATTACHMENT.ASPX";
    public const string GLOBAL_LOGINPAGE = "LOGIN.ASPX";

    private MantisPage() {}
  }
}
