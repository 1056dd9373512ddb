using Serialization;

namespace Security.ECIC.Elements
{
    /// <summary>
    /// This constraint defines privileges to attach to key
    /// validation.
    /// </summary>
    [Security.Serialization.BERProtocolSerialization( SecuritySerializationIdentifier.ClassConstraint )]
    public class ClassConstraint : Constraint
    {
        /// <summary>
        /// Validation accepts only "device" or "primary".
        /// </summary>
        [BERSerialization( 2 )]
        public string ClassIdentifier;

        public override string ToString()
        {
            return base.ToString() + "(" + ClassIdentifier + ")";
        }
    }
}
