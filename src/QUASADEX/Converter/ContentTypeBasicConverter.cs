/*
 * Maps a ContentType to a MIME string or a file extension by reading attributes on its runtime
 * class, inherited ones included. When several attributes apply, it takes the one with the lowest
 * Priority; for example, priorities 2 and 1 yield the attribute with priority 1.
 */
using QUASADEX.Attributes;
using QUASADEX.ContentTypes;
using QUASADEX.Exceptions;
using System;
using System.Linq;
using System.Reflection;

namespace QUASADEX.Converter
{
    public class ContentTypeBasicConverter
    {

        public string ConvertToMime(ContentType stype)
        {
            // A null stype throws NullReferenceException from GetType.
            var mta = stype.GetType().GetCustomAttributes<MimeTypeAttribute>(true).OrderBy(e => e.Priority).FirstOrDefault();
            if (mta != null)
            {
                return mta.Mime;
            }
            // This fallback needs UnspecifiedContentType to carry a MimeTypeAttribute, because it
            // is passed back into this same method.
            return this.ConvertToMime(new UnspecifiedContentType());
        }

        public string ConvertToFileExtension(ContentType stype)
        {
            var ext = stype.GetType().GetCustomAttributes<FileExtensionAttribute>(true).OrderBy(e => e.Priority).FirstOrDefault();
            // Unlike the MIME lookup, this has no fallback, so a type without a
            // FileExtensionAttribute throws.
            if (ext == null)
            {
                throw new ArgumentException("E2366-25: content-type [" + stype + "] found no associated file-extension.");
            }
            return ext.Extension;
        }
    }
}
