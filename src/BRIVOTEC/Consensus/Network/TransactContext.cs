/*
 * Holds the state of handling one incoming message for a consensus node. It keeps the input
 * message, an access ticket and the parent node, and collects outgoing messages through Send. It
 * also gives lazy access to the node monitor for the message's sender.
 */
using BRIVOTEC.Contingent;
using BRIVOTEC.Network;
using BRIVOTEC.Security;
using System;
using System.Collections.Generic;
using BRIVOTEC.Consensus.Abstract;

namespace BRIVOTEC.Consensus.Network
{
    public sealed class TransactContext :
        IDisposable
    {
        #region Instance values ..

        private readonly
        List<Message>
            _output;
        private readonly
        Lazy<IContingentNodeMonitor>
            _cmnode;
        #endregion

        #region Properties ..

        public Message Input { get; }
        public IContingentNodeMonitor Node => this._cmnode.Value;
        /// <summary>
        /// Returns the list itself rather than a snapshot, so messages sent after a caller reads
        /// Output still appear in it.
        /// </summary>
        public IEnumerable<Message> Output => this._output;
        public ConsensusNode Parent { get; }
        public IContingentAccessTicket Ticket { get; }

        #endregion
        #region Constructors ..

        public TransactContext(
            ConsensusNode parent,
            Message input,
            IContingentAccessTicket ticket
            )
        {
            this.Parent =
                parent;
            // The input is required, because the lazily created Node reads Input.Sender; a null
            // input fails here instead of later.
            this.Input =
                input ?? throw new ArgumentNullException(
                    nameof(input)
                    );
            this.Ticket =
                ticket;
            this._output =
                new List<Message>();
            // Lazy with its default thread-safety mode runs ValidateGuard at most once, on the
            // first read of Node. If the context never reads Node, the guard lookup never happens.
            this._cmnode = new Lazy<IContingentNodeMonitor>(
                this.ValidateGuard
                );
        }

        private IContingentNodeMonitor ValidateGuard()
        {
            var node =
            this.Parent.GetNodeGuard(
                this.Input.Sender,
                GuardDisposition.Unspecified
                );
            return
                node;
        }

        #endregion 

        #region Disposable ..

        public void Dispose()
        {
            return;
        }

        #endregion

        #region Methods ..

        public void Send(
            Message message
            )
        {
            this._output.Add(
                message
                );
        }

        public void Send(
            IEnumerable<Message> messages
            )
        {
            this._output.AddRange(
                messages
                );
        }

        #endregion 

    }
}
