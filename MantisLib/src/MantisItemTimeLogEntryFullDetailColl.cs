/*
 * A generic list of MantisItemTimeLogEntryFullDetail that adds no members, so elements come back
 * typed without any casting.
 */
using System;
using System.Collections.Generic;

namespace MantisLib
{
  /// <summary>
  /// Summary description for MantisItemTimeLogEntryFullDetailColl.
  /// </summary>
  [Serializable]
  public class MantisItemTimeLogEntryFullDetailColl : List<MantisItemTimeLogEntryFullDetail>
  {
    public MantisItemTimeLogEntryFullDetailColl()
    {
    }
  }
}
