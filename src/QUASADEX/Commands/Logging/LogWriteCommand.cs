/*
 * Describes writing one log entry: an optional severity keyword, a required header expression, and
 * repeatable clauses that add items or set the destination. Items from FROM and WITH clauses share
 * one list in parse order, which is created on the first AddItem.
 */
using System.Collections.Generic;

using QUASADEX.Attributes;

using Common;

namespace QUASADEX.Commands.Logging
{
    [SyntaxSpecification
    (@"
        [   
            WARNING                 . Severity = $ .
        |   
            DEBUG                   . Severity = $ .
        |   
            ERROR                   . Severity = $ .
        |  
            INFORMATION             . Severity = $ .
        |  
            HIGHLIGHT               . Severity = $ .
        |
            PIMP                    . Severity = $ .
        |
            RESTRAINT               . Severity = $ .
        |
            SUCCESS                 . Severity = $ .
        ]
        (
            ExpressionSyntax            . Header = $ .
        )
        {
            FROM ICommandWithResult . AddItem($) .
        |
            WITH ExpressionSyntax . AddItem($) .
        |
            TO 
            (
                identifier-with-suffix . Destination = Translate($) .
            |
                number . Destination = MakeLong($) .
            )
        }
    ")]
    public class LogWriteCommand : LogCommand
    {
        /// <summary>
        /// Assigned from the matched severity keyword; stays null when no keyword is written.
        /// </summary>
        public string Severity;
        public object Header;
        /// <summary>
        /// Holds a translated identifier or a long from a number; a later TO replaces an earlier
        /// one.
        /// </summary>
        public object Destination;
        public List<object> Items;

        private void
        AddItem(object item)
        {
            // Lazy creation leaves Items null for an entry that has only a header.
            this.Items = this.Items ?? new List<object>();
            this.Items.Add(item);
        }
    }
}
