using System.Collections.Generic;

namespace Common.Tokens
{
    /// <summary>
    /// A string between double quotes.
    /// </summary>
    public class DoubleQuotedString : QuotedString
    {
        public DoubleQuotedString(string value, IEnumerable<Token> elements)
            : base(value, elements)
        {
        }
    }
}
