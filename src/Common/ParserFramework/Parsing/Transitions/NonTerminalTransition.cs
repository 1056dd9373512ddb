/*
 * Transition for an external prefix, with priority 2. It matches a non-null lookahead whose
 * runtime type is the prefix's class type or derives from it.
 */
using Common.ParserFramework.Syntax;
using Common.ParserFramework.Syntax.Prefixes;

namespace Common.ParserFramework.Parsing.Transitions
{
    internal class NonTerminalTransition : Transition
    {
        public override int Priority => 2;

        /// <summary>
        /// Kept typed as ExternalPrefix so Match can read ClassType without a cast.
        /// </summary>
        ExternalPrefix _external;

        public NonTerminalTransition(ExternalPrefix prefix, ProductionReductionRule rule)
            : base(prefix, rule)
        {
            _external = prefix;
        }

        public override bool Match(object la)
        {
            return (la != null && _external.ClassType.IsAssignableFrom(la.GetType()));
        }
    }
}
