/*
 * Serializable parser exception that carries only a message.
 */
using System;

using Common.Tokens;

namespace Common.ParserFramework.Exceptions
{
    [Serializable]
    public class TableGeneratorException : ParserException
    {
        public TableGeneratorException(string message)
            : base(message)
        { }
    }
}
