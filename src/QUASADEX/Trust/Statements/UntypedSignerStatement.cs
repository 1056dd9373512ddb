using Security;

namespace QUASADEX.Trust.Statements
{
    /// <summary>
    /// Defines an unspecific signer identity.
    /// </summary>
    public class UntypedSignerStatement : SignerStatement
    {
        /// <summary>
        /// No evidence is given, so construction logs the missing-evidence warning.
        /// </summary>
        public UntypedSignerStatement(ISecurityPrincipal signer)
            : base(signer, null)
        {
        }
    }
}
