/*
 * A publication manifest header that bundles keys, keywords, signatures and the underlying
 * PublicationRecord. ContentIndex reads through Record and is null when Record is null. Clone is
 * shallow, so the copy shares its lists, byte arrays and Record with the original.
 */
using DORLERIA.Repositories.Data;
using System;
using System.Collections.Generic;

namespace DORLERIA.Publications.Data
{
    public sealed class PublicationManifestHeader
    {
        public string URI;

        public string ContentType;

        public string Nonce;

        public List<string> Keywords;

        public byte[] EncodedLocator;

        public byte[] PublicationKey;

        public PublicationRecord Record;

        public byte[] ContentKey;

        public DateTime PublicationTime;

        public List<PublicationSignature> Signatures;

        public object Protection;

        public string ContentIndex => Record?.ContentIndex;

        public List<string> SourceRepositories;

        public PublicationManifestHeader Clone() => (PublicationManifestHeader)MemberwiseClone();
    }
}
