namespace MantisLib
{
  /// <summary>
  /// Used for referring to the 'open view' and 'completed view' names, from 'Your New Dragnet WorkItems'
  /// and 'Recent WorkItems' pages.
  /// </summary>
  public sealed class OpenTabVal
  {
    /// <summary>
    /// DefaultPrefs.OPEN_VIEW holds this same value as a literal.
    /// </summary>
    public const string Open = "1";
    public const string Completed = "2";
  }
}
