/*
 * Input to IPublicationService.Write: content with its key and type, the anchors it is filed
 * under, reader, writer and owner lists, and retention settings.
 */
using System.Collections.Generic;

namespace DORLERIA.Repositories.Data
{
    public class PublicationWriteParameters
    {
        public string Action;

        public List<byte[]> Anchors;

        public string ContentType;

        public byte[] Content;

        public byte[] ContentKey;

        public string AttachmentIndex;

        public List<string> Readers;

        public List<string> Writers;

        public List<string> Owners;

        public RepositoryRetentionParameters Retention;
    }
}
