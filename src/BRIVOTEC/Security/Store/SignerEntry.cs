/*
 * Holds one signer's vote on a subject: a copied signature plus the disposition of the certificate
 * it came with, created by SubjectEntry when a newer signature arrives. A signature without a
 * public key counts as self-signed, and its stored copy takes the parent subject's key. Only an
 * Accept disposition makes the entry active.
 */
using BRIVOTEC.Security.Data;

namespace BRIVOTEC.Security.Store
{
    internal class SignerEntry
    {
        public Signature                    Signature { get; }

        public CertificateDisposition       Disposition { get; }

        public bool                         IsActive => Disposition == CertificateDisposition.Accept;

        public bool                         IsSelfSigned { get; }

        public bool                         IsTrustedSigner { get; }

        protected SubjectEntry              Parent { get; }

        public SignerEntry(SubjectEntry parent, Signature signature, CertificateDisposition disposition)
        {
            Parent          = parent;
            Disposition     = disposition;
            IsSelfSigned    = signature.PublicKey == null;

            // Only key, creation time and verifier are copied into a new Signature object.
            Signature       = new Signature
            {
                PublicKey                   = signature.PublicKey ?? Parent.Subject.PublicKey,
                TimeCreated                 = signature.TimeCreated,
                Verifier                    = signature.Verifier
            };

            // The stored copy is always marked Validated, because the store accepts only
            // certificates that have already passed validation.
            Signature.Status                = CertificateValidationResult.Validated; 
        }
    }
}
