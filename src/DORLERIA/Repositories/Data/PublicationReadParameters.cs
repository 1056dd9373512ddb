/*
 * Filter for IPublicationService.Read: anchor key, content type, optional time bounds and a
 * direction flag.
 */
using System;

namespace DORLERIA.Repositories.Data
{
    public class PublicationReadParameters
    {
        public byte[] AnchorKey;

        public string ContentType;

        public DateTime? After;

        public DateTime? Before;

        public bool Forward;
    }
}
