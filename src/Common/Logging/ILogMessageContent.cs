namespace Common.Logging {
    /// <summary>
    /// One body part of a log message: text or bytes, tagged with a content type.
    /// </summary>
    public interface ILogMessageContent {
        string ContentType { get; }
        object Content { get; }
    }
}
