/*
 * Derives display, file and group names for a principal from its Name, KeyID, IsTrustedName and
 * certificate UPN. Key and certificate loading are forwarded to services fetched through
 * GetService. Untrusted principals get their key id appended in the file and short forms, while
 * GetFullName appends it only for trusted ones.
 */
using System;
using System.Linq;
using System.Text;
using Common;
using Security.Interfaces;
using Security.Interfaces.Certificates;
using Security.Interfaces.Principals;
namespace Security
{
    [IncludeType(typeof(Common.ServiceProviderExtensions))]
    public static class ISecurityPrincipalExtensions
    {
        /// <summary>
        /// Reads the key through the principal's ICertificateKey service, not from the Certificate
        /// property.
        /// </summary>
        public static Key GetPublicKey(this ISecurityPrincipal p)
        {
            return p.GetService<ICertificateKey>().GetKey();
        }

        public static string GetQualifiedName(this ISecurityPrincipal principal)
        {
            return principal.Name;
        }

        /// <summary>
        /// Example: trusted Name "n" with KeyID "k" gives "n/k". An untrusted principal gives just
        /// "n".
        /// </summary>
        public static string GetFullName(this ISecurityPrincipal principal)
        {
            if( principal.IsTrustedName )
                return principal.Name + '/' + principal.KeyID;
            return principal.Name;
        }

        /// <summary>
        /// Uses the certificate UPN, not Name. For example, untrusted UPN "u" with KeyID "k" gives
        /// "u(k)". The anonymous principal has a null Certificate, so this throws
        /// NullReferenceException.
        /// </summary>
        public static string GetQualifiedFileName(this ISecurityPrincipal principal)
        {
            return principal.IsTrustedName ? principal.GetPrimaryName() : principal.GetPrimaryName() + '(' + principal.KeyID + ')';
        }

        /// <summary>
        /// Same rule as GetQualifiedFileName, but with a space before the parenthesis and the key
        /// id formatted by To7String.
        /// </summary>
        public static string GetShortPrincipalName(this ISecurityPrincipal principal)
        {
            string name = principal.GetPrimaryName();
            if (!principal.IsTrustedName)
                name += " (" + principal.KeyID.To7String() + ')';
            return name;
        }

        /// <summary>
        /// A null KeyID gives null. Otherwise KeyID must have at least 10 characters, or Substring
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        public static string GetShortKeyID( this ISecurityPrincipal principal )
        {
            return principal.KeyID != null ? principal.KeyID.Substring( 0, 10 ) : null;
        }

        public static string GetPrimaryName(this ISecurityPrincipal principal)
        {
            return principal.Certificate.UPN;
        }

        /// <summary>
        /// the anonymous principal is represented by a ISecurityPrincipal without a certificate
        /// </summary>
        public static bool IsAnonymous(this ISecurityPrincipal principal)
        {
            return principal.Certificate == null;
        }

        /// <summary>
        /// Only trusted names are split on '@', and the last segment is returned. For example,
        /// "a@b@c" yields "c". Untrusted names, or names without '@', give null.
        /// </summary>
        public static string GetDomainSuffix(this ISecurityPrincipal principal)
        {
            if (principal.IsTrustedName)
            {
                string[] names = principal.Name.Split('@');
                if (names.Length > 1)
                {
                    string domainname = names.Last();
                    return domainname;
                }
            }
            return null;
        }

        /// <summary>
        /// With the default relation and suffix "d", the result is "member-of:d". It is null when
        /// GetDomainSuffix finds no suffix.
        /// </summary>
        public static string GetPrimaryGroupName(this ISecurityPrincipal principal, string relation = "member-of")
        {
            string domain = principal.GetDomainSuffix();
            if (domain != null)
                return relation + ':' + domain;
            return null;
        }

        /// <summary>
        /// File-name form of the same pair: the default relation and suffix "d" give
        /// "$member-of(d)". It is null without a suffix.
        /// </summary>
        public static string GetPrimaryGroupFileName(this ISecurityPrincipal principal, string relation = "member-of")
        {
            string domain = principal.GetDomainSuffix();
            if (domain != null)
                return '$' + relation + '(' + domain + ')';
            return null;
        }

        /// <summary>
        /// Delegates to the principal's IPrincipalCertificates service, which returns the principal
        /// for the encoded certificate.
        /// </summary>
        public static ISecurityPrincipal LoadCertificate(this ISecurityPrincipal principal, byte[] data, object context = null)
        {
            return principal.GetService<IPrincipalCertificates>().LoadCertificate(data, context);
        }

        public static byte[] GetEncodedCertificate(this ISecurityPrincipal p)
        {
            return p.Certificate.GetBytes();
        }

        /// <summary>
        /// Returns the key id formatted by To20String, a space, then the Name.
        /// </summary>
        public static string GetDebugLineName(this ISecurityPrincipal p)
        {
            return p.KeyID.To20String() + ' ' + p.Name;
        }
    }
}
