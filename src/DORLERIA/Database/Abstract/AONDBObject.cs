/*
 * Gives database objects shared assertion and logging helpers. Check and CheckArgument throw when
 * their condition is false. Warning and Trace submit log entries headed by the object's type name,
 * padded to 30 characters. The ShowSP, ShowWrite and ShowWarnings switches read trace flags, and
 * subclasses can override them to change what is logged.
 */
using System;
using DORLERIA.Diagnostics;
using Common;
using Common.Data;

namespace DORLERIA.Database.Abstract {
    public abstract class AONDBObject {
        protected static string[] EmptyPath = new string[0];

        protected virtual bool Verbose => false;

        protected virtual bool ShowSP => Common.ClassTrace.IsTraceEnabled(typeof(AONDBSQLTraceFlag));

        protected virtual bool ShowWrite => Common.ClassTrace.IsTraceEnabled(typeof(AONDBWriteTraceFlag));

        protected virtual bool ShowWarnings => Common.ClassTrace.IsTraceEnabled(typeof(AONDBWarningsTraceFlag));

        public override string ToString() => GetType().Name;

        /// <summary>
        /// For example, Check(false, "bad id") throws text ending in ": bad id", and with no
        /// message the text ends in a period.
        /// </summary>
        protected static void Check(bool condition, string message = null) {
            if (!condition) throw new ApplicationException("E4184-01: DORLERIA database assertion check failed" + (message == null ? "." : ": " + message));
        }

        protected static void CheckArgument(bool condition, string message) {
            if (!condition) throw new ArgumentException(message);
        }

        protected void Warning(bool condition, string message, params object[] data) {
            if (condition) Log.CreateWarning().WithHeader("[{0,-30}] {1}", this, message).WithData(data).Submit();
        }

        protected void Trace(bool condition, string message, params object[] data) {
            // The overload repeats the test, so the condition alone decides whether anything is
            // logged, and it logs at Debug severity.
            if (condition) Trace(condition, LogSeverity.Debug, message, data);
        }

        protected void Trace(bool condition, LogSeverity severity, string message, params object[] data) {
            if (condition) Log.Create(severity).WithHeader("[{0,-30}] {1}", this, message).WithData(data).Submit();
        }

        protected void TraceSP(DbCommandContext db, Exception error = null) {
            TraceSP(false, db, error);
        }

        protected void TraceSP(bool condition, DbCommandContext db, Exception error = null, string suffix = null) {
            // Logs when the caller asks, when SQL tracing is on, or whenever an error is passed,
            // and an error raises the entry to Error severity whatever the flags say.
            if (!condition && !ShowSP && error == null) return;
            Log
                .Create(error == null ? LogSeverity.Debug : LogSeverity.Error)
                .WithHeader("[{0,-30}] {1}", this, "M4186-15: DORLERIA call " + db.Command.CommandText.SQLIDQuote() + (suffix == null ? null : " " + suffix) + ":")
                .WithData(db.ToDebugString())
                .WithExceptionData(error)
                .Submit();
        }

        /// <summary>
        /// Rejects only null, so an empty string passes.
        /// </summary>
        public static bool ValidateCollectionURI(string argument) {
            return argument != null;
        }
    }
}
