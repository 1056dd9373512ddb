using DORLERIA.Security.Data;
using System;

namespace DORLERIA.Replication.Data
{
    /// <summary>
    /// Decoded change-set publication. PublicationTime and ContentType are filled from the
    /// publication record, not from the serialized content.
    /// </summary>
    public class ChangeSetPublication
    {
        // publication meta-data:
        public object Sender; // for tracing only

        public string ChangeSetIdentifier; // version identifier of the ontology-graph.
        public DateTime ChangeSetTime; // timestamp of the ontology-graph.

        // META and BLOB locators:
        public byte[] EncodedLocator; // raw graph manifest locator or the publication manifest locator

        // Authorship:
        public string Author;

        public DateTime PublicationTime;
        public string ContentType;
    }
}
