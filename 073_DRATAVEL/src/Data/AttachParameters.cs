using System;
using System.Collections.Generic;

namespace DRATAVEL.Data
{
    /// <summary>
    /// One attachment to write under an anchor: its content, signature, access and retention.
    /// </summary>
    public class AttachParameters
    {
        public AttachAction ActionCode;

        public byte[] ContentKey;

        public string ContentType;

        public string Index;

        public byte[] Content;

        public DateTime Expires;

        public AttachmentSignature Signature;

        public AttachmentAccessControl AccessControl;

        public List<RetentionParameters> Retention;
    }
}
