/*
 * Reduction rule that builds a CodedURL from string, dash, colon and path-separator tokens on the
 * stack top.
 */
namespace Communication.Server.DAV.Conditions.Rules;

using Common;
using Common.ParserFramework;
using Common.Tokens;
using Elements;

internal class CodedURLReductionRule: ReductionRule
{
    public override bool Apply(ReductionStack s, object la)
    {
        var ret = true;

        // Two strings, or a string followed by a colon, start a new CodedURL whose text is the two
        // token values joined.
        if (s.MatchRight(Pattern1) || s.MatchRight(Pattern2))
        {
            s.Replace(2, new CodedURL(s.Get<Token>(-2)).Extend(s.Get<Token>(-1)));
        }
        else if (s.MatchRight(Pattern3))
        {
            s.Replace(2, s.Get<CodedURL>(-2).Extend(s.Get<Token>(-1)));
        }
        else if (la is AngleBracketRight
            && s.MatchRight(Pattern4))
        {
            // A lone string is reduced only when '>' follows. This leaves a string inside square
            // brackets as a GeneralString, which EntityTagReductionRule needs in order to match.
            s.Replace(1, new CodedURL(s.Get<Token>(-1)));
        }
        else if (s.MatchRight(Pattern5))
        {
            // A separator below a CodedURL is folded into its front, so separators that come
            // before the text still end up part of the URL.
            s.Replace(2, s.Get<CodedURL>(-1).Prepend(s.Get<Token>(-2)));
        }
        else
        {
            ret = false;
        }

        return ret;
    }

    private static Predicate[] Pattern1 =[
        PredicateFactory.ClassType(typeof(GeneralString)),
        PredicateFactory.ClassType(typeof(GeneralString)),
        ];

    private static Predicate[] Pattern2 =[
        PredicateFactory.ClassType(typeof(GeneralString)),
        PredicateFactory.ClassType(typeof(SimpleColonSeparator)),
        ];

    private static Predicate[] Pattern3 =[
        PredicateFactory.ClassType(typeof(CodedURL)),
        PredicateFactory.ClassTypes([
            typeof(GeneralString),
            typeof(DashSeparator),
            typeof(SimpleColonSeparator),
            ]),
        ];

    private static Predicate[] Pattern4 =[
        PredicateFactory.ClassType(typeof(GeneralString)),
        ];

    private static Predicate[] Pattern5 =[
        PredicateFactory.ClassTypes([
            typeof(PathSeparator),
            typeof(DashSeparator),
            typeof(SimpleColonSeparator),
        ]),
        PredicateFactory.ClassType(typeof(CodedURL)),
        ];
}
