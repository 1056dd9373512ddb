/*
 * Tracks the outstanding requests of a network consensus node so that a later response can be
 * matched to its request and handler. Requests are stored under their own Timestamp and looked up
 * by a response's RequestTimestamp. Every access takes a lock on the map.
 */
using BRIVOTEC.Diagnostics;
using BRIVOTEC.Network;
using System;
using System.Collections.Generic;

namespace BRIVOTEC.Consensus.Network
{
    class RequestMonitor
    {
        private readonly
        Dictionary<DateTime, 
            PendingRequest> _reqmap;

        public NetworkConsensusNode Node { get; }

        public RequestMonitor(
            NetworkConsensusNode node
            )
        {
            this.Node =
                node;
            this._reqmap =
                new Dictionary<DateTime, PendingRequest>();
            return;
        }

        public void RegisterRequest(
            Message message,
            ResponseHandler responsehandler
            )
        {
            DebugVerifier.Assert(
                message.IsRequest
                );
            DebugVerifier.Assert(
                default(DateTime) != message.Timestamp
                );
            lock (_reqmap)
            {
                // The indexer overwrites, so a second request with the same timestamp replaces the
                // entry for the first one.
                _reqmap[
                    message.Timestamp
                    ] =
                    new PendingRequest(
                        message,
                        responsehandler
                        );
            }
        }

        public PendingRequest TryGetPendingRequest(
            Message message
            )
        {
            DebugVerifier.Assert(
                message.IsResponse
                );
            DebugVerifier.Assert(
                default(DateTime) != message.RequestTimestamp
                );
            PendingRequest
                match;
            lock (_reqmap)
            {
                // A response with no registered request leaves match null, and that null is what
                // the caller receives.
                _reqmap.TryGetValue(
                    message.RequestTimestamp,
                    out match
                    );
            }
            return match;
        }
    }
}
