/*
 * Marks a missing date with 1 July 1850; any year below 1900 counts as empty.
 */
using System;

namespace MantisLib
{
  public sealed class MantisDate
  {
    MantisDate()
    {
    }

    public static DateTime EmptyDate()
    {
      return new DateTime (1850, 7, 1);
    }

    public static bool IsEmptyDate (DateTime dt)
    {
      return dt.Year < 1900;
    }
  }
}
