/*
 * Builds and merges untagged top-level lists.
 */
namespace Communication.Server.DAV.Conditions.Rules;

using Common;
using Common.ParserFramework;
using Common.Tokens;
using Elements;

internal class NoTagListReductionRule: ReductionRule
{
    public override bool Apply(ReductionStack s, object la)
    {
        // The sequence '(' list ')' collapses into a NoTagList, and the parentheses are dropped.
        if (s.MatchRight(Pattern1))
        {
            s.Replace(3, new NoTagList(s.Get<SimpleConditionList>(-2)));
            return true;
        }
        else if (s.MatchRight(Pattern2))
        {
            // Adjacent NoTagLists merge into the lower one. For example, "(a) (b)" becomes one
            // NoTagList holding two simple lists.
            s.Replace(2, s.Get<NoTagList>(-2).Extend(s.Get<NoTagList>(-1)));
            return true;
        }
        else
        {
            return false;
        }
    }

    private static Predicate[] Pattern1 =[
        PredicateFactory.ClassType(typeof(ParenthesisLeft)),
        PredicateFactory.ClassType(typeof(SimpleConditionList)),
        PredicateFactory.ClassType(typeof(ParenthesisRight)),
        ];

    private static Predicate[] Pattern2 =[
        PredicateFactory.ClassType(typeof(NoTagList)),
        PredicateFactory.ClassType(typeof(NoTagList)),
        ];
}
