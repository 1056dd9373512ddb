using System.Linq;
using System.Text.RegularExpressions;

namespace Common
{
    /// <summary>
    /// Turns file-name wildcards ("*" any run of characters, "?" one character) into a regular
    /// expression that matches the whole text, ignoring case.
    /// </summary>
    public static class WildcardFactory
    {
        public static Regex BuildWildcards(string wildcard)
        {
            return new Regex("^" + ToPattern(wildcard) + "$", RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// A list separates its wildcards by ";", e.g. "*.html;*.xml"; the text matches if any of
        /// them matches. Empty entries are skipped.
        /// </summary>
        public static Regex BuildWildcardsFromList(string list)
        {
            var patterns = list.Split(';')
                .Select(e => e.Trim())
                .Where(e => e.Length != 0)
                .Select(ToPattern);
            return new Regex("^(" + string.Join("|", patterns) + ")$", RegexOptions.IgnoreCase);
        }

        private static string ToPattern(string wildcard)
        {
            return Regex.Escape(wildcard).Replace("\\*", ".*").Replace("\\?", ".");
        }
    }
}
