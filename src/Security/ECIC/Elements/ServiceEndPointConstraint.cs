using Serialization;

namespace Security.ECIC.Elements
{
    /// <summary>
    /// This constraint defines privileges to attach to key
    /// validation.
    /// </summary>
    [Security.Serialization.BERProtocolSerialization( SecuritySerializationIdentifier.ServiceEndPointConstraint )]
    public class ServiceEndPointConstraint : Constraint
    {
        [BERSerialization(2)]
        public string ServiceID;

        /// <summary>
        /// Validation of this constraint currently does nothing.
        /// </summary>
        [BERSerialization( 3 )]
        public string URI;

        public override string ToString()
        {
            return base.ToString() + "(" + URI + ")";
        }
    }
}
