/*
 * Turns a bracketed string into an EntityTag.
 */
namespace Communication.Server.DAV.Conditions.Rules;

using Common;
using Common.ParserFramework;
using Common.Tokens;
using Elements;

internal class EntityTagReductionRule: ReductionRule
{
    public override bool Apply(ReductionStack s, object la)
    {
        // All three entries are replaced; only the middle token's value is kept, and the brackets
        // are dropped.
        if (s.MatchRight(Pattern3))
        {
            s.Replace(3, new EntityTag(s.Get<Token>(-2)));
            return true;
        }
        else
        {
            return false;
        }
    }

    private static Predicate[] Pattern3 =[
        PredicateFactory.ClassType(typeof(SquareBracketLeft)),
        PredicateFactory.ClassType(typeof(GeneralString)),
        PredicateFactory.ClassType(typeof(SquareBracketRight)),
        ];
}
