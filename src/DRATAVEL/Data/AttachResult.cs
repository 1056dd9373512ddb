using System;
using System.Collections.Generic;

namespace DRATAVEL.Data
{
    /// <summary>
    /// One attachment as stored, or the reason it was not.
    /// </summary>
    public class AttachResult
    {
        public byte[] ContentKey;

        public DateTime InsertTime;

        public DateTime UpdateTime;

        public string ContentType;

        public string ContentIndex;

        public byte[] Content;

        public AttachDisposition Disposition;

        public List<AttachmentSignature> Signatures;

        public ErrorStatusCode ErrorCode;

        public string ErrorMessage;
    }
}
