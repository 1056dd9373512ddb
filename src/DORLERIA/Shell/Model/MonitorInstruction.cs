/*
 * Implements monitor: prints the total and the currently active operation counts from the shared
 * I/O context monitor instance as a debug string. Parse ignores all tokens.
 */
using DORLERIA.Shell.Abstract;
using DORLERIA.Shell.Attributes;
using Common;
using System.Collections.Generic;

namespace DORLERIA.Shell.Model
{
    [CommandName("monitor")]
    internal class MonitorInstruction : InstructionModel
    {
        public static MonitorInstruction Parse(IEnumerable<string> tokens)
        {
            return new MonitorInstruction();
        }

        public override void Execute(IInstructionContext ic)
        {
            ic.Print(new
            {
                Total = Streams.Diagnostics.IoContextMonitor.Instance.TotalNumberOfOperations,
                Active = Streams.Diagnostics.IoContextMonitor.Instance.NumberOfActiveOperations
            }.ToDebugString());
        }

    }
}
