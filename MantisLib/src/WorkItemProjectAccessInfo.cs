/*
 * Holds one user or group access setting for a project and converts its type and level between
 * enum values and one-letter codes. The Parse methods turn letters into enums and the Map methods
 * turn enums back into letters, so Map(Parse(x)) returns x for every recognised letter.
 */
namespace MantisLib
{
  public class WorkItemProjectAccessInfo
  {
    public enum WorkItemProjectAccessSettingType {User, Group}
    public int ID;
    /// <summary>
    /// Starts at -1, while the other fields start at their defaults: 0, null, or the first enum
    /// member, which makes InfoType start as User.
    /// </summary>
    public int GroupID = -1;
    public WorkItemProjectAccessSettingType InfoType;
    public PermissionVal AccessLevel;
    public PermissionType AccessType;
    public string GroupName;

    public static PermissionType ParseAccessType (string projAccess)
    {
      switch (projAccess)
      {
        case "A": return PermissionType.GlobalAdmin;
        case "P": return PermissionType.ProjectDefault;
        case "G": return PermissionType.GroupInherited;
        // Any other input, including null or a lower-case "a", falls through to UserDirect,
        // because a switch on a null string matches no case.
        case "U": default: return PermissionType.UserDirect;
      }
    }
    public static string MapAccessType (PermissionType access)
    {
      switch (access)
      {
        case PermissionType.GlobalAdmin: return "A";
        case PermissionType.ProjectDefault: return "P";
        case PermissionType.GroupInherited: return "G";
        case PermissionType.UserDirect: default: return "U";
      }
    }

    public static PermissionVal ParseProjectAccess (string projAccess)
    {
      switch (projAccess)
      {
        case "M": return PermissionVal.Modify;
        case "R": return PermissionVal.Read;
        // Admin is written as "F", not "A"; here "A" falls to the default and reads as None.
        case "F": return PermissionVal.Admin;
        // Any unknown letter, such as "X", yields None, so
        // MapProjectAccess(ParseProjectAccess("X")) gives "N".
        case "N": default: return PermissionVal.None;
      }
    }
    public static string MapProjectAccess (PermissionVal access)
    {
      switch (access)
      {
        case PermissionVal.Modify: return "M";
        case PermissionVal.Read: return "R";
        case PermissionVal.Admin: return "F";
        case PermissionVal.None: default: return "N";
      }
    }
  }
}
