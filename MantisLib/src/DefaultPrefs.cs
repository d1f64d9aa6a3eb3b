/*
 * Default user preference values: two column lists built as comma-separated text, and string
 * constants for the recent row count, start page and open view.
 */
using System;

namespace MantisLib
{
  public sealed class DefaultPrefs
  {
    public static string GetDefaultQueryColumns ()
    {
      // The array is passed as String.Format's params argument, so both methods return
      // "Type,Description,Priority,Status".
      return String.Format ("{0},{1},{2},{3}",
                new string[] {"Type","Description","Priority","Status"});
    }
    public static string GetDefaultRecentColumns ()
    {
      return String.Format ("{0},{1},{2},{3}",
                new string[] {"Type","Description","Priority","Status"});
    }

    public const string RECENT_ROWS = "8";
    public const string START_PAGE = "Recent.aspx";
    public const string OPEN_VIEW = "1";
  }
}
