/*
 * Applies one table-driven production step to a parsing stack. First, when Eat is set, the top
 * StackEntry frame consumes the lookahead: a token is added to the frame, and any other value
 * becomes the frame's argument. The frame then takes the rule's key, and each rule action runs
 * through the stack's evaluator. With PopCount zero, the rule may create the result object,
 * replace the frame with a successor state, push a new state, or hand a nested syntax type to the
 * stack. Otherwise it pops frames and merges the popped frame into the one below, or ends the
 * production when only one entry is left.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Common.ParserFramework.Abstract;
using Common.ParserFramework.Exceptions;
using Common.ParserFramework.Syntax;
using Common.Tokens;

namespace Common.ParserFramework.Parsing
{
    internal abstract class BaseProductionRule : ParsingReductionRule, IProductionRule
    {
        /// <summary>
        /// When set, the key is stamped on the current frame, so CopyToNext and Copy can tell
        /// whether frames collect the same kind of elements.
        /// </summary>
        public string Key { get; protected set; }
        public abstract bool Eat { get; }
        /// <summary>
        /// State of the successor frame that replaces the current one; a negative value means none.
        /// </summary>
        public abstract int SNext { get; }
        /// <summary>
        /// State pushed as a new frame on top of the stack; a negative value means none.
        /// </summary>
        public abstract int SPush { get; }
        /// <summary>
        /// Number of frames to pop; zero selects the in-place branch of Apply.
        /// </summary>
        public abstract int PopCount { get; }
        public abstract bool IsEmpty { get; }
        public abstract IEnumerable<RuleAction> Actions { get; }
        public abstract TypeCollection SyntaxType { get; }
        public abstract bool IsCreate { get; }

        public override bool Apply(ReductionStack s, object la)
        {
            // The cast requires a ParsingStack, and index -1 is the top frame, which every later
            // step works on.
            var stack = (ParsingStack)s;
            var frame = s.Get<StackEntry>(-1);
            var token = la as Token;
            if (Eat)
            {
                if (token != null)
                {
                    frame.AddToken(token);
                }
                else
                {
                    // A lookahead that is not a token is stored as the frame's argument instead of
                    // as an element.
                    frame.SetResult(la, TargetDisposition.argument);
                }
                s.EndReduce();
            }

            if (null != Key)
            {
                frame.Key = Key;
            }

            foreach (var ra in Actions)
            {
                try
                {
                    stack.Evaluate(ra);
                }
                catch (Exception ex)
                {
                    throw new RuleActionEvaluationException(ex);
                }
            }

            if (PopCount == 0)
            {
                // A create rule uses the first type in SyntaxType. If the stack's Argument already
                // has that type, it is reused as the result; otherwise a new instance is built. A
                // result that already exists raises InvalidOperationException.
                if (IsCreate)
                {
                    var type = SyntaxType.Types.First();
                    if (stack.Result == null)
                    {
                        if (stack.Argument != null && type.IsAssignableFrom(stack.Argument.GetType()))
                        {
                            stack.Result = stack.Argument;
                        }
                        else
                        {
                            stack.Result = stack.Parser.CreateInstance(type);
                        }
                    }
                    else
                    {
                        throw new InvalidOperationException();
                    }
                    frame.SetResult(stack.Argument, TargetDisposition.argument);
                }
                // The successor frame replaces the top one; it is built from the old frame and
                // then inherits its collected elements.
                if (SNext >= 0)
                {
                    s.PopRight(1);
                    s.Push(new StackEntry(frame, SNext));
                    CopyToNext(s, frame);
                }
                if (SPush >= 0)
                {
                    s.Push(new StackEntry(SPush));
                }
                // A non-create rule with a syntax type passes that type and the current token to
                // ProcessSyntaxType; the returned value is not used here.
                if (null != SyntaxType && !IsCreate)
                {
                    var res = stack.ProcessSyntaxType(SyntaxType, token);
                    s.EndReduce();
                }
            }
            else
            {
                // With more than one entry, the popped frame's content is merged into the new top.
                // With a single entry, EndOfProduction is called instead.
                if (s.Count > 1)
                {
                    s.PopRight(PopCount);
                    Copy(s, frame);
                }
                else
                {
                    stack.EndOfProduction(token);
                }
            }
            return true;
        }

        /// <summary>
        /// Merges the replaced frame into its successor. With no key on the old frame, or the same
        /// key on both, the elements are pooled flat, plus an EmptyResult marker when the rule is
        /// empty. Different keys nest the whole old frame as one entry. Example: old key null with
        /// elements [a, b] appends a and b; old key x with new key y appends the old frame itself.
        /// </summary>
        void CopyToNext(ReductionStack s, StackEntry previous)
        {
            var temp = s.Get<StackEntry>(-1);
            // are they the same type of collection?
            if (null == previous.Key || temp.Key == previous.Key)
            {
                temp.AddRange(previous.Elements);
                if (IsEmpty)
                {
                    temp.Add(new EmptyResult());
                }
            }
            else
            {
                temp.AddEntry(previous);
            }
        }

        /// <summary>
        /// After a pop, a frame that has a key or a target is nested as one entry in the new top,
        /// and a target of kind result is also passed up. A frame with neither just has its
        /// elements appended.
        /// </summary>
        void Copy(ReductionStack s, StackEntry previous)
        {
            var temp = s.Get<StackEntry>(-1);
            if (null != previous.Key || null != previous.Target)
            {
                temp.AddEntry(previous);
                if (previous.TargetKind == TargetDisposition.result)
                {
                    temp.SetResult(previous.Target, previous.TargetKind);
                }
            }
            else
            {
                temp.AddRange(previous.Elements);
            }
        }
    }
}
