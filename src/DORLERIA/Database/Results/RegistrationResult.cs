using System;

namespace DORLERIA.Database.Results;

/// <summary>
/// Helper for registration entry updates.
/// </summary>
public class RegistrationResult
{ public int Tag = default;
  /// <summary>
  /// Filled from result column 1; within the writer it serves as the collection or change-set ID.
  /// </summary>
  public int ID = default;
  public RegistrationDisposition Disposition = default;
  /// <summary>
  /// Stays default when the procedure returns fewer than five columns.
  /// </summary>
  public DateTime IncarnationTime = default;
  public DateTime ChangeTime = default;

} // public class RegistrationResult

// eof (RegistrationResult.cs)
