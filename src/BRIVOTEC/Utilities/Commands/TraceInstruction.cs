/*
 * Implements the trace command. Parse takes the arguments after the command word as trace flags,
 * and -c or --clear switches the whole command to clearing. Execution passes each collected flag
 * to the context together with that switch.
 */
using Common;
using Common.Logging;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace BRIVOTEC.Utilities.Commands
{
    [AdapterCommand("trace")]
    class TraceInstruction : Abstract.Instruction
    {
        public bool Disable { get; set; }

        public List<string> TraceFlagsToSet { get; } = new();

        public static TraceInstruction Parse(string[] arguments)
        {
            TraceInstruction ix = new TraceInstruction();

            foreach (var arg in arguments.Skip(1))
            {
                if (arg.StartsWith("-"))
                {
                    switch (arg)
                    {
                        case "-c" or "--clear":
                            // Position does not matter: "trace -c net io" and "trace net -c io"
                            // both clear net and io.
                            ix.Disable = true;
                            break;

                        default:
                            throw new ArgumentException("E5190-05: unsupported option " + arg.Quote() + ".");
                    }
                }
                else
                {
                    ix.TraceFlagsToSet.Add(arg);
                }
            }

            return ix;
        }

        protected override Task ExecuteOverride()
        {
            // With no flags nothing happens, even when -c was given.
            foreach(var flag in TraceFlagsToSet)
            {
                Context.SetTraceFlag(flag, Disable);
            }

            return Task.FromResult(0);
        }
    }
}
