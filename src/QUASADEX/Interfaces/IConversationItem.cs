using System;
using System.Collections.Generic;

using Common;

using QUASADEX.Commands;
using QUASADEX.Commands.Conversation;
using QUASADEX.Commands.Publication;
using QUASADEX.Commands.Workspace;
using QUASADEX.Trust;

using QUASADEX.Interfaces.Conversation;
using QUASADEX.Interfaces.Workspace;


namespace QUASADEX.Interfaces
{
    /// <summary>
    /// A conversation in a workspace, holding its entries together with current, disposition and
    /// manifest entries.
    /// </summary>
    public interface IConversationItem : IWorkspaceItem, IConversationElement, IWorkspaceRenderingSource
    {
        #region Members

        IConversationParticipant ActiveParticipant { get; }

        string DebugState
        { get; }

        IEnumerable<IConversationEntry> Entries { get; }

        IConversationEntry Current { get; }

        IConversationEntry Disposition { get; }

        bool IsDirty { get; }

        bool IsIdentified { get; }

        DateTime LastModified { get; }

        IConversationEntry Manifest { get; }

        IPermissionSet Permissions { get; }

        BinaryIdentifier PublicationKey { get;}

        IPrincipalHandle Sender { get; }

        DateTime
        StartingTime { get; }

        /// <summary>
        /// This is whatever has beent passed via the static constructor
        /// of Conversation or the Context object in the ReportConversation OOB
        /// </summary>
        string StorageURI { get; }

        /// <summary>
        /// The With methods return an item so calls can be chained.
        /// </summary>
        IConversationItem WithTrust(TrustStatement trust);

        IConversationItem WithChannel(IConversationChannel channel);

        IConversationItem WithObjectState(ObjectState argument);

        /// <summary>
        /// Adds content under its content key, tagged with the origin it came from.
        /// </summary>
        IConversationItem WithContent(object argument, byte[] contentkey, ConversationContentOrigin origin, object context);

        /// <summary>
        /// Merges another conversation element into this item and returns the result.
        /// </summary>
        IConversationItem
        Merge(IConversationElement element);

        void Report(ConversationItemTrigger trigger);

        PublicationDescriptor GetPublicationDescriptor(object intent = null);

        object[] GetActiveStereoTypes();

        bool IsInRole(IPrincipalHandle handle, Type roletype);

        /// <summary>
        /// BeginOperation and EndOperation are meant to be called in matching pairs for the same
        /// operation.
        /// </summary>
        void BeginOperation(object operation);

        void EndOperation(object operation);

        /// <summary>
        /// Tests to see fo condition (probably a PredicateExpression) evaluated true
        /// using this conversation item as an objece package
        /// </summary>
        /// <param name="condition"></param>
        /// <returns></returns>
        bool SatisfiesCondition(object condition);

        /// <summary>
        /// Erases the object but leaves the item as a
        /// placeholder for the dead reference so that the
        /// map can still be shared with other players.
        ///
        /// Normally the object shall not be findable for the
        /// for player that killed it.
        /// </summary>
        void Delete();

        #endregion
    }

}
