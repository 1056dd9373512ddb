using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Text;

namespace Common
{
    /// <summary>
    /// String helpers: quoting for messages, C and SQL, UTF-8 and digests, and path segments.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// The same as the extension, for callers that import this class with using static.
        /// </summary>
        public static string Quote(string text) => text.Quote(QuoteFormat.Default);

        /// <summary>
        /// Quotes a text for a message; null gives "null" without quotes.
        /// </summary>
        public static string Quote(this string text, QuoteFormat format = QuoteFormat.Default)
        {
            if (text == null)
                return "null";
            switch (format)
            {
                case QuoteFormat.None: return text;
                case QuoteFormat.Apostrophe: return "'" + text + "'";
                case QuoteFormat.Semantic: return "\u201c" + text + "\u201d";
                default: return "\"" + text + "\"";
            }
        }

        /// <summary>
        /// Quotes a text as a C string literal, escaping backslashes, quotes and control characters.
        /// </summary>
        public static string CQuote(this string text)
        {
            var sb = new StringBuilder("\"");
            foreach (var c in text ?? string.Empty)
            {
                switch (c)
                {
                    case '\\': sb.Append("\\\\"); break;
                    case '"': sb.Append("\\\""); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    default:
                        if (c < ' ')
                            sb.AppendFormat("\\x{0:x2}", (int)c);
                        else
                            sb.Append(c);
                        break;
                }
            }
            return sb.Append('"').ToString();
        }

        /// <summary>
        /// Quotes a text as an SQL identifier in brackets, doubling a closing bracket inside it.
        /// </summary>
        public static string SQLIDQuote(this string text)
        {
            return "[" + (text ?? string.Empty).Replace("]", "]]") + "]";
        }

        /// <summary>
        /// The name as a resource identifier, in braces, for the display to look up: {Name}.
        /// </summary>
        public static string ToResourceIdentifier(this string name) => "{" + name + "}";

        /// <summary>
        /// Joins the items' texts with the separator; a null item gives an empty text, no items
        /// (null) no text (null), as the message spooler's filter expects.
        /// </summary>
        public static string ToSeparatorList<T>(this IEnumerable<T> items, string separator = ", ") => items == null ? null : string.Join(separator, items);

        public static byte[] ToUTF8(this string text) => Encoding.UTF8.GetBytes(text);

        /// <summary>
        /// The SHA-256 digest of the text's UTF-8 bytes.
        /// </summary>
        public static byte[] ToSHA256(this string text) => text.ToUTF8().ToSHA256();

        /// <summary>
        /// Removes the suffix from the end of the text if it ends with it.
        /// </summary>
        public static string TrimSuffix(this string text, string suffix)
        {
            return text.EndsWith(suffix, StringComparison.Ordinal) ? text.Substring(0, text.Length - suffix.Length) : text;
        }

        /// <summary>
        /// Removes the prefix from the start of the text if it starts with it.
        /// </summary>
        public static string TrimPrefix(this string text, string prefix)
        {
            return text.StartsWith(prefix, StringComparison.Ordinal) ? text.Substring(prefix.Length) : text;
        }

        /// <summary>
        /// Joins path segments with slashes, as in a/b/c.
        /// </summary>
        public static string ToPath(this IEnumerable<string> segments) => string.Join("/", segments ?? Enumerable.Empty<string>());

        /// <summary>
        /// The segments of a slash separated path, as <see cref="PathBuilder.Parse"/> gives them.
        /// </summary>
        public static string[] SplitPath(this string path) => PathBuilder.Parse(path).ToArray();

        /// <summary>
        /// Joins path segments to a path from the root, as in /a/b/c.
        /// </summary>
        public static string ToRootedPath(this IEnumerable<string> segments) => "/" + segments.ToPath();

        /// <summary>
        /// Joins path segments with the platform's directory separator.
        /// </summary>
        public static string ToPlatformPath(this IEnumerable<string> segments)
        {
            return string.Join(Path.DirectorySeparatorChar.ToString(), segments ?? Enumerable.Empty<string>());
        }

        /// <summary>
        /// Decodes a query string such as a=1&amp;b=2, with or without its leading question mark.
        /// </summary>
        public static NameValueCollection DecodeQueryString(this string query)
        {
            var result = new NameValueCollection();
            foreach (var pair in (query ?? string.Empty).TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var i = pair.IndexOf('=');
                var name = Uri.UnescapeDataString((i < 0 ? pair : pair.Substring(0, i)).Replace('+', ' '));
                var value = i < 0 ? null : Uri.UnescapeDataString(pair.Substring(i + 1).Replace('+', ' '));
                result.Add(name, value);
            }
            return result;
        }
    }
}
