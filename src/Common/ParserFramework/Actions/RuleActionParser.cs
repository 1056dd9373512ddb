/*
 * Parses a token sequence into one rule-action Statement by shift-reduce. Each token first
 * triggers reductions against the static rule collection and is then pushed. An EndOfFile token is
 * not pushed; it triggers one more reduction instead. Parsing succeeds only when exactly one item
 * remains on the stack, and the stack is emptied afterwards whatever the outcome.
 */
using System.Collections.Generic;
using System.Diagnostics;

using Common.Tokens;

using Common.ParserFramework.Parsing;
using Common.Tokenization;

namespace Common.ParserFramework.Actions
{
    internal class RuleActionParser : ReductionStack
    {
        /// <summary>
        /// Holds the token being processed, so rules applied during reduction can see it.
        /// </summary>
        public Token Current { get; private set; }

        public RuleActionParser()
            : base(_rules)
        { }

        /// <summary>
        /// The Conditional attribute removes calls unless VERBOSE is defined, so tracing costs
        /// nothing in normal builds.
        /// </summary>
        [Conditional("VERBOSE")]
        void Trace(string format, params object[] args)
        {
            Log.Debug(format, args);
        }

        public Statement Parse(IEnumerable<Token> tokens)
        {
            try
            {
                tokens = tokens.WithDelimiters();
                foreach (var token in tokens)
                {
                    Current = token;
                    base.Reduce(token);

                    // The end marker is never pushed. A second reduction on it lets rules that
                    // need the end as lookahead fold the stack down.
                    if (!(token is EndOfFile))
                    {
                        Push(token);
                    }
                    else
                    {
                        Reduce(token);
                    }
                }
                // Leftover items, or none at all, mean the tokens did not reduce to a single
                // statement.
                if (Count != 1)
                {
                    throw new System.Exception("E2126-11: failed to parse rule action " + tokens.ToText().Quote() + ".");
                }
                return (Statement)this[0];
            }
            finally
            {
                // Clearing in finally leaves the stack empty for the next call, even after an
                // exception.
                Clear();
            }
        }

        protected override bool ApplyRule(ReductionRule rule, object lookahead)
        {
            if (base.ApplyRule(rule, lookahead))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Created once and shared by every parser instance through the base constructor.
        /// </summary>
        static ReductionRuleCollection _rules = new RuleActionRuleCollection();
    }
}
