/*
 * Parser exception for rule actions. It is either located at a token or wraps an inner exception
 * without a location.
 */
using System;

using Common.Tokens;

namespace Common.ParserFramework.Exceptions
{
    [Serializable]
    public class RuleActionException : ParserException
    {
        public RuleActionException(Token token, string message)
            : base(token.Location, message)
        { }

        public RuleActionException(string message, Exception inner)
            : base(message, inner)
        { }
    }
}
