using System.IO;
using System.Text;

namespace Common.Logging {
    /// <summary>
    /// Appends each message to a local file in <see cref="Log.DefaultFormat"/>; the file is
    /// created when the first message arrives.
    /// </summary>
    public class LocalFileLogWriter : ILogFollower {
        public LocalFileLogWriter(string filename) {
            FileName = filename;
        }

        public string FileName { get; }

        public void Submit(ILogMessage message, LogMessageSubmitOptions options) {
            var text = LogPrinter.Format(message, Log.DefaultFormat);
            lock(this) {
                File.AppendAllText(FileName, text, Encoding.UTF8);
            }
        }
    }
}
