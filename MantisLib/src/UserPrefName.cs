/*
 * Preference name strings; DefaultPrefs holds a default for each of the first five, and
 * HIDE_INACTIVE equals MantisKeys.QUERY_HIDE_INACTIVE.
 */
namespace MantisLib
{
  public sealed class UserPrefName
        {
    public const string QUERY_COLUMNS = "query_cols";
    public const string RECENT_COLUMNS = "recent_cols";
    public const string RECENT_ROWS = "recent_rows";
    public const string START_PAGE = "start_page";
    public const string OPEN_VIEW = "open_view";
    public const string HIDE_INACTIVE = "queryhideinactive";
  }
}
