using Security;

namespace QUASADEX.Trust.Statements
{
    /// <summary>
    /// Defines an explicit owner signer intent where evidence may not be required.
    /// </summary>
    public class OwnerSignerStatement : SignerStatement
    {
        public override bool IsEvidenceRequired
        {
            // Unlike the other signer statements, a missing evidence is not logged.
            get { return false; }
        }

        /// <summary>
        /// Defines an owner statement where evidence is optional.
        /// </summary>
        public OwnerSignerStatement(ISecurityPrincipal signer, object evidence = null)
            : base(signer, evidence)
        {
        }
    }
}
