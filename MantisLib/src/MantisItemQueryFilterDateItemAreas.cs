/*
 * Bit flags for date areas, combined with OR; for example 1|4 = 5 selects Added and Commented.
 */
namespace MantisLib
{
  public sealed class MantisItemQueryFilterDateItemAreas
  {
    public const byte Added = 1;
    public const byte Updated = 2;
    public const byte Commented = 4;

    private MantisItemQueryFilterDateItemAreas() {}
  }
}
