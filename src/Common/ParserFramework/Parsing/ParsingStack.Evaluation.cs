/*
 * Part of ParsingStack that holds the state rule actions and production rules read and write: the
 * delimited flag, the current result and argument, and the tokenizer rule set. It runs rule
 * actions against the current Result through a StatementEvaluator created on first use. It also
 * seeds the stack with the table's starting state and lists the elements of stack frames from the
 * top down.
 */
using System.Collections.Generic;
using System.Linq;

using Common.ParserFramework.Abstract;
using Common.ParserFramework.Exceptions;
using Common.ParserFramework.Syntax;
using Common.Tokenization;
using Common.Tokens;

namespace Common.ParserFramework.Parsing
{
    internal partial class ParsingStack : SyntaxReductionStack
    {
        /// <summary>
        /// When true, ConfigureTable uses the table's Initial and Final states instead of Start and
        /// Stop.
        /// </summary>
        public bool IsDelimited { get; set; }
        public object Result { get; set; }
        public object Argument { get; set; }
        public object TokenizerRuleSet { get; set; }
        public void Evaluate(RuleAction ra)
        {
            if (null == _evaluator)
            {
                // Created on first use and reused for every later action on this stack.
                _evaluator = new StatementEvaluator(this);
            }
            _evaluator.Evaluate(ra, Result);
        }

        void ConfigureTable()
        {
            // A table must be assigned first. The starting state becomes the first frame, and
            // _stop records the matching end state.
            if (null == _table) throw new System.InvalidOperationException();
            int start = IsDelimited ? _table.Initial : _table.Start;
            _stop = IsDelimited ? _table.Final : _table.Stop;
            var state = new StackEntry(start);
            Push(state);
        }

        /// <summary>
        /// Yields each frame's elements newest first, from the frame at stackpointer down to the
        /// bottom of the stack. Example: a top frame [c] above a frame [a, b] yields c, b, a.
        /// </summary>
        public IEnumerable<object> EnumerateStates(int stackpointer = -1)
        {
            if (Count + stackpointer < 0) yield break;
            var state = Get<StackEntry>(stackpointer);
            foreach (var item in state.Elements.Reverse())
            {
                yield return item;
            }
            foreach (var item in EnumerateStates(stackpointer - 1))
            {
                yield return item;
            }
            yield break;
        }
    }
}
