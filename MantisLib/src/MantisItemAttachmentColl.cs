/*
 * Stores MantisItemAttachment objects in an ArrayList subclass; Add, Remove, RemoveAt and the
 * indexer accept or return that type and pass straight through to the base list.
 */
using System;
using System.Collections;

namespace MantisLib
{
  /// <summary>
  /// Summary description for MantisItemAttachmentColl.
  /// </summary>
  [Serializable]
  public class MantisItemAttachmentColl : System.Collections.ArrayList
  {
    public MantisItemAttachmentColl()
    {
    }

    public int Add (MantisItemAttachment m)
    {
      return base.Add (m);
    }
    public void Remove (MantisItemAttachment m)
    {
      base.Remove (m);
    }
    public new void RemoveAt (int index)
    {
      base.RemoveAt (index);
    }

    public new MantisItemAttachment this[int index]
    {
      get
      {
        // The cast throws if some other type was stored through ArrayList's object-typed members.
        return (MantisItemAttachment)(base[index]);
      }
      set
      {
        base[index] = value;
      }
    }
  }
}
