/*
 * Numeric database error codes named for foreign-key and unique-index violations, kept as
 * constants.
 */
namespace MantisLib
{
  public sealed class SqlError
  {
    public const int ForeignKey = 547;
    public const int UniqueIndex = 2627;

    SqlError () {}
  }
}
