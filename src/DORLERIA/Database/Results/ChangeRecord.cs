using System;
using System.Collections.Generic;
using Common;

namespace DORLERIA.Database.Results;
using Changes;

/// <summary>
/// A database record entry for some change.
/// </summary>
public class ChangeRecord
{ public List<string> ItemPath;
  /// <summary>
  /// default is Template's zero value.
  /// </summary>
  public Template Kind = default;
  /// <summary>
  /// Not nullable, so a missing container time has to appear as default(DateTime).
  /// </summary>
  public DateTime ContainerTime;
  public DateTime Incarnation;
  public DateTime ChangeTime;
  public byte[] OriginalDigest;
  public string RepositoryURI;
  public byte[] StreamLocator;
  public string Author;
  /// <summary>
  /// Null when the change has no stream.
  /// </summary>
  public long? FileSize;
  public DateTime RTS;
  public int Depth;
  public bool IsAggregated;

} // public class ChangeRecord

// eof (ChangeRecord.cs)
