using DORLERIA.Security;
using DRATAVEL.Data;
using Security.Context;
using System;
using System.Collections.Concurrent;

namespace DORLERIA.Drivers.CUBE
{
    /// <summary>
    /// Extension methods for DORLERIA-CUBE Integration.
    /// </summary>
    public static class CubeExtensions
    {
        /// <summary>
        /// Computes signature values for the given attachment insert parameters.
        /// </summary>
        /// <param name="security">The security context that provides app-signing rule and certificate for signing.</param>
        /// <param name="anchorkey">AnchorKey to calculate signature for.</param>
        /// <param name="insert">Attachment to be signed.</param>
        /// <returns>Signature computed.</returns>
        public static AttachmentSignature ComputeAttachmentSignature(this ISecurityContext security, byte[] anchorkey, AttachParameters insert)
        {
            // Validation runs before the signer reference and certificate are fetched, so missing
            // parameters fail with E4819-04 without touching the context.
            var attachment = new AttachmentToBeSigned(anchorkey, insert);
            if (!attachment.IsValid())
                throw new ArgumentException("E4819-04: attachment signature parameters missing.");

            var reference = security.GetSignerReference();
            // A new signer is built on each call, from the same context that supplied the
            // reference, so the reference and the certificate always come from one context.
            var signer = new CubeAttachmentSigner(security);
            var signature = new DRATAVEL.Security.AttachmentSignatureFormatter(signer)
                .ComputeSignature(reference, attachment);

            return signature;
        }
    }
}
