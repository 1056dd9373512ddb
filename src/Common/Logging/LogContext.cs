using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

namespace Common.Logging {
    /// <summary>
    /// Hands each submitted message that reaches <see cref="MinimumSeverity"/>, and each
    /// <see cref="LogSeverity.Trace"/> message (output a caller asked for, such as a shell
    /// command's), to all its followers, in the order they were added; a follower added twice gets it once, and one that
    /// throws is reported on standard error and skipped.
    /// </summary>
    public class LogContext {
        private readonly List<ILogFollower> _followers = new List<ILogFollower>();
        private long _sequence;

        public static LogContext Default { get; } = new LogContext();

        /// <summary>
        /// Application named in each message; the entry assembly's name until set.
        /// </summary>
        public string Application { get; set; } = (Assembly.GetEntryAssembly() ?? typeof(LogContext).Assembly).GetName().Name;

        public LogSeverity MinimumSeverity { get; set; } = LogSeverity.Debug;

        public void AddFollower(ILogFollower follower) {
            lock(_followers) {
                if(!_followers.Contains(follower)) {
                    _followers.Add(follower);
                }
            }
        }

        internal void Submit(ILogMessage message) {
            if(message.Severity < MinimumSeverity && message.Severity != LogSeverity.Trace) {
                return;
            }

            ILogFollower[] followers;
            lock(_followers) {
                followers = _followers.ToArray();
            }

            message.Sequence = Interlocked.Increment(ref _sequence);
            foreach(var follower in followers) {
                try {
                    follower.Submit(message, LogMessageSubmitOptions.None);
                }
                catch(Exception ex) {
                    // A failing follower must not fail the code that logs, nor keep the others from the message.
                    Console.Error.WriteLine($"E0006-01: log follower [{follower}] failed: {ex.Message}");
                }
            }
        }
    }
}
