/*
 * Identity of a party: key id, name, trusted-name flag, private key availability and certificate.
 * The certificate is null for the anonymous principal.
 */
using Serialization;
using System;
using Security.Interfaces.Certificates;
using Common;

namespace Security
{
    public interface ISecurityPrincipal: IServiceProvider
    {
        string KeyID { get; }
        string Name { get; }
        bool IsTrustedName { get; }
        bool HasPrivateKey { get; }
        ICertificate Certificate { get; }
    }
}
