/*
 * Records an identity in a publication together with an optional display name and the roles it
 * holds. The grammar accepts either a certificate string with an optional NAME or an identity
 * specifier. That is followed by one role or a parenthesized role list, each added through
 * WithRole.
 */
using System.Collections.Generic;
using Common;
using QUASADEX.Commands.Publication.Roles;
using QUASADEX.Attributes;

namespace QUASADEX.Commands.Publication.Elements
{
    /// <summary>
    /// NAME can only appear in the certificate branch, so the IdentitySpecifier form leaves
    /// DisplayName null.
    /// </summary>
    [SyntaxSpecification(@"
        (
            [ 
                NAME general-string . DisplayName = $ . 
            ]
            CERTIFICATE base-string . Identity = $ .
        |
            IdentitySpecifier . Identity = $ .
        )
        [
            ROLE PublicationIdentityRole . WithRole($) .
        |
            ROLES 
            '(' 
                PublicationIdentityRole . WithRole($) .
                {
                    ',' PublicationIdentityRole . WithRole($) .
                }
            ')'
        ]
    ")]
    [SerializationSyntax(SyntaxIdentifier.PublicationIdentityTypeName)]
    [HtmlConverter("PublicationRecordToHtmlConverter")]
    public sealed class PublicationIdentityElement : PublicationElement
    {
        [SerializationSyntax(2)]
        public object Identity;

        [SerializationSyntax(3)]
        public string DisplayName;

        /// <summary>
        /// The serialization order numbers put Roles first, then Identity, then DisplayName, which
        /// differs from the declaration order.
        /// </summary>
        [SerializationSyntax(1)]
        public List<PublicationIdentityRole> Roles = new List<PublicationIdentityRole>();

        public PublicationIdentityElement() {}

        public PublicationIdentityElement(object identity)
        {
            this.Identity = identity;
        }

        [GeneratorIgnore]
        public PublicationIdentityElement WithRole(PublicationIdentityRole role)
        {
            this.Roles.Add(role);

            return this;
        }

        /// <summary>
        /// AddRange throws on a null sequence; otherwise the roles are appended in order.
        /// </summary>
        public PublicationIdentityElement WithRoles(IEnumerable<PublicationIdentityRole> roles)
        {
            this.Roles.AddRange(roles);

            return this;
        }
    }
}
