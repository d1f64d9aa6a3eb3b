using System;
using System.Collections.Generic;

namespace MantisLib
{
  /// <summary>
  /// Summary description for MantisItemTimeLogEntryColl.
  /// </summary>
  [Serializable]
  public class MantisItemTimeLogEntryColl : List<MantisItemTimeLogEntry>
  {
    /// <summary>
    /// Generic list; serializable for storage in session or view state.
    /// </summary>
    public MantisItemTimeLogEntryColl()
    {
    }
  }
}
