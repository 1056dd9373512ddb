/*
 * Base class for console commands. Execute stores the given context only for the length of one
 * ExecuteOverride call and clears it afterwards, so Adapter and Context can only be used inside
 * ExecuteOverride. Helper methods send output and diagnostics through the logging pipeline.
 */
using Common;
using Common.Logging;

using BRIVOTEC.Network;

using System;
using System.Threading.Tasks;

namespace BRIVOTEC.Utilities.Abstract
{
    public abstract class Instruction
    {
        protected abstract Task ExecuteOverride();

        /// <summary>
        /// Reads through Context, so it throws NullReferenceException when called outside an
        /// Execute call.
        /// </summary>
        protected INetworkAdapter Adapter => Context.Adapter;

        protected IAdapterConsoleContext Context { get; private set; }

        public async Task Execute(IAdapterConsoleContext context)
        {
            try
            {
                Context = context;

                await ExecuteOverride();
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // Runs on success and on failure alike, so a reused instance never keeps an old
                // context into the next run.
                Context = null;
            }
        }

        public override string ToString() => GetType().Name;

        /// <summary>
        /// Logs only when condition holds. The header pads the command's type name, taken from
        /// ToString, to 30 characters, for example "[StatusInstruction             ] message".
        /// </summary>
        protected void Trace(bool condition, LogSeverity severity, string message, params object[] data)
        {
            if (condition)
            {
                Log.Create(severity)
                    .WithHeader("[{0,-30}] {1}", this, message)
                    .WithData(data)
                    .Submit();
            }
        }

        protected void Print(string message) => Print(LogSeverity.Information, message);

        protected void Print(LogSeverity severity, string message)
            => Log.Create(severity)
                  .WithHeader(message)
                  .Submit();

        protected void PrintHelpTopic(string topic)
        {
            // A null topic reads help.default.txt. The resource comes from the assembly that
            // declares the concrete command type.
            topic = topic ?? "default";

            var helpFilename = "help." + topic + ".txt";

            using var helpStream = GetType().Assembly.GetResourceStream(helpFilename);
            using var reader     = new System.IO.StreamReader(helpStream);

            Print(reader.ReadToEnd());
        }
    }
}
