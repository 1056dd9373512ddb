/*
 * Decides from the lookahead and a production rule whether a dispatcher transition should apply:
 * non-tokens never qualify, end-of-file, semicolon and closing bracket never do, identifiers
 * always do, and any other token depends on the rule's syntax type.
 */
using Common.ParserFramework.Abstract;
using Common.Tokens;

namespace Common.ParserFramework.Parsing
{
    internal static class DispatchApplicator
    {
        public static bool Match(object la, IProductionRule rule)
        {
            // change 3336-02: don't apply dispatcher to trivial tokens
            if (la is Token)
            {
                if (la is EndOfFile || la is Tokens.Semicolon)
                {
                    return false;
                }
                else if (la is Tokens.Identifier)
                {
                    return true;
                }
                else if (la is Tokens.Semicolon || la is Tokens.BracketClose)
                {
                    return false;
                }
                else
                {
                    // A rule with no syntax type, or with exactly one, accepts the token; a rule
                    // with two or more types, such as a dispatcher over several classes, rejects
                    // it.
                    if (rule.SyntaxType is null)
                    {
                        return true;
                    }
                    else if (rule.SyntaxType.Count == 1)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            else
            {
                return false;
            }
        }
    }
}
