/*
 * Defines publication identity roles as marker classes without data, so the subclass type alone is
 * the role. SerializationSyntax gives each serialized role its identifier, and SyntaxSpecification
 * marks the roles that have syntax of their own. Conversation and message roles sit under their
 * own abstract bases, so a role can be checked by family.
 */
using Common;
using QUASADEX.Attributes;

namespace QUASADEX.Commands.Publication.Roles
{
    [SyntaxSpecification]
    [SerializationSyntax(SyntaxIdentifier.MetaPublisherRole)]
    public class PublisherRole : PublicationIdentityRole
    {
    }

    [SyntaxSpecification]
    [SerializationSyntax(SyntaxIdentifier.MetaAuthorRole)]
    public class AuthorRole : PublicationIdentityRole
    {
    }

    [SyntaxSpecification]
    [SerializationSyntax(SyntaxIdentifier.MetaParticipantRole)]
    public class ParticipantRole : PublicationIdentityRole
    {
    }

    [SyntaxSpecification]
    [SerializationSyntax(SyntaxIdentifier.MetaAuthorityRole)]
    public class AuthorityRole : PublicationIdentityRole
    {
    }

    [SyntaxSpecification]
    [SerializationSyntax(SyntaxIdentifier.MemberRole)]
    public class MemberRole : PublicationIdentityRole
    {
    }


    // CONVERSATION

    public abstract class ConversationIdentityRole : PublicationIdentityRole { }

    /// <summary>
    /// The moderator, participant and reader roles share this base; ConversationTerminatedRole does
    /// not.
    /// </summary>
    public abstract class ConversationActiveRole : ConversationIdentityRole { }

    [SyntaxSpecification]
    [SerializationSyntax(SyntaxIdentifier.ConversationModeratorRole)]
    public sealed class ConversationModeratorRole : ConversationActiveRole { }

    /// <summary>
    /// Has a serialized form but no SyntaxSpecification, like ConversationReaderRole.
    /// </summary>
    [SerializationSyntax(SyntaxIdentifier.ConversationParticipantRole)]
    public class ConversationParticipantRole : ConversationActiveRole { }

    [SerializationSyntax(SyntaxIdentifier.ConversationReaderRole)]
    public class ConversationReaderRole : ConversationActiveRole { }

    /// <summary>
    /// Has neither attribute and derives from ConversationIdentityRole, so a test for
    /// ConversationActiveRole does not match it.
    /// </summary>
    public class ConversationTerminatedRole : ConversationIdentityRole { }


    // MESSAGE

    public abstract class MessageIdentityRole : PublicationIdentityRole { }

    /// <summary>
    /// Sender and recipient both derive from MessageIdentityRole, so a check for that base matches
    /// either one.
    /// </summary>
    [SyntaxSpecification]
    [SerializationSyntax(SyntaxIdentifier.MessageSenderRole)]
    public class MessageSenderRole : MessageIdentityRole { }

    [SyntaxSpecification]
    [SerializationSyntax(SyntaxIdentifier.MessageRecipientRole)]
    public class MessageRecipientRole : MessageIdentityRole { }
}
