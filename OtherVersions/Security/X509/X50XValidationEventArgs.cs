using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace Security.X509
{
    /// <summary>
    /// Mutable state passed to a validation handler, which sets Accepted to approve the
    /// certificate.
    /// </summary>
    public class X50XValidationEventArgs
    {
        /// <summary>
        /// The default for validation is to be not accepted. This is important
        /// when we want to implement limitations like subnet constraints.
        /// </summary>
        public bool Accepted = false;

        /// <summary>
        /// The certificate identity.
        /// </summary>
        public X50XCertificate Certificate;

        /// <summary>
        /// The native certificate identity.
        /// </summary>
        public X509Certificate Native;

        /// <summary>
        /// The certificate chain.
        /// </summary>
        public X509Chain Chain;

        /// <summary>
        /// Policy errors found during the baseline framework based
        /// validation.
        /// </summary>
        public SslPolicyErrors PolicyErrors;

        public X50XValidationEventArgs()
        {
        }
    }
}
