/*
 * Holds the compiled state table for one production: an array of parsing states addressed by
 * index, plus the indexes of the initial, start, stop and final states. The rule collection asks
 * it for a transition from the top entry's state and the look-ahead, and ToDebugString dumps the
 * same data for tracing.
 */
using Common.ParserFramework.Abstract;
using Common.ParserFramework.Exceptions;
using Common.ParserFramework.Parsing.Transitions;
using Common.ParserFramework.Syntax.Productions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Common.ParserFramework.Parsing {
    internal class Table : ITable, ITableData {
        private readonly ParsingState[] _states;
        public Syntax.Production MainProduction { get; private set; }
        public int Initial { get; private set; }
        public int Final { get; private set; }
        public int Start { get; private set; }
        public int Stop { get; private set; }
        public IParsingState this[int index] { get { return _states[index]; } }

        IParsingState[] ITableData.ParsingStates { get { return _states; } }

        public Table(IEnumerable<ParsingState> states, ProductionStates ps) {
            this.MainProduction = ps.P;
            // Initial and Final are -1 when the production states lack them, while Start and Stop
            // are always read from ps.
            this.Initial = ps.Initial == null ? -1 : ps.Initial.Index;
            this.Final = ps.Final == null ? -1 : ps.Final.Index;
            this.Start = ps.Start.Index;
            this.Stop = ps.Stop.Index;
            this._states = states.ToArray();
        }

        public string ToDebugString() {
            StringBuilder sb = new StringBuilder();

            sb.AppendFormat("production {0} '{1}'", MainProduction.ID, MainProduction.ToText());
            sb.AppendLine();

            if (MainProduction is OuterProduction outp && outp.Definition != null) {
                sb.AppendFormat("definition {0}", outp.Definition);
                sb.AppendLine();
            }

            sb.AppendFormat("initial {0} start {1} stop {2} final {3}", Initial, Start, Stop, Final);
            sb.AppendLine();

            foreach (var state in _states) {
                sb.AppendFormat("state {0,-30} {1}", state.Index, state.Rule);
                sb.AppendLine();

                foreach (var transition in state.Transitions) {
                    // Each transition line shows its tag, priority, class name without the
                    // Transition suffix, and rule.
                    string tkind = transition.GetType().Name.TrimSuffix("Transition");

                    sb.AppendFormat("      {0,-28} {1} {2,-20} {3}", transition.Tag, transition.Priority, tkind, transition.Rule);
                    sb.AppendLine();
                }

                sb.AppendLine();
            }

            return sb.ToString();
        }

        /// <summary>
        /// Select a production transition according the state's matching predicate. If
        /// no transition exactly matches, the state's default transition is selected.
        /// If multiple transitions are matched, the first one is selected unless the first
        /// two share the same priority, in which case two terminal transitions are
        /// ordered by predicate specificity.
        /// </summary>
        public ITransition SelectTransition(int sindex, object? lookahead) {
            var state = _states[sindex];
            // The Where query is lazy, so Match runs again for Count, First and the enumerator; it
            // must give the same answer each time for the selection to stay consistent.
            var selected = state.Transitions.Where(t => t.Match(lookahead));

            var count = selected.Count();
            // No match falls back to the state's default transition, and TableRuleCollection turns
            // a null result into an error rule.
            if (count == 0)
                return state.DefaultTransition;
            else if (count == 1)
                return selected.First();
            else {
                var e = selected.GetEnumerator();

                e.MoveNext();
                var transition = e.Current;
                // Only the first two matches are compared, and later matches are never chosen;
                // when their priorities differ, the first match wins whichever priority is higher.
                e.MoveNext();

                // if priority is tied
                if (e.Current.Priority == transition.Priority) {
                    if (transition is TerminalTransition && e.Current is TerminalTransition) {
                        var ta = (TerminalTransition) transition;
                        var tb = (TerminalTransition) e.Current;

                        // On a tie between two terminal transitions, a positive predicate
                        // comparison for this look-ahead picks the second, and zero or negative
                        // keeps the first. A tie involving any other transition kind throws.
                        int result = PredicateComparer.ComparePredicates(lookahead, new Type[] { ta.Head.Predicate, tb.Head.Predicate });

                        if (result > 0)
                            transition = e.Current;
                    } else {
                        throw new Exception("E3336-01: unexpected ambigous transition for token '" + lookahead + "' in state " + state + ".");
                    }
                }

                return transition;
            }
        }
    }
}
