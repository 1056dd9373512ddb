namespace QUASADEX.Trust.Statements
{
    /// <summary>
    /// Defines a statement with object ownership attribution for the holder of the private key.
    /// </summary>
    public class PrivateKeyHolderStatement : TrustStatement
    {
        /// <summary>
        /// Evidence is waived and there is no other state to hold.
        /// </summary>
        public override bool IsEvidenceRequired => false;

        public PrivateKeyHolderStatement() : base(null)
        {
        }
    }
}
