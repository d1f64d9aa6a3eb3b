/*
 * Integer error codes, kept as constants on a class that cannot be created from outside it.
 */
namespace MantisLib
{
  public sealed class CustomError
  {
    public const int SessionGone = 1000;
    public const int CurrentProjectNotFound = 2000;
    public const int General = 500;

    CustomError () {}
  }
}
