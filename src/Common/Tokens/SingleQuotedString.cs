using System.Collections.Generic;

namespace Common.Tokens
{
    /// <summary>
    /// A string between single quotes.
    /// </summary>
    public class SingleQuotedString : QuotedString
    {
        public SingleQuotedString(string value, IEnumerable<Token> elements)
            : base(value, elements)
        {
        }
    }
}
