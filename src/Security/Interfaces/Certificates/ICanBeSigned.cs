using Security.Methods;
using Security.X509;
using System;

namespace Security.Interfaces.Certificates
{
    // the requirements for a structure to be signed.
    public interface ICanBeSigned
    {
        // a blob of data that is to be signed.
        Byte[] Content { get; }
        // the signature algorithm to use.
        SignatureMethod SignatureAlgorithm { get; }
        // the public key info thats to be retained (tbt certificate).
        PublicKeyInfo KeyInfo { get; }
    }
}
