using System.Collections.Generic;
using System.Linq;

namespace Common.Tokens
{
    /// <summary>
    /// Words joined by slashes with no space between, for example "a/b/c".
    /// </summary>
    public class PathString : SeparatedString
    {
        public PathString(IEnumerable<Token> elements)
            : base(string.Concat(elements.Select(e => e.Value)), elements)
        {
        }
    }
}
