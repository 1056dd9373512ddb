using Common;
using Security.Converters;
using Security.Interfaces.Certificates;
using Serialization.BER;
using System;
using System.Security.Cryptography;

namespace Security.X509
{
    /// <summary>
    /// Implementation of the signature algorithm for X.509 certificates. The creation
    /// of the signature value must be defined in a preceding selection of a body
    /// of value to be signed. This implementation always assumes that the signature
    /// type is bound to be embedded, that is self-contained, with the body 
    /// content.
    /// </summary>
    public static class X509Signature
    {
        /// <summary>
        /// Signs the DER body and returns the Certificate sequence of body, algorithm identifier
        /// and signature bit string.
        /// </summary>
        public static BERNode Sign(this ICanBeSigned cbs, AsymmetricAlgorithm signerkey)
        {
            //
            // Create a duplicate copy of the content to be signed.
            //
            var content = cbs.Content;
            // The body is read once and both parsed and hashed from the same bytes, so the signed
            // bytes match the embedded copy.
            var ccopy = BERNode.Parse(content);
            //
            // Resolve the hash algorithm name from the signature algorithm
            // and the type of signature formatter type.
            //
            var sigfmt = new AlgorithmConverter().ConvertToSignatureFormatter(cbs.SignatureAlgorithm);
            var halgn = new AlgorithmConverter().ConvertToHashAlgorithmName(cbs.SignatureAlgorithm);
            sigfmt.SetKey(signerkey);
            //
            // Perform the hash operation.
            //
            byte[] hvalue;
            byte[] sblob;
            BERNode sargn;
            HashAlgorithm hashor;

            // Only SHA-256 is handled; any other hash name throws before a signature is made.
            switch (halgn)
            {
                case "SHA256":
                    hashor = SHA256.Create();
                    break;
                default:
                    throw new NotSupportedException("E4578-08: hash algorithm " + halgn.Quote() + " was not supported.");
            }
            using (hashor)
            {
                hvalue = hashor.ComputeHash(content);
            }
            //
            // Perform the signature operation.
            //
            sigfmt.SetHashAlgorithm(halgn);
            sblob = sigfmt.CreateSignature(hvalue);
            //
            // Construct a certificate sign node.
            //
            sargn = new AlgorithmConverter().ConvertToAlgorithmIdentifier(cbs.SignatureAlgorithm);
            return BERNode.CreateSequence(ccopy, sargn, BERNode.CreateBitString(sblob));
        }
    }
}
