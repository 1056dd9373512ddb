/*
 * Converts a MasterList to a byte array and back, using a network frame writer or reader over an
 * in-memory stream. The layout is the consensus key bytes, sequence, timestamp ticks, member count
 * and addresses, then attachment count and attachments. Reading follows the same order field by
 * field with no markers or version, so any change to the write side must be matched on the read
 * side.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using BRIVOTEC.Consensus.Data;
using BRIVOTEC.Network;
using BRIVOTEC.Network.Logical;
using BRIVOTEC.Network.Physical.Serialization;
using BRIVOTEC.Consensus.Factory;
using DRATAVEL.Data;


namespace BRIVOTEC.Consensus.Serialization
{
    public class MasterListSerializer
    {
        public byte[] Serialize(MasterList argument)
        {
            using (var ms = new MemoryStream())
            using (var writer = new NetworkFrameWriter(ms, leaveopen: true))
            {
                WriteMasterList(writer, argument);
                return ms.ToArray();
            }
        }

        public MasterList Deserialize(byte[] argument)
        {
            using (var ms = new MemoryStream(argument))
            using (var reader = new NetworkFrameReader(ms, Encoding.UTF8, leaveopen: true))
            {
                return ReadMasterList(reader);
            }
        }


        private void WriteMasterList(NetworkFrameWriter writer,
            MasterList argument)
        {
            writer.Write(argument.ConsensusKey.Bytes);
            writer.Write(argument.Sequence);
            // Only the tick count is stored, and reading always marks the value as UTC, so a local
            // or unspecified timestamp comes back relabelled as UTC without conversion.
            writer.Write(argument.Timestamp.Ticks);
            writer.Write(argument.Members.Length);
            foreach (var member in argument.Members)
            {
                // Each address is written with WriteBuffer and read back with ReadBuffer, and
                // member and attachment counts are written first because reading relies on them to
                // know how many entries follow.
                writer.WriteBuffer(member.BAddress);
            }
            writer.Write(argument.Attachments.Length);
            foreach (var attach in argument.Attachments)
            {
                WriteAttachment(writer, attach);
            }
        }

        private MasterList ReadMasterList(NetworkFrameReader reader)
        {
            var addressList = new List<NetworkAddress>();
            var attachList = new List<AttachParameters>();

            // The key is written with no length prefix and exactly 32 bytes are read back here, so
            // a key of any other length would shift every field after it.
            var consensusKey = ConsensusKeyFactory.FromBytes(reader.ReadBytes(32));
            var sequence = reader.ReadInt64();
            var timestamp = new DateTime(reader.ReadInt64(), DateTimeKind.Utc);
            // A zero or negative count makes this loop run no times, giving an empty member array.
            var nodesCount = reader.ReadInt32();
            for (int i = 0; i < nodesCount; i++)
            {
                addressList.Add(NetworkAddressManager.LoadAddress(reader.ReadBuffer()));
            }

            var attachCount = reader.ReadInt32();
            for (int i = 0; i < attachCount; i++)
            {
                attachList.Add(ReadAttachment(reader));
            }
            return new MasterList(
                consensusKey: consensusKey,
                nodes: addressList.ToArray(),
                sequence: sequence,
                timestamp: timestamp,
                attachments: attachList.ToArray()
            );
        }

        private void WriteAttachment(NetworkFrameWriter writer, AttachParameters attachment)
        {
            // The action code is stored as a single byte, so only enum values from 0 to 255
            // round-trip unchanged.
            writer.Write((byte)attachment.ActionCode);
            writer.Write(attachment.ContentType);
            // A null Index is written as an empty string, and reading turns an empty string back
            // into null, so null and empty both come back as null.
            writer.Write(attachment.Index ?? "");
            writer.WriteBuffer(attachment.Content);
        }

        private AttachParameters ReadAttachment(NetworkFrameReader reader)
        {
            var instance = new AttachParameters();
            // The byte is cast straight back to AttachAction with no check that it matches a
            // defined value.
            instance.ActionCode = (AttachAction)reader.ReadByte();
            instance.ContentType = reader.ReadString();
            instance.Index = reader.ReadString();
            instance.Index = String.IsNullOrEmpty(instance.Index) ? null : instance.Index;
            instance.Content = reader.ReadBuffer();
            return instance;
        }
    }
}
