/*
 * Describes reading an event log: a source, limits, a raw format flag, a rendering and filters,
 * each set by repeatable grammar clauses. WARNINGS and ERRORS become LogSeverityFilter entries
 * through AddSeverityFilter. Every filter then passes through AddFilter into one shared list.
 */
using System.Collections.Generic;
using Common;

using QUASADEX.Attributes;
using QUASADEX.Commands.Logging.Parameters; using QUASADEX.Interfaces;

namespace QUASADEX.Commands.Logging
{
    [SyntaxSpecification
    (@"
        {
            identifier-with-suffix . Source = Translate($) .
        |
            LogSourceSpecifier . Source = $ .
        |
            url-string . Source = MakeString($) .
        |
            TOP number . MaximumCount = $ .
        |
            BEFORE number . LastSequence = $ .
        |
            RAW . Format = 1 .
        |
            RENDER LogItemRendering . Rendering = $ .
        |
            WARNINGS . AddSeverityFilter('warning') .
        |
            ERRORS . AddSeverityFilter('error') .
        |
            LogFilter . AddFilter($) .
        }
    ")]
    [HelpDescription("Reads the content of an event log.")]
    public class LogReadCommand: LogCommand, ICommandWithResult
    {
        public object Source;
        /// <summary>
        /// The grammar sets neither FirstSequence nor Direction; BEFORE sets only LastSequence.
        /// </summary>
        public long FirstSequence;
        public long LastSequence;
        public int MaximumCount;
        /// <summary>
        /// RAW sets 1; without it the value stays 0.
        /// </summary>
        public int Format;
        public LogItemRendering Rendering;
        public object Direction;
        public List<object> Filters;

        private void AddFilter(object argument)
        {
            // Filters stays null until the first filter arrives, so readers must accept null for
            // an unfiltered read.
            this.Filters = this.Filters ?? new List<object>();
            this.Filters.Add(argument);
        }

        private void AddSeverityFilter(string argument)
        {
            this.AddFilter
            (
                new LogSeverityFilter()
                {
                    Severity = argument
                }
            );
        }
    }
}
