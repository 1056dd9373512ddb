/*
 * Gives GroupCertificateSerializerBase signer certificates by mapping each signer reference's user
 * name to a security context through a caller-supplied function.
 */
using Security.Context;
using Security.P4536;
using Security.P4536.Data;
using System;
using System.Security.Cryptography.X509Certificates;

namespace DORLERIA.Security.Groups
{
    public class GroupCertificateSerializer: GroupCertificateSerializerBase
    {
        public Func<string, ISecurityContext> Resolver { get; }
        public GroupCertificateSerializer(Func<string, ISecurityContext> resolver)
        {
            // Rejecting null here lets ResolveSigner call Resolver without a check.
            Resolver = resolver ?? throw new ArgumentNullException(nameof(resolver));
        }
        protected override X509Certificate2 ResolveSigner(GroupSignerReference sigref)
        {
            X509Certificate2 cert = null;
            var name = sigref.UserName;
            var signer = Resolver(name);
            // When no context is found, the method returns a null certificate.
            if (signer != null)
            {
                cert = signer.GetX509Certificate2(false);
            }
            return cert;
        }
    }
}
