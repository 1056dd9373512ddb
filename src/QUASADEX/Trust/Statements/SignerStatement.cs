/*
 * Base for statements naming a signing principal. The signer is required, appears in ToString and
 * is journaled after the base fields.
 */
namespace QUASADEX.Trust.Statements
{
    using global::Security;

    using Interfaces;

    using Common;

    public abstract class SignerStatement : TrustStatement
    {
        public ISecurityPrincipal Signer { get; }

        public SignerStatement(ISecurityPrincipal signer, object evidence = null) : base(evidence)
        {
            // Null signers are refused, so ToString and journal writes can rely on the signer.
            this.Signer = signer ?? throw new System.ArgumentNullException();
        }

        public override string ToString() => base.ToString() + "(" + this.Signer + ")";

        protected override void OnJournalWrite(IJournalWriter writer)
        {
            base.OnJournalWrite(writer);
            writer.Write("Signer", this.Signer);
        }
    }
}
