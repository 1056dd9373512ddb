/*
 * Ties a signer to a publication record, passing the record on as evidence and also keeping it in
 * a typed field.
 */
using Security;
using QUASADEX.Interfaces;

namespace QUASADEX.Trust.Statements
{
    public class PublicationSignerStatement : SignerStatement
    {
        public readonly IReadOnlyPublicationRecord Record;

        public PublicationSignerStatement(IReadOnlyPublicationRecord pr, ISecurityPrincipal signer)
            : base(signer, pr)
        {
            this.Record = pr;
        }
    }
}
