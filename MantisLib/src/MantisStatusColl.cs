/*
 * Keeps MantisStatus objects in a typed ArrayList and filters them by StatusMeaning. OpenStatuses
 * and CompletedStatuses return the IDs for one meaning, UnresolvedStatuses returns IDs whose
 * meaning is Open or Completed, and the two methods ending in Strings return LabelHtml text. Each
 * filter walks the list in order, so results keep list order, and it returns an empty array when
 * nothing matches.
 */
using System;
using System.Collections;

namespace MantisLib
{
  /// <summary>
  /// Summary description for MantisStatusColl.
  /// </summary>
  [Serializable]
  public class MantisStatusColl : System.Collections.ArrayList
  {
    public MantisStatusColl()
    {
    }
    public MantisStatusColl(MantisStatus[] statuses)
    {
      // Copies the statuses in array order; a null array makes the foreach throw
      // NullReferenceException.
      foreach(MantisStatus status in statuses)
      {
                this.Add(status);
      }
    }
    public int Add (MantisStatus m)
    {
      return base.Add (m);
    }
    public void Remove (MantisStatus m)
    {
      base.Remove (m);
    }
    public new void RemoveAt (int index)
    {
      base.RemoveAt (index);
    }

    /// <summary>
    /// Matches on ID despite the parameter name, returning the first match or null.
    /// </summary>
    public MantisStatus Find (int value)
    {
      foreach (MantisStatus m in this)
      {
        if (m.ID == value)
        {
          return m;
        }
      }
      return null;
    }

    public int[] OpenStatuses()
    {
      ArrayList values = new ArrayList();

      foreach (MantisStatus stat in this)
      {
        if (stat.StatusMeaning == ItemStatusType.Open)
        {
          values.Add (stat.ID);
        }
      }

      // ToArray(typeof(int)) unboxes the stored IDs into an int[]; when no status is open the
      // result is an empty array, not null.
      return (int[])values.ToArray (typeof (int));
    }

    public string[] OpenStatusStrings()
    {
            ArrayList values = new ArrayList();

            foreach (MantisStatus stat in this)
            {
                if (stat.StatusMeaning == ItemStatusType.Open)
                {
                    // Uses the same order and filter as OpenStatuses, so while the list is
                    // unchanged, index i in both arrays refers to the same status.
                    values.Add(stat.LabelHtml);
                }
            }

            return (string[])values.ToArray(typeof(string));
        }

        public int[] UnresolvedStatuses()
        {
            ArrayList values = new ArrayList();

            foreach (MantisStatus stat in this)
            {
                // A status whose meaning is neither Open nor Completed is left out; for example,
                // meanings Open, Completed and any third value return only the first two IDs.
                if (stat.StatusMeaning == ItemStatusType.Open || stat.StatusMeaning == ItemStatusType.Completed)
                {
                    values.Add(stat.ID);
                }
            }

            return (int[])values.ToArray(typeof(int));
        }

        public int[] CompletedStatuses()
        {
            ArrayList values = new ArrayList();

            foreach (MantisStatus stat in this)
            {
                if (stat.StatusMeaning == ItemStatusType.Completed)
                {
                    values.Add(stat.ID);
                }
            }

            return (int[])values.ToArray(typeof(int));
        }

        public string[] CompletedStatusStrings()
        {
            ArrayList values = new ArrayList();

            foreach (MantisStatus stat in this)
            {
                if (stat.StatusMeaning == ItemStatusType.Completed)
                {
                    values.Add(stat.LabelHtml);
                }
            }

            return (string[])values.ToArray(typeof(string));
        }

    

    public new MantisStatus this[int index]
    {
      get
      {
        return (MantisStatus)(base[index]);
      }
      set
      {
        base[index] = value;
      }
    }
  }
}
