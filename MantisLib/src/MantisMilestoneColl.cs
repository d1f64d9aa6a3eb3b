/*
 * Keeps MantisMilestone objects in a typed ArrayList subclass with ID-based lookup: both Contains
 * overloads and Find compare IDs in list order, while Remove still uses the base list's
 * Equals-based matching.
 */
using System;
using System.Collections;

namespace MantisLib
{
  /// <summary>
  /// Summary description for MantisMilestoneColl.
  /// </summary>
  [Serializable]
  public class MantisMilestoneColl : System.Collections.ArrayList
  {
    public MantisMilestoneColl()
    {
    }

    public int Add (MantisMilestone m)
    {
      return base.Add (m);
    }

    public bool Contains (int id)
    {
      foreach (MantisMilestone mm in this)
      {
        if (mm.ID == id)
        {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// A different object with the same ID counts as contained; the compiler picks this overload
    /// over ArrayList.Contains(object) for MantisMilestone arguments, and a null item throws
    /// NullReferenceException once the list has an element.
    /// </summary>
    public bool Contains (MantisMilestone item)
    {
      foreach (MantisMilestone mm in this)
      {
        if (mm.ID == item.ID)
        {
          return true;
        }
      }
      return false;
    }

    public MantisMilestone Find (int id)
    {
      foreach (MantisMilestone m in this)
      {
        if (m.ID == id)
        {
          return m;
        }
      }
      return null;
    }

    /// <summary>
    /// Unlike Contains, this relies on the base ArrayList's Equals match, not on IDs, so a separate
    /// copy with an equal ID is not necessarily removed.
    /// </summary>
    public void Remove (MantisMilestone m)
    {
      base.Remove (m);
    }
    public new void RemoveAt (int index)
    {
      base.RemoveAt (index);
    }

    public new MantisMilestone this[int index]
    {
      get
      {
        return (MantisMilestone)(base[index]);
      }
      set
      {
        base[index] = value;
      }
    }
  }
}
