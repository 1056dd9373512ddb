/*
 * A stored publication as found by a search. ConvertPublicationRecordToResult turns its anchor key
 * and repository location into one Found binding.
 */
using System;
using System.Collections.Generic;

namespace DORLERIA.Publications.Data
{
    public class PublicationRecord
    {
        public byte[] AnchorKey;

        public byte[] Content;

        public byte[] ContentKey;

        public string ContentType;

        public string ContentIndex;

        public DateTime PublicationTime;

        public string RepositoryLocation;

        public List<PublicationSignature> Signatures;
    }
}
