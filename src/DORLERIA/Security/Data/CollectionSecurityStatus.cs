/*
 * Outcome of a collection security lookup: availability, search result, any captured error, and,
 * internally, the manifest header and protection key found.
 */
using DORLERIA.Publications.Data;
using DORLERIA.Security.Collections;
using System;

namespace DORLERIA.Security.Data
{
    public class CollectionSecurityStatus
    {
        public bool                             IsAvailable;
        public PublicationSearchResult          SearchResult;
        public Exception                        Error;
        internal PublicationManifestHeader      Publication;
        internal CollectionProtectionKey        CPK;
    }
}
