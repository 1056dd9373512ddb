/*
 * Serializable parser exception that carries only a message, with no token location or hints.
 */
using System;

using Common.ParserFramework.Parsing;

namespace Common.ParserFramework.Exceptions
{
    [Serializable]
    public class ActionMethodNotFoundException : ParserException
    {
        public ActionMethodNotFoundException(string message)
            : base(message) { }
    }
}
