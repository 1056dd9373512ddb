using System;
using System.Collections.Generic;

using Common;

using BRIVOTEC.Diagnostics;
using BRIVOTEC.Network.Exceptions;
using BRIVOTEC.Network.Sockets.Abstract;

using Message = BRIVOTEC.Network.Message;

namespace BRIVOTEC.Network.Sockets
{
    /// <summary>
    /// Represents the map of logical channels.
    /// </summary>
    /// <seealso cref="System.Object" />
    internal class ChannelMap
    {
        /// <summary>
        /// Guards both maps, the idle queue and the counter; every public member takes it.
        /// </summary>
        private readonly object _syncroot = new object();
        private readonly Queue<ushort> _idlechannels;
        private readonly Dictionary<ushort, OutgoingLogicalChannel> _outmap;
        private readonly Dictionary<ushort, IncomingLogicalChannel> _inmap;
        /// <summary>
        /// Starts at 0 and is incremented before use, so the first fresh number is 1.
        /// </summary>
        private ushort _lastcn;

        public string DebugTag;

        protected IChannelContext Parent { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ChannelMap" /> class.
        /// </summary>
        /// <param name="parent">The parent.</param>
        public ChannelMap(IChannelContext parent)
        {
            Parent = parent;
            _inmap = new Dictionary<ushort, IncomingLogicalChannel>();
            _outmap = new Dictionary<ushort, OutgoingLogicalChannel>();
            _idlechannels = new Queue<ushort>();
        }

        #region Debug

        /// <summary>
        /// Gets a value indicating whether [show verbose].
        /// </summary>
        /// <value>
        /// <c>true</c> if [show verbose]; otherwise, <c>false</c>.
        /// </value>
        protected bool ShowVerbose => ClassTrace.IsTraceEnabled(typeof(ConnectorChannelMapTraceFlag));

        public override string ToString() => GetType().Name + "(" + DebugTag + ")";

        private void Trace(bool condition, string message)
        {
            if (condition)
            {
                Log.Create(LogSeverity.Trace).WithHeader("[{0,-30}] {1}", this, message).Submit();
            }
        }
        #endregion

        #region Public

        /// <summary>
        /// Allocates the outgoing.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <returns></returns>
        public OutgoingLogicalChannel AllocateOutgoing(IMessageSendContext context)
        {
            OutgoingLogicalChannel loc;
            lock (_syncroot)
            {
                // Find unused channel number.
                // To reduce the chance of mixing up channel number,
                // it is assigned different numbers.
                ushort scn = AllocateChannelNumber();

                // An outgoing channel has no remote number yet, so RCN is 0 here.
                loc = new OutgoingLogicalChannel(Parent, scn, 0, context);

                // Dictionary.Add throws on a duplicate number, so a number must not be handed out
                // while still in the map.
                _outmap.Add(scn, loc);
                Trace(ShowVerbose, $"M3968-17: channel [{loc}] allocated outgoing.");
            }
            return loc;
        }

        /// <summary>
        /// Lookups the incoming.
        /// </summary>
        /// <param name="scn">The scn.</param>
        /// <param name="createif">if set to <c>true</c> [createif].</param>
        /// <returns></returns>
        public LogicalChannel LookupIncoming(ushort scn, bool createif)
        {
            IncomingLogicalChannel loc;
            lock (_syncroot)
            {
                // With createif false an unknown number returns null rather than a new channel.
                if (!_inmap.TryGetValue(scn, out loc) && createif)
                {
                    // Incoming channels are keyed by the remote number; their own SCN stays 0.
                    loc = new IncomingLogicalChannel(Parent, 0, scn);
                    _inmap.Add(scn, loc);
                }
            }
            return loc;
        }

        public LogicalChannel LookupOutgoing(ushort rcn)
        {
            OutgoingLogicalChannel loc;
            lock (_syncroot)
            {
                _outmap.TryGetValue(rcn, out loc);
            }
            return loc;
        }

        /// <summary>
        /// Releases the specified channel.
        /// </summary>
        /// <param name="channel"></param>
        public void Release(LogicalChannel channel)
        {
            lock (_syncroot)
            {
                // Number 0 means unassigned, so it is skipped and never removed or recycled.
                if (channel is IncomingLogicalChannel)
                {
                    if (channel.RCN != 0)
                    {
                        _inmap.Remove(channel.RCN);
                    }
                }
                else if (channel is OutgoingLogicalChannel)
                {
                    if (channel.SCN != 0)
                    {
                        // Only a number actually removed goes back to the idle queue, so releasing
                        // twice cannot queue it twice.
                        if (_outmap.Remove(channel.SCN))
                        {
                            _idlechannels.Enqueue(channel.SCN);
                        }
                    }
                }
                Trace(ShowVerbose, $"M3968-16: channel [{channel}] released.");
            }
            // Disposed outside the lock so channel teardown does not run while the map is locked.
            channel.Dispose();
        }

        #endregion


        #region Private

        /// <summary>
        /// Released numbers are reused first in release order; only then does the counter advance.
        /// </summary>
        private ushort AllocateChannelNumber()
        {
            // Channel number 0 is reserved and this never assigned.
            return 0 < _idlechannels.Count ? _idlechannels.Dequeue() : ++_lastcn;
        }

        #endregion
    }
}
