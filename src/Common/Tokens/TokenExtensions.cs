using System.Collections.Generic;
using System.Linq;

namespace Common.Tokens
{
    public static class TokenExtensions
    {
        /// <summary>
        /// The tokens between a StartOfFile and an EndOfFile, adding either where it is missing.
        /// </summary>
        public static IEnumerable<Token> WithDelimiters(this IEnumerable<Token> tokens)
        {
            var list = tokens.ToList();

            if (!(list.FirstOrDefault() is StartOfFile))
            {
                list.Insert(0, new StartOfFile());
            }

            if (!(list.Last() is EndOfFile))
            {
                list.Add(new EndOfFile());
            }

            return list;
        }

        /// <summary>
        /// The tokens' values joined by single spaces.
        /// </summary>
        public static string ToText(this IEnumerable<Token> tokens)
        {
            return string.Join(" ", tokens.Where(t => !(t is FileDelimiter)).Select(t => t.Value));
        }
    }
}
