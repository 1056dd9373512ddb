using Security.Methods;
using Serialization;
using System.Collections.Generic;

namespace Security.ECIC.Elements
{
    /// <summary>
    /// Chain of ECIC certificates.
    /// </summary>
    [Security.Serialization.BERProtocolSerialization( SecuritySerializationIdentifier.CertificateBody )]
    public class CertificateBody
    {
        /// <summary>
        /// Certificate issuing method.
        /// </summary>
        [BERSerialization( 1 )]
        public CertificateMethod Method;

        /// <summary>
        /// Chain of certificate(s).
        /// </summary>
        [BERSerialization( 2 )]
        public List<ImplicitCertificate> Chain = new List<ImplicitCertificate>();
    }
}
