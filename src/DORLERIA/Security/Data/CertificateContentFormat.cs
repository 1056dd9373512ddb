using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Security.Exceptions;
using Security.P4536.Data;

namespace DORLERIA.Security.Data
{
    /// <summary>
    /// Unspecified is 0, so an uninitialized value reads as an unknown format rather than as X509.
    /// </summary>
    public enum CertificateContentFormat
    {
        /// <summary>
        /// <para>Unspecified or unknown certificate content
        /// type.</para>
        /// </summary>
        Unspecified = 0,

        /// <summary>
        /// <para>X.509 certificate or certificate collection.</para>
        /// </summary>
        X509 = 1,

        /// <summary>
        /// <para>PKCS #7 certificate or certifcate list.</para>
        /// </summary>
        PKCS7 = 2
    }
}
