namespace QUASADEX.Trust.Statements
{
    /// <summary>
    /// Defines an empty trust statement. An empty statement does not add any information to a TRUST statements.
    /// </summary>
    public class EmptyTrustStatement : TrustStatement
    {
        public override bool IsEvidenceRequired
        {
            get { return false; }
        }

        /// <summary>
        /// Acts as an identity for Combine, returning the other statement even when that is null.
        /// </summary>
        public override TrustStatement Combine(TrustStatement other)
        {
            return other;
        }

        public EmptyTrustStatement()
            : base(null)
        {
        }
    }
}
