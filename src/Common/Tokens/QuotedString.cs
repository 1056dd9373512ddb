using System.Collections.Generic;

namespace Common.Tokens
{
    /// <summary>
    /// A quoted string: Value is the text between the quotes, Elements the opening quote, the
    /// tokens of that text and the closing quote.
    /// </summary>
    public abstract class QuotedString : Composite
    {
        protected QuotedString(string value, IEnumerable<Token> elements)
            : base(value, elements)
        {
        }
    }
}
