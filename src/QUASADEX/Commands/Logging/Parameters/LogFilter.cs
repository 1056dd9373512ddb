/*
 * Defines log filters: severity and header filters set from a label, and a composite filter that
 * holds other filters along with an Intersect flag.
 */
using System.Collections.Generic;
using System.Linq;

using Common;
using QUASADEX.Attributes;

namespace QUASADEX.Commands.Logging.Parameters
{
    public abstract class LogFilter { }

    public class LogCompositeFilter : LogFilter
    {
        public LogCompositeFilter() { }

        public LogCompositeFilter(IEnumerable<object> arguments)
        {
            // ToList copies the sequence into a new list, so later additions to or removals from
            // the source leave Filters unchanged.
            this.Filters = arguments.ToList();
        }

        public bool Intersect;
        public List<object> Filters;
    }

    [SyntaxSpecification(@"
        LabelSyntax . Severity = $ .
    ")]
    public class LogSeverityFilter: LogFilter {
        public object Severity;
    }

    [SyntaxSpecification(@"
        LabelSyntax . Argument = $ .
    ")]
    public class LogHeaderFilter : LogFilter
    {
        public object Argument;
    }

}
