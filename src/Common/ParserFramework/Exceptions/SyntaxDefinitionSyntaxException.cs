/*
 * Parser exception for malformed syntax definitions, with or without the location of the offending
 * token.
 */
using System;

using Common.Tokens;

namespace Common.ParserFramework.Exceptions
{
    [Serializable]
    public class SyntaxDefinitionSyntaxException : ParserException
    {
        public SyntaxDefinitionSyntaxException(string message)
            : base(message)
        {
        }

        public SyntaxDefinitionSyntaxException(Token token, string message)
            : base(token.Location, message)
        { }
    }
}
