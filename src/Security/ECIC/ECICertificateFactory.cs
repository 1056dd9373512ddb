using Security.Interfaces.Certificates;
using Security.Methods;
using System.Linq;

namespace Security.ECIC
{
    /// <summary>
    /// Factory for implicit certificates.
    /// </summary>
    public class ECICertificateFactory
    {
        /// <summary>
        /// Load a certificate from raw bytes.
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public IECICertificateTemplate Load( byte[] bytes )
        {
            // Throws from Load if the bytes do not deserialize to a certificate body.
            var ei = new ECICertificate2();
            ei.Load( bytes );
            return ei;
        }

        /// <summary>
        /// Create an empty certificate.
        /// </summary>
        /// <returns></returns>
        public IECICertificateTemplate CreateNew()
        {
            // Returns a certificate in the initial state with an empty chain.
            return new ECICertificate2();
        }
    }
}
