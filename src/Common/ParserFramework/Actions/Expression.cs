/*
 * Empty syntax node for rule actions that derives from RuleActionSyntax and holds no state of its
 * own.
 */
using Common.ParserFramework.Parsing;

namespace Common.ParserFramework.Actions
{
    internal class Expression : RuleActionSyntax
    {
        public Expression()
        {
        }
    }
}
