using System.Collections.Generic;

using Communication.Interfaces;

using QUASADEX.Commands;
using QUASADEX.Commands.Conversation;
using QUASADEX.Commands.Conversation.Results;

using QUASADEX.Interfaces.Conversation;


namespace QUASADEX.Interfaces
{
    /// <summary>
    /// Keeps conversations, entries and channels for one owner.
    /// </summary>
    public interface IConversationManager : IHandleObject, IObjectWithNamespace
    {
        #region Members

        IPrincipalHandle Owner { get; }

        /// <summary>
        /// This is a pseudo object that may or may not correspond to alocal
        /// save that user has access to. The condition is that the conversation
        /// item is primed with enough details for this object to be able to '
        /// create the local image when fully resolved
        /// </summary>
        IConversationItem DefaultConversation { get; }

        IEnumerable<IConversationChannel> Channels { get; }

        IConversationChannel
        OpenChannel(ConversationOpenParameters parameters);

        /// <summary>
        /// The argument is optional; passing null leaves the query unrestricted by it.
        /// </summary>
        IEnumerable<IConversationItem>
        QueryConversationItems(IExecutionContext ec, object argument = null);

        /// <summary>
        /// Entries and items are looked up by content key.
        /// </summary>
        IConversationEntry
        LookupEntry(byte[] contentkey);

        IConversationItem
        LookupItem(byte[] contentkey);

        bool IsEntryAvailable(byte[] key);

        IConversationEntry ReportEntry(IConversationEntry entry);

        IConversationItem ReportItem(IConversationItem item, ConversationContentOrigin origin);

        /// <summary>
        /// When registerbindings is false the message is reported without registering its bindings.
        /// </summary>
        void
        ReportMessage(IMailMessage message, bool registerbindings = true);

        /// <summary>
        /// Returns false instead of throwing when no item has the key.
        /// </summary>
        bool TryLookupItem(string key, out IConversationItem item);

        IEnumerable<string>
        GetConversationRoots(IMailMessageHandle message);

        void BindCatalog(object argument);

        void RegisterParticipant(IConversationParticipant argument);

        void SetDefaultConversation(IConversationItem item);

        ConversationManagerStatusResult GetStatus();

        /// <summary>
        /// Returns the manager itself once it is ready, so it can be used in a call chain.
        /// </summary>
        IConversationManager WaitReady();

        #endregion
    }
}
