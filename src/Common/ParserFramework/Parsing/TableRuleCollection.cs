/*
 * Adapts a Table to the reduction-rule interface and yields exactly one rule per request, chosen
 * from the top stack entry's state and the look-ahead.
 */
using Common.ParserFramework.Abstract;
using System.Collections.Generic;

namespace Common.ParserFramework.Parsing {
    internal class TableRuleCollection : ReductionRuleCollection {
        public ITable Table { get; }

        public TableRuleCollection(ITable table) {
            this.Table = table;
        }

        public override IEnumerable<ReductionRule> Select(ReductionStack stack, object? lookahead) {
            var token = lookahead;
            var top = stack.Get<StackEntry>(-1);

            var transition = Table.SelectTransition(top.S, token);
            if (transition != null) {
                // A rule that eats the look-ahead calls EndReduce(false) on the stack before it is
                // yielded, and a null transition yields an error rule naming the state.
                if (transition.Rule.Eat)
                    stack.EndReduce(false);
                yield return (ReductionRule) transition.Rule;
            } else {
                yield return new ErrorReductionRule("state " + top.S + " no transition for look-ahead " + lookahead + ".");
            }
        }
    }
}
