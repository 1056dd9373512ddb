/*
 * Declares an abstract ECDSA method over AsymmetricMethod and a public-key type that adds
 * IAsymmetricPublicKey; AlgorithmConverter maps any ECDSAMethod to the EC key identifier.
 */
using Common;
using Security;
using Security.Methods.Asymmetric;
using Security.X500;
using Serialization.BER;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Security.Methods.Asymmetric
{
    public abstract class ECDSAMethod : AsymmetricMethod
    {
        protected ECDSAMethod() : base()
        {
        }
    }

    public class ECDSAPublicKey : ECDSAMethod, IAsymmetricPublicKey
    {
        public ECDSAPublicKey() : base()
        {
        }
    }
}
