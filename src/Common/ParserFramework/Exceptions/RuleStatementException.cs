/*
 * Plain exception pairing a message with an inner exception; it is not a ParserException.
 */
using System;

namespace Common.ParserFramework.Exceptions
{
    public class RuleStatementException : Exception
    {
        public RuleStatementException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
