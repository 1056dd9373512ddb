namespace QUASADEX.Trust
{
    /// <summary>
    /// Defines a trust statement that represents a self-signing principal.
    /// </summary>
    public class SelfSignedPrincipalStatement : TrustStatement
    {
        /// <summary>
        /// Passes no evidence and does not waive it, so construction logs the missing-evidence
        /// warning.
        /// </summary>
        public SelfSignedPrincipalStatement() : base(null)
        {
        }
    }
}
