/*
 * RSA signature method that AlgorithmConverter maps to SHA1RSA and "SHA1".
 */
using Common;
using System.Security.Cryptography;

namespace Security.Methods.Signature
{
    public class RSASHA1SignatureMethod : RSASignatureMethod
        {
        public RSASHA1SignatureMethod() : base()
        {
        }
    }
}
