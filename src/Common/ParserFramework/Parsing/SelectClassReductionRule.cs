/*
 * Reduction rule that picks a concrete class from the identifiers read so far. A lookahead that is
 * not a token is wrapped as a SelectionResult and replaces the top item. A StartOfFile on the
 * fresh stack runs an empty match. For any other token, an identifier longer than one character is
 * kept if adding it still matches some class. Otherwise the identifiers already on the stack
 * decide. A conclusive match, or the best-ranked of several, completes the selection with the
 * current token; no match, or no identifiers at all, raises a selection failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Common.Commands;
using Common.ParserFramework.Exceptions;
using Common.ParserFramework.Syntax;
using Common.Tokenization;
using Common.Tokens;

namespace Common.ParserFramework.Parsing
{
    internal class SelectClassReductionRule : ParsingReductionRule
    {
        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// The stack must begin with the StartOfFile marker that SelectionStack pushes when it is
        /// created.
        /// </summary>
        private static readonly Predicate[] PatternStart = new Predicate[]
        {
            PredicateFactory.ExactType(typeof(StartOfFile))
        };

        private static readonly Predicate[] PatternExtension = new Predicate[]
        {
            PredicateFactory.ExactType(typeof(SelectionResult)),
        };

        private static readonly Predicate[] Pattern2 = new Predicate[]
        {
            PredicateFactory.ExactType(typeof(Identifier)),
        };

        public override bool Apply(ReductionStack s, object la)
        {
            // Any lookahead that is not a token is wrapped and replaces one item at the top, which
            // is what SelectionStack.Validate reads back.
            if (!(la is Token))
            {
                var ltoken = new SelectionResult(la);
                s.Replace(1, ltoken);
                return true;
            }

            var token = (Token)la;

            var stack = (SelectionStack)s;
            // Only on the fresh stack, where the marker is the single item, does a StartOfFile
            // record an empty name list, so a later failure has a list to report.
            if (token is StartOfFile && s.Match<StartOfFile>(0) && s.Count == 1)
            {
                stack.TryMatch(new Token[0]);
                s.EndReduce();
                return true;
            }

            Identifier identifier = null;
            Token other = null;
            // Single-character identifiers are handled like other tokens and never extend the
            // name.
            if (token is Identifier && token.Value.Length > 1)
            {
                identifier = (Identifier)token;
            }
            else
            {
                other = token;
            }
            bool iseoe = token is EndOfFile;

            s.EndReduce();
            if (s.MatchLeft(PatternStart))
            {
                // Every identifier on the stack counts toward the name, in stack order.
                var tokens = new List<Identifier>(s.OfType<Identifier>());
                if (identifier != null)
                {
                    // Example: with show on the stack and lookahead items, the pair is tried. If
                    // any class still matches, items is pushed and selection waits for more
                    // tokens.
                    var temp = stack.TryMatch(tokens.Concat(new Identifier[] { identifier }));
                    if (!temp.NoMatch)
                    {
                        s.Push(identifier);
                        s.EndReduce();
                        return true;
                    }
                }

                var selection = stack.TryMatch(tokens);

                // A conclusive selection takes the first result and passes the current token on to
                // the parser.
                if (selection.IsConclusive)
                {
                    var result = selection.Results.First();
                    stack.CompleteSelection(result.SyntaxType, token);
                    return true;
                }
                else if (selection.NoMatch)
                {// lookahead is in error
                    return stack.TriggerSelectionFailure(token);
                }
                else
                {
                    // With several candidates and at least one name, the lowest Rank wins, because
                    // OrderBy sorts ascending. With no name there is nothing to choose from.
                    if (tokens.Count > 0)
                    {
                        var result = selection.Results.OrderBy(r => r.Rank).First();
                        stack.CompleteSelection(result.SyntaxType, token);
                        return true;
                    }
                    else
                    {
                        return stack.TriggerSelectionFailure(token);
                    }
                }
            }
            else
            {
                // Reached when the stack does not begin with StartOfFile.
                throw new ClassSelectionException(token, "token " + la + " was not handled.");
            }
        }
    }
}
