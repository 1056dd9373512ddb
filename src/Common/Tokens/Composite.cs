using System.Collections.Generic;
using System.Linq;

namespace Common.Tokens
{
    /// <summary>
    /// A string read as a sequence of other tokens, for example a dashed word or a quoted string.
    /// </summary>
    public abstract class Composite : GeneralString
    {
        protected Composite(string value, IEnumerable<Token> elements)
            : base(value)
        {
            Elements = elements.ToArray();
        }

        /// <summary>
        /// The tokens this one was read from, delimiters such as quotes and dashes included.
        /// </summary>
        public IEnumerable<Token> Elements { get; }
    }
}
