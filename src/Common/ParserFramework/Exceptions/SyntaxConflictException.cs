/*
 * Serializable parser exception carrying only a message, without location or hints.
 */
using System;

namespace Common.ParserFramework.Exceptions
{
    [Serializable]
    public class SyntaxConflictException : ParserException
    {
        public SyntaxConflictException(string message)
            : base(message)
        {
        }
    }
}
