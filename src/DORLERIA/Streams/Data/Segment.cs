namespace DORLERIA.Streams.Data {
    using Common;


    /// <summary>
    /// Values are persisted, so existing numbers must never be changed or reused.
    /// </summary>
    [PersistedEnumValues]
    public enum ElementCode {
        /// <summary>
        /// Zero is Unused, so a default value never reads as a real element.
        /// </summary>
        Unused = 0,
        ContentKey = 1,
        ContentLength = 2,
        RepositoryURI = 3,
        SegmentMap = 4
    }

    /// <summary>
    /// This is a single component of any complex content expression.
    /// The content is composed of possibly many streams that have been 
    /// combined to compose some iteration of higher-level content. 
    /// Each segment of the composition describes some contribution from some source repository that
    /// describes how its content stream fits into the larger performance. Additionally
    /// some aspects  of that stream may also be described - its, file or stream offset/length.
    /// Children and nesting are available because a source may publish performances of it's own composition.
    /// </summary>
    [PersistedEnumValues]
    public enum SegmentCode { // (score)
        /// <summary>
        /// Use absolute indexing on this score.
        /// This may be deprecated
        /// </summary>
        FileLength = 0,

        /// <summary>
        ///  Text description of the music document enclosing this segment. Used to
        /// denote XML document or plain text or logical unit for other encodings & formats.
        /// (This describes metadata format)
        /// </summary>
        Format = 1,

        /// <summary>
        ///  Absolute bytes location of this segment's start within the resource (music)
        /// document. This may be deprecated
        /// </summary>
        FileOffset = 2,
        /// <summary>
        /// This is the start offset of the content stream. This is where the content of the
        /// stream referenced by this segment starts within the resulting performance. 
        /// Additionally, this may be where the stream actually begins within the repository.
        /// </summary>
        StreamOffset = 3,
        /// <summary>
        /// Values are persisted; add new codes at the end, never renumber.
        /// </summary>
        StreamLength = 4,
        /// <summary>
        /// ContentKey here is 5, unlike ElementCode.ContentKey which is 1; do not cast between the
        /// two enums.
        /// </summary>
        ContentKey = 5,
        StreamKey = 6,
        ProtectionMethod = 7, // none, basic, component, etc.
        CompressionMethod = 8,
        /// <summary>
        /// the repository/url source of the stream or score for this segment
        /// </summary>
        RepositoryURI = 9,
        /// <summary>
        /// Codes 10 to 12 were appended after RepositoryURI; keep appending in order.
        /// </summary>
        Locator = 10,
        ContentOffset = 11,
        /// <summary>
        /// ContentLength is 12 here but 2 in ElementCode.
        /// </summary>
        ContentLength = 12

    }
}
