namespace Common.Logging {
    /// <summary>
    /// Static import point for logging helpers (using static Common.Logging.LogExtensions);
    /// the fluent message builders themselves are in <see cref="Common.LogMessageExtensions"/>.
    /// </summary>
    public static class LogExtensions {
    }
}
