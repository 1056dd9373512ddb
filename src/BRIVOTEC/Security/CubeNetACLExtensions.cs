/*
 * Renders an access control list as multi-line text for logs, one line per entry, giving the
 * entry's permissions and a short form of its selector.
 */
using System.Linq;
using Common;
using BRIVOTEC.Security.Data;
using BRIVOTEC.Security.Selectors;

namespace BRIVOTEC.Security
{
    public static class CubeNetACLExtensions
    {
        public static string ToDebugString (this CubeNetACL acl)
        {
            return "M5259-03: Access Control List:\n" +
                acl.Entries
                    .Select(e => $"  {e.Permissions.ToSeparatorList(" ")}: {ToDebugString(e.Selector)}")
                    .ToSeparatorList("\n");
        }

        /// <summary>
        /// Known selector types map to a short form, such as keyid: followed by the identifier, or
        /// "public" or "anonymous"; any other selector falls back to its ToString text passed
        /// through SQLIDQuote.
        /// </summary>
        public static string ToDebugString (ICredentialSelector selector)
        {
            switch (selector) {
                case X509CertificateSelector cert:
                    return "certhash:" + cert.CertHashString;

                case KeyIdentifierCredentialSelector sel:
                    return "keyid:" + sel.KeyIdentifier;

                case PublicCredentialSelector pub:
                    return pub.AllowAnonymous ? "anonymous" : "public";

                case UserNameCredentialSelector un:
                    return un.UserName;

                default:
                    return selector.ToString().SQLIDQuote();
            }
        }
    }
}
