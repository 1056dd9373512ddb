/*
 * Reduction rule for the syntax-error case: it first lets the parsing stack try to handle the
 * error, and only if that fails builds a coded message and throws a syntax exception carrying the
 * prefixes the current state could have accepted.
 */
using Common.ParserFramework.Abstract;
using Common.ParserFramework.Exceptions;
using Common.ParserFramework.Syntax.Prefixes;
using Common.Tokens;
using SC = System.Collections.Generic;
using System.Linq;


namespace Common.ParserFramework.Parsing
{
    internal class ErrorReductionRule : ParsingReductionRule
    {
        /// <summary>
        /// change 3336-04: custom error message on syntax error
        /// </summary>
        public string? Message { get; }

        public ErrorReductionRule(string? message = null)
        {
            this.Message = message;
        }

        public override bool Apply(ReductionStack s, object la)
        {
            // Reads the state index from the top stack entry and looks that state up in the table,
            // so its transition heads can be reported as the expected alternatives.
            var st = (ParsingStack)s;
            var se = s.Get<StackEntry>(-1);
            var state = st.Table[se.S];

            // change 3336-04: check error handling
            if (!st.ProcessParsingError(this, la))
            {
                var message = "E2056-04:";
                if (st.Result != null) { message += " while parsing [" + st.Result.GetType().Name + "]"; }
                message += " production R3336-02";
                // A token lookahead is shown by its quoted text, and any other object by its type
                // name, e.g. "no rule for <Foo>".
                if (la is Token token)
                    message += " no rule for token " + token.ToString().Quote();
                else
                    message += " no rule for <" + la.GetType().Name + ">";
                if (this.Message != null)
                    message += ", " + this.Message;
                else
                    message += ".";

                var prefixes = state
                    .Transitions
                    .Select(t => t.Head)
                    .OfType<IPrefix>();
                throw new SyntaxParsingException(la as Token, message, prefixes);
            }

            s.EndReduce(false);
            return true;
        }
    }
}
