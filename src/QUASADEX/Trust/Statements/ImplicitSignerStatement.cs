using Security;

namespace QUASADEX.Trust.Statements
{
    /// <summary>
    /// Defines signer information for objects that are not signatures.
    /// </summary>
    public class ImplicitSignerStatement : SignerStatement
    {
        /// <summary>
        /// Evidence is passed on and is still required, so null logs a warning.
        /// </summary>
        public ImplicitSignerStatement(ISecurityPrincipal signer, object evidence)
            : base(signer, evidence)
        {
        }
    }
}
