/*
 * Reference-counted handle for a conversation channel, exposing an anchor byte array, a catalog
 * storage, its owner, a received-message count and a last-received time.
 */
using System;

using QUASADEX.Commands;
using QUASADEX.Commands.Conversation;


namespace QUASADEX.Interfaces
{
    public interface
    IConversationChannel : IHandleObject, IHandle, IReferenceCountedObject, IObjectWithExecutionTarget, IObjectWithStereoType
    {
        #region Definitions
        #endregion

        #region Members

        byte[] Anchor { get; }

        ICubeStorage Catalog { get; }

        /// <summary>
        /// This is the only settable member here; the message count is read-only.
        /// </summary>
        DateTime LastReceived { get; set; }

        int NumberOfMessagesReceived { get; }

        IPrincipalHandle Owner { get; }
        #endregion
    }

}
