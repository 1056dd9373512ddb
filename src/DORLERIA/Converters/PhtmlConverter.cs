using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace DORLERIA.Converters
{
    /// <summary>
    /// Rewrites the links of an HTML page (href and src attributes) through a translation and lists
    /// the links it found.
    /// </summary>
    public class PhtmlConverter
    {
        private static readonly Regex _link = new Regex(@"(?<lead>\b(?:href|src)\s*=\s*)(?:""(?<dq>[^""]*)""|'(?<sq>[^']*)')", RegexOptions.IgnoreCase);

        /// <summary>
        /// Links that are no valid URI, and fragments or mail links, are kept as they are and not
        /// listed; a null translation keeps the link.
        /// </summary>
        public List<LinkInfo> TranslateLinks(Stream input, Func<LinkInfo, string> translate, Stream output)
        {
            var links = new List<LinkInfo>();
            string text;
            using (var reader = new StreamReader(input, Encoding.UTF8, true, 4096, true))
            {
                text = reader.ReadToEnd();
            }

            var result = _link.Replace(text, m =>
            {
                var quoted = m.Groups["dq"].Success;
                var value = quoted ? m.Groups["dq"].Value : m.Groups["sq"].Value;
                if (value.StartsWith("#") || value.StartsWith("mailto:", StringComparison.OrdinalIgnoreCase) ||
                    !Uri.TryCreate(value, UriKind.RelativeOrAbsolute, out var uri))
                {
                    return m.Value;
                }

                var info = new LinkInfo(uri);
                links.Add(info);
                var translated = translate(info) ?? value;
                var quote = quoted ? "\"" : "'";
                return m.Groups["lead"].Value + quote + translated + quote;
            });

            var bytes = new UTF8Encoding(false).GetBytes(result);
            output.Write(bytes, 0, bytes.Length);
            return links;
        }
    }
}
