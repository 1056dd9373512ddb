/*
 * Abstract base for parser exceptions. It can carry the token location where the error arose and
 * error hints that derived classes fill in.
 */
using System;

using Common.Tokenization;

namespace Common.ParserFramework.Exceptions
{
    [Serializable]
    public abstract class ParserException : Exception
    {
        /// <summary>
        /// Null when a constructor without a location is used, or when a null location is passed.
        /// </summary>
        public ITokenLocation Location { get; }
        /// <summary>
        /// Only derived classes can set it; it stays null unless they assign it.
        /// </summary>
        public ProductionErrorHint[] Hints { get; protected set; }

        public ParserException(string message)
            : base(message)
        {
        }

        public ParserException(string message, Exception innerex)
            : base(message, innerex)
        {
        }

        public ParserException(ITokenLocation location, string message)
            : base(message)
        {
            Location = location;
        }

        public ParserException(ITokenLocation location, string message, Exception innerex)
            : base(message, innerex)
        {
            Location = location;
        }
    }
}
