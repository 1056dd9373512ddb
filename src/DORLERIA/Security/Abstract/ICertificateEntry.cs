/*
 * Pairs a certificate hash and chain with a security context; AssociateCredential takes a factory
 * that builds an ISecurityContext from a certificate array, and returns an ISecurityContext.
 */
using System.Security.Cryptography.X509Certificates;
using Security.Context;
using System;

namespace DORLERIA.Security.Abstract
{
    public interface ICertificateEntry
    {
        byte[] CertHash {get;}

        X509Certificate2 [] Chain {get;}

        ISecurityContext Credential {get;}

        ISecurityContext AssociateCredential(Func<X509Certificate2[], ISecurityContext> factory);
    }
}
