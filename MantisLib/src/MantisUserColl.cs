/*
 * An ArrayList subclass for MantisUser objects with typed Add, Remove, RemoveAt and indexer; Find
 * goes through the users in order and returns the first whose ID equals uid, or null.
 */
using System;
using System.Collections;

namespace MantisLib
{
  /// <summary>
  /// Summary description for MantisUserColl.
  /// </summary>
  [Serializable]
  public class MantisUserColl : System.Collections.ArrayList
  {
    public MantisUserColl()
    {
    }

    public int Add (MantisUser m)
    {
      return base.Add (m);
    }
    
    public MantisUser Find (int uid)
    {
      foreach (MantisUser u in this)
      {
        if (u.ID == uid)
        {
          return u;
        }
      }
      return null;
    }

    public void Remove (MantisUser m)
    {
      base.Remove (m);
    }

    public new void RemoveAt (int index)
    {
      base.RemoveAt (index);
    }

    public new MantisUser this[int index]
    {
      get
      {
        // The cast throws if a non-user object was stored through the base class's untyped
        // members.
        return (MantisUser)(base[index]);
      }
      set
      {
        base[index] = value;
      }
    }
  }
}
