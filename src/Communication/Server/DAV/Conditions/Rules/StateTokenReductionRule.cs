/*
 * Turns a bracketed CodedURL into a StateToken.
 */
namespace Communication.Server.DAV.Conditions.Rules;

using Common;
using Common.ParserFramework;
using Common.Tokens;
using Elements;

internal class StateTokenReductionRule: ReductionRule
{
    public override bool Apply(ReductionStack s, object la)
    {
        // Consumes '<', the URL and '>'; the '>' is the lookahead that let CodedURLReductionRule
        // reduce a lone string.
        if (s.MatchRight(Pattern))
        {
            s.Replace(3, new StateToken(s.Get<CodedURL>(-2)));
            return true;
        }
        else
        {
            return false;
        }
    }

    private static Predicate[] Pattern =[
        PredicateFactory.ClassType(typeof(AngleBracketLeft)),
        PredicateFactory.ClassType(typeof(CodedURL)),
        PredicateFactory.ClassType(typeof(AngleBracketRight)),
        ];
}
