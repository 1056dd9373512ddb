/*
 * Parser exception for syntax parsing errors. The constructors that take a token accept null, in
 * which case Location stays null.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Common.ParserFramework.Abstract;
using Common.Tokens;

namespace Common.ParserFramework.Exceptions
{
    [Serializable]
    public class SyntaxParsingException : ParserException
    {
        public SyntaxParsingException(Token token, string message, Exception inner)
            : base(token?.Location, message, inner)
        { }

        public SyntaxParsingException(Token token, string message)
            : base(token?.Location, message)
        { }

        /// <summary>
        /// Each prefix's tag becomes one error hint, in the order given. The prefixes sequence must
        /// not be null, since Select is called on it directly.
        /// </summary>
        internal SyntaxParsingException(Token token, string message, IEnumerable<IPrefix> prefixes)
            : base(token?.Location, message)
        {
            Hints = prefixes.Select(p => new ProductionErrorHint(p.Tag)).ToArray();
        }

        public SyntaxParsingException(string message)
            : base(message)
        {
        }
    }
}
