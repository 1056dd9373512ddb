/*
 * Decodes a congregate message for one consensus key from two buffers: a table of network
 * addresses, and a tagged body that refers to addresses by their index into that table. Both are
 * parsed lazily on first access, and the address table is parsed as soon as any body field needs
 * an address. The body is a direction byte followed by tagged records (reports, routing records,
 * tokens, waiters) and ends with a zero tag. Each record type runs its own nested tag loop, also
 * ended by zero. Any unknown tag throws, so fields cannot be skipped.
 */
using BRIVOTEC.Consensus.Data;
using BRIVOTEC.Consensus.Messages;
using BRIVOTEC.Network;
using BRIVOTEC.Network.Logical.Serialization;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Common;
using Serialization.S4450;
using DRATAVEL.Data;
using BRIVOTEC.Network.Logical;

namespace BRIVOTEC.Consensus.Serialization
{
    class CongregationReader
    {
        /// <summary>
        /// Both lazies use the default thread-safe mode, so each buffer is parsed at most once. An
        /// exception thrown during parsing is cached and rethrown on every later access.
        /// </summary>
        private readonly Lazy<CongregateMessage> _message;
        private readonly Lazy<NetworkAddress[]> _addresses;

        public byte[] AddressList { get; }

        public byte[] Body { get; }

        public ConsensusKey Key { get; }

        public CongregateMessage Message => _message.Value;

        private NetworkAddress[] AddressMap => _addresses.Value;

        public CongregationReader(byte[] addresslist, byte[] body, ConsensusKey key)
        {
            AddressList = addresslist;
            Body = body;
            Key = key;
            _message = new Lazy<CongregateMessage>(ValidateMessage);
            _addresses = new Lazy<NetworkAddress[]>(ValidateAddresses);
        }

        /// <summary>
        /// Reads fixed 32-byte slices until the stream ends. A slice's position in the resulting
        /// array is the index that DeserializeAddress reads from the body.
        /// </summary>
        private NetworkAddress[] ValidateAddresses()
        {
            var list = new List<NetworkAddress>();

            using(var stream = new MemoryStream(AddressList))
            {
                while(stream.Position < stream.Length)
                {
                    list.Add(NetworkAddressManager.LoadAddress(stream.ReadBuffer(32)));
                }
            }

            return list.ToArray();
        }

        /// <summary>
        /// Each list stays null when its record type never appears, so the matching message array
        /// is null rather than empty.
        /// </summary>
        private CongregateMessage ValidateMessage()
        {
            var message = new CongregateMessage();

            message.Key = Key;

            using(var stream = new MemoryStream(Body))
            using(var reader = new MessageReader(stream, true))
            {
                // The first byte of the body is the direction, read before any tag.
                message.Direction = (CongregationDirection)reader.ReadByte();

                int tag;
                List<Report> reports = null;
                List<RoutingRecord> routing = null;
                List<CongregationToken> tokens = null;
                List<NetworkAddress> waiters = null;

                // Tag 0 ends the message. For instance, a body holding the direction, tag 4, index
                // 2 and tag 0 yields one waiter: the third address in the table.
                while((tag = reader.ReadVarInt32()) != 0)
                {
                    switch(tag)
                    {
                        case 1:
                            DeserializeReport(reader, ref reports);
                            break;
                        case 2:
                            DeserializeRoutingRecord(reader, ref routing);
                            break;
                        case 3:
                            DeserializeToken(reader, ref tokens);
                            break;
                        case 4:
                            // Waiters are bare address indexes with no nested tag loop of their
                            // own.
                            waiters = waiters ?? new List<NetworkAddress>();
                            waiters.Add(DeserializeAddress(reader));
                            break;
                        default:
                            throw new NotSupportedException("E5210-03: tag " + tag + " was not supported.");
                    }
                }

                message.Reports = reports?.ToArray();
                message.Routing = routing?.ToArray();
                message.Tokens = tokens?.ToArray();
                message.Waiters = waiters?.ToArray();
            }

            return message;
        }

