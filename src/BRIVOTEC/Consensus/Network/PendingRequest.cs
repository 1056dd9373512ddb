/*
 * Pairs a request message with a ResponseHandler. RequestMonitor stores these keyed by the
 * request's timestamp, and both values are fixed in the constructor.
 */
using BRIVOTEC.Network;

namespace BRIVOTEC.Consensus.Network
{
    class PendingRequest
    {
        public ResponseHandler Handler { get; }
        public Message Request { get; }
        public PendingRequest(
            Message request,
            ResponseHandler responsehandler
            )
        {
            this.Request =
                request;
            this.Handler =
                responsehandler;
        }
    }
}
