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

        /// <summary>
        /// A shallow copy, so one set of parameters can be sent under several anchors, each with
        /// its own signature.
        /// </summary>
        public AttachParameters Clone() => (AttachParameters)MemberwiseClone();
    }
}
