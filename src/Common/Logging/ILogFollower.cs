namespace Common.Logging {
    /// <summary>
    /// Receives every message submitted to the <see cref="LogContext"/> it was added to.
    /// </summary>
    public interface ILogFollower {
        void Submit(ILogMessage message, LogMessageSubmitOptions options);
    }
}
