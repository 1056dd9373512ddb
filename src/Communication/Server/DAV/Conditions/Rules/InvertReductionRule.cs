/*
 * Wraps a simple element in Invert when the identifier "not" sits directly below it.
 */
namespace Communication.Server.DAV.Conditions.Rules;

using Common.ParserFramework;
using Common.Tokens;
using Elements;

internal class InvertReductionRule: ReductionRule
{
    public override bool Apply(ReductionStack s, object la)
    {
        // Guards against indexing below the stack bottom before reading positions -2 and -1.
        if (s.Count < 2)
        {
            return false;
        }

        if (!s.TryGet<Identifier>(-2, out var identifier)
            || !identifier.Match("not"))
        {
            return false;
        }

        if (!s.TryGet<SimpleConditionListElement>(-1, out var value))
        {
            return false;
        }

        // An Invert is itself a SimpleConditionListElement, so it can be inverted again or added
        // to a list like any other leaf.
        s.Replace(2, new Invert(value));
        return true;
    }
}
