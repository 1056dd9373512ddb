namespace DORLERIA.Streams.Data {
  /// <remarks>
  /// [4645-18:skopos] CompressionMethod
  /// </remarks>
  public enum CompressionMethod {
    /// <summary>
    /// Values are explicit, so keep them unchanged if members are added.
    /// </summary>
    None=0x0,
    GZIP=0x1
    }
  }
