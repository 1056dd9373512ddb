/*
 * Serializes a congregation message into two byte arrays: a tagged body, and an address list that
 * the body refers to by index. Both arrays are built lazily. The body must be built first, because
 * writing it fills the shared address map that the list is read from. Each collection is written
 * as repeated tag-prefixed items. Tokens carry optional tagged fields, and a zero tag closes each
 * item and the whole message.
 */
using BRIVOTEC.Consensus.Data;
using BRIVOTEC.Consensus.Messages;
using BRIVOTEC.Network;
using BRIVOTEC.Network.Logical.Serialization;
using DRATAVEL.Data;
using Serialization.S4450;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Common;

namespace BRIVOTEC.Consensus.Serialization
{
    /// <summary>
    /// Writes a congregation message object into a byte array as defined in the protocol spec
    /// </summary>
    internal class CongregationWriter
    {
        public CongregateMessage Message { get; }

        public byte[] AddressList => _addresslist.Value;

        public byte[] Body => _body.Value;

        private Lazy<byte[]> _addresslist;

        private Lazy<byte[]> _body;

        /// <summary>
        /// Maps each address to the index written for it in the body, assigned in first-seen order;
        /// stays empty until Body has been evaluated.
        /// </summary>
        private Dictionary<NetworkAddress, int> _addressmap;

        public CongregationWriter(CongregateMessage message)
        {
            Message = message;

            _addresslist = new Lazy<byte[]>(ValidateAddressList);
            _body = new Lazy<byte[]>(ValidateBody);
            _addressmap = new Dictionary<NetworkAddress, int>();     
        }

        private byte[] ValidateAddressList()
        {
            // Building the body assigns every address an index in _addressmap, so without this
            // line the list would come out empty or incomplete; Lazy runs the body build only
            // once, so the indices are not reassigned.
            _ = Body; // Body must pave the way for the AddressList

            using (MemoryStream ms = new MemoryStream())
            {
                // Each address's raw bytes are concatenated with no separator or count prefix.
                foreach (NetworkAddress networkAdress in _addressmap.Keys)
                {
                    ms.Write(networkAdress.BAddress);
                }

                return ms.ToArray();
            }
        }

        private byte[] ValidateBody()
        {
            using (MemoryStream ms = new MemoryStream())
            {
                using (MessageWriter writer = new MessageWriter(ms, true))
                {
                    // The direction is a single byte ahead of all tagged items, not itself tagged.
                    writer.Write((byte)Message.Direction);

                    // All reports are written first, then routing records, tokens and waiters, so
                    // tags appear grouped in the order 1 to 4.
                    SerializeItems(writer, 1, Message.Reports, SerializeReport);
                    SerializeItems(writer, 2, Message.Routing, SerializeRoutingRecord);
                    SerializeItems(writer, 3, Message.Tokens, SerializeToken);
                    SerializeItems(writer, 4, Message.Waiters, SerializeAddress);

                    // Tag EoM
                    writer.WriteVarInt32(0);
                }

                return ms.ToArray();
            }
        }
        
        // Non specific method to serialize a collection of anything

        private void SerializeItems<R>(MessageWriter writer, int tag, IEnumerable<R> argument, Action<MessageWriter, R> elementserializer)
        {
            // A null or empty collection writes nothing; every element gets its own tag, so three
            // tokens write tag 3 three times.
            if (argument != null)
                foreach (R item in argument)
                {
                    // Write tag
                    writer.WriteVarInt32(tag);

                    elementserializer(writer, item);
                }
        }

        /// <summary>
        /// Writes the subject, the tagged issuers and the end of item marker of a report
        /// </summary>
        private void SerializeReport(MessageWriter writer, Report report)
        {
            // ReportSubject
            SerializeAddress(writer, report.Subject);

            // Tag for ReportIssuer
            SerializeItems(writer, 4, report.Issuers, SerializeAddress);

            // Tag EoI
            writer.WriteVarInt32(0);
        }

        /// <summary>
        /// A routing record is an address index followed by the routing data, with no end-of-item
        /// marker of its own.
        /// </summary>
        private void SerializeRoutingRecord(MessageWriter writer, RoutingRecord record)
        {
            SerializeAddress(writer, record.Address);

            ContingentMessageSerializer.SerializeRouting(writer, record.Routing);
        }

        /// <summary>
        /// Serialize a network address as its index in the address list
        /// </summary>
        private void SerializeAddress(MessageWriter writer, NetworkAddress address)
        {
            // Example: the first new address gets 0, the next distinct one 1, and a repeat of the
            // first writes 0 again.
            if (!_addressmap.TryGetValue(address, out int value))
            {
                value = _addressmap.Count; 
                _addressmap.Add(address, value);
            }

            writer.WriteVarInt32(value);
        }

        private void SerializeToken(MessageWriter writer, CongregationToken token)
        {
            SerializeAddress(writer, token.Address);

            // Each optional field is written as its tag from 1 to 7 followed by its value, and
            // skipped when null or default; a score of exactly 0 or a time equal to
            // DateTime.MinValue is therefore not written at all.
            if (token.AcceptedCycle != null)
            {
                writer.WriteVarInt32(1);
                SerializeCycle(writer, token.AcceptedCycle);
            }

            if (token.AttachmentsPending is not null)
            {
                writer.WriteVarInt32(2);
                ContingentMessageSerializer.SerializeAttachParameters(writer, token.AttachmentsPending);
            }

            if (token.MasterListExisting is not null)
            {
                writer.WriteVarInt32(3);
                SerializeMasterList(writer, token.MasterListExisting);
            }

            if (token.Score != default(double))
            {
                writer.WriteVarInt32(4);
                writer.Write(token.Score);
            }

            if (token.Routing != null)
            {
                writer.WriteVarInt32(5);
                ContingentMessageSerializer.SerializeRouting(writer, token.Routing);
            }

            if (token.TimeCreated != default(DateTime))
            {
                writer.WriteVarInt32(6);
                // Times are written as tick counts only, so DateTime.Kind is not carried.
                writer.Write(token.TimeCreated.Ticks);
            }

            if (token.LastModified != default(DateTime))
            {
                writer.WriteVarInt32(7);
                writer.Write(token.LastModified.Ticks);
            }
            
            // Tag EoI
            writer.WriteVarInt32(0);
        }

        private void SerializeMasterList(MessageWriter writer, MasterList ml)
        {
            // The master list is encoded by a separate serializer and written as one buffer.
            writer.WriteBuffer(ContingentMessageSerializer.S4061.Serialize(ml));
        }

        private void SerializeCycle(MessageWriter writer, CycleIdentifier cycle)
        {
            // Members are copied into an array so the count can precede them; a two-member cycle
            // writes 2 and then two address indices, adding any new members to the address list.
            NetworkAddress[] members = cycle.Members.ToArray();

            writer.WriteVarInt32(members.Length);
            foreach (NetworkAddress address in members)
            {
                SerializeAddress(writer, address);
            }
        }
    }
}
