/*
 * Holds SavedQuery objects in an ArrayList subclass; its Add, Remove, RemoveAt and indexer are
 * typed to SavedQuery and forward to the base list.
 */
using System;
using System.Collections;

namespace MantisLib
{
  /// <summary>
  /// Summary description for SavedQueryColl.
  /// </summary>
  [Serializable]
  public class SavedQueryColl : System.Collections.ArrayList
  {
    public SavedQueryColl()
    {
    }

    public int Add (SavedQuery q)
    {
      return base.Add (q);
    }
    public void Remove (SavedQuery q)
    {
      base.Remove (q);
    }
    public new void RemoveAt (int index)
    {
      base.RemoveAt (index);
    }
        
    public new SavedQuery this[int index]
    {
      get
      {
        // The cast throws if another type was stored through ArrayList's object-typed members.
        return (SavedQuery)(base[index]);
      }
      set
      {
        base[index] = value;
      }
    }
  }
}
