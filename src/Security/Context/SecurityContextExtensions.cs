/*
 * Extension methods that derive a signer reference, a user name with an "anonymous" fallback, and
 * the end X.509 certificate from a context.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace Security.Context
{
    public static class SecurityContextExtensions
    {
        public static SignerReference GetSignerReference(this ISecurityContext security)
        {
            SignerReference result = new SignerReference();

            if (security.IsTrustedName)
            {
                // CommonName stays null on this branch.
                result.UserName = security.UserName;
                result.KeyIdentifier = security.KeyIdentifier;
            }
            else
            {
                // UserName must match name/KEY, e.g. "svc.node/AB12" gives CommonName "svc.node"
                // and KeyIdentifier "AB12"; otherwise Parse throws ArgumentException.
                result = QualifiedUserNameConverter.Parse(security.UserName);
            }

            return result;
        }

        public static String GetUserName(this ISecurityContext security)
        {
            // A null context and a null UserName both give "anonymous".
            return security?.UserName ?? "anonymous";
        }

        public static X509Certificate2 GetX509Certificate2(this ISecurityContext security, Boolean nothrow = false)
        {
            if (security?.EndCertificate != null)
                return security.EndCertificate;

            // With nothrow set, a null context or missing certificate yields null.
            if (nothrow)
                return null;

            throw new NotSupportedException("E4536-04: X.509 certificate unavailable.");
        }
    }
}
