using System;
using System.Collections.Generic;

using Common;

namespace QUASADEX.Configuration.CommandTypeSets
{
    // This is a small and limitted version of content types that can be
    // serialized without the ccs and xsds being loaded.
    public class MinimalContentTypeSet : ITypeSet {
        /// <summary>
        /// Holds only ContentType and one certificate content type.
        /// </summary>
        public IEnumerable<Type> GetTypes() {
            // Note: Do not add content types that requires ccs/json to avoid 
            // circular references.

            yield return typeof(ContentType);

            // Listed by full name because this file has no using for the security content types
            // namespace.
            yield return typeof(QUASADEX.ContentTypes.Security.ECICertificateContentType);
        }
    }
}
