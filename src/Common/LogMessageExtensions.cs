using System;

namespace Common
{
    /// <summary>
    /// Fluent builders of <see cref="ILogMessageTemplate"/>: each changes the template and returns it.
    /// </summary>
    public static class LogMessageExtensions
    {
        /// <summary>
        /// Sets the header; without arguments the text is taken as it is, braces included.
        /// </summary>
        public static ILogMessageTemplate WithHeader(this ILogMessageTemplate log, string format, params object[] args)
        {
            log.Header = null == args || 0 == args.Length ? format : string.Format(format, args);
            return log;
        }

        /// <summary>
        /// Appends each item as a body part; null items are skipped.
        /// </summary>
        public static ILogMessageTemplate WithData(this ILogMessageTemplate log, params object[] data)
        {
            if (null != data)
                foreach (var item in data)
                    log.AddData(item);
            return log;
        }

        /// <summary>
        /// Appends the object expanded by <see cref="ObjectDebugFormatter"/>.
        /// </summary>
        public static ILogMessageTemplate WithFormattedData(this ILogMessageTemplate log, object data)
        {
            log.AddData(ObjectDebugFormatter.ToDebugString(data));
            return log;
        }

        public static ILogMessageTemplate WithExceptionData(this ILogMessageTemplate log, Exception error)
        {
            log.AddData(error);
            return log;
        }

        /// <summary>
        /// Appends the stack trace of the caller.
        /// </summary>
        public static ILogMessageTemplate WithStackTrace(this ILogMessageTemplate log)
        {
            log.AddData(new System.Diagnostics.StackTrace(1, true).ToString());
            return log;
        }

        public static ILogMessageTemplate WithSeverity(this ILogMessageTemplate log, LogSeverity severity)
        {
            log.Severity = severity;
            return log;
        }

        /// <summary>
        /// Names the event by the type of its source and the operation, e.g. "IdentityManager.Initialize".
        /// </summary>
        public static ILogMessageTemplate WithEventCode(this ILogMessageTemplate log, object source, string code)
        {
            log.Source = source?.ToString();
            log.EventCode = null == source ? code : source.GetType().Name + "." + code;
            return log;
        }

        /// <summary>
        /// Names the event by the code alone, e.g. "DIGID.DSCA.CRL.Handler.Query.200".
        /// </summary>
        public static ILogMessageTemplate WithEventCode(this ILogMessageTemplate log, string code)
        {
            log.EventCode = code;
            return log;
        }
    }
}
