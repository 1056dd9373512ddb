/*
 * Three conversation entry binding kinds, 0 to 2; the zero default is Manifest.
 */
namespace QUASADEX.Commands.Conversation.Parameters
{

public enum ConversationEntryBindingKind
{
    Manifest    = 0,
    Current     = 1,
    Disposition = 2
}
}
