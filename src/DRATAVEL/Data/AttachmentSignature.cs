/*
 * Field-only record of one signature: its method, key identifier, signing user, signing time and
 * verification bytes.
 */
using System;

using Common;

namespace DRATAVEL.Data
{
    public class AttachmentSignature
    {
        public SignatureMethod Method;
        public string KeyIdentifier;
        public string UserName;
        public DateTime SignatureTime;
        public byte[] VerifyData;
    }
}
