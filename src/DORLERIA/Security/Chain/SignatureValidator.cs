/*
 * Checks each link of a leaf-to-root chain by verifying the certificate's signature with the next
 * entry's key; the last entry's self-signature is not checked. A false result or any exception,
 * such as an unsupported algorithm, adds NotSignatureValid once per failing link.
 */
using Serialization.BER;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace DORLERIA.Security.Chain
{
    public static class SignatureValidator
    {
        public static void Validate(List<X509Certificate2> chain, List<X509ChainStatusFlags> status)
        {
            for (int i = 0; i < chain.Count - 1; i++)
            {
                var cert = chain[i];
                var issuer = chain[i + 1];

                try
                {
                    if (X509SignatureValidator.CheckSignature(cert, issuer) == false)
                        status.Add(X509ChainStatusFlags.NotSignatureValid);
                }
                catch
                {
                    status.Add(X509ChainStatusFlags.NotSignatureValid);
                }
            }
        }
    }
}
