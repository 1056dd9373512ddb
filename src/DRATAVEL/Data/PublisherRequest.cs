using System;
using System.Collections.Generic;

namespace DRATAVEL.Data
{
    /// <summary>
    /// Asks the repository's publisher to accept a publication into its catalog.
    /// </summary>
    public class PublisherRequest
    {
        public string PublicationIdentifier;

        public List<string> Repositories;

        public DateTime PublicationDate;

        public string ManifestKind;

        public byte[] EncodedCertificate;
    }
}
