/*
 * Defines two flat type sets backed by static readonly arrays. PublicationBasicTypeSet holds
 * content types and specifiers, the fallback stereo type, an identity reference and the
 * publication client interface types. PublicationRoleTypeSet holds identity, conversation and
 * message role types. Both are yielded as sub-sets by the GetTypeSets methods of
 * MailSerializationTypeSet and PublicationCommandTypeSet.
 */
using System;
using System.Collections.Generic;

using Common;

using QUASADEX.Commands;
using QUASADEX.Commands.Content.Specifiers;
using QUASADEX.Commands.Identifiers;
using QUASADEX.Commands.Identity;
using QUASADEX.Commands.Identity.Elements;
using QUASADEX.Commands.Mail;
using QUASADEX.Commands.Mail.Specifiers;
using QUASADEX.Commands.Namespace;
using QUASADEX.Commands.Namespace.Anchors;
using QUASADEX.Commands.Publication;
using QUASADEX.Commands.Publication.Elements;
using QUASADEX.Commands.Publication.Roles;


using QUASADEX.StereoTypes;
using QUASADEX.ContentTypes.Applications;
using QUASADEX.ContentTypes.Security;
using QUASADEX.ContentTypes.Text;

namespace QUASADEX.Configuration.CommandTypeSets
{
    public class PublicationBasicTypeSet : ITypeSet {
        /// <summary>
        /// Returns the shared static array, so each instance, including the new ones the composite
        /// sets create on every enumeration, hands back the same object.
        /// </summary>
        public IEnumerable<Type> GetTypes() => _types;
        /// <summary>
        /// Twenty-six entries. ContentType, ECICertificateContentType, BinaryIdentifier and several
        /// mail recipient and anchor types also occur in other sets, so the same type can turn up
        /// through more than one set.
        /// </summary>
        private static readonly Type[] _types = new Type [] {
            typeof(ContentType),

            // Set of basic types, relatively indenpendent of stereo or content types.

            // ===================================================================================================
            // Stereo Types

            // Fallback StereoType
            typeof(UnknownStereoType),

            // ===================================================================================================
            // Content Types
            typeof(PlainTextContentType),
            typeof(ECICertificateContentType),
            typeof(HtmlContentType),
            typeof(XmlContentType),
            typeof(XmlTextContentType),
            typeof(ApplicationXmlContentType),
            typeof(DorleriaChangeSetContentType),
            typeof(DorleriaCompressedChangeSetContentType),

            typeof(TextContentSpecifier),
            typeof(BinaryContentSpecifier),
            typeof(XmlContentSpecifier),
            typeof(HtmlContentSpecifier),
            typeof(BinaryIdentifier),

            typeof(IdentityReference),

            // ===================================================================================================
            // Publication Client Interface Types
            // ===================================================================================================
            typeof(PublicationDescriptor),
            typeof(MailRecipientSpecifier),
            typeof(SmtpMailRecipientSpecifier),
            typeof(CubeMailRecipientSpecifier),
            typeof(Anchor),
            typeof(StaticAnchor),
            typeof(TitleElement),
            typeof(DescriptionElement),
            typeof(GroupMemberDescriptor),
            typeof(GroupMemberRole),
        };
    }

    /// <summary>
    /// GeneratorIgnoreAttribute is applied to this set and not to PublicationBasicTypeSet, so any
    /// code that checks for it treats the two sets differently.
    /// </summary>
    [GeneratorIgnoreAttribute]
    public class PublicationRoleTypeSet: ITypeSet {
        public IEnumerable<Type> GetTypes() => _types;
        /// <summary>
        /// Fourteen role types in three groups: six identity roles, five conversation roles and
        /// three message roles, with each group opening with its IdentityRole type.
        /// </summary>
        private static readonly Type[] _types = new Type[] {
            // Identity Roles
            typeof(PublicationIdentityRole),
            typeof(PublisherRole),
            typeof(ParticipantRole),
            typeof(AuthorityRole),
            typeof(AuthorRole),
            typeof(MemberRole),

            // Conversation Roles
            typeof(ConversationIdentityRole),
            typeof(ConversationModeratorRole),
            typeof(ConversationParticipantRole),
            typeof(ConversationReaderRole),
            typeof(ConversationTerminatedRole),

            // Message Roles
            typeof(MessageIdentityRole),
            typeof(MessageSenderRole),
            typeof(MessageRecipientRole),
        };

    }
}
