/*
 * Workspace action identifiers for namespace, identity, contact, message, conversation and
 * selection actions, numbered 0 to 13 without gaps.
 */
namespace QUASADEX.Commands.Workspace
{

public enum WorkspaceActionIdentifiers
{
    NamespaceDirectoryCreate     = 0,
    NamespaceDirectoryUpload     = 1,
    NamespaceFileDownload        = 2,
    NamespaceDeleteConfirm       = 3,
    NamespaceRename              = 4,
    NamespaceSendTo              = 5,
    NamespaceView                = 6,
    IdentityPublish              = 7,
    ContactAdd                   = 8,
    MessageView                  = 9,
    /// <summary>
    /// Conversation deletion has two identifiers, one for triggering it and one for effectuating
    /// it.
    /// </summary>
    ConversationDeleteTrigger    = 10,
    ConversationDeleteEffectuate = 11,
    SelectionCopy                = 12,
    SelectionPaste               = 13
}
}
