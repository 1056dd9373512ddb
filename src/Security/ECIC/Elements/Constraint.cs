using Common;

namespace Security.ECIC.Elements
{
    /// <summary>
    /// Constraint base class.
    /// </summary>
    public abstract class Constraint
    {
        /// <summary>
        /// Get the constraint name.
        /// </summary>
        public override string ToString() => GetType().Name;

        /// <summary>
        /// Signers of this constraint (issuer, acceptor, both)
        /// </summary>
        [global::Serialization.BERSerialization( 1 )]
        public ConstraintSigners Signers = ConstraintSigners.Both;
    }
}
