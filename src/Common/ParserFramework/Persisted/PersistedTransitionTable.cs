/*
 * Parse table read from persisted states: it maps an index to a state and, for a given state and
 * lookahead, selects the transition to follow, optionally logging each choice.
 */
using Common.ParserFramework.Abstract;
using Common.ParserFramework.Parsing;
using System;
using System.Linq;

namespace Common.ParserFramework.Persisted
{
    internal class PersistedTransitionTable : ITable
    {
        /// <summary>
        /// Indexes straight into States, which must be assigned before use.
        /// </summary>
        public IParsingState this[int index] => this.States[index];

        public Type BaseType { get; }

        public int Initial { get; set; }

        public int Final { get; set; }

        public int Start { get; set; }

        public int Stop { get; set; }

        internal PersistedParsingState[]? States { get; set; }
        public bool Verbose = false;

        public PersistedTransitionTable(Type type)
        {
            this.BaseType = type;
        }

        public ITransition SelectTransition(int sindex, object lookahead)
        {
            var state = this[sindex];
            var candidate = state.Transitions.Where(e => e.Match(lookahead)).ToArray();

            ITransition result;
            // With no match, the result falls back to the state's default transition, which may be
            // null.
            if (candidate.Length == 0)
            {
                result = state.DefaultTransition;
            }
            else if (1 == candidate.Length)
            {
                result = candidate.First();
            }
            else
            {
                // select transition with match most specific type
                var first = candidate[0];
                // Only the first two matches are compared: with differing priorities the first in
                // the state's order wins, two terminal matches of equal priority are split by the
                // more specific predicate type, and any other equal-priority pair throws.
                var second = candidate[1];
                if (second.Priority == first.Priority)
                {
                    if (first.Kind == TransitionKind.Terminal && second.Kind == TransitionKind.Terminal)
                    {
                        // ComparePredicates returns 1 when the second predicate type is nearer in
                        // the lookahead's base-class chain, so the second transition is taken.
                        if (PredicateComparer.ComparePredicates(lookahead, first.Predicate, second.Predicate) > 0)
                        {
                            first = second;
                        }
                    }
                    else
                    {
                        throw new Exception("E3336-01: unexpected ambigous transition for token '"
                            + lookahead?.ToString() + "' in state " + state?.ToString() + ".");
                    }
                }
                result = first;
            }

            if (this.Verbose)
            {
                // Trace flags are E for eat, C for create, - for pop and + for push, with a blank
                // for each unset flag; e.g. an eating rule that pushes shows "E  +".
                Common.Log.CreateDebug()
                    .WithSeverity(LogSeverity.Trace)
                    .WithHeader("M3349-03: state {0,3} flags {1} using [{2,-16}] {3} ", sindex, 
                        (result.Rule.Eat ? "E" : " ") + (result.Rule.IsCreate ? "C" : " ") 
                        + (0 < result.Rule.PopCount ? "-" : " ") + (0 < result.Rule.SPush ? "+" : " "), 
                        result.GetKind(), lookahead).Submit();
            }
            return result;
        }
    }
}
