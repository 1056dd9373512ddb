/*
 * Serializable parser exception built from a message alone, with no location.
 */
using System;

namespace Common.ParserFramework.Exceptions
{
    [Serializable]
    public class InaccesibleProductionException : ParserException
    {
        public InaccesibleProductionException(string message) : base(message)
        {
        }
    }
}
