/*
 * Describes starting a performance monitor from comma-separated source identifiers, each
 * lowercased, with an interactive or file destination. Sources accumulate across FROM clauses,
 * while a later destination replaces an earlier one. A separate register type holds a monitor
 * reference.
 */
using System.Collections.Generic;
using Common;

using QUASADEX.Attributes;
using QUASADEX.Interfaces;

namespace QUASADEX.Commands.Logging
{
    [SyntaxSpecification
    (@"
        {
            FROM identifier . AddSource(MakeLowerString($)) .
            {
                ',' identifier . AddSource(MakeLowerString($)) .
            }
        | 
            INTERACTIVE . Destination = MakeLowerString($) .
        |
            TO FILE NamespacePathSpecifier . Destination = $ .
        }
    ")]
    public class PerformanceMonitorCommand : DiagnosticCommand, ICommandWithResult
    {
        private void AddSource(object source)
        {
            this.Sources.Add(source);
        }

        public List<object> Sources = new List<object>();
        public object Destination;
    }

    public class PerformanceMonitorRegister
    {
        public object Monitor;
    }
}
