/*
 * Describes a performance report over a source as an array of items, each naming a counter, an
 * optional instance and an argument, with an absolute flag and a value kind.
 */
using QUASADEX.Attributes;
using QUASADEX.Commands.Logging.Performance;

using Common;

namespace QUASADEX.Commands.Logging
{
    public class PerformanceReportCommand: DiagnosticCommand
    {
        public object Source;
        public PerformanceReportItem[] Items;
    }

    namespace Performance
    {
        public class PerformanceReportItem
        {
            public PerformanceReportItem() { }

            /// <summary>
            /// Sets only the counter and the argument; Instance stays null, Absolute false, and
            /// ValueKind its default.
            /// </summary>
            public PerformanceReportItem(object id, object argument)
            {
                this.CounterIdentifier = id;
                this.Argument = argument;
            }

            public object CounterIdentifier;
            public object Instance;
            public object Argument;
            public bool Absolute;
            public PerformanceValueKind ValueKind;
        }
    }
}
