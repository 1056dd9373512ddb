using System.Collections.Generic;
using System.Linq;

using Common;
using Common.Collections;
using Common.Stateful;

using BRIVOTEC.Diagnostics;
using BRIVOTEC.Network.Physical;
using BRIVOTEC.Network.Physical.Elements;
using BRIVOTEC.Network.Sockets.Abstract;

namespace BRIVOTEC.Network.Sockets
{
    class IncomingLogicalChannel : LogicalChannel
    {
        private readonly object _syncroot = new object();
        
        /// <summary>
        /// Every relay message receives a copy of each incoming data block.
        /// </summary>
        private OrderedSet<RelayMessage> _messages;
        private HashSet<RelayMessage> _subscribed;

        /// <summary>
        /// Gets a value indicating whether this instance is ack pending.
        /// </summary>
        /// <value><c>true</c> if this instance is ack pending; otherwise, <c>false</c>.</value>
        public bool IsAckPending{get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is closed.
        /// </summary>
        /// <value><c>true</c> if this instance is closed; otherwise, <c>false</c>.</value>
        public bool IsClosed{get; set; }

        protected IEnumerable<RelayMessage> Messages => _messages;

        /// <summary>
        /// Initializes a new instance of the <see cref="IncomingLogicalChannel" /> class.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="scn">The scn.</param>
        /// <param name="rcn">The rcn.</param>
        public IncomingLogicalChannel(IChannelContext context, ushort scn, ushort rcn) : base(context, scn, rcn, false)
        {
            _messages = new OrderedSet<RelayMessage>();
        }

        protected override void Dispose(bool disposing)
        {
            lock (_syncroot)
            {
                // Unhooks every handler added by SubscribeDataAvailable so disposed channels get
                // no buffer callbacks.
                if (_subscribed != null)
                {
                    foreach (RelayMessage lrm in _subscribed)
                    {
                        lrm.Body.OnBufferAvailable -= OnBufferAvailable;
                    }
                }
            }
            base.Dispose(disposing);
        }

        public void MessageAdd(RelayMessage relay)
        {
            lock (_syncroot)
            {
                _messages.Add(relay);
                UpdateBufferAvailable();
            }
        }

        public void WriteData(byte[] data, int offset, int length)
        {
            RelayMessage[] mlst;
            lock (_syncroot)
            {
                // Snapshot under the lock, then written outside it so slow writes do not block
                // MessageAdd or WriteAck.
                mlst = Messages.ToArray();
            }
            foreach (RelayMessage rlm in mlst)
            {
                rlm.Body.NetworkWrite(data, offset, length);
            }
            lock (_syncroot)
            {
                // Counted after the writes, then the available window is recomputed from the new
                // buffer state.
                BytesReceived += length;
                UpdateBufferAvailable();
            }
        }

        public DataAck WriteAck()
        {
            int buclen;
            DataAck send;
            lock (_syncroot)
            {
                buclen = UpdateBufferAvailable();
                // After the final block no acknowledgement is sent.
                if (IsFinal)
                {
                    IsAckPending = false;
                    send = null;
                }
                else if (0 < buclen)
                {
                    // The ack advertises the smallest free buffer among the messages, e.g. buffers
                    // of 4096 and 1024 give an ack of 1024.
                    IsAckPending = false;
                    send = new DataAck(buclen);
                }
                else
                {
                    // With no room the ack is deferred; OnBufferAvailable later lets the context
                    // retry.
                    IsAckPending = true;
                    send = null;
                }
            }
            return send;
        }

        public void WriteFinal()
        {
            RelayMessage[] mlst;
            lock (_syncroot)
            {
                mlst = _messages.ToArray();
                // Final is set and the list cleared under the lock, so later writes reach no
                // message; flushing happens outside it.
                IsFinal = true;
                _messages.Clear();
            }
            foreach (RelayMessage l in mlst)
            {
                l.Body.Flush();
            }
        }

        /// <summary>
        /// Updates the buffer available.
        /// </summary>
        /// <returns></returns>
        private int UpdateBufferAvailable()
        {
            // Callers must already hold _syncroot.
            DebugVerifier.Assert(System.Threading.Monitor.IsEntered(_syncroot));

            if (0 < _messages.Count)
            {
                // The slowest receiver limits the window so no message body is overrun.
                BufferAvailable = Messages.Min(m => m.Body.BufferAvailable);
                if (0 == BufferAvailable)
                {
                    // buffer avaiable not enough, subscribe the event when it available
                    SubscribeDataAvailable();
                }
            }
            else
            {
                // An empty message list is expected only after WriteFinal; otherwise it is logged.
                if (!IsFinal)
                {
                    Log.Restraint("R5203-06: unexpected: message(s) unavailable.");
                }
                BufferAvailable = 0;
            }
            return BufferAvailable;
        }

        /// <summary>
        /// Subscribes the data available.
        /// </summary>
        private void SubscribeDataAvailable()
        {
            DebugVerifier.Assert(System.Threading.Monitor.IsEntered(_syncroot));

            // The set makes repeated calls subscribe each message only once.
            _subscribed = _subscribed ?? new HashSet<RelayMessage>();

            foreach (RelayMessage lrm in Messages)
            {
                if (_subscribed.Add(lrm))
                {
                    lrm.Body.OnBufferAvailable += OnBufferAvailable;
                }
            }
        }

        /// <summary>
        /// Called when [buffer available].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="EventArgs" /> instance containing the event data.</param>
        private void OnBufferAvailable(object sender, System.EventArgs args)
        {
            // Any single body freeing space wakes the context, which can then resend a pending
            // ack.
            Context.OnBufferAvailable(this);
        }
    }
}
