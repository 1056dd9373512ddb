using System.Collections.Generic;
using System.Linq;

namespace Common.Tokens
{
    /// <summary>
    /// An e-mail address, for example "someone@example.com".
    /// </summary>
    public class EmailAddress : InternetString
    {
        public EmailAddress(IEnumerable<Token> elements)
            : base(string.Concat(elements.Select(e => e.Value)), elements)
        {
        }
    }
}
