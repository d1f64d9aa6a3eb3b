/*
 * Bit flags for keyword search areas; Description|CommentContent is 9, and all four together give
 * 15.
 */
namespace MantisLib
{
  public sealed class MantisItemQueryFilterKeywordAreas
  {
    public const byte Description = 1;
    public const byte Detail = 2;
    public const byte CommentSubject = 4;
    public const byte CommentContent = 8;

    private MantisItemQueryFilterKeywordAreas() {}
  }
}
