/*
 * An ArrayList subclass holding MantisItemComment objects, with Add, Remove, RemoveAt and an
 * indexer typed to that class that forward to the base list.
 */
using System;
using System.Collections;

namespace MantisLib
{
  /// <summary>
  /// Summary description for MantisItemCommentColl.
  /// </summary>
  [Serializable]
  public class MantisItemCommentColl : System.Collections.ArrayList
  {
    public MantisItemCommentColl()
    {
    }

    public int Add (MantisItemComment m)
    {
      return base.Add (m);
    }
    public void Remove (MantisItemComment m)
    {
      base.Remove (m);
    }
    public new void RemoveAt (int index)
    {
      base.RemoveAt (index);
    }

    public new MantisItemComment this[int index]
    {
      get
      {
        // The cast throws if a non-comment object got in through ArrayList's object-typed members.
        return (MantisItemComment)(base[index]);
      }
      set
      {
        base[index] = value;
      }
    }
  }
}
