/*
 * Reduction stack that chooses a concrete class from the leading identifiers. It starts with a
 * StartOfFile marker, and SelectClassReductionRule calls TryMatch, CompleteSelection or
 * TriggerSelectionFailure on it. TryMatch remembers the last names tried and the last match, so a
 * failure can list those names plus the offending token and offer the candidate results as hints.
 * CompleteSelection rejects abstract types, empties the stack, and passes the type with the first
 * and last matched name tokens to the parser.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using Common.Commands;
using Common.ParserFramework.Exceptions;
using Common.Tokenization;
using Common.Tokens;

namespace Common.ParserFramework.Parsing
{
    internal class SelectionStack : SyntaxReductionStack
    {
        private readonly SelectClassRule _classrules;
        private readonly TypeSelector _selector = null;

        public SelectionStack(SyntaxParser parser, SelectClassRule rules)
            : base(parser, rules)
        {
            _classrules = rules;
            // This is the marker that SelectClassReductionRule expects at the left end of the
            // stack.
            Push(new StartOfFile());
        }

        [Conditional("VERBOSE")]
        void Trace(string format, params object[] args)
        {
            Log.Trace(format, args);
        }

        public override string ToString()
        {
            return "SELECTION (" + Top + ")";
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
        /// A finished selection leaves exactly one SelectionResult. Anything else is reported as a
        /// selection failure, which throws, so the final line runs only when a result was found.
        /// </summary>
        public override object Validate()
        {
            SelectionResult result = null;
            if (Count == 1)
            {
                TryGet<SelectionResult>(0, out result);
            }
            if (null == result)
            {
                TriggerSelectionFailure(null);
            }
            return result.Value;
        }

        /// <summary>
        /// Always false, so this stack never signals a stop through IsAtStop.
        /// </summary>
        public override bool IsAtStop()
        {
            return false;
        }

        Token[] _lastnames = null;
        Commands.CommandSelection _lastmatch = null;

        public override void Push(object item)
        {
            base.Push(item);
        }

        public Commands.CommandSelection TryMatch(IEnumerable<Token> names)
        {
            // The names are copied to an array, so the failure message lists exactly the tokens
            // that were matched.
            _lastnames = names.ToArray();
            _lastmatch = _classrules.TryMatch(names, _selector);
            return _lastmatch;
        }

        public void PushResult(object result)
        {
            Push(new SelectionResult(result));
        }

        /// <summary>
        /// Always throws; the bool return type only lets callers write return
        /// TriggerSelectionFailure(token). It needs an earlier TryMatch, because it reads both the
        /// remembered names and the remembered match.
        /// </summary>
        public bool TriggerSelectionFailure(Token token)
        {
            var args = new List<Token>(_lastnames);
            if (null != token)
            {
                args.Add(token);
            }
            string msg = "E2052-06: failed to select class";
            // The nearest result of the enclosing parse, if there is one, is named in the message
            // for context.
            var result = Parser.GetNearestResult();
            if (null != result)
            {
                msg += " while parsing [" + result.GetType().Name + "]";
            }
            msg += " from arguments " + args.ToSeparatorList(" ").Quote() + ".";
            throw new ClassSelectionException(Parser.LookAhead, msg, _lastmatch.Results);
        }

        public void CompleteSelection(Type type, Token tokentopass)
        {
            if (type.IsAbstract)
            {
                throw new ArgumentException("Cannot select an abstract type.");
            }
            // Clearing first leaves nothing of the selection on this stack when the parser takes
            // over.
            Clear();
            EndReduce();
            var tokens = _lastnames?.ToArray();
            // Example: the names show items pass show as the first token and items as the last. An
            // empty name list passes null for both.
            Parser.CompleteSelection(type, tokentopass, tokens?.FirstOrDefault(), tokens?.LastOrDefault());
        }
    }
}
