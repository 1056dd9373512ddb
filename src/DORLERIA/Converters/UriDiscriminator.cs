/*
 * Splits a URI into local-path information or scheme-specific parts. Relative URIs are treated as
 * local and, when rooted under the given working directory, are rewritten relative to it. Absolute
 * URIs take their path and last segment from Uri.Segments, and quasadex URIs are further parsed
 * into discriminator, selector and query. Static helpers extract a host name per scheme and
 * rewrite a repository URI into a port-checked cube: location.
 */
using DORLERIA.Exceptions;
using Common;
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace DORLERIA.Converters
{
    public class UriDiscriminator
    {
        public string FileName { get; }
        public bool IsLocal { get; }
        public bool InWorkingDirectory { get; }
        public string RelativePath { get; }
        public Uri URI { get; }
        public NameValueCollection QueryString { get; }
        public string Selector { get; }
        public string Discriminator { get; }

        public UriDiscriminator(Uri uri, string workingdirectory)
        {
            URI = uri;
            if (!uri.IsAbsoluteUri)
            {
                var seg = uri.ToString(); var isfirst = seg.StartsWith("/"); IsLocal = true;
                // The prefix counts only on a path boundary. With working directory "/data",
                // "/data/x/y.txt" becomes "x/y.txt" inside the working directory, while
                // "/database/z" stays as it is and, being rooted, is outside it.
                if (workingdirectory != null && isfirst && seg.StartsWith(workingdirectory)
                    && (seg.Length == workingdirectory.Length || seg[workingdirectory.Length] == '/' || workingdirectory.EndsWith("/")))
                { seg = seg.Substring(workingdirectory.Length).TrimStart('/'); InWorkingDirectory = true; }
                else InWorkingDirectory = !isfirst;
                // A relative path without a leading slash, such as "a/b.txt", counts as inside the
                // working directory and is kept unchanged.
                RelativePath = seg; FileName = Path.GetFileName(seg);
            }
            else
            {
                RelativePath = URI.Segments.ToPath(); FileName = URI.Segments.Last();
                switch (uri.Scheme)
                {
                    // Only the quasadex scheme sets Discriminator, Selector and QueryString. For every
                    // other absolute scheme they stay null.
                    case "quasadex":
                        (Discriminator, Selector, QueryString) = ParseQuasadexUri(uri.ToString());
                        break;
                    default:
                        break;
                }
            }
        }

        public UriDiscriminator(string uri, string workingdirectory = null) : this(new Uri(uri, UriKind.RelativeOrAbsolute), workingdirectory) { }

        public static (string Discriminator, string Selector, NameValueCollection query) ParseQuasadexUri(string argument)
        {
            argument = argument ?? throw new ArgumentNullException("Kind");
            // Only the first '?' splits off the query, so "quasadex:kind:a?x=1" gives query x=1
            // and selector "a".
            var era = argument.Split(new[] { '?' }, 2);
            var qrr = 1 < era.Length ? era.Last().DecodeQueryString() : new NameValueCollection();
            argument = era.First();
            // scheme:kind:value
            era = argument.Split(new[] { ':' });
            // The first element after the scheme is the discriminator. Every remaining element is
            // joined back with ':', so a selector may itself contain colons, e.g. "quasadex:kind:a:b"
            // gives kind "kind" and selector "a:b".
            var discriminator = era.Skip(1).FirstOrDefault();
            var selector = era.Skip(2).ToSeparatorList(":");
            return (discriminator, selector, qrr);
        }

        public static string GetHostName(string suri) => GetHostName(new Uri(suri));

        public static string GetHostName(Uri uri)
        {
            switch (uri.Scheme)
            {
                case "http":
                case "https":
                    return uri.Host;
                case "cube":
                case "crrp":
                case "cuty":
                    // For these schemes the host is the text between the first ':' and the next
                    // ':' or '?', so "cube:server1:store" gives "server1".
                    return uri.ToString().Split(new[] { ':', '?' }).Skip(1).FirstOrDefault();
                // Any other scheme returns null.
                default:
                    break;
            }
            return null;
        }

        /// <summary>
        /// Rewrite <paramref name="suri"/> to a canonical cube location.
        /// </summary>
        public static string GetCanonicalLocation(string suri)
        {
            string r = null;
            //$ 1)get scheme and host and port for location if any
            Regex re = new Regex(@"(?<scheme>\w+)\:(//)?(?<hostandport>(?<host>[\w\.]+)(\:\d+)?)\/?.*");
            Match mr = re.Match(suri);
            if (!mr.Success) throw new RepositoryUriException("E5255-12: repository URI was not accepted.");
            string scheme = mr.Groups["scheme"].Value;
            string hostandport = mr.Groups["hostandport"].Value;
            string host = mr.Groups["host"].Value;
            if (host != hostandport && host != "localhost")
                throw new RepositoryUriException("E5255-13: repository URI must not include port specification.");
            // The original scheme is dropped, and every accepted location is rewritten under
            // cube:.
            r = $"cube:{hostandport}";
            return r;
        }
    }
}
