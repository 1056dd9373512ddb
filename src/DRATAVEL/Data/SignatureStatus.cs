using System;
using Security.Context;

namespace DRATAVEL.Data
{
    /// <summary>
    /// Outcome of an attachment signature check.
    /// </summary>
    public class SignatureStatus
    {
        public bool IsValid;

        public SignerReference Signer;

        public Exception Error;
    }
}
