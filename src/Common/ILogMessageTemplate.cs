namespace Common
{
    /// <summary>
    /// A log message being built; the With.. extensions of <see cref="LogMessageExtensions"/>
    /// change it in place and return it, and <see cref="Submit"/> hands it to the log context.
    /// </summary>
    public interface ILogMessageTemplate
    {
        LogSeverity Severity { get; set; }

        string Header { get; set; }

        string EventCode { get; set; }

        string Source { get; set; }

        /// <summary>
        /// Appends one body part; null is skipped.
        /// </summary>
        void AddData(object data);

        void Submit();
    }
}
