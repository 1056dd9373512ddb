/*
 * Transition that matches only tokens its head prefix accepts. A head whose Value is null gets
 * priority 1, and a head with a value gets priority 0, so the two kinds rank differently.
 */
using Common.ParserFramework.Abstract;
using Common.ParserFramework.Syntax;
using Common.Tokens;

namespace Common.ParserFramework.Parsing.Transitions
{
    internal sealed class TerminalTransition : Transition
    {
        public override int Priority
        {
            get
            {
                return Head.Value == null ? 1 : 0;
            }
        }

        public TerminalTransition(Prefix head, ProductionReductionRule rule)
            : base(head, rule)
        {
        }

        public override bool Match(object la)
        {
            // A null lookahead or a non-token value fails the type pattern and never matches.
            if (!(la is Token token) || !Head.Match(token)) return false;
            return true;
        }
    }
}
