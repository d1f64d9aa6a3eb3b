/*
 * Title identifiers for the login, no-project and in-project cases, kept as string constants.
 */
namespace MantisLib
{
  public sealed class TitleType
  {
    public const string LOGIN = "titleLogin";
    public const string NOT_IN_PROJECT = "titleNoProject";
    public const string IN_PROJECT = "titleProject";

    TitleType () {}
  }
}
