/*
 * Collects the arguments of a DNS status command that returns a result. Instances, actions and
 * zones build up in three lists through the Add methods the grammar calls, so every repeat is
 * kept. PATTERN is a plain assignment, so only the last pattern given remains.
 */
using DORLERIA;
using QUASADEX;
using System.Collections.Generic;
using Common;

namespace QUASADEX.Commands.Server
{
    [SyntaxSpecification(@"
        {
            INSTANCE LabelSyntax . AddInstance($) .
        |
            WITH LabelSyntax . AddAction($) .
        |
            ZONE DnsZoneLocator . AddArgument($) .
        |
            PATTERN LabelSyntax . Pattern = $ .
        |
            LabelSyntax . AddAction($) .
        }
    ")]
    public class DnsStatusCommand : ServerCommand, ICommandWithResult
    {
        /// <summary>
        /// Filled both by WITH clauses and by bare labels, so the two forms add to the same list.
        /// </summary>
        public List<object> Actions = new List<object>();
        /// <summary>
        /// Filled by ZONE clauses, one zone locator per clause.
        /// </summary>
        public List<object> Arguments = new List<object>();
        public List<object> Instances = new List<object>();
        public object Pattern;
        private void AddAction(object argument)
        {
            this.Actions.Add(argument);
        }
        private void AddArgument(object argument)
        {
            this.Arguments.Add(argument);
        }
        private void AddInstance(object argument)
        {
            this.Instances.Add(argument);
        }
    }
}
