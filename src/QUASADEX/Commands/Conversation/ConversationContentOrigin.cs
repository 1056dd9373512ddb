/*
 * Origin of conversation content as ten consecutive values, Manager 0 to Write 9, so
 * default(ConversationContentOrigin) is Manager.
 */
using QUASADEX.Attributes;

namespace QUASADEX.Commands.Conversation
{

public enum ConversationContentOrigin
{
    Manager     = 0,
    Channel     = 1,
    Journal     = 2,
    Acquire     = 3,
    Merge       = 4,
    Invite      = 5,
    Mail        = 6,
    Application = 7,
    Import      = 8,
    Write       = 9
}
}
