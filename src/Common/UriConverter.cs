using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net;

namespace Common
{
    /// <summary>
    /// URI helpers: query strings, host parts and paths.
    /// </summary>
    public static class UriConverter
    {
        /// <summary>
        /// a=1&amp;b=2 from the collection, names and values escaped.
        /// </summary>
        public static string EncodeQueryString(this NameValueCollection query)
        {
            return string.Join("&", query.AllKeys.SelectMany(k => (query.GetValues(k) ?? new string[] { null })
                .Select(v => Uri.EscapeDataString(k ?? string.Empty) + (v == null ? "" : "=" + Uri.EscapeDataString(v)))));
        }

        public static NameValueCollection DecodeQueryString(string query) => query.DecodeQueryString();

        /// <summary>
        /// scheme://host:port/ of the URI, followed by the path segments and the query.
        /// </summary>
        public static string ConstructHostUri(Uri uri, IEnumerable<string> path = null, NameValueCollection query = null)
        {
            var result = uri.GetLeftPart(UriPartial.Authority) + "/" + (path ?? Enumerable.Empty<string>()).Select(Uri.EscapeDataString).ToPath();
            return query == null || query.Count == 0 ? result : result + "?" + EncodeQueryString(query);
        }

        /// <summary>
        /// The URI with its host replaced by the address.
        /// </summary>
        public static Uri TranslateUriHost(Uri uri, IPAddress address) => new UriBuilder(uri) { Host = address.ToString() }.Uri;

        /// <summary>
        /// The location with the relative path appended; a null path gives the location.
        /// </summary>
        public static string Combine(this string location, string relativepath)
        {
            return relativepath == null ? location : location.TrimEnd('/') + "/" + relativepath.TrimStart('/');
        }

        public static Uri AddQueryParameter(this Uri uri, string name, string value)
        {
            var builder = new UriBuilder(uri);
            var pair = Uri.EscapeDataString(name) + "=" + Uri.EscapeDataString(value ?? string.Empty);
            builder.Query = string.IsNullOrEmpty(builder.Query) ? pair : builder.Query.Substring(1) + "&" + pair;
            return builder.Uri;
        }

        /// <summary>
        /// Each name and value of the collection added to the query, in order.
        /// </summary>
        public static Uri AddQueryParameters(this Uri uri, NameValueCollection query)
        {
            foreach (var name in query.AllKeys)
                foreach (var value in query.GetValues(name) ?? new string[] { null })
                    uri = uri.AddQueryParameter(name, value);
            return uri;
        }

        /// <summary>
        /// Whether two URLs name the same host, case ignored.
        /// </summary>
        public static bool AreHostNamesEqual(string url1, string url2)
        {
            return Uri.TryCreate(url1, UriKind.Absolute, out var a) && Uri.TryCreate(url2, UriKind.Absolute, out var b)
                && string.Equals(a.Host, b.Host, StringComparison.OrdinalIgnoreCase);
        }
    }
}
