/*
 * Declares one lookup of a security context keyed by certificate content bytes, with a factory
 * that produces an X509Certificate2.
 */
using Security.Context;
using System;
using System.Collections.Concurrent;
using System.Security.Cryptography.X509Certificates;

using Common;
using System.Security.Cryptography;
using DORLERIA.Security;

namespace DRATAVEL.Security
{
    public interface IRepositoryCertificateCache
    {
        ISecurityContext LookupContext(byte[] contentkey, Func<X509Certificate2> factory);
    }
}
