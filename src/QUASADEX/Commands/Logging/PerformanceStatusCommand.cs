/*
 * Collects any number of action labels through WithAction. Actions stays null when none are given,
 * because the list is created on first use.
 */
using System.Collections.Generic;
using Common;

using QUASADEX.Attributes;
using QUASADEX.Interfaces;

namespace QUASADEX.Commands.Logging
{
    [SyntaxSpecification(@"
        {
            LabelSyntax . WithAction($) .
        }
    ")]
    public class PerformanceStatusCommand: DiagnosticCommand, ICommandWithResult
    {
        public PerformanceStatusCommand WithAction(object argument)
        {
            this.Actions = this.Actions ?? new List<object>();
            this.Actions.Add(argument);

            return this;
        }
        
        public List<object> Actions;
    }
}
