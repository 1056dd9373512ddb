/*
 * Serves the replication protocol between consensus nodes over relay messages. ReceiveMessage
 * dispatches incoming traffic. Requests are decoded by their parameters frame and handled as a
 * pull, which reads up to ten records and returns them in a response, or as a push, which writes
 * the received records locally and replies with a count. Responses and service-status replies go
 * to the observer registered under the request's timestamp. The static helpers build request and
 * response envelopes and serialize record streams in the layout both sides share, and readers and
 * writers are created per call over the connection factory.
 */
using BRIVOTEC.Consensus.Abstract;
using BRIVOTEC.Consensus.Data;
using BRIVOTEC.Consensus.Replication;
using BRIVOTEC.Consensus.Serialization;
using BRIVOTEC.Diagnostics;
using BRIVOTEC.Network;
using BRIVOTEC.Network.Logical.Data;
using BRIVOTEC.Network.Logical.Messages;
using BRIVOTEC.Network.Physical;
using BRIVOTEC.Network.Physical.Serialization;
using BRIVOTEC.Security;
using DRATAVEL.Network.Abstract;
using DRATAVEL.Data;
using DRATAVEL.Replication;
using Common;
using Common.Stateful;
using Serialization.S4450;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace BRIVOTEC.Consensus.Replication
{
    class ReplicationService :
        StatefulObject,
        IReplicationService
    {
        /// <summary>
        /// Maps an outgoing request's Timestamp to the observer waiting for its reply; responses
        /// carry that same value as RequestTimestamp.
        /// </summary>
        private readonly Dictionary<DateTime, IReplicationObserver> _requestmap;
        /// <summary>
        /// Observers currently registered. In this class the set is only added to and removed from,
        /// each time under its own lock.
        /// </summary>
        private readonly HashSet<IReplicationObserver> _observers;

        protected IClientCertificateManager CCM { get; }
        protected Func<System.Data.IDbConnection> ConnectionFactory { get; }
        /// <summary>
        /// Sends push replies, which are produced after ReceiveMessage has already returned.
        /// </summary>
        protected Action<Message> SendResponse { get; }
        /// <summary>
        /// A single serializer shared by every instance and by the static stream helpers, so
        /// records are encoded the same way for reads and writes.
        /// </summary>
        internal static IS4450Serializer Serializer { get; } =
            new CUBE4711ReplicationSerializer();
        internal String Tag { get; set; }

        public ReplicationService(
            Func<System.Data.IDbConnection> factory,
            Action<Message> sendresponse,
            IClientCertificateManager ccm
            )
        {
            this.ConnectionFactory =
                factory;
            this.SendResponse =
                sendresponse;
            this.CCM =
                ccm;
            this._requestmap =
                new Dictionary<DateTime, IReplicationObserver>();
            this._observers =
                new HashSet<IReplicationObserver>();
            return;
        }

        protected Boolean ShowReplication =>
            ClassTrace.IsTraceEnabled(
                typeof(ConsensusNodeReplicationTraceFlag)
                );

        /// <summary>
        /// With Tag set to A, the result is the base string followed by (A); a null Tag adds
        /// nothing.
        /// </summary>
        public override String ToString()
        {
            return
                base.ToString() +
                (Tag == null ? "" : "(" + Tag + ")");
        }

        /// <summary>
        /// Unlike the debug assertions, a failed Check throws ApplicationException, using the
        /// default message when none is given.
        /// </summary>
        private void Check(
            Boolean condition,
            String message = null
            )
        {
            if (!condition)
            {
                throw new ApplicationException(
                    message ?? "E4755-13: CUBE replication CHECK assertion failed."
                    );
            }
            return;
        }
        
        /// <summary>
        /// Builds an empty relay of kind Replication from local to remote. No Timestamp is set
        /// here; RegisterRequest supplies one when it is still the default.
        /// </summary>
        public static RelayMessage CreateReplicationRequest(
            NetworkAddress local,
            NetworkAddress remote
            )
        {
            RelayMessage relay = new RelayMessage(
                null
                );
            relay.Type =
                new MessageType(
                    MessageKind.Replication
                    );
            relay.Recipient =
                remote;
            relay.Sender =
                local;
            return relay;
        }

        /// <summary>
        /// Swaps sender and recipient and copies the request's Timestamp into RequestTimestamp. On
        /// the requesting side, TryGetObserver uses that value as the key to find the waiting
        /// observer.
        /// </summary>
        public static RelayMessage CreateReplicationResponse(
            RelayMessage request
            )
        {
            RelayMessage relay = new RelayMessage(
                null
                );
            relay.Recipient =
                request.Sender;
            relay.Sender =
                request.Recipient;
            relay.Type =
                new MessageType(
                    MessageKind.Replication
                    );
            relay.RequestTimestamp =
                request.Timestamp;
            return relay;
        }

        public void RegisterRequest(
            Message message,
            IReplicationObserver observer
            )
        {
            DebugVerifier.Assert(
                message.IsRequest
                );
            // A default timestamp is replaced with a unique time so the map key is always set; a
            // timestamp that is already present is kept.
            message.Timestamp =
                default(DateTime) == message.Timestamp ?
                UniqueTimeSource.GetUniqueTime() : message.Timestamp;
            this.Check(
                message.IsRequest
                );
            lock (_requestmap)
            {
                // Add throws ArgumentException when the timestamp is already registered, so two
                // requests with the same time cannot both be tracked.
                _requestmap.Add(
                    message.Timestamp,
                    observer
                    );
            }
        }
        
        public IEnumerable<Message> ReceiveMessage(
            Message message
            )
        {
            try
            {
                // Relay messages take the request or response path according to IsRequest.
                // Service-status messages are accepted only as responses, so a status request
                // falls through to the default case and is warned about.
                switch (message)
                {
                    case RelayMessage replication:
                    return
                        message.IsRequest ?
                        this.ReceiveReplicationRequest(
                            replication
                            ) :
                        this.ReceiveReplicationResponse(
                            replication
                            );
                    case ServiceStatusMessage serviceStatus
                    when serviceStatus.IsResponse:
                    return
                        this.ReceiveServiceStatus(
                            serviceStatus
                            );
                    // A transmission failure is only logged here; the observer that sent the
                    // request is not notified by this code.
                    case TransmissionStatusMessage transmissionStatus:
                    this.Warning(
                        true,
                        "W4768-02: CUBE replication transmission error " +
                        "from " + message.Sender.ToPrintableString() + ".",
                        transmissionStatus.ToDebugString()
                        );
                    return
                        new Message[0];
                    default:
                    this.Warning(
                        true,
                        "W4768-02: CUBE replication message [" + message + "] was not handled."
                        );
                    return
                        new Message[0];
                }
            }
            catch (Exception fault)
            {
                // The failure is logged together with the message and then rethrown, so the caller
                // still sees it.
                Log.CreateWarning(
                    ).WithHeader(
                        "W4756-02: CUBE replication MESSAGE processing error: " + fault.Message
                    ).WithExceptionData(
                        fault
                    ).WithFormattedData(
                        message
                    ).Submit();
                throw;
            }
        }

        private IReplicationObserver TryGetObserver(
            DateTime timestamp
            )
        {
            IReplicationObserver
                observer;
            lock (_requestmap)
            {
                _requestmap.TryGetValue(
                    timestamp,
                    out observer
                    );
            }
            return observer;
        }

        public IEnumerable<Message> ReceiveReplicationRequest(
            RelayMessage request
            )
        {
            // The parameters frame is read from the front of the body. What remains in the stream
            // is the record data for a push.
            this.Check(
                request.IsRequest
                );
            this.Check(
                request.Body.CanRead
                );
            ConsensusReplicationParameters
                cp =
                ReplicationFrameSerializer.DeserializeParameters(
                    request.Body
                    );
            switch (cp.Action)
            {
                case ConsensusReplicationParameters
                     .ActionType.Pull:
                return
                    this.ReceivePullRequest(
                        request,
                        cp
                        );
                // The push is handled asynchronously and its reply goes out through SendResponse,
                // so this call returns no messages.
                case ConsensusReplicationParameters
                    .ActionType.Push:
                ReceivePushRequest(
                    request,
                    cp
                    );
                return
                    Enumerable.Empty<Message>();
                default:
                throw new NotSupportedException(
                    "E4755-08: CUBE replication action " + cp.Action + " was not supported."
                    );
            }
        }

        public IEnumerable<Message> ReceiveReplicationResponse(
            RelayMessage relay
            )
        {
            IReplicationObserver observer =
                this.TryGetObserver(
                    relay.RequestTimestamp
                    );
            // A response with no matching observer is dropped with a warning and produces no
            // messages.
            if (observer != null)
            {
                return
                    observer.ReceiveResponse(
                        relay
                        );
            }
            else
            {
                Warning(
                    true,
                    "W4768-06: CUBE replication response [" + relay + "] was not used."
                    );
                return
                    new Message[0];
            }
        }

        private IEnumerable<Message> ReceiveServiceStatus(
            ServiceStatusMessage servicestatus
            )
        {
            IReplicationObserver
                match =
                this.TryGetObserver(
                    servicestatus.RequestTimestamp
                    );
            // An unmatched service status is ignored without a warning, unlike an unmatched
            // response.
            if (match != null)
            {
                match.ReceiveServiceStatus(
                    servicestatus
                    );
            }
            return
                new Message[0];
        }

        public IReplicationWriter GetReplicationWriter()
        {
            CUBE4456ReplicationWriter
                writer =
            new CUBE4456ReplicationWriter(
                ConnectionFactory
                );
            // The explicit cast throws InvalidCastException if the certificate manager does not
            // implement the repository certificate cache interface.
            writer.CertificateCache =
                (DRATAVEL.Security.IRepositoryCertificateCache)CCM;
            return
                writer;

        }

        public IReplicationReader GetReplicationReader()
        {
            return
                new CUBE4456ReplicationReader(
                    this.ConnectionFactory
                    );
        }

        public void RegisterObserver(
            IReplicationObserver observer
            )
        {
            lock (_observers)
            {
                _observers.Add(
                    observer
                    );
            }
        }

        public void UnRegisterObserver(
            IReplicationObserver observer
            )
        {
            lock (_observers)
            {
                // The trace fires only when this call removed the last observer; removing an
                // observer that is not registered does nothing.
                if (_observers.Remove(
                    observer
                    ))
                {
                    if (0 == _observers.Count)
                    {
                        Trace(
                            true,
                            "M4756-11: CUBE replication observers gone."
                            );
                    }
                }
            }
        }

        private async void ReceivePushRequest(
            RelayMessage request,
            ConsensusReplicationParameters cp
            )
        {
            // Any failure below is caught and only logged, so no error response is built for the
            // pushing side.
            try
            {
                this.Trace(
                    ShowReplication,
                    "M4757-08: CUBE replication PUSH key " +
                    DigestFormatter.To7String(cp.ConsensusKey) +
                    " ====> (" + request.Sender + ", " + cp.NumberOfRecords + ")",
                    cp.ToDebugString()
                    );
                ReplicationWriteParameters
                    wp;
                using (MemoryStream buffer = new MemoryStream())
                {
                    // The rest of the request body, after the parameters frame, is copied into a
                    // buffer and decoded into records.
                    await request.Body.CopyToAsync(
                        buffer
                        );
                    buffer.Position = 0;
                    wp = DeserializeFromStream(
                        buffer
                        );
                }

                this.Trace(
                    false,
                    LogSeverity.Information,
                    "W4757-09: CUBE replication PUSH import " + wp.Records.Count() + " record(s) ...",
                    wp.ToDebugString()
                    );
                // The records are written before any reply is built. The count sent back is the
                // number of records passed to the writer.
                this.GetReplicationWriter().Write(
                    wp
                    );
                RelayMessage response =
                    ReplicationService.CreateReplicationResponse(
                        request
                        );
                ConsensusReplicationResult cr =
                    new ConsensusReplicationResult();
                cr.ConsensusKey =
                    cp.ConsensusKey;
                cr.NumberOfRecords =
                    wp.Records.Count();
                this.Trace(
                    ShowReplication,
                    "M4757-58: CUBE replication PUSH key " +
                    DigestFormatter.To7String(cr.ConsensusKey) +
                    " <==== (" + request.Sender + ", " + cr.NumberOfRecords + ")",
                    cr.ToDebugString(),
                    wp.ToDebugString()
                    );
                ReplicationFrameSerializer.SerializeResult(
                    cr,
                    response.Body
                    );
                this.SendResponse(
                    response
                    );
                await response.Body.FlushAsync();
            }
            catch (Exception fault)
            {
                this.Warning(
                    true,
                    "W5205-22: " + "@ReceivePushRequest failed: " + fault.Message,
                    fault
                    );
            }
        }

        /// <summary>
        /// Handles a pull by reading the requested window and answering with a response whose body
        /// holds the result frame and the records.
        /// </summary>
        private IEnumerable<Message> ReceivePullRequest(
            RelayMessage request,
            ConsensusReplicationParameters cp
            )
        {
            ReplicationReadParameters
                rp = new ReplicationReadParameters();
            // Each pull reply carries up to ten records, read from the window and RID given in the
            // request.
            rp.MaxCount = 10;
            rp.EntityKind =
                ReplicationEntityKind.Key;
            rp.EntityKey =
                cp.ConsensusKey;
            rp.RTSBefore =
                cp.RTSBefore;
            rp.RTSAfter =
                cp.RTSAfter;
            rp.RID =
                cp.RID;
            this.Trace(
                ShowReplication,
                "M4756-08: CUBE replication PULL key " +
                DigestFormatter.To7String(cp.ConsensusKey) +
                " ====> [" + rp.RID + "] receive request ...",
                rp.ToDebugString()
                );
            ReplicationReadResult
                rr =
            this.GetReplicationReader(
                ).ReplicationRead(
                    rp
                    );
            RelayMessage
                response =
                ReplicationService.CreateReplicationResponse(
                    request
                    );
            ConsensusReplicationResult cr = new ConsensusReplicationResult();
            cr.NumberOfRecords =
                rr.Records.Count();
            cr.RID =
                rr.RID;
            this.Trace(
                ShowReplication,
                "M4756-08: CUBE replication PULL key " +
                DigestFormatter.To7String(cp.ConsensusKey) +
                " <==== [" + cr.RID + "] response with " + cr.NumberOfRecords + " record(s).",
                cr.ToDebugString()
                );
            // As an iterator, this method runs nothing until it is enumerated. The response is
            // yielded first, and SendResponseBody is called only when the caller asks for the next
            // element.
            yield return
                response;

            //
            // Serialize records into the outgoing message body ..
            //
            SendResponseBody(
                response,
                cr,
                rr
                );
            yield break;
        }

        /// <summary>
        /// Writes the result frame and then the records into a buffer, the same layout a push
        /// request uses, and copies the buffer to the relay body. Errors are logged rather than
        /// returned.
        /// </summary>
        private async void SendResponseBody(
            RelayMessage response,
            ConsensusReplicationResult cr,
            ReplicationReadResult rr
            )
        {
            try
            {
                RelayStream body =
                    response.Body;
                using (MemoryStream buffer = new MemoryStream())
                {
                    ReplicationFrameSerializer.SerializeResult(
                        cr,
                        buffer
                        );
                    SerializeToStream(
                        buffer,
                        rr
                        );
                    buffer.Position =
                        0;
                    await buffer.CopyToAsync(
                        body
                        );
                    await body.FlushAsync();
                    return;
                }
            }
            catch (Exception fault)
            {
                this.Warning(
                    true,
                    "@SendResponseBody failed: " + fault.Message,
                    fault
                    );
            }
        }

        internal static void SerializeToStream(
            Stream body,
            ReplicationReadResult rr
            )
        {
            // Records are written back to back with no count or separator. The reading side relies
            // on reaching the end of the stream to stop.
            foreach (ReplicationRecord record in rr.Records)
            {
                Serializer.SerializeToStream(
                    body,
                    record
                    );
            }
            return;
        }

        internal static ReplicationWriteParameters DeserializeFromStream(
            Stream body
            )
        {
            ReplicationWriteParameters
                wp =
                new ReplicationWriteParameters();
            wp.Records =
                new List<ReplicationRecord>();
            // Reads until the serializer throws EndOfStreamException. For example, a stream
            // holding three records yields three entries, and the fourth read ends the loop. Any
            // other exception leaves the method.
            while ( body.CanRead )
            {
                try
                {
                    ReplicationRecord
                        record = Serializer.DeserializeFromStream<ReplicationRecord>(
                            body
                            );
                    wp.Records.Add(
                        record
                        );
                }
                catch ( EndOfStreamException)
                {
                    break;
                }
            }
            return
                wp;
        }

    }

}
