/*
 * Groups simple elements into a SimpleConditionList.
 */
namespace Communication.Server.DAV.Conditions.Rules;

using Common;
using Common.ParserFramework;
using Common.Tokens;
using Elements;

internal class ConditionListReductionRule: ReductionRule
{
    public override bool Apply(ReductionStack s, object la)
    {
        // When a list already sits below the element, the element is appended to that list; this
        // case is tested first.
        if (s.MatchRight(Pattern1))
        {
            s.Replace(2, s.Get<SimpleConditionList>(-2).Extend(s.Get<ConditionListElement>(-1)));
            return true;
        }
        else if (s.MatchRight(Pattern2))
        {
            // Replaces only the element, leaving '(' on the stack for NoTagListReductionRule to
            // consume once ')' arrives.
            s.Replace(1, new SimpleConditionList(s.Get<ConditionListElement>(-1)));
            return true;
        }
        else
        {
            return false;
        }
    }

    private static Predicate[] Pattern1 =[
        PredicateFactory.ClassType(typeof(SimpleConditionList)),
        PredicateFactory.ClassType(typeof(SimpleConditionListElement)),
        ];

    private static Predicate[] Pattern2 =[
        PredicateFactory.ClassType(typeof(ParenthesisLeft)),
        PredicateFactory.ClassType(typeof(SimpleConditionListElement)),
        ];
}
