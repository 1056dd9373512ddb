using System;
using System.Collections.Generic;
using System.IO;
using BRIVOTEC.Consensus.Data;
using BRIVOTEC.Network.Logical.Serialization;
using BRIVOTEC.Network.Physical.Serialization;
using Serialization.S4450;

namespace BRIVOTEC.Consensus.Serialization
{
    /// <summary>
    /// Series of methods for serializing consensus replication parameters and
    /// results to and from byte streams.
    /// </summary>
    internal class ReplicationFrameSerializer
    {
        #region Public (Static Methods)

        /// <summary>
        /// Serialize CUBE replication command frame to a stream.
        /// </summary>
        /// <param name="p">CUBE replication command frame.</param>
        /// <param name="s">Destination stream to receive frame.</param>
        public static void SerializeParameters(
            ConsensusReplicationParameters p,
            Stream s)
        {
            // The frame is built in a memory buffer and then copied, so the destination receives
            // the whole frame in one write.
            using (var m = new MemoryStream())
            using (var w = new NetworkFrameWriter(m, true))
            {
                w.Write((byte)1);
                // Action is narrowed to one byte, so only values from 0 to 255 round-trip.
                w.Write((byte)p.Action);
                w.WriteBuffer(p.ConsensusKey);
                // RTSAfter comes before RTSBefore; DeserializeParameters reads them back in this
                // order.
                w.WriteTimestamp(p.RTSAfter);
                w.WriteTimestamp(p.RTSBefore);
                w.Write(p.RID);
                w.Write(p.NumberOfRecords);

                m.Position = 0;
                m.Position = 0;
                // The copy starts from position 0, so the destination gets every byte the writer
                // produced.
                m.CopyTo(s);
            }
        }

        /// <summary>
        /// Deserialize CUBE replication parameters from a stream.
        /// </summary>
        /// <param name="s">Source stream of bits.</param>
        /// <returns>Deserialized BRIVOTEC replication parameters.</returns>
        public static ConsensusReplicationParameters DeserializeParameters(
            Stream s)
            {
                var p = new ConsensusReplicationParameters();

                using (var r = new NetworkFrameReader(s, true))
                {
                    var f = r.ReadByte();
                    // Only format 1 is accepted, and parameter frames use 1 as their tag. A result
                    // frame, tagged 129, is rejected here.
                    if (!(f == 1))
                    {
                        throw new ApplicationException(
                            "E4755-03: CUBE replication frame format unsupported.");
                    }

                    p.Action = r.ReadByte() ;
                    p.ConsensusKey = r.ReadBuffer();
                    p.RTSAfter = r.ReadTimestamp();
                    p.RTSBefore = r.ReadTimestamp();
                    // RID and NumberOfRecords are read as 32-bit integers, matching the writer's
                    // overloads.
                    p.RID = r.ReadInt32();
                    p.NumberOfRecords = r.ReadInt32();
            }

            return p;
        }

        /// <summary>
        /// Serialize CUBE replication result frame to a stream.
        /// </summary>
        /// <param name="r">CUBE replication result frame.</param>
        /// <param name="s">Destination stream.</param>
        public static void SerializeResult(
            ConsensusReplicationResult r,
            Stream s)
        {
            using (var m = new MemoryStream())
            using (var w = new NetworkFrameWriter(m, true))
            {
                // Result frames are tagged 129, which is 0x81, the parameter tag with the high bit
                // set, so the two frame kinds can't be mistaken for each other.
                w.Write((byte)129);
                // Status is narrowed to one byte on the wire.
                w.Write((byte)r.Status);
                w.Write(r.RID);
                w.Write(r.NumberOfRecords);

                m.Position = 0;
                m.Position = 0;
                m.CopyTo(s);
            }
        }

        /// <summary>
        /// Deserialize a BRIVOTEC consensus replication result from a stream.
        /// </summary>
        /// <param name="s">Stream to deserialize.</param>
        /// <returns>Deserialized BRIVOTEC replication result frame.</returns>
        public static ConsensusReplicationResult DeserializeResult(Stream s)
        {
            var r = new ConsensusReplicationResult();

            using (var x = new NetworkFrameReader(s, true))
            {
                var c = x.ReadByte();
                // Any leading byte other than 129 throws before the remaining fields are read.
                if (!(c == 129))
                {
                    throw new ApplicationException(
                        "E4759-07: CUBE replication frame format unsupported.");
                }

                r.Status = x.ReadByte();
                r.RID = x.ReadInt32();
                r.NumberOfRecords = x.ReadInt32();
            }
            return r;
        }

        #endregion
    }
}
