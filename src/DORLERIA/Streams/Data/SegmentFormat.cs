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
    /// <summary>
    /// the names the stream readers and writers use for the two formats above
    /// </summary>
    Zero = Content,
    One = LocatorData,
    Raw = Content,
    Locator = LocatorData,
    /// <summary>
    /// the segment holds the whole stream; its content key is the stream's digest
    /// </summary>
    Whole,
    /// <summary>
    /// the segment supplies its own offset and length within its buffer
    /// </summary>
    Section,
    /// <summary>
    /// the content travels inline, in the buffer that holds the segment
    /// </summary>
    Inline,
    /// <summary>
    /// no format given
    /// </summary>
    Undefined,
    }
  }
