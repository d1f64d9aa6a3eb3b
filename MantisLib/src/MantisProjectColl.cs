/*
 * Keeps MantisProject objects in an ArrayList subclass whose Add, Remove, RemoveAt and indexer are
 * typed to MantisProject, and whose Find walks the list in order and returns the first project
 * with that ID, or null.
 */
using System;
using System.Collections;

namespace MantisLib
{
  /// <summary>
  /// Summary description for MantisProjectColl.
  /// </summary>
  [Serializable]
    public class MantisProjectColl : System.Collections.ArrayList
  {
    public MantisProjectColl()
    {
    }
    
    public int Add (MantisProject m)
    {
      return base.Add (m);
    }
    public void Remove (MantisProject m)
    {
      base.Remove (m);
    }
    public MantisProject Find (int id) 
    {
      foreach (MantisProject p in this)
      {
        if (p.ID == id)
        {
          return p;
        }
      }
      return null;
    }
        
    public new void RemoveAt (int index)
    {
      base.RemoveAt (index);
    }

    public new MantisProject this[int index]
    {
      get
      {
        // The cast throws if an element of another type was added through ArrayList's untyped
        // members.
        return (MantisProject)(base[index]);
      }
      set
      {
        base[index] = value;
      }
    }
  }
}
