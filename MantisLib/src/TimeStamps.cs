/*
 * Lower-case names for project, milestone, category, user, group and permissions records, kept as
 * constants on a class with a private constructor.
 */
namespace MantisLib
{
  public sealed class TimeStamps
  {
    public const string Project = "project";
    public const string Milestone = "milestone";
    public const string Category = "category";
    public const string User = "user";
    public const string Group = "group";
    public const string Permissions = "permissions";

    private TimeStamps()
    {
    }
  }
}
