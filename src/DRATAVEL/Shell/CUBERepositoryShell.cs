/*
 * Runs an interactive console loop for the repository host. Each input line is tokenized and
 * handed to the current command target, which starts as RunCommand. "cubenet" or "network" sends
 * later lines to the adapter console under its own prompt. Control returns to RunCommand when that
 * console returns false or any command throws. The loop ends on "exit" at the top level or at end
 * of input.
 */
using BRIVOTEC.Infrastructure;
using BRIVOTEC.Utilities;
using DRATAVEL.Network.Abstract;
using Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace DRATAVEL.Shell
{
	internal class CUBERepositoryShell
    {
        public CUBERepositoryShell(DRATAVELHostProgram host)
        {
            this.Host = host ?? throw new ArgumentNullException(nameof(host));
            this._adapterconsole = new Lazy<AdapterConsole4850>(this.ValidateAdapterConsole);
        }

        public DRATAVELHostProgram Host { get; }
        public AdapterConsole4850 AdapterConsole => this._adapterconsole.Value;

        #region Operation

        public void Run()
        {
            string input;
            string[] arguments;
            bool active = true;

            this.Print("M5133-05: CUBE repository console shell starting ...");

            Task.Delay(1000).Wait();

            active = true;
            this._commandtarget = this.RunCommand;

            while (active)
            {
                // With _prompt null the prompt is just "> ", because concatenating null adds
                // nothing.
                System.Console.Write(this._prompt + "> ");
                input = System.Console.ReadLine();
                // ReadLine returns null once input is exhausted, such as closed redirected input,
                // and this ends the shell without "exit".
                if (input == null)
                {
                    // end-of-file has been reached
                    return;
                }

                arguments = new Common.CommandTokenizer().Split(input);
                // Input that yields no tokens is skipped without calling a handler.
                if (arguments.Length == 0) continue;

                try
                {
                    // False from a sub-console returns to the main command set, and false from
                    // RunCommand ends the loop.
                    if (!this._commandtarget(arguments))
                    {
                        if (this._commandtarget != this.RunCommand)
                        {
                            this._commandtarget = this.RunCommand;
                            this._prompt = null;
                        }
                        else
                        {
                            active = false;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any command exception, including a failed adapter console lookup, is logged,
                    // and the shell drops back to the main command set.
                    this.Trace(true, Common.LogSeverity.Error,
                        "E5169-11: command execution failed:", ex);

                    this._commandtarget = this.RunCommand;
                    this._prompt = null;
                }
            }
        }

        public bool RunCommand(string[] arguments)
        {
            bool active = true;

            // Only the first token is matched, without regard to case. The remaining tokens are
            // used only by "trace".
            switch(arguments[0].ToLower())
            {
                case "exit":
                    active = false;
                    break;

                case "help":
                    this.PrintHelp();
                    break;

                case "stats":
                case "statistics":
                    this.PrintStatistics();
                    break;

                case "status":
                    this.PrintStatus();
                    break;

                case "trace":
                    this.EnableTrace(arguments.Skip(1));
                    break;

                case "cubenet":
                case "network":
                {
                    this.Trace(true, Common.LogSeverity.Report, "M5169-13: switch to adapter console ...");

                    // The adapter console is resolved on the first line sent to it. A lookup error
                    // therefore appears on that line and is caught by Run.
                    this._commandtarget = av => this.AdapterConsole.RunCommand(av);
                    this._prompt = "CUNE4850";
                    break;
                }

                default:
                    this.Print($"E5133-06: command { arguments[0].Quote() } was not supported.", Common.LogSeverity.Error);
                    break;
            }

            return active;
        }

        #endregion

        #region Implementation

        /// <summary>
        /// A handler returns false to leave its command level.
        /// </summary>
        private delegate bool CommandHandler(string[] args);

        private CommandHandler _commandtarget;
        private readonly Lazy<AdapterConsole4850> _adapterconsole;
        private string _prompt;

        protected void Trace(bool condition, Common.LogSeverity severity, string message, params object[] data)
        {
            if (condition)
            {
                Common.Log.Create(severity)
                    .WithHeader("[{0,-30}] {1}", this, message)
                    .WithData(data)
                    .Submit();
            }
        }

        private void Print(string message, Common.LogSeverity severity = Common.LogSeverity.Information)
        {
            Common.Log.Create(severity)
                .WithHeader(message)
                .Submit();
        }

        private AdapterConsole4850 ValidateAdapterConsole()
        {
            // Uses the adapter of the first CUBE5122Server in the host dispatcher. Lazy's default
            // mode caches a thrown exception, so after one failed lookup every later access
            // rethrows that same exception.
            var service = this.Host.Dispatcher.Servers.OfType<DRATAVEL.Network.CUBE5122Server>().FirstOrDefault();
            if (service != null) return new AdapterConsole4850(service.Adapter);
            else throw new NotSupportedException("E5169-12: CUBE relay network adapter not found.");
        }

        private void PrintHelp()
        {
            using (var sin = typeof(CUBERepositoryShell).Assembly.GetResourceStream("cuho-shell-help.txt"))
            using (var tr = new StreamReader(sin))
            {
                this.Print(tr.ReadToEnd(), Common.LogSeverity.Report);
            }
        }

        /// <summary>
        /// Prints the host settings as one debug dump, then the Location of each server on the HTTP
        /// dispatcher, then each registered component.
        /// </summary>
        private void PrintStatus()
        {
            this.Print(Common.ObjectDebugFormatter.ToDebugString(new
            {
                ConfigurationFile = this.Host.ConfigurationFileName,
                InstallationDirectory = this.Host.InstallationDirectory,
                DataDirectory = this.Host.DataDirectory,
                DataSource = this.Host.DataSource,
                CatalogName = this.Host.CatalogName,
                ServiceName = this.Host.ServiceName,
            }));

            foreach (var epc in this.Host.ServerHttp.Dispatcher.Servers)
            {
                this.Print("D5168-15: server endpoint: " + epc.Location.Quote());
            }

            foreach (var componentc in BRIVOTEC.Infrastructure.ComponentRegistry.Instance.GetComponents())
            {
                this.Print("D5169-04: component: " + componentc.ToString().SQLIDQuote());
            }
        }

        /// <summary>
        /// Each token is passed to the host on its own, and no tokens means no change.
        /// </summary>
        private void EnableTrace(IEnumerable<string> slist)
        {
            foreach (var token in slist)
            {
                this.Host.EnableTrace(token);
            }
        }

        private void PrintStatistics()
        {
            // One line per event, sorted by key. The key is padded to 50 characters, the count
            // takes 6, and the total duration takes 12 with three decimals. All lines go out as a
            // single log entry.
            this.Print(Common.Statistics.PerformanceMonitor.Instance.GetStatus()
                .OrderBy(s => s.EventKey)
                .Select(e => $"D5099-04: {e.EventKey,-50}|{e.Count,6}|{e.TotalDuration,12:0.000}")
                .ToSeparatorList("\n"), Common.LogSeverity.Information);
        }

        #endregion
    }
}
