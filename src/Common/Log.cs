using System;
using System.Diagnostics;
using Common.Logging;

namespace Common
{
    /// <summary>
    /// Entry point of logging: Create.. starts a message template that is submitted to
    /// <see cref="LogContext.Default"/>, and the short forms format and submit at once.
    /// </summary>
    public static class Log
    {
        /// <summary>
        /// Format the console follower and the local file writer print in.
        /// </summary>
        public static LogPrinterFormat DefaultFormat { get; set; }

        /// <summary>
        /// True while any trace flag is switched on, so tracing brings its own log file.
        /// </summary>
        public static bool AutoTrace => ClassTrace.IsAnyTraceEnabled;

        public static ILogMessageTemplate Create(LogSeverity severity) => new LogMessage(severity);

        public static ILogMessageTemplate Create() => CreateDebug();

        public static ILogMessageTemplate CreateDebug() => Create(LogSeverity.Debug);
        public static ILogMessageTemplate CreateInformation() => Create(LogSeverity.Information);
        public static ILogMessageTemplate CreateStatus() => Create(LogSeverity.Status);
        public static ILogMessageTemplate CreateHighlight() => Create(LogSeverity.Highlight);
        public static ILogMessageTemplate CreateRestraint() => Create(LogSeverity.Restraint);
        public static ILogMessageTemplate CreateWarning() => Create(LogSeverity.Warning);
        public static ILogMessageTemplate CreateError() => Create(LogSeverity.Error);

        public static void Trace(string format, params object[] args) => Submit(LogSeverity.Trace, format, args);
        public static void Debug(string format, params object[] args) => Submit(LogSeverity.Debug, format, args);
        public static void Network(string format, params object[] args) => Submit(LogSeverity.Network, format, args);
        public static void Information(string format, params object[] args) => Submit(LogSeverity.Information, format, args);
        public static void Status(string format, params object[] args) => Submit(LogSeverity.Status, format, args);
        public static void Highlight(string format, params object[] args) => Submit(LogSeverity.Highlight, format, args);
        public static void Pimp(string format, params object[] args) => Submit(LogSeverity.Pimp, format, args);
        public static void Success(string format, params object[] args) => Submit(LogSeverity.Success, format, args);
        public static void Forward(string format, params object[] args) => Submit(LogSeverity.Forward, format, args);
        public static void Restraint(string format, params object[] args) => Submit(LogSeverity.Restraint, format, args);
        public static void Warning(string format, params object[] args) => Submit(LogSeverity.Warning, format, args);
        public static void Error(string format, params object[] args) => Submit(LogSeverity.Error, format, args);

        /// <summary>
        /// Stack trace of the caller, for use as message data.
        /// </summary>
        public static string GetStackTrace() => new StackTrace(1, true).ToString();

        private static void Submit(LogSeverity severity, string format, object[] args)
            => Create(severity).WithHeader(format, args).Submit();
    }
}
