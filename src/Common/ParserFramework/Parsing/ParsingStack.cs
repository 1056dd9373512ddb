/*
 * Holds table-driven parse frames (StackEntry) and checks whether parsing finished in the stop
 * state. ConfigureRules picks the table from the top rule collection and must run before table
 * frames are pushed; from then on Push accepts only StackEntry items. ApplyRule defers to the base
 * reduction logic and traces each rule that applied, along with the stack contents. Validate and
 * IsAtStop both require a single frame whose state equals _stop, and EndOfProduction ends
 * reduction before handing the lookahead back to the parser.
 */
using System;
using System.Linq;
using System.Text;

using Common.ParserFramework.Abstract;
using Common.ParserFramework.Exceptions;
using Common.ParserFramework.Syntax;
using Common.Tokenization;
using Common.Tokens;

namespace Common.ParserFramework.Parsing
{
    internal partial class ParsingStack : SyntaxReductionStack
    {
        public ITable Table => _table;
        /// <summary>
        /// Stays null until ConfigureRules runs; while it is null, Push accepts any object.
        /// </summary>
        private ITable _table;
        private StatementEvaluator _evaluator;
        /// <summary>
        /// The state number a finished parse must rest in, compared by Validate and IsAtStop.
        /// </summary>
        private int _stop;

        public ParsingStack(SyntaxParser parser, ReductionRuleCollection rules)
            : base(parser, rules)
        { }

        void Trace(string format, params object[] args)
        {
            Parser.Trace(format, args);
        }

        public override string ToString()
        {
            // When Top is null, the ?. yields null and the concatenation gives just "PARSING ".
            return "PARSING " + Top?.ToString();
        }

        /// <summary>
        /// Debug dump with one indented line per frame and per element.
        /// </summary>
        public string GetStackDebugString()
        {
            var sb = new StringBuilder();

            foreach (var frame in this)
            {
                GetStackDebugString(sb, frame, 0);
            }
            return sb.ToString();
        }

        void GetStackDebugString(StringBuilder sb, object x, int depth)
        {
            // Three spaces per nesting level, so depth 2 indents by six spaces.
            var indent = new string(' ', 3 * depth);
            var table = Table;
            if (x is StackEntry)
            {
                var s = (StackEntry)x;
                var i = table[s.S];
                var arrow = string.Format(indent + "--> {0}", x);
                // The columns are element count, K when a key is set, T when a target is set, then
                // R or A for the target kind; the fifth placeholder gets null and prints as empty.
                var info = string.Format("{0} {1} {2} {3} {4}", s.Count, s.Key == null ? " " : "K", s.Target == null ? " " : "T",
                    s.TargetKind == TargetDisposition.result ? "R" : s.TargetKind == TargetDisposition.argument ? "A" : " ",
                    null);
                // Padding the frame text to 60 characters keeps the info columns aligned across
                // lines.
                arrow = arrow.PadRight(60);
                sb.AppendLine(arrow + info);

                foreach (var e in s.Elements)
                {
                    GetStackDebugString(sb, e, depth + 1);
                }
            }
            else
            {
                sb.AppendLine(indent + "==> " + x);
            }
        }

        protected override bool ApplyRule(
                    ReductionRule rule, object lookahead)
        {
            if (base.ApplyRule(rule, lookahead))
            {
                // Only rules the base reports as applied are traced; rules that did not apply
                // leave no log line.
                Trace("[ParsingStack_{0:X8}] rule {1,-30} >>> {2,-20} >>> {3}",
                    GetHashCode(), rule, lookahead,
                    this.ToSeparatorList(" "));
                return true;
            }
            return false;
        }

        /// <summary>
        /// Once a table is set, only StackEntry frames may be pushed.
        /// </summary>
        public override void Push(object item)
        {
            if (null != _table)
            {
                if (!(item is StackEntry)) throw new ArgumentException();
            }
            base.Push(item);
        }

        public void EndOfProduction(Token la)
        {
            // Reduction is ended on this stack before the parser is told the production is over.
            EndReduce();
            Parser.EndOfProduction(la);
        }

        /// <summary>
        /// Success means exactly one frame left in the stop state; the result is then Result, not
        /// the frame itself.
        /// </summary>
        public override object Validate()
        {
            if (Count < 1)
            {
                throw new SyntaxParsingException("parsing stack is empty.");
            }
            else
            {
                object result;
                if (Top is SelectClassRule)
                {
                    // With selection rules on top, the bottom item is returned as is, without the
                    // frame or stop-state checks.
                    result = Get<object>(0);
                }
                else
                {
                    if (!Match<StackEntry>(0))
                    {
                        throw new SyntaxParsingException("parsing did not evaluate to an object.");
                    }
                    var entry = Get<StackEntry>(0);
                    // For example, two frames left, or one frame in a state other than _stop,
                    // fails with the parser's current lookahead in the message.
                    if (Count > 1 || entry.S != _stop)
                    {
                        throw new SyntaxParsingException(Parser.LookAhead,
                            "parsing failed near '" + Parser.LookAhead + "'.");
                    }
                    result = Result;
                }
                return result;
            }
        }

        /// <summary>
        /// Count is tested before Get is called, so an empty stack returns false.
        /// </summary>
        public override bool IsAtStop()
        {
            if (Count != 1) return false;
            var test = Get<StackEntry>(0);
            return test.S == _stop;
        }

        /// <summary>
        /// The top rules choose the table; selection rules are refused because they run on a
        /// SelectionStack.
        /// </summary>
        public ParsingStack ConfigureRules()
        {
            var rules = Top;
            switch (rules)
            {
                case ParsingClassRules temp1:
                    // Both table-bearing rule kinds set _table first and then call ConfigureTable.
                    _table = temp1.Table;
                    ConfigureTable();
                    break;

                case SelectClassRule _:
                    throw new InvalidOperationException("E2549-04: SPF class rules not applicable.");

                case TableRuleCollection temp2:
                    _table = temp2.Table;
                    ConfigureTable();
                    break;

                default:
                    throw new NotSupportedException("E2549-05: SPF parsing stack does not support [" + rules + "].");

            }
            // Returning this lets configuration be chained after construction.
            return this;
        }
    }
}
