/*
 * Parses a SELECT command. Its clauses may come in any order and may repeat, with a later FROM,
 * WHERE, TOP or SKIP replacing the earlier one. Each selector is a label, a braced command
 * sequence, or '*' stored as a string, and is appended through WithSelector. Within the Selector
 * rule, WithSelector runs before the optional AS clause, so WithLabel always sees the selector it
 * applies to as the last one in the list.
 */
using System;
using System.Collections.Generic;

using Common;
using QUASADEX.Commands;
using QUASADEX.Attributes;
using QUASADEX.Commands.Database.Parameters;

namespace QUASADEX.Commands.Database
{
    [SyntaxSpecification(@"
        Selector 
        =
        (
            LabelSyntax . WithSelector($) . 
        |
            '{' CommandSequence . WithSelector($) . '}'
        |
            '*' . WithSelector(MakeString($)) .
        )
        [
            AS LabelSyntax . WithLabel($) .
        ]
        ;

        {
            FROM 
            (
                ICommandWithResult . Source = $ .
            |
                '{' ICommandWithResult . Source = $ . '}'
            |
                identifier-with-suffix . Source = Translate($) .
            )
        |
            WHERE ExpressionSyntax . Condition = $ .
        |
            TOP LabelSyntax . Top = $ .
        |
            SKIP LabelSyntax . Skip = $ .
        |
            Selector { ',' Selector }
        }
    ")]
    public class SelectCommand : ICommandWithResult
    {
        public object Source;

        /// <summary>
        /// Stays null until the first selector is parsed. Entries are raw selector values or
        /// LabeledSelector wrappers.
        /// </summary>
        public List<object> Selectors;

        public object Condition;

        public object Top;

        public object Skip;


        public SelectCommand WithSelector(object argument)
        {
            this.Selectors =  this.Selectors ?? new List<object>();

            this.Selectors.Add(argument);

            return this;
        }

        /// <summary>
        /// Wraps the last selector in a LabeledSelector. With selectors [a, b], "AS x" turns them
        /// into [a, LabeledSelector{Label = x, Argument = b}]. If there is no selector yet, the
        /// label is silently dropped.
        /// </summary>
        protected void WithLabel(object label)
        {
            if (this.Selectors != null && 0 < this.Selectors.Count)
            {
                var x = this.Selectors.Count - 1;

                this.Selectors[x] = new LabeledSelector() { Label = label, Argument = this.Selectors[x] };
            }
        }
    }
}
