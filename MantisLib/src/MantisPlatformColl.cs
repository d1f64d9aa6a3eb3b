/*
 * Stores MantisPlatform objects in an ArrayList subclass with typed Add, Remove, RemoveAt and
 * indexer; Find returns the first platform in list order whose ID matches, or null if none does.
 */
using System;
using System.Collections;

namespace MantisLib
{
  /// <summary>
  /// Summary description for MantisPlatformColl.
  /// </summary>
  [Serializable]
  public class MantisPlatformColl : System.Collections.ArrayList
  {
    public MantisPlatformColl()
    {
    }

    public int Add (MantisPlatform m)
    {
      return base.Add (m);
    }

    public MantisPlatform Find (int id)
    {
      foreach (MantisPlatform m in this)
      {
        if (m.ID == id)
        {
          return m;
        }
      }
      return null;
    }

    public void Remove (MantisPlatform m)
    {
      base.Remove (m);
    }
    public new void RemoveAt (int index)
    {
      base.RemoveAt (index);
    }
        
    public new MantisPlatform this[int index]
    {
      get
      {
        // The cast throws if a non-platform object was placed in the list through the base class's
        // object-typed methods.
        return (MantisPlatform)(base[index]);
      }
      set
      {
        base[index] = value;
      }
    }
  }
}
