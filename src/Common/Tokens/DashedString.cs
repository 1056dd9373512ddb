using System.Collections.Generic;
using System.Linq;

namespace Common.Tokens
{
    /// <summary>
    /// Words joined by dashes with no space between, for example "quoted-string".
    /// </summary>
    public class DashedString : SeparatedString
    {
        public DashedString(IEnumerable<Token> elements)
            : base(string.Concat(elements.Select(e => e.Value)), elements)
        {
        }

        /// <summary>
        /// The words without the dashes.
        /// </summary>
        public IEnumerable<Token> Values
        {
            get { return Elements.Where(e => !(e is DashSeparator)); }
        }
    }
}
