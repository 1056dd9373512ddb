/*
 * Declares an abstract RSA method over AsymmetricMethod and a public-key type that adds
 * IAsymmetricPublicKey; AlgorithmConverter maps any RSAMethod to the RSA key identifier.
 */
using Common;
using Security.X500;
using Serialization.BER;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Security.Methods.Asymmetric
{
    // rsa methods all have thesame interface.
    public abstract class RSAMethod : AsymmetricMethod
    {
        protected RSAMethod() : base()
        {
        }
    }

    public class RSAPublicKey : RSAMethod, IAsymmetricPublicKey
    {
        public RSAPublicKey() : base()
        {
        }
    }
}
