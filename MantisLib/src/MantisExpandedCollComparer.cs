using System;
using System.Collections;

namespace MantisLib
{
  /// <summary>
  /// MantisExpandedCollComparer is used comparing two 'MantisItemColl' types.  If a milestone
  /// date field must be compared (because we're grouping list items by milestone) we need
  /// to drill into the first element of each collection to compare the milestone dates, and not
  /// just compare two MantisItemColls.  That's what this class does.
  /// </summary>
  public class MantisExpandedCollComparer : IComparer
  {
    /// <summary>
    /// Orders groups by the milestone date of their first item; both must be MantisItemExpandedColl
    /// or the casts throw.
    /// </summary>
    public int Compare (object x, object y)
    {
      MantisItemExpandedColl ex = (MantisItemExpandedColl)x;
      MantisItemExpandedColl ey = (MantisItemExpandedColl)y;

      // An empty group or a null first item cannot be dated, so it compares as equal to anything.
      if (ex.Count > 0 && ey.Count > 0 && ex[0] != null && ey[0] != null)
      {
        return ex[0].MilestoneDate.CompareTo (ey[0].MilestoneDate);
      }
      // Returning 0 here means such groups keep no defined place in a sort.
      return 0;
    }
  }
}
