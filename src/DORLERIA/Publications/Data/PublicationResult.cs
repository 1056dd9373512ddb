/*
 * Plain carriers for publication outcomes. One holds a content key with its bindings, signatures
 * and change set; the other pairs such results with announcement results.
 */
using System.Collections.Generic;

using DORLERIA.Changes;

namespace DORLERIA.Publications.Data
{
    public class PublicationResult
    {
        public List<PublicationBinding> Bindings;
        public byte[] ContentKey;
        public string ContentType;
        public string Index;
        public ChangeSet ChangeSet;
        public List<PublicationSignature> Signatures;
    }

    public class PublicationResultCollection
    {
        public List<PublicationResult> Results;
        public List<AnnouncementResult> Notifications;
    }
}
