namespace DORLERIA.Streams.Data {
  /// <summary>
  /// contents of a certain segment
  /// </summary>
  /// <remarks>
  /// [skopos] SegmentFormat 
  /// </remarks>
  public enum SegmentFormat {
    /// <summary>
    /// contains the content data
    /// </summary>
    Content,
    /// <summary>
    /// contains stream locator encoding and either empty or zero-length content
    /// </summary>
    /// <remarks>
    /// The segment contents should either be empty, or zero-length.
    /// </remarks>
    LocatorData,
    }
  }
