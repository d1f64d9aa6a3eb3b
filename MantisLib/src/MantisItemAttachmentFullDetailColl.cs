/*
 * An ArrayList subclass for MantisItemAttachmentFullDetail objects whose Add, Remove, RemoveAt and
 * indexer are typed to that class and otherwise behave as the base list does.
 */
using System;
using System.Collections;

namespace MantisLib
{
  /// <summary>
  /// Summary description for MantisItemAttachmentFullDetailColl.
  /// </summary>
  [Serializable]
  public class MantisItemAttachmentFullDetailColl : System.Collections.ArrayList
  {
    public MantisItemAttachmentFullDetailColl()
    {
    }

    public int Add (MantisItemAttachmentFullDetail m)
    {
      return base.Add (m);
    }
    public void Remove (MantisItemAttachmentFullDetail m)
    {
      base.Remove (m);
    }
    public new void RemoveAt (int index)
    {
      base.RemoveAt (index);
    }

    public new MantisItemAttachmentFullDetail this[int index]
    {
      get
      {
        // The cast fails with InvalidCastException if an element of another type was added through
        // the base class's untyped members.
        return (MantisItemAttachmentFullDetail)(base[index]);
      }
      set
      {
        base[index] = value;
      }
    }
  }
}
