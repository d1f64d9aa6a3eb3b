/*
 * Shared constants: the auth cookie name, admin IDs, list markers, default sort columns, project
 * ID markers and permission letters.
 */
namespace MantisLib
{
  public sealed class MantisDefines
  {
    public const string AuthCookie = "_mantisAuthHdr";
    public const int ADMIN_GROUP_ID = 1;
    public const int ADMIN_USER_ID = 1;
    public const int LIST_ITEM_IGNORE = -1;
    public const int LIST_ITEM_NONE = 0;
    public const string SORT_PRIMARY_DEFAULT="Priority";
    public const string SORT_SECONDARY_DEFAULT="Item ID";
    /// <summary>
    /// COMMON_PROJECTID and ALL_PROJECTID are both 0, so comparing a project ID with 0 cannot tell
    /// the two apart.
    /// </summary>
    public const int COMMON_PROJECTID = 0;
    public const int ALL_PROJECTID = 0;
    /// <summary>
    /// These are the same letters that WorkItemProjectAccessInfo.ParseAccessType reads as
    /// GroupInherited and UserDirect.
    /// </summary>
    public const char PermissionTypeGroup = 'G';
    public const char PermissionTypeUser = 'U';

    public const string AUDIT_ACCESS_TYPE = "ACCESS TYPE";
    public const string  AUDIT_DETAILS = "DETAILS";
    public const string AUDIT_DETAIL_DIFFERENCES = "DETAILS DIFF";

    MantisDefines() {}
  }
}
