/*
 * Binds untagged lists to a resource state token, or turns a parenthesised state token into an
 * untagged list.
 */
namespace Communication.Server.DAV.Conditions.Rules;

using Common;
using Common.ParserFramework;
using Common.Tokens;
using Elements;

internal class TaggedListReductionRule: ReductionRule
{
    public override bool Apply(ReductionStack s, object la)
    {
        if (s.MatchRight(Pattern1))
        {
            // A state token directly followed by a NoTagList becomes the resource of a new
            // TaggedList that holds that list's simple lists.
            s.Replace(2, new TaggedList(s.Get<StateToken>(-2)).Extend(s.Get<NoTagList>(-1)));
            return true;
        }
        else if (s.MatchRight(Pattern2))
        {
            // Each further NoTagList after a TaggedList is appended to it.
            s.Replace(2, s.Get<TaggedList>(-2).Extend(s.Get<NoTagList>(-1)));
            return true;
        }
        else if (s.MatchRight(Pattern3))
        {
            // "(<token>)" becomes a NoTagList with a one-element SimpleConditionList, so it acts
            // as a condition rather than a resource tag.
            s.Replace(3, new NoTagList(new SimpleConditionList(s.Get<StateToken>(-2))));
            return true;
        }
        else
        {
            return false;
        }
    }

    private static Predicate[] Pattern1 =[
        PredicateFactory.ClassType(typeof(StateToken)),
        PredicateFactory.ClassType(typeof(NoTagList)),
        ];

    private static Predicate[] Pattern2 =[
        PredicateFactory.ClassType(typeof(TaggedList)),
        PredicateFactory.ClassType(typeof(NoTagList)),
        ];

    private static Predicate[] Pattern3 =[
        PredicateFactory.ClassType(typeof(ParenthesisLeft)),
        PredicateFactory.ClassType(typeof(StateToken)),
        PredicateFactory.ClassType(typeof(ParenthesisRight)),
        ];
}
