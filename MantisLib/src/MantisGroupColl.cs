/*
 * Keeps MantisGroup objects in an ArrayList subclass with typed Add, Remove, RemoveAt and indexer,
 * plus a Remove overload that deletes by ID.
 */
using System;
using System.Collections;

namespace MantisLib
{
  /// <summary>
  /// Summary description for MantisGroupColl.
  /// </summary>
  [Serializable]
  public class MantisGroupColl : System.Collections.ArrayList
  {
    public MantisGroupColl()
    {
    }

    public int Add (MantisGroup m)
    {
      return base.Add (m);
    }
    public void Remove (MantisGroup m)
    {
      base.Remove (m);
    }

    public void Remove (int id)
    {
      // Loops from the end so that each removal does not shift entries not yet checked; for
      // example, with IDs [5,7,5] and id 5, index 2 then index 0 are removed, leaving [7].
      for (int i = Count - 1; i >= 0; i--)
      {
        if (this[i].ID == id)
        {
          base.RemoveAt (i);
        }
      }
    }

    public new void RemoveAt (int index)
    {
      base.RemoveAt (index);
    }
        
    public new MantisGroup this[int index]
    {
      get
      {
        return (MantisGroup)(base[index]);
      }
      set
      {
        base[index] = value;
      }
    }
  }
}
