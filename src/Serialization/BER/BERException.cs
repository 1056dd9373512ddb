/*
 * Exception type thrown across the BER code for encoding, parsing and validation failures, with an
 * optional inner exception.
 */
using System;

namespace Serialization.BER
{
    public class BERException : System.Exception
    {
        public BERException(string message, System.Exception inner = null)
            : base(message, inner)
        {
        }
    }
}
