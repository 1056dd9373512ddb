using System.Collections.Generic;

namespace Common.Tokens
{
    /// <summary>
    /// An Internet address: an e-mail address or a URL.
    /// </summary>
    public abstract class InternetString : Composite
    {
        protected InternetString(string value, IEnumerable<Token> elements)
            : base(value, elements)
        {
        }
    }
}
