using System;
using System.Linq;
using System.Threading.Tasks;

namespace Common.Shell
{
    /// <summary>
    /// Prompts and boxed reports of an interactive console program. Each call runs on a worker, so
    /// a state machine that asks goes on reading its event queue; one prompt or box is on the
    /// console at a time. A closed input (CTRL-C, CTRL-D, end of a piped file) answers as cancelled.
    /// </summary>
    public class InteractiveConsoleHelper
    {
        public class InputParameters
        {
            public string Header;
            public string Description;
            public string[] Options;
            public string Label;
        }

        public class InputResult
        {
            public string Text;
            public bool WasCancelled;
        }

        private readonly object _console = new object();

        public Task<InputResult> InputRequest(InputParameters parameters)
        {
            return Task.Run(() =>
            {
                lock (_console)
                {
                    if (!string.IsNullOrEmpty(parameters.Header))
                    {
                        Console.WriteLine();
                        Console.WriteLine(parameters.Header);
                    }

                    if (!string.IsNullOrEmpty(parameters.Description))
                    {
                        Console.WriteLine(parameters.Description);
                    }

                    foreach (string option in parameters.Options ?? new string[0])
                    {
                        Console.WriteLine("  " + option);
                    }

                    Console.Write(parameters.Label);
                    string line = Console.ReadLine();
                    return new InputResult { Text = line, WasCancelled = line == null };
                }
            });
        }

        /// <summary>
        /// Prints text framed under its title; warnings and errors in their console colour.
        /// </summary>
        public Task PrintBox(string text, string title, LogSeverity severity)
        {
            return Task.Run(() =>
            {
                lock (_console)
                {
                    string[] lines = (text ?? "").Replace("\r", "").TrimEnd('\n').Split('\n');
                    int width = lines.Select(l => l.Length).Concat(new[] { (title ?? "").Length }).Max();
                    string rule = "+" + new string('-', width + 2) + "+";
                    ConsoleColor color = Console.ForegroundColor;

                    if (severity >= LogSeverity.Warning)
                    {
                        Console.ForegroundColor = severity >= LogSeverity.Error ? ConsoleColor.Red : ConsoleColor.Yellow;
                    }

                    Console.WriteLine(rule);
                    Console.WriteLine("| " + (title ?? "").PadRight(width) + " |");
                    Console.WriteLine(rule);

                    foreach (string line in lines)
                    {
                        Console.WriteLine("| " + line.PadRight(width) + " |");
                    }

                    Console.WriteLine(rule);
                    Console.ForegroundColor = color;
                }
            });
        }
    }
}
