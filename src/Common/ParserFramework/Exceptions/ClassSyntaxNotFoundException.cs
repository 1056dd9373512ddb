/*
 * Serializable parser exception holding only a message, with no location or hints.
 */
using System;

namespace Common.ParserFramework.Exceptions
{
    [Serializable]
    public class ClassSyntaxNotFoundException : ParserException
    {
        public ClassSyntaxNotFoundException(string message)
            : base(message) { }
    }
}
