/*
 * Implements network. Parse records -v/--verbose and collects the other tokens as arguments.
 * ExecuteAsync takes the first registered network adapter component and wraps it in an adapter
 * console. With no arguments, the console runs interactively on a dedicated thread while
 * ExecuteAsync awaits a completion source that the thread sets when the console ends. With
 * arguments, the console runs them as one command on the calling thread. Interactive mode requires
 * an interactive shell.
 */
using DORLERIA.Shell.Abstract;
using DORLERIA.Shell.Attributes;
using BRIVOTEC.Infrastructure;
using BRIVOTEC.Network;
using BRIVOTEC.Utilities;
using Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace DORLERIA.Shell.Model
{
    [CommandName("network")]
    internal class NetworkInstruction : InstructionModelAsync
    {
        private TaskCompletionSource<int> Completed
        {
            get;
        }

        /// <summary>
        /// The interactive mode is chosen only by the absence of arguments.
        /// </summary>
        private bool RunInteractive => !Arguments.Any();

        public string ServiceName
        {
            get;
            set;
        }

        private Thread Worker
        {
            get;
        }

        public static NetworkInstruction Parse(IEnumerable<string> tokens)
        {
            int k = 0;
            var obj = new NetworkInstruction();

            foreach (string token in tokens)
            {
                if (k == 0)
                {
                    if (token.StartsWith("-"))
                    {
                        switch (token)
                        {
                            case "-v":
                            case "--verbose":
                                obj.Verbose = true;
                                // continue moves on to the next token, so the option is not added
                                // to Arguments.
                                continue;
                            default:
                                throw new ArgumentException("E5171-01: option " + token.Quote() + " was not supported.");
                        }
                    }
                    // k never changes, so every token is checked for a leading dash, and options
                    // and arguments can be mixed in any order.
                    obj.Arguments.Add(token);
                }
            }
            return obj;
        }

        public List<string> Arguments { get; } = new List<string>();

        public NetworkInstruction()
        {
            // The thread and the completion source are created once per instance, so one instance
            // can start the interactive console only once.
            Worker = new Thread(ConsoleWork);
            Completed = new TaskCompletionSource<int>();
        }

        public override async Task ExecuteAsync(IInstructionContext ic)
        {
            try
            {
                var rc = Task.FromResult(0);
                // Only the first adapter the registry returns is used; if there is none, that is
                // an error.
                var adapter = ComponentRegistry.Instance.GetComponents().OfType<INetworkAdapter>().FirstOrDefault();

                if (adapter == null)
                {
                    throw new ApplicationException("E5171-02: network adapter not found.");
                }

                var ac = new AdapterConsole4850(adapter);

                if (RunInteractive)
                {
                    if (ic.IsInteractiveShell)
                    {
                        Worker.Start(ac);
                        // Awaiting the completion task releases the caller while the worker thread
                        // stays busy in the console loop.
                        await Completed.Task;
                    }
                    else
                    {
                        throw new InvalidOperationException("E5171-03: no interactive shell.");
                    }
                }
                else
                {
                    ac.RunCommand(Arguments.ToArray());
                }
            }
            finally
            {
            }
        }

        private void ConsoleWork(object argument)
        {
            try
            {
                var ac = (AdapterConsole4850)argument;

                ac.RunInteractive();
            }
            catch (Exception x)
            {
                // A console failure is reported as a warning and not rethrown, so the awaiting
                // ExecuteAsync still completes normally.
                Warning(true, "E5170-13: adapter console failed:", x);
            }
            // The result is set after either outcome, which lets the await in ExecuteAsync resume.
            Completed.SetResult(0);
        }
    }
}
