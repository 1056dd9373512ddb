/*
 * Pulls replication records for the master list's consensus key from a peer, one round after
 * another. Entering the working state reads the stored replication status and takes its last
 * modification time as the lower time bound. It then sends a first pull request to Destination.
 * Each response is buffered and its result header checked, and any records it carries are written
 * locally through the replication writer; the returned RID is kept and the next request goes out
 * at once. The loop ends when a response carries no records, which queues a completion event,
 * while any failure in handling a response queues an error event instead.
 */
using BRIVOTEC.Consensus.Abstract;
using BRIVOTEC.Consensus.Data;
using BRIVOTEC.Consensus.Serialization;
using BRIVOTEC.Network;
using BRIVOTEC.Network.Physical;
using BRIVOTEC.Network.Physical.Serialization;
using DRATAVEL.Data;
using DRATAVEL.Replication;
using Common;
using Serialization.S4450;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace BRIVOTEC.Consensus.Replication
{
    /// <summary>
    /// Subclasses supply only the peer to pull from; state that spans rounds is held in LastRTS,
    /// LastRID and Result.
    /// </summary>
    abstract class PullReplicationObserver
        :
        ConsensusReplicationObserver
    {
        #region Abstractions ..

        /// <summary>
        /// Peer that every pull request from this observer is addressed to.
        /// </summary>
        protected abstract NetworkAddress Destination { get; }

        #endregion

        #region Dependencies ..

        public PullReplicationObserver(
            IReplicationContext context
            ) : base(
                context
                )
        {
            return;
        }

        #endregion
        #region Properties ..

        protected override Boolean Verbose
        {
            get
            {
                return true;
            }
        }
        protected ConsensusKey Key
        {
            get
            {
                return this.Context.MasterList.ConsensusKey;
            }
        }
        /// <summary>
        /// Takes the first member of the master list; Enumerable.First throws if the list has no
        /// members.
        /// </summary>
        protected NetworkAddress MasterAddress =>
            this.Context.MasterList.Members.First();
        /// <summary>
        /// Lower time bound for the pulls; it is set once on entering the working state and is not
        /// changed between rounds.
        /// </summary>
        protected DateTime LastRTS { get; private set; }
        private IS4450Serializer Serializer =>
            ReplicationService.Serializer;

        #endregion

        protected override void OnEnterWorking()
        {
            // The stored status for this key decides where pulling starts, because its
            // LastModified time becomes the request's RTSAfter.
            ConsensusReplicationStatus
                status =
                this.Context.Database.ReplicationStatus(
                    this.Context.MasterList.ConsensusKey.Bytes
                    );
            this.LastRTS =
                status.LastModified;
            this.SendReplicationRequest();
        }

        protected override void OnReceiveResponse(
            RelayMessage response
            )
        {
            this.ReceiveReplicationResponse(
                response
                );
        }

        private async void SendReplicationRequest()
        {
            RelayMessage
                request =
                ReplicationService.CreateReplicationRequest(
                    Context.LocalAddress,
                    this.Destination
                    );
            // The window runs from LastRTS up to Context.LMM, and RID carries the position
            // returned by the previous response, so in later rounds only RID moves forward.
            ConsensusReplicationParameters
                cp =
                new ConsensusReplicationParameters();
            cp.Action =
                ConsensusReplicationParameters
                .ActionType.Pull;
            cp.ConsensusKey =
                this.Key.Bytes;
            cp.RTSAfter =
                this.LastRTS;
            cp.RTSBefore =
                this.Context.LMM;
            cp.RID =
                this.LastRID;
            this.Trace(
                this.Verbose,
                "M4756-07: CUBE replication PULL key " + DigestFormatter.To7String(cp.ConsensusKey) + " <---- [" + cp.RID + "] " +
                "(dT: " + (cp.RTSBefore - cp.RTSAfter).TotalSeconds.ToString("0.0000000") + "s) " +
                "from " + Destination.ToPrintableString() + " request ...",
                cp.ToDebugString()
                );
            // The request is handed to SendRequest before its body is written; the parameters are
            // then serialized into that body and flushed.
            this.SendRequest(
                request
                );
            request.Body.ForSerializer = true;
            ReplicationFrameSerializer.SerializeParameters(
                cp,
                request.Body
                );
            await request.Body.FlushAsync();
            return;
        }

        private async void ReceiveReplicationResponse(
            RelayMessage message
            )
        {
            try
            {
                ConsensusReplicationResult
                    cr;
                // The whole body is copied into memory because the result header and the records
                // after it are both read from this one buffer, header first.
                using (MemoryStream buffer = new MemoryStream())
                {
                    await message.Body.CopyToAsync(
                        buffer
                        );
                    // After the copy the position sits at the end, so it must be rewound before
                    // the header can be read.
                    buffer.Position = 0;
                    cr = ReplicationFrameSerializer.DeserializeResult(
                        buffer
                        );
                    this.Trace(
                        this.Verbose,
                        "M4755-17: CUBE replication PULL key " + this.Key.To7String() + " ----> [" + cr.RID + "] " +
                        "receiving " + cr.NumberOfRecords + " record(s)  ...",
                        cr.ToDebugString()
                        );
                    // A status other than Success is passed to Check; if Check throws, the catch
                    // below turns the exception into an ErrorEvent.
                    this.Check(
                        ConsensusReplicationResult.StatusType.Success ==
                        cr.Status,
                        null
                        );
                    // Stored before the records are handled, so the next request carries this RID
                    // as its resume point.
                    this.LastRID =
                        cr.RID;
                    this.Result.RID =
                        cr.RID;
                    if (0 < cr.NumberOfRecords)
                    {
                        // The records are read back to back from the buffer, starting just after
                        // the result header.
                        ReplicationReadResult
                            rr =
                            this.DeserializeFromStream(
                                buffer,
                                cr.NumberOfRecords
                                );
                        ReplicationWriteParameters
                            wp =
                            new ReplicationWriteParameters();
                        wp.Records =
                            rr.Records;
                        this.Trace(
                            this.Verbose,
                            LogSeverity.Information,
                            "M5210-10: CUBE replication PULL import " + wp.Records.Count() + " record(s) ...",
                            wp.ToDebugString()
                            );
                        this.Context.Replication.GetReplicationWriter().Write(
                            wp
                            );
                        this.Result.NumberOfRecords +=
                            rr.Records.Count();
                        // Another round starts right away; the chain stops only when the peer
                        // answers with zero records.
                        this.SendReplicationRequest();
                    }
                    else
                    {
                        Trace(
                            Verbose,
                            "M4755-02: CUBE replication PULL procedure completed.",
                            this.Result.ToDebugString()
                            );
                        this.QueueEvent(
                            new CompleteEvent()
                            );
                    }
                }
            }
            catch (Exception fault)
            {
                // Any failure in reading, checking or writing ends the chain and is reported
                // through the event queue, so nothing propagates out of this async void method.
                this.QueueEvent(
                    new ErrorEvent(
                        fault
                        )
                    );
            }
        }

        private ReplicationReadResult DeserializeFromStream(
            Stream body,
            Int32 count
            )
        {
            ReplicationReadResult
                rr =
                new ReplicationReadResult();
            rr.Records =
                new List<ReplicationRecord>();
            // The post-decrement runs the body exactly count times, for example three reads for a
            // count of 3 as it steps through 3, 2 and 1; a count of zero or less yields an empty
            // list.
            while (0 < count--)
            {
                ReplicationRecord
                    record = Serializer.DeserializeFromStream<ReplicationRecord>(
                        body
                        );
                rr.Records.Add(
                    record
                    );
            }
            return rr;
        }


    }
}
