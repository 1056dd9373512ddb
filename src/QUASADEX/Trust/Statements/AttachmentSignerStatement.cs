/*
 * Records the signer of a catalog result item together with a signature type number, using the
 * item as catalog evidence under an unspecified scope.
 */
using Security;
using QUASADEX.Commands.Catalog.Results;
using QUASADEX.Interfaces;
using QUASADEX.Trust.Evidences;
using QUASADEX.Trust.Scopes;

namespace QUASADEX.Trust.Statements
{
    /// <summary>
    /// Defines signature type included.
    /// </summary>
    public class AttachmentSignerStatement : SignerStatement
    {
        public int SignatureType { get; private set; }

        public AttachmentSignerStatement(CatalogResultItem item, ISecurityPrincipal signer, int signaturetype)
            : base(signer, new CatalogEvidence(item, new UnspecifiedTrustScope()))
        {
            this.SignatureType = signaturetype;
        }

        protected override void OnJournalWrite(IJournalWriter writer)
        {
            base.OnJournalWrite(writer);
            // This runs after the base fields are written, so the journal entry lists Signer
            // before SignatureType.
            writer.Write("SignatureType", this.SignatureType);
        }
    }
}
