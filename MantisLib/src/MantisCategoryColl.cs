/*
 * Keeps MantisCategory objects in an ArrayList subclass whose Add, Remove, RemoveAt and indexer
 * are typed to MantisCategory, and whose Find scans in order and returns the first category with
 * the given ID, or null.
 */
using System;
using System.Collections;

namespace MantisLib
{
  /// <summary>
  /// Summary description for MantisCategoryColl.
  /// </summary>
  [Serializable]
  public class MantisCategoryColl : System.Collections.ArrayList
  {
    public MantisCategoryColl()
    {
    }

    public int Add (MantisCategory m)
    {
      return base.Add (m);
    }

    public MantisCategory Find (int id)
    {
      foreach (MantisCategory c in this)
      {
        if (c.ID == id)
        {
          return c;
        }
      }
      return null;
    }

    public void Remove (MantisCategory m)
    {
      base.Remove (m);
    }
    public new void RemoveAt (int index)
    {
      base.RemoveAt (index);
    }

    public new MantisCategory this[int index]
    {
      get
      {
        // The cast throws if a non-category object was stored through the base class's
        // object-typed members.
        return (MantisCategory)(base[index]);
      }
      set
      {
        base[index] = value;
      }
    }
  }
}