        /// <summary>
        /// A token starts with its address index, followed by optional tagged fields up to a zero
        /// tag. Fields absent from the stream keep their defaults, and a repeated tag overwrites
        /// the earlier value.
        /// </summary>
        private void DeserializeToken(MessageReader reader, ref List<CongregationToken> tokens)
        {
            var token = new CongregationToken();
            token.Address = DeserializeAddress(reader);

            int tag;

            while((tag = reader.ReadVarInt32()) != 0)
            {
                switch(tag)
                {
                    case 1:
                        token.AcceptedCycle = DeserializeCycle(reader);
                        break;
                    case 2:
                        token.AttachmentsPending = DeserializeAttachments(reader);
                        break;
                    case 3:
                        token.MasterListExisting = DeserializeMasterList(reader);
                        break;
                    case 4:
                        token.Score = reader.ReadDouble();
                        break;
                    case 5:
                        token.Routing = ContingentMessageSerializer.DeserializeRouting(reader);
                        break;
                    case 6:
                        token.TimeCreated = DeserializeTimestamp(reader);
                        break;
                    case 7:
                        token.LastModified = DeserializeTimestamp(reader);
                        break;
                    default:
                        throw new NotSupportedException("E5210-03: tag " + tag + " was not supported.");
                }
            }

            tokens = tokens ?? new List<CongregationToken>();
            tokens.Add(token);
        }

        private DateTime DeserializeTimestamp(MessageReader reader)
        {
            // Stored as a raw tick count and read back as UTC.
            return new DateTime(reader.ReadInt64(), DateTimeKind.Utc);
        }

        private MasterList DeserializeMasterList(MessageReader reader)
        {
            // The master list arrives as a nested buffer, which is handed to a separate
            // deserializer.
            return ContingentMessageSerializer.S4061.Deserialize(reader.ReadBuffer());
        }

        private AttachParameters[] DeserializeAttachments(MessageReader reader)
        {
            return ContingentMessageSerializer.DeserializeAttachParameters(reader);
        }

        private CycleIdentifier DeserializeCycle(MessageReader reader)
        {
            // The count comes before that many address indexes. A negative count is rejected, and
            // zero gives an empty cycle.
            var len = reader.ReadVarInt32();
            if(len < 0)
            {
                throw new InvalidDataException("E5210-04: cycle length " + len + " was not valid.");
            }
            return new CycleIdentifier(Enumerable.Range(0, len).Select(j => DeserializeAddress(reader)));
        }

        private void DeserializeRoutingRecord(MessageReader reader, ref List<RoutingRecord> routingrecords)
        {
            var record = new RoutingRecord();
            record.Address = DeserializeAddress(reader);
            record.Routing = ContingentMessageSerializer.DeserializeRouting(reader);
            routingrecords = routingrecords ?? new List<RoutingRecord>();
            routingrecords.Add(record);
        }

        /// <summary>
        /// A report has a subject address followed only by tag 4 entries, each adding an issuer.
        /// With no issuers, the array is empty rather than null.
        /// </summary>
        private void DeserializeReport(MessageReader reader, ref List<Report> reports)
        {
            int tag;
            List<NetworkAddress> issuers = new List<NetworkAddress>();

            reports = reports ?? new List<Report>();
            var report = new Report();
            report.Subject = DeserializeAddress(reader);

            while((tag = reader.ReadVarInt32()) != 0)
            {
                switch(tag)
                {
                    case 4:
                        issuers.Add(DeserializeAddress(reader));
                        break;
                    default:
                        throw new NotSupportedException("E5210-02: tag " + tag + " was not supported.");
                }
            }

            report.Issuers = issuers.ToArray();
            reports.Add(report);
        }

        /// <summary>
        /// Forces the address table to be parsed on first use. Indexes outside the table fail with
        /// InvalidDataException, so the body can only name addresses the table holds.
        /// </summary>
        private NetworkAddress DeserializeAddress(MessageReader reader)
        {
            var map = AddressMap;
            var index = reader.ReadVarInt32();
            if(index < 0 || index >= map.Length)
            {
                throw new InvalidDataException("E5210-05: address index " + index + " was out of range.");
            }
            return map[index];
        }
    }
}
