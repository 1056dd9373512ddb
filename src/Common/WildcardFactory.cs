using System.Linq;
using System.Text.RegularExpressions;

namespace Common
{
    /// <summary>
    /// Turns wildcard patterns ('*' any run of characters, '?' one character) into regular
    /// expressions that match a whole name, ignoring case.
    /// </summary>
    public static class WildcardFactory
    {
        public static Regex BuildWildcards(string pattern)
        {
            return new Regex("^" + ToExpression(pattern) + "$", RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// A list of patterns separated by ';' matches a name that any of them matches.
        /// </summary>
        public static Regex BuildWildcardsFromList(string list)
        {
            var patterns = list.Split(';').Select(e => e.Trim()).Where(e => e.Length != 0).Select(ToExpression);
            return new Regex("^(" + string.Join("|", patterns) + ")$", RegexOptions.IgnoreCase);
        }

        static string ToExpression(string pattern)
        {
            return Regex.Escape(pattern).Replace(@"\*", ".*").Replace(@"\?", ".");
        }
    }
}
