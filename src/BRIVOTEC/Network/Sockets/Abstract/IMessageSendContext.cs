using System;
using BRIVOTEC.Network.Physical;

namespace BRIVOTEC.Network.Sockets.Abstract
{
    /// <summary>
    /// Defines an interface for arbitrary message send context instances that can accept notifications
    /// about the completion of some form of transaction.
    /// </summary>
    internal interface IMessageSendContext
    {
        /// <summary>
        /// Control data, if any, to attach to the send operation.
        /// </summary>
        RelayMessage? Message {
            // Null when no control data is attached to the send.
            get;
        }
        /// <summary>
        /// Reserved. Anticipate issuing an OnSendComplete callback.
        /// </summary>
        void Complete(System.Exception? error = null);
    }
}
