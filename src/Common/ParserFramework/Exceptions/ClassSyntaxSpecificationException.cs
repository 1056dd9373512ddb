/*
 * Wraps a syntax-definition error for a class. It keeps the inner exception's location and names
 * the class in its own message.
 */
using System;

using Common.Tokens;

namespace Common.ParserFramework.Exceptions
{
    public class ClassSyntaxSpecificationException : ParserException
    {
        public ClassSyntaxSpecificationException(Type classtype, SyntaxDefinitionSyntaxException ex)
            : base(ex.Location, "E2139-24: class [" + classtype.Name + "] malformed syntax specification.", ex)
        {
        }
    }
}
