/*
 * Maps security method instances to ASN.1 algorithm identifiers, BER AlgorithmIdentifier
 * sequences, signature formatters and hash algorithm names, choosing the result by runtime type
 * tests. GetAlgorithmIdentifier is static and does the core mapping that
 * ConvertToAlgorithmIdentifier wraps. The formatter and hash-name conversions are separate
 * instance methods. A method that matches no case throws instead of falling back.
 */
using System;
using Common;
using Serialization.BER;
using Security.X500;
using Security.Methods.Signature;
using Security.Methods.Asymmetric;
using System.Security.Cryptography;
using Security.Methods;

namespace Security.Converters
{
    class AlgorithmConverter
    {
        // convert a security method to a ber structure.
        public static ObjectIdentifier GetAlgorithmIdentifier(SecurityMethod method)
        {
            if (method is RSAMethod)
            {
                return (ObjectIdentifiers.RSA);
            }

            if (method is RSASHA1SignatureMethod)
            {
                return (ObjectIdentifiers.SHA1RSA);
            }

            if (method is RSASHA256SignatureMethod)
            {
                return (ObjectIdentifiers.SHA256RSA);
            }

            if (method is ECDSAMethod)
            {
                return (ObjectIdentifiers.EC);
            }

            // A null method fails every type test above, so the check still gets here and reports
            // a missing method instead of an unsupported one.
            if (method == null)
            {
                throw new ArgumentException("E4378-18: security method required.");
            }

            throw new NotSupportedException("E4378-17: security method [" + method + "] was unsupported.");
        }

        public BERNode ConvertToAlgorithmIdentifier (SecurityMethod method)
        {
            // Builds SEQUENCE { OID, NULL } with an explicit NULL parameters element; a null or
            // unsupported method throws inside GetAlgorithmIdentifier before any node is built.
            return (BERNode.CreateSequence(BERNode.CreateObjectIdentifier(GetAlgorithmIdentifier(method)), new BERNode(UniversalTags.NULL)));
        }

        // b: convert the security method to a signature formatter.
        public AsymmetricSignatureFormatter ConvertToSignatureFormatter(SecurityMethod  method)
        {
            // Both RSA signature subclasses get the same PKCS#1 formatter, returned with no key or
            // hash algorithm set; the caller supplies those, for instance the name from
            // ConvertToHashAlgorithmName.
            if (method is RSASignatureMethod )
            {
                return (new RSAPKCS1SignatureFormatter());
            }
            throw new NotImplementedException("E4518-06: security method [" + method + "] was not accepted.");
        }

        // b: convert the security method to the name of a supported algorithm type.
        public String ConvertToHashAlgorithmName(SecurityMethod method)
        {
            if (method is RSASHA1SignatureMethod)
            {
                return ("SHA1");
            } 
            else
            if (method is RSASHA256SignatureMethod)
            {
                return ("SHA256");
            } 
            else
            {
                // Any other method, including null, ends here.
                throw new NotImplementedException();
            }
        }
    }
}
