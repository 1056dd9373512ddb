namespace DORLERIA.Streams.Data {
  /// <summary>
  /// identnfies the cryptographic method used to proect stream contnet 
  /// </summary>
  /// <remarks>
  /// [4645-18:skopos] ProtectionMethod
  /// </remarks>
  public enum ProtectionMethod {
    /// <summary>
    /// Values are explicit, so don't renumber existing members.
    /// </summary>
    None=0x0,
    SP4253=0x1,
    }
  }
