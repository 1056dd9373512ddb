/*
 * Provides a fixed list of the conversation and chat types: conversation stereotypes, specifiers,
 * results and collections, the conversation commands, and the chat command with its results.
 * Callers get the list through the ITypeSet method, which reads one static array. That array is
 * filled once by its initializer, so the types come back in the order written.
 */
using System;
using System.Collections.Generic;

using Common;

using QUASADEX.Commands;
using QUASADEX.Commands.Conversation;
using QUASADEX.Commands.Console;
using QUASADEX.Commands.Conversation.Results;
using QUASADEX.Interfaces;
using QUASADEX.StereoTypes.Conversation;
using QUASADEX.StereoTypes.Credentials;
using QUASADEX.Commands.Security;
using QUASADEX.Commands.Security.Abstract;
using QUASADEX.Commands.Security.Passwords;

namespace QUASADEX.Configuration.CommandTypeSets
{
    /// <summary>
    /// Lists the conversation and chat types. ConversationEntryResult appears twice, so anything
    /// that builds a map keyed by type from this array must allow repeats.
    /// </summary>
    public class ConversationCommandTypeSet : ITypeSet
    {
        /// <summary>
        /// The same static array is returned every time.
        /// </summary>
        public IEnumerable<Type> GetTypes() => _types;

        /// <summary>
        /// The static initializer runs before any instance exists, so GetTypes, being an instance
        /// method, never sees this field as null. The readonly modifier stops the field from being
        /// reassigned but not its elements from being overwritten. Types are enumerated in the
        /// order written here: stereotype and specifier first, then results and collections, then
        /// commands, then chat types.
        /// </summary>
        static readonly Type[] _types = new Type[]
            {
                typeof(ConversationItemStereoType),
                typeof(ConversationSpecifier),
                typeof(ConversationInviteResult),
                typeof(ConversationPublicationResult),
                typeof(ConversationEntryCollection),
                typeof(ConversationEntryResult),
                typeof(ConversationContentRendering),
                typeof(ConversationIndicationResult),
                typeof(ConversationIndicationCollection),
                typeof(ConversationCollectionResult),
                typeof(ConversationItemResult),
                typeof(ConversationEntryResult),
                typeof(ConversationParticipantStatus),
                typeof(ConversationCommand),
                typeof(ConversationManagerGetCommand),
                typeof(ConversationListCommand),
                typeof(ConversationInviteCommand),
                typeof(ConversationQualifyContactCommand),
                typeof(ConversationChannelOpenCommand),
                typeof(ConversationJournalBindCommand),
                typeof(ConversationReadCommand),
                typeof(ConversationStatusCommand),
                typeof(ConversationOpenCommand),
                typeof(ConversationImportCommand),
                typeof(ConversationWriteCommand),
                typeof(ChatCommand),
                typeof(ChatReadResult),
                typeof(ChatWriteResult),
                typeof(ChatItemResult),
                typeof(ChatResult),
            };
    }
}
