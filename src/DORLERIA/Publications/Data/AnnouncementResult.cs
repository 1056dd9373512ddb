/*
 * Groups the publication results announced under one publication identifier.
 */
using System.Collections.Generic;

namespace DORLERIA.Publications.Data
{
    public class AnnouncementResult
    {
        public List<PublicationResult> Results;
        public string PublicationIdentifier;
    }
}
