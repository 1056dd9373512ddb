using Common;
using Security.X500;
using Security.Converters;
using Serialization.BER;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Security.Exceptions;

namespace Security.Methods.Signature
{
    // rsa signature methods have specific hash algorithms that are required
    // on supported platforms and thus a specific derived structure is required.
    public abstract class RSASignatureMethod : SignatureMethod
    {
        /// <summary>
        /// Only derived classes can be built; AlgorithmConverter gives any RSASignatureMethod a
        /// PKCS1 signature formatter.
        /// </summary>
        protected RSASignatureMethod() : base()
        {
        }
    }
}
