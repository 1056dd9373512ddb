/*
 * Read-only view of a certificate: algorithm, validity, self-signed flag, names, key id, hash and
 * kind. It also gives the native object and its encoded bytes, and further services through
 * IServiceProvider.
 */
using System;
using Security.Interfaces;
using Serialization;

namespace Security
{
    public interface ICertificate: IServiceProvider
    {
        object Algorithm { get; }
        bool IsValid { get; }
        bool IsSelfSigned { get; }
        string UPN { get; }
        string QualifiedName { get; }
        string KeyID { get; }
        string CertHashString { get; }
        object NativeObject { get; }
        object Kind { get; }
        byte[] GetBytes();
    }
}
