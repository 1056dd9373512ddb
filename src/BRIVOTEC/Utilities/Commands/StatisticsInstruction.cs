/*
 * Prints all performance monitor counters, sorted by event key, as one log message with one line
 * per counter. Each line holds the key left-aligned in 50 columns, the count right-aligned in 6,
 * and the total duration with three decimals in 12.
 */
using Common;
using Common.Statistics;

using BRIVOTEC.Utilities.Abstract;

using System;
using System.Linq;
using System.Threading.Tasks;

namespace BRIVOTEC.Utilities.Commands
{
    [AdapterCommand("statistics", "stats")]
    class StatisticsInstruction : Instruction
    {
        protected override Task ExecuteOverride()
        {
            Print("D5201-09: performance monitor counters:" +
                                PerformanceMonitor
                                    .Instance
                                    .GetStatus()
                                    .OrderBy(s => s.EventKey)
                                    .Select(e    => $"\nD5099-04: {e.EventKey,-50}|{e.Count,6}|{e.TotalDuration.ToString("0.000"),12}")
                                    .ToSeparatorList(""));

            return Task.FromResult(0);
        }
    }
}
