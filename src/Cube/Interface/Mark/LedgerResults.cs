using Common;
using Cube.Interface.Database;
using Cube.Interface.Media;
using Cube.Interface.Network;
using System;
using System.Collections.Generic;

namespace Cube.Interface.Mark
{
  public class MarkResult
  {
    /// <summary>
    /// Stores the check storage flag.
    /// </summary>
    public bool CheckStorage;

    /// <summary>
    /// Gets or sets the number of queued items.
    /// </summary>
    public int NumberOfItemsQueued;

    /// <summary>
    /// Stores the result elements.
    /// </summary>
    public List<MarkResultElement> Elements = new List<MarkResultElement>();

    /// <summary>
    /// Gets the string representation of the object.
    /// </summary>
    /// <returns>the string representation of the object.</returns>
    public override string ToString()
    {
      return $"{GetType().Name}({Elements.ToSeparatorList()})";
    }
  }
}

namespace Cube.Interface.Mark {
  public class MarkStatus {
    public bool       ShouldReschedule;
    public Exception           Error;

    public MarkStatus()
    { }

    /// <summary>
    /// A status with an Error is reported as failed; ToString prints OK only when Error is null.
    /// </summary>
    public MarkStatus(Exception error)
    {
      Error = error;
    }

    public override string ToString()
    {
      return $"{GetType().Name}({(Error == null ? "OK" : $"[{Error.GetType().Name}]")})";
    }
  }
}
