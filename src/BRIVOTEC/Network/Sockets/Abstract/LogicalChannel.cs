using System;
using System.Diagnostics;
using Common;

namespace BRIVOTEC.Network.Sockets.Abstract
{
    /// <summary>
    /// Base for one logical channel between two connection numbers; SCN is fixed at construction,
    /// RCN can only be changed from inside this class.
    /// </summary>
    internal abstract class LogicalChannel : IDisposable
    {
        protected IChannelContext Context { get; }   // Reference to object reference upon construction.

        public ushort SCN { get; }                   // Sender connection number.

        public ushort RCN { get; private set; }      // Receiver connection number.

        public bool IsOutgoing { get; }              // True: this end initiated the request.

        public bool IsFinal { get; protected set; }  // Final: no more segments will be transmitted.

        public int BufferAvailable { get; protected set; }  // Available buffer length.

        public int BytesReceived { get; protected set; }    // Total data length reported so far.

        public LogicalChannel(IChannelContext context, ushort scn, ushort rcn, bool outgoing)
        {
            SCN = scn;
            RCN = rcn;
            Context = context;
            IsOutgoing = outgoing;
        }

        public override string ToString() =>
            GetType().Name + "(" + Context.Adapter?.ID + ", " + SCN + "," + RCN + ",0x" + BytesReceived.ToString("X4") + ",0x" + BufferAvailable.ToString("X4") + "," + (IsOutgoing ? "O" : "I") + ")";

        /// <summary>
        /// Calls are removed at compile time unless VERBOSE is defined, so the message argument is
        /// not even built in other builds.
        /// </summary>
        [Conditional("VERBOSE")]
        protected void Trace(bool condition, string message)
        {
            if (condition)
            {
                Common.Log.Create(Common.LogSeverity.Trace)
                    .WithHeader("[{0,-30}] {1}", this, message)
                    .WithStackTrace()
                    .Submit();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Empty hook: derived channels override it to release their resources; disposing is false
        /// only when called from a finalizer.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {}
    }
}
