using System;

namespace Common
{
    /// <summary>
    /// Writes lines to the console's output, or to its error stream when made with true; callers
    /// that write several lines as one lock SyncRoot.
    /// </summary>
    public class ConsoleWriter
    {
        private readonly bool _error;

        public ConsoleWriter(bool error)
        {
            _error = error;
        }

        public object SyncRoot { get; } = new object();

        private System.IO.TextWriter Writer => _error ? Console.Error : Console.Out;

        public void WriteLine(string text = null)
        {
            lock (SyncRoot)
            {
                Writer.WriteLine(text);
            }
        }

        public void SetColor(ConsoleColor color) => Console.ForegroundColor = color;

        public void ClearColor() => Console.ResetColor();
    }
}
