/*
 * Parser exception located at the given token; its message names the type that could not be
 * instantiated, and it wraps the underlying exception.
 */
using System;

using Common.Tokens;

namespace Common.ParserFramework.Exceptions
{
    [Serializable]
    public class ClassCreationException : ParserException
    {
        public ClassCreationException(Token token, Type type, Exception inner)
            : base(token.Location, "unable to create instance of [" + type.Name + "].", inner)
        { }
    }
}
