using System.Collections.Specialized;

namespace Common
{
    /// <summary>
    /// Splits text such as a connection string, "Name=Value;Name=Value", into its pairs. Names and
    /// values are trimmed, empty items are skipped, a later name replaces an earlier one, and an
    /// item without the assignment character gives a null value.
    /// </summary>
    public class NameValueParser
    {
        private readonly char _assign;

        private readonly char _separator;

        public NameValueParser(char assign, char separator)
        {
            _assign = assign;
            _separator = separator;
        }

        public NameValueCollection Parse(string text)
        {
            var result = new NameValueCollection();
            foreach (var item in (text ?? string.Empty).Split(_separator))
            {
                if (string.IsNullOrWhiteSpace(item))
                {
                    continue;
                }

                var pair = item.Split(new[] { _assign }, 2);
                result[pair[0].Trim()] = 1 < pair.Length ? pair[1].Trim() : null;
            }

            return result;
        }
    }
}
