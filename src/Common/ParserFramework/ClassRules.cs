/*
 * Abstract rule-collection base that adds only a protected constructor to ReductionRuleCollection.
 */
using Common.ParserFramework.Parsing;
using Common.ParserFramework.Exceptions;

namespace Common.ParserFramework
{
    internal abstract class ClassRules : ReductionRuleCollection
    {
        protected ClassRules()
        {
        }
    }
}
