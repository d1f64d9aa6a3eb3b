/*
 * Keeps MantisItemType objects in an ArrayList subclass with typed Add, Remove, RemoveAt and
 * indexer; Find checks entries in list order and returns the first whose ID matches, or null if
 * none does.
 */
using System;
using System.Collections;

namespace MantisLib
{
  /// <summary>
  /// Summary description for MantisItemTypeColl.
  /// </summary>
  [Serializable]
  public class MantisItemTypeColl : System.Collections.ArrayList
  {
    public MantisItemTypeColl()
    {
    }

    public int Add (MantisItemType m)
    {
      return base.Add (m);
    }

    public MantisItemType Find (int id)
    {
      foreach (MantisItemType m in this)
      {
        if (m.ID == id)
        {
          return m;
        }
      }
      return null;
    }

    public void Remove (MantisItemType m)
    {
      base.Remove (m);
    }
    public new void RemoveAt (int index)
    {
      base.RemoveAt (index);
    }

    public new MantisItemType this[int index]
    {
      get
      {
        // The cast throws if an object of another type was stored through the base ArrayList's
        // untyped members.
        return (MantisItemType)(base[index]);
      }
      set
      {
        base[index] = value;
      }
    }
  }
}
