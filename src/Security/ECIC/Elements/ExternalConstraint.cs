using Serialization;

namespace Security.ECIC.Elements
{
    /// <summary>
    /// This constraint defines privileges to attach to key
    /// validation.
    /// </summary>
    [Security.Serialization.BERProtocolSerialization( SecuritySerializationIdentifier.ExternalConstraint )]
    public class ExternalConstraint : Constraint
    {
        /// <summary>
        /// Tag 1 is taken by the base Signers field, so subclass fields start at tag 2.
        /// </summary>
        [BERSerialization( 2 )]
        public string KindURI;

        /// <summary>
        /// Content applicable to the external system chosen.
        /// </summary>
        [BERSerialization( 3 )]
        public byte[] Content;
    }
}
