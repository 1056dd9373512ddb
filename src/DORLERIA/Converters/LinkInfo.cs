using System;

namespace DORLERIA.Converters
{
    /// <summary>
    /// A link found in a page: its URI as written, relative or absolute.
    /// </summary>
    public class LinkInfo
    {
        public Uri URI { get; }

        public bool IsRelative => !URI.IsAbsoluteUri;

        public LinkInfo(Uri uri)
        {
            URI = uri;
        }
    }
}
