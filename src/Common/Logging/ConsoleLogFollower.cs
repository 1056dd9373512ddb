using System;

namespace Common.Logging {
    /// <summary>
    /// Prints each message to the console in <see cref="Log.DefaultFormat"/>.
    /// </summary>
    public class ConsoleLogFollower : ILogFollower {
        public void Submit(ILogMessage message, LogMessageSubmitOptions options) {
            var text = LogPrinter.Format(message, Log.DefaultFormat);
            lock(typeof(Console)) {
                Console.Out.Write(text);
                Console.Out.Flush();
            }
        }
    }
}
