/*
 * RSA signature method that AlgorithmConverter maps to SHA256RSA and "SHA256".
 */
using Common;
using System.Security.Cryptography;

namespace Security.Methods.Signature
{
    public class RSASHA256SignatureMethod : RSASignatureMethod
    {
        public RSASHA256SignatureMethod() : base()
        {
        }
    }
}
