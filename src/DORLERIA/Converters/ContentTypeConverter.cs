/*
 * Maps file extensions to MIME types through a shared, lock-guarded dictionary seeded with common
 * types.
 */
using Common;
using System.Collections.Generic;
using System.IO;

namespace DORLERIA.Converters
{
    public class ContentTypeConverter
    {
        private static readonly Dictionary<string, string> _map = new Dictionary<string, string>();

        static ContentTypeConverter()
        {
            RegisterMapping(".txt", "text/plain");
            RegisterMapping(".html", "text/html");
            RegisterMapping(".xml", "application/xml");

            RegisterMapping(".png", "image/png");
            RegisterMapping(".jpg", "image/jpg");
            RegisterMapping(".jpeg", "image/jpeg");
            RegisterMapping(".svg", "image/svg+xml");
            RegisterMapping(".pdf", "application/pdf");
        }

        public static void RegisterMapping(string extension, string mimetype)
        {
            // Keys are stored in lower case and must include the leading dot, since lookups use
            // Path.GetExtension; registering an existing extension replaces its type.
            extension = extension.ToLower();
            lock (_map) { _map[extension] = mimetype; }
        }

        public static string GetContentType(string filename)
        {
            if (!string.IsNullOrEmpty(filename))
            {
                // For example, "Report.PDF" yields ".pdf" and "application/pdf". A name without an
                // extension, an unregistered extension, or a null or empty name gives null.
                var extension = Path.GetExtension(filename).ToLower();
                lock (_map) { _map.TryGetValue(extension, out var mimetype); return mimetype; }
            }
            return null;
        }
    }
}
