namespace MantisLib
{
  /// <summary>
  /// Kinds of queries used when listing items by milestone.
  /// </summary>
  public sealed class MilestoneQueryType
  {
    /// <summary>
    /// Values are compared as numbers, so each must stay distinct.
    /// </summary>
    public const int ITEM_QUERY = 1;
    public const int OPEN_ITEMS = 2;
    public const int MY_OPEN_ITEMS = 3;
    public const int MY_OPEN_ITEMS_ALL = 4;
    public const int OPEN_ITEMS_ALL = 5;
    public const int SAVED_QUERY = 6;

    MilestoneQueryType() {}
  }
}
