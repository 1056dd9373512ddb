/*
 * Abstract base for the reduction rules of the syntax parsing stacks; it adds nothing to
 * ReductionRule.
 */
namespace Common.ParserFramework.Parsing
{
    internal abstract class ParsingReductionRule : ReductionRule
    {
        protected ParsingReductionRule()
        {
        }
    }
}
