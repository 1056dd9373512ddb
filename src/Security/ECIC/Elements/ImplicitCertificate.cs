using Serialization;
using System.Collections.Generic;

namespace Security.ECIC.Elements
{
    /// <summary>
    /// Elements for a certificate.
    /// </summary>
    [Security.Serialization.BERProtocolSerialization( SecuritySerializationIdentifier.ImplicitCertificate )]
    public class ImplicitCertificate
    {
        /// <summary>
        /// User principal name.
        /// </summary>
        [BERSerialization( 1 )]
        public string UPN;

        /// <summary>
        /// r*G+PB_CA
        /// </summary>
        [BERSerialization( 2 )]
        public byte[] Gamma;

        /// <summary>
        /// Accept value.
        /// </summary>
        [BERSerialization( 16 )]
        public byte[] Accept;

        /// <summary>
        /// Implicit certificate constraints.
        /// </summary>
        [BERSerialization( 3 )]
        public List<Constraint> Constraints = new List<Constraint>();
    }
}
