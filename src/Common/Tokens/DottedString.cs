using System.Collections.Generic;
using System.Linq;

namespace Common.Tokens
{
    /// <summary>
    /// Words joined by dots with no space between, for example "www.example.com".
    /// </summary>
    public class DottedString : SeparatedString
    {
        public DottedString(IEnumerable<Token> elements)
            : base(string.Concat(elements.Select(e => e.Value)), elements)
        {
        }
    }
}
