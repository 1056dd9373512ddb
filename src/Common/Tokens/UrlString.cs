using System.Collections.Generic;
using System.Linq;

namespace Common.Tokens
{
    /// <summary>
    /// A URL, for example "https://www.example.com/a?b=c".
    /// </summary>
    public class UrlString : InternetString
    {
        public UrlString(IEnumerable<Token> elements)
            : base(string.Concat(elements.Select(e => e.Value)), elements)
        {
        }
    }
}
