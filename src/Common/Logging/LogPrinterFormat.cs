namespace Common.Logging {
    /// <summary>
    /// Text forms of a log message; see <see cref="LogPrinter"/>.
    /// </summary>
    public enum LogPrinterFormat {
        /// <summary>Time, severity and header on one line, body parts indented below.</summary>
        Compact,
        /// <summary>A line of time, severity, application, machine and process, the header, the body parts indented, and an empty line.</summary>
        MultiLine,
        /// <summary>One tab-separated line a message, with tabs, newlines and backslashes escaped.</summary>
        Parsable,
        /// <summary>One JSON object a line.</summary>
        JSON,
    }
}
