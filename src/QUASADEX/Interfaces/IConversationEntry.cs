/*
 * Represents a single message in a conversation, linked to its parent item, its sender and
 * signers, its source channels and its content origins. Its state is read through flags such as
 * IsCurrent, IsDirty and IsManifest. It is built up through With methods, each of which returns an
 * entry so that calls can be chained. SetCurrent and ClearDirty act on the flags. SetResult and
 * GetEntryResult carry a result in and out, and GetActions lists workspace actions for a query.
 */
using System;
using System.Collections.Generic;

using QUASADEX.Commands;
using QUASADEX.Commands.Conversation;
using QUASADEX.Commands.Conversation.Results;
using QUASADEX.Commands.Publication;
using QUASADEX.Commands.Workspace;

using QUASADEX.Interfaces.Conversation;

using Communication.Interfaces;
using Common;

namespace QUASADEX.Interfaces
{
    /// <summary>
    /// This represents a conversation entry stored the <see cref="IConversationManager"/>
    ///
    /// </summary>
    public interface IConversationEntry : IConversationElement, IWorkspaceItem, IObjectWithURI, IObjectWithNamespace
    {
        #region Members

        /// <summary>
        /// The content key is raw bytes, the same key type that IConversationManager.LookupEntry
        /// accepts.
        /// </summary>
        byte[] ContentKey { get; }

        /// <summary>
        /// Descriptor of publication keys when applicable
        /// </summary>
        PublicationDescriptor Descriptor { get; }

        bool FromModerator { get; }

        bool IsFromSelf { get; }

        bool IsPrivate { get; }

        bool IsPublicationPending { get; }

        bool IsCurrent { get; }

        bool IsDisposition { get; }

        bool IsManifest { get; }

        /// <summary>
        /// Read-only here; ClearDirty is the only member of this interface named for resetting it.
        /// </summary>
        bool IsDirty { get; }

        DateTime LastModified { get; }

        /// <summary>
        /// The actual message handle
        /// </summary>
        IMailMessageHandle Message { get; }

        object NewState { get; }

        /// <summary>
        /// An array, so an entry can carry several origins; HasOrigin tests one origin and
        /// WithOrigin takes one.
        /// </summary>
        ConversationContentOrigin[] Origins { get; }

        IConversationItem Parent { get; }

        IEnumerable<object> Recipients { get; }

        /// <summary>
        /// Uses BinaryIdentifier, while ContentKey uses a raw byte array.
        /// </summary>
        BinaryIdentifier PublicationKey { get; }

        IPrincipalHandle PrimarySigner { get; }

        /// <summary>
        /// Overt, stated (very visible) sender
        /// </summary>
        IIdentityReference Sender { get; }

        IEnumerable<IConversationSignature> Signatures { get; }

        IEnumerable<IConversationChannel> SourceChannels { get; }

        object Trust { get; }

        /// <summary>
        /// Every With method returns an entry rather than void, so several can be chained in one
        /// expression.
        /// </summary>
        IConversationEntry WithSender(IPrincipalHandle sender);

        IConversationEntry WithContentKey(byte[] argument);

        IConversationEntry WithSignature(object argument);

        IConversationEntry WithOrigin(ConversationContentOrigin origin);

        IConversationEntry WithSourceChannel(IConversationChannel channel);

        IConversationEntry WithParent(IConversationItem item);

        IEnumerable<ActionCommandDescriptor>
        GetActions(WorkspaceActionQuery query);

        /// <summary>
        /// The counterpart of SetResult, returning a typed entry result.
        /// </summary>
        ConversationEntryResult GetEntryResult();

        bool IsInRole(IPrincipalHandle principal, Type role);

        bool SatisfiesCondition(object condition);

        /// <summary>
        /// The boolean result reports the outcome of accepting the result object.
        /// </summary>
        bool SetResult(object result);

        bool HasOrigin(ConversationContentOrigin origin);

        void SetCurrent();

        void ClearDirty();

        #endregion
    }
}
