using System.Collections.Generic;

namespace Common.Tokens
{
    /// <summary>
    /// Words joined by separators with no space between.
    /// </summary>
    public abstract class SeparatedString : Composite
    {
        protected SeparatedString(string value, IEnumerable<Token> elements)
            : base(value, elements)
        {
        }
    }
}
