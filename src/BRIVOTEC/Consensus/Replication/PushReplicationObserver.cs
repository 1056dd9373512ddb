/*
 * Pushes replication records for the master list's consensus key to one secondary address, sending
 * at most one record per round trip, until the local position reaches the context's LMA.
 * OnEnterWorking calls Continue, which either sends the next chunk or completes. SendChunk reads
 * the next record after LastModified and LastRID, sends the parameters and that record in one
 * relay request, and then advances both markers. OnReceiveResponse checks the reply's status and
 * calls Continue again. Failures are queued as an ErrorEvent and completion as a CompleteEvent.
 */
using BRIVOTEC.Consensus.Abstract;
using BRIVOTEC.Consensus.Data;
using BRIVOTEC.Consensus.Serialization;
using BRIVOTEC.Network;
using BRIVOTEC.Network.Physical;
using DRATAVEL.Data;
using DRATAVEL.Replication;
using Common;
using System;
using System.IO;
using System.Linq;

namespace BRIVOTEC.Consensus.Replication
{
    class PushReplicationObserver
        :
        ConsensusReplicationObserver
    {
        #region Dependencies ..

        public PushReplicationObserver(
            IReplicationContext context,
            NetworkAddress secondary,
            DateTime lms
            ) : base(
                context
                )
        {
            this.Secondary =
                secondary;
            // Both values start at the secondary's last-modified time, so the first read begins
            // after it. Only LastModified moves forward as chunks are sent.
            this.LastModifiedSecondary =
                lms;
            this.LastModified =
                lms;
            return;
        }

        #endregion
        #region Properties ..

        private NetworkAddress Secondary { get; }
        protected override String KindName => "MasterPush";
        private DateTime LastModifiedSecondary { get; }
        private DateTime LastModified { get; set; }
        private DateTime LastModifiedSource =>
            this.Context.LMA;

        #endregion

        protected override void OnEnterWorking()
        {
            this.Continue();
        }

        private void Continue()
        {
            try
            {
                // The open window is (LastModified, LMA). With LastModified at t1 and LMA at t5,
                // chunks keep going until a trailer reaches t5 or later.
                if (this.LastModified < LastModifiedSource)
                {
                    this.SendChunk();
                }
                else
                {
                    this.SetComplete();
                }
            }
            catch (Exception fault)
            {
                this.QueueEvent(
                    new ErrorEvent(
                        fault
                        )
                    );
            }
        }

        /// <summary>
        /// As an async void method, SendChunk does not pass its exceptions back to Continue's
        /// catch. It reports its own failures by warning and queuing an ErrorEvent.
        /// </summary>
        private async void SendChunk()
        {
            Byte[] ckey = 
                this.Context.MasterList.ConsensusKey.Bytes;
            try
            {
                RelayMessage
                    request =
                    ReplicationService.CreateReplicationRequest(
                        Context.LocalAddress,
                        Secondary
                        );
                ConsensusReplicationParameters
                    crp =
                    new ConsensusReplicationParameters();
                crp.Action =
                    ConsensusReplicationParameters.ActionType.Push;
                crp.ConsensusKey =
                    ckey;
                crp.RTSAfter =
                    this.LastModified;
                crp.RTSBefore =
                    this.Context.LMA;
                crp.RID =
                    this.LastRID;
                this.Trace(
                    this.Verbose,
                    "M4757-02: CUBE replication PUSH observer after " + LastModified.ToString("O") + " request ...",
                    crp.ToDebugString()
                    );
                ReplicationReadParameters
                    rp = new ReplicationReadParameters();
                rp.EntityKind =
                    ReplicationEntityKind.Key;
                rp.EntityKey =
                    ckey;
                rp.RTSAfter =
                    crp.RTSAfter;
                rp.RTSBefore =
                    crp.RTSBefore;
                rp.RID =
                    this.LastRID;
                // Each request carries at most one record, so every record needs its own reply
                // before the next read.
                rp.MaxCount =
                    1;
                ReplicationReadResult
                    rr =
                    this.Context.Replication.GetReplicationReader().ReplicationRead(
                        rp
                        );
                // A null list also makes the comparison false, so a null result and an empty one
                // both end the push as complete rather than as a failure.
                if (!(0 < rr.Records?.Count))
                {
                    this.Warning(
                        true,
                        "M4757-17: CUBE replication PUSH found no record(s)."
                        );
                    this.SetComplete();
                    return;
                }
                crp.NumberOfRecords =
                    rr.Records.Count();
                this.Trace(
                    this.Verbose,
                    "M4757-05: CUBE replication PUSH " +
                    Common.DigestFormatter.To7String(ckey) + " <---- " +
                    "(" + Secondary + ", " + rr.Records.Count() + ")",
                    rp.ToDebugString(),
                    rr.ToDebugString()
                    );
                // The body holds the parameters frame followed by the serialized records. The
                // receiving ReplicationService reads the parameters first and treats the rest of
                // the stream as records.
                using(MemoryStream buffer = new MemoryStream())
                {
                    ReplicationFrameSerializer.SerializeParameters(
                        crp,
                        buffer
                        );
                    ReplicationService.SerializeToStream(
                        buffer,
                        rr
                        );
                    buffer.Position = 0;
                    await buffer.CopyToAsync(
                        request.Body
                        );
                }
                this.SendRequest(
                    request
                    );
                await request.Body.FlushAsync();
                // The trailer must move the window forward; otherwise the next Continue would read
                // the same window again and the push would never progress. With LastModified at
                // t3, a trailer at t3 or earlier raises this error.
                if (rr.Trailer.LastRTS
                        <=
                    this.LastModified)
                {
                    throw new ApplicationException(
                        "E4757-16: replication sequence error."
                        );
                }
                // The next read starts after this record's time and RID.
                this.LastModified =
                    rr.Trailer.LastRTS;
                this.LastRID =
                    rr.RID;
            }
            catch (Exception fault)
            {
                this.Warning(
                    true,
                    "W5205-15: replication PUSH error: " + fault.Message,
                    fault
                    );
                this.QueueEvent(
                    new ErrorEvent(
                        fault
                        )
                    );
            }
        }

        /// <summary>
        /// Receives the secondary's reply to a chunk. After checking for a Success status it calls
        /// Continue, which sends the next chunk or completes.
        /// </summary>
        protected override void OnReceiveResponse(
            RelayMessage response
            )
        {
            ConsensusReplicationResult
                result =
                ReplicationFrameSerializer.DeserializeResult(
                    response.Body
                    );
            this.Trace(
                this.Verbose,
                "M4757-19: CUBE replication PUSH key " +
                Context.MasterList.ConsensusKey.To7String() + " ----> " +
                "(" + Secondary + ", " + result.NumberOfRecords + ")",
                result.ToDebugString()
                );
            this.Check(
                ConsensusReplicationResult.StatusType.Success ==
                result.Status,
                null
                );
            this.Continue();
        }

        /// <summary>
        /// Traces the Result and queues a CompleteEvent. This runs both when the window closes and
        /// when a read returns no records.
        /// </summary>
        private void SetComplete()
        {
            this.Trace(
                this.Verbose,
                "M4755-11: CUBE replication PUSH procedure completed.",
                this.Result.ToDebugString()
                );
            this.QueueEvent(
                new CompleteEvent()
                );
        }

    }
}
