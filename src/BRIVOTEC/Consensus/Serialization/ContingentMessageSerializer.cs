/*
 * Encodes and decodes consensus messages to and from a binary stream. Serialize writes a shared
 * header (protocol version, a flags word and an optional access token), then chooses a per-message
 * writer from the message's runtime type. Deserialize reads the same header, then chooses the
 * matching reader from the message kind the caller supplies, since nothing here writes a kind
 * field. Most message bodies start with a flags byte or ushort whose bits say which optional
 * fields follow, so each reader must test the same bits in the same order as its writer to stay
 * aligned. Nested structures go through paired helpers, some of which delegate to shared static
 * serializer instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BRIVOTEC.Consensus.Data;
using BRIVOTEC.Consensus.Data.Persistent;
using BRIVOTEC.Consensus.Factory;
using BRIVOTEC.Consensus.Messages;
using BRIVOTEC.Consensus.Messages.Abstract;
using BRIVOTEC.Network;
using BRIVOTEC.Network.Abstract;
using BRIVOTEC.Network.Logical;
using BRIVOTEC.Network.Logical.Data;
using BRIVOTEC.Network.Logical.Serialization;
using BRIVOTEC.Network.Physical;
using BRIVOTEC.Network.Physical.Serialization;
using BRIVOTEC.Security.Data;
using DRATAVEL.Data;
using DRATAVEL.Exceptions;
using DRATAVEL.Serialization;
using Serialization.S4450;
using static Serialization.S4450.S4450SerializerBase;
using MessageKind = BRIVOTEC.Network.MessageKind;

namespace BRIVOTEC.Consensus.Serialization
{
    /// <summary>
    /// Serialize any well-known CUBE network message to a fastly decodable stream.
    /// </summary>
    public class ContingentMessageSerializer : IMessageSerializer
    {
        /// <summary>
        /// Fixed byte width per key in DeserializeKeyList. Keys there carry no length prefix of
        /// their own, so the reader always takes exactly this many bytes per key.
        /// </summary>
        private const int ConsensusKeySize = 32;

        /// <summary>
        /// The latest protocol version.
        /// </summary>
        public ushort ProtocolVersionCurrent => 5205;

        /// <summary>
        /// Permanent serializer instance.
        /// </summary>
        protected static readonly DRATAVEL.Serialization.CUBE4450Serializer S4450
            = new DRATAVEL.Serialization.CUBE4450Serializer();

        /// <summary>
        /// Shared instance that turns a MasterList into a byte array and back. The result travels
        /// inside a length-prefixed buffer (see SerializeMasterList).
        /// </summary>
        internal static readonly MasterListSerializer S4061
            = new MasterListSerializer();

        /// <summary>
        /// Shared instance used to write and read the service endpoint descriptor carried by each
        /// quota promise.
        /// </summary>
        protected static readonly NetworkMessageSerializer S4781 =
            new NetworkMessageSerializer();

        /// <summary>
        /// Serialize the given well-known CUBE consensus message to a CUBE message stream.
        /// The common protocol header is written first, followed by the actual message data.
        /// </summary>
        public void Serialize(MessageWriter writer, Message message)
        {
            // The header must come first because Deserialize reads it before dispatching on the
            // kind. Every body layout below assumes the reader is already positioned past it.
            SerializeProtocolHeader(writer, message);

            // Dispatch is by runtime type, and the first matching case wins. If one message class
            // derives from another listed here, the more derived case must come earlier to get its
            // own layout.
            switch (message)
            {
                case StatusMessage status:
                    SerializeStatus(writer, status);
                    break;
                case CertificateMessage certificate:
                    SerializeCertificateMessage(writer, certificate);
                    break;
                case FailureMessage failure:
                    SerializeFailure(writer, failure);
                    break;
                case InsertRequest insert:
                    SerializeInsert(writer, insert);
                    break;
                case AttachMessage attach:
                    SerializeAttach(writer, attach);
                    break;
                case QueryMessage query:
                    SerializeQuery(writer, query);
                    break;
                case MasterMessage master:
                    SerializeMaster(writer, master);
                    break;
                case QuotaControlMessage quota:
                    SerializeQuota(writer, quota);
                    break;
                case SynchronizeMessage sync:
                    SerializeSynchronize(writer, sync);
                    break;
                case CongregateMessage congregate:
                    SerializeCongregate(writer, congregate);
                    break;
                case SubscribeMessage subscribe:
                    SerializeSubscribe(writer, subscribe);
                    break;
                case NotificationMessage notification:
                    SerializeNotification(writer, notification);
                    break;
                // Unlisted message types fail after the header has already been written, so the
                // writer may hold a partial header on this path.
                default:
                    throw new NotSupportedException(
                        $"E4058-17: CUBE consensus message [{message}] not serializable.");
            }
        }

        /// <summary>
        /// Deserialize the common header structure from the reader.
        /// </summary>
        /// <param name="reader">generic input sink</param>
        /// <returns>protocol header data</returns>
        private ProtocolHeader DeserializeProtocolHeader(MessageReader reader)
        {
            // Flags are read as a ushort so the layout matches the 16-bit flags word that
            // SerializeProtocolHeader writes.
            int flags;
            ProtocolHeader head = new ProtocolHeader();
            
            head.Version = reader.ReadUInt16();
            flags = reader.ReadUInt16();
            // Only bit 0b001 is defined. When it is set, a length-prefixed token buffer follows;
            // otherwise the token is null and nothing more is read.
            head.AccessToken = (flags & 0b001) != 0 ? reader.ReadBuffer() : null;

            return head;
        }
        
        /// <summary>
        /// Serialize the common header structure.
        /// </summary>
        /// <param name="writer">send stream</param>
        /// <param name="message">message to serialize the header of</param>
        private void SerializeProtocolHeader(MessageWriter writer, Message message)
        {
            ProtocolHeader head = new ProtocolHeader();
            byte[] token;
            int flags = 0;
            
            // The version written is always ProtocolVersionCurrent, whatever the message carries.
            head.Version = ProtocolVersionCurrent;
            // Token source in priority order: a RelayMessage's Setup.AccessToken if both Setup and
            // its token are non-null, otherwise a ContingentMessage's own AccessToken, otherwise
            // null. For example, a RelayMessage whose Setup is null falls through to the
            // ContingentMessage branch, which applies only if it is also a ContingentMessage.
            head.AccessToken = message is RelayMessage
                               && (token = ((RelayMessage) message).Setup?.AccessToken) != null
                ? token
                : message is ContingentMessage
                               ? ((ContingentMessage) message).AccessToken
                               : null;

            // A null token clears the flag, so the header is just 4 bytes of version and flags. A
            // non-null token adds a length-prefixed buffer after them.
            flags |= head.AccessToken != null ? 0b001 : 0b000;
                
            writer.Write(head.Version);
            writer.Write((ushort) flags);
            
            if ((0b001 & flags) != 0)
                writer.WriteBuffer(head.AccessToken);
        }

        /// <summary>
        /// Serialize a Contingent-Status message.
        /// </summary>
        /// <param name="writer">the network writer</param>
        /// <param name="status">the Contingent-Status message</param>
        private void SerializeStatus(MessageWriter writer, StatusMessage status)
        {
            // Bit 0b00000001 is not assigned here, so status flags start at 0b00000010. Each
            // optional field is marked present only when it differs from its null or default
            // value.
            int flags = 0;

            flags |= status.Routing != null ? 0b00000010 : 0;
            // A LastRTS equal to default(DateTime) is treated as absent, so the receiver also sees
            // default(DateTime) for it.
            flags |= status.LastRTS != default(DateTime) ? 0b00000100 : 0;
            flags |= status.SenderNodeState != ContingentNodeState.Undefined ? 0b00001000 : 0;
            flags |= status.SOCMID != null ? 0b00010000 : 0;
            flags |= status.Certificates != null ? 0b00100000 : 0;
                
            writer.Write((byte) flags);
            // Intent has no flag bit: it is always written as one byte right after the flags byte,
            // whether or not any optional field is present.
            writer.Write((byte) status.Intent);

            if ((0b00000010 & flags) != 0) SerializeRouting(writer, status.Routing);
            if ((0b00000100 & flags) != 0) writer.WriteTimestamp(status.LastRTS);
            // SenderNodeState uses a variable-length integer rather than a byte. Undefined is
            // never sent and stays at the reader's default.
            if ((0b00001000 & flags) != 0) writer.WriteVarInt32((int) status.SenderNodeState);
            if ((0b00010000 & flags) != 0) writer.WriteBuffer(status.SOCMID);
            if ((0b00100000 & flags) != 0) SerializeCertificates(writer, status.Certificates);
        }
        
        /// <summary>
        /// Deserialize a Contingent-Status message.
        /// </summary>
        private Message DeserializeStatus(MessageReader reader)
        {
            int flags;
            StatusMessage status = new StatusMessage();

            // Flags must be read before Intent, mirroring the write order. The optional fields
            // then follow in strictly ascending bit order.
            flags = reader.ReadByte();
            status.Intent = (StatusIntent) reader.ReadByte();

            if ((0b00000010 & flags) != 0) status.Routing = DeserializeRouting(reader);
            if ((0b00000100 & flags) != 0) status.LastRTS = reader.ReadTimestamp();
            if ((0b00001000 & flags) != 0) status.SenderNodeState = (ContingentNodeState) reader.ReadVarInt32();
            if ((0b00010000 & flags) != 0) status.SOCMID = reader.ReadBuffer();
            if ((0b00100000 & flags) != 0) status.Certificates = DeserializeCertificates(reader);
            
            return status;
        }

        /// <summary>
        /// Deserialize a Contingent-Certificate message.
        /// </summary>
        private Message DeserializeCertificateMessage(MessageReader reader)
        {
            CertificateMessage certificate = new CertificateMessage();
            // No flags byte here: the body is just the certificate list, which
            // SerializeCertificateMessage always writes.
            certificate.Certificates = DeserializeCertificates(reader);
            return certificate;
        }
        
        /// <summary>
        /// Serialize a Contingent-Certificate message.
        /// </summary>
        private void SerializeCertificateMessage(MessageWriter writer, CertificateMessage certificate)
        {
            // A null certificate array is sent as an empty list, so the receiver gets an empty
            // array rather than null.
            SerializeCertificates(writer, certificate.Certificates ?? new CubeNetCertificate[0]);
        }

        /// <summary>
        /// Layout: a flags byte, the reason code as one byte, then the reason text only when flag
        /// bit 0b00000001 is set.
        /// </summary>
        private void SerializeFailure(MessageWriter writer, FailureMessage failure)
        {
            int flags = 0;

            flags |= failure.ReasonText != null ? 0b00000001 : 0;
            
            writer.Write((byte) flags);
            // ReasonCode is always written, even when ReasonText is absent.
            writer.Write((byte) failure.ReasonCode);
            
            if ((0b00000001 & flags) != 0)
                writer.Write(failure.ReasonText);
        }

        /// <summary>
        /// A missing text flag leaves ReasonText null, so the receiver can tell "no text" apart
        /// from an empty string.
        /// </summary>
        private FailureMessage DeserializeFailure(MessageReader reader)
        {
            int flags;
            FailureMessage failure = new FailureMessage();
            flags = reader.ReadByte();
            failure.ReasonCode = (FailureReasonCode) reader.ReadByte();
            
            if ((0b00000001 & flags) != 0)
                failure.ReasonText = reader.ReadString();

            return failure;
        }

        /// <summary>
        /// Layout: a 16-bit flags word with four defined bits, then key, routing vector,
        /// attachments and waiter addresses, each only if its bit is set and always in that order.
        /// </summary>
        private void SerializeInsert(MessageWriter writer, InsertRequest insert)
        {
            int flags = 0;
            flags |= insert.Key != null ? 0b0001 : 0;
            flags |= insert.Routing != null ? 0b0010 : 0;
            flags |= insert.Attachments != null ? 0b0100 : 0;
            flags |= insert.Waiters != null ? 0b1000 : 0;
            
            writer.Write((ushort) flags);
            
            if ((0b0001 & flags) != 0) SerializeConsensusKey(writer, insert.Key);
            if ((0b0010 & flags) != 0) SerializeRouting(writer, insert.Routing);
            if ((0b0100 & flags) != 0) SerializeAttachParameters(writer, insert.Attachments);
            if ((0b1000 & flags) != 0) SerializeAddressArray(writer, insert.Waiters);
        }

        /// <summary>
        /// Must test the bits in the same ascending order as SerializeInsert. Skipping or
        /// reordering one would misread every later field.
        /// </summary>
        private Message DeserializeInsert(MessageReader reader)
        {
            int flags = 0;
            InsertRequest insert = new InsertRequest();
            flags = reader.ReadUInt16();
            

            if ((0b0001 & flags) != 0) insert.Key = DeserializeConsensusKey(reader);
            if ((0b0010 & flags) != 0) insert.Routing = DeserializeRouting(reader);
            if ((0b0100 & flags) != 0) insert.Attachments = DeserializeAttachParameters(reader);
            if ((0b1000 & flags) != 0) insert.Waiters = DeserializeAddressArray(reader);
            

            return insert;
        }

        /// <summary>
        /// Same 16-bit flags pattern as insert, with three fields. Radicals and Results are both
        /// written through the 4450 collection serializers.
        /// </summary>
        private void SerializeAttach(MessageWriter writer, AttachMessage attach)
        {
            int flags = 0;
            flags |= attach.Key != null ? 0b0001 : 0;
            flags |= attach.Radicals != null ? 0b0010 : 0;
            flags |= attach.Results != null ? 0b0100 : 0;
            
            writer.Write((ushort) flags);
            
            if ((0b0001 & flags) != 0) SerializeConsensusKey(writer, attach.Key);
            if ((0b0010 & flags) != 0) SerializeAttachParameters(writer, attach.Radicals);
            if ((0b0100 & flags) != 0) SerializeAttachResults(writer, attach.Results);
        }

        private Message DeserializeAttach(MessageReader reader)
        {
            int flags = 0;
            AttachMessage attach = new AttachMessage();

            flags = reader.ReadUInt16();

            if ((0b0001 & flags) != 0) attach.Key = DeserializeConsensusKey(reader);
            // The helpers return arrays or sequences, and they are copied into lists here for the
            // message properties.
            if ((0b0010 & flags) != 0) attach.Radicals = DeserializeAttachParameters(reader).ToList();
            if ((0b0100 & flags) != 0) attach.Results = DeserializeAttachResults(reader).ToList();

            return attach;
        }
        
        /// <summary>
        /// Query parameters go through the shared 4450 serializer as one object. Attachments reuse
        /// the attach-result collection format.
        /// </summary>
        private void SerializeQuery(MessageWriter writer, QueryMessage query)
        {
            int flags = 0;
            flags |= query.Key != null ? 0b0001 : 0;
            flags |= query.Parameters != null ? 0b0010 : 0;
            flags |= query.Attachments != null ? 0b0100 : 0;
            
            writer.Write((ushort) flags);
            
            if ((0b0001 & flags) != 0) SerializeConsensusKey(writer, query.Key);
            if ((0b0010 & flags) != 0) SerializeQueryParameters(writer, query.Parameters);
            if ((0b0100 & flags) != 0) SerializeAttachResults(writer, query.Attachments);
        }

        private Message DeserializeQuery(MessageReader reader)
        {
            int flags = 0;
            QueryMessage query = new QueryMessage();

            flags = reader.ReadUInt16();

            if ((0b0001 & flags) != 0) query.Key = DeserializeConsensusKey(reader);
            if ((0b0010 & flags) != 0) query.Parameters = DeserializeQueryParameters(reader);
            if ((0b0100 & flags) != 0) query.Attachments = DeserializeAttachResults(reader).ToList();

            return query;
        }

        /// <summary>
        /// Five flag bits. Disposition Unspecified and a default LastModified count as absent, so
        /// they round-trip as those same defaults.
        /// </summary>
        private void SerializeMaster(MessageWriter writer, MasterMessage master)
        {
            int flags = 0;
            flags |= master.Key != null ? 0b00001 : 0;
            flags |= master.List != null ? 0b00010 : 0;
            flags |= master.Disposition != MasterDisposition.Unspecified ? 0b00100 : 0;
            flags |= master.LastModified != default(DateTime) ? 0b01000 : 0;
            flags |= master.Routing != null ? 0b10000 : 0;
            
            writer.Write((ushort) flags);

            if ((0b00001 & flags) != 0) SerializeConsensusKey(writer, master.Key);
            if ((0b00010 & flags) != 0) SerializeMasterList(writer, master.List);
            if ((0b00100 & flags) != 0) writer.Write((byte) master.Disposition);
            if ((0b01000 & flags) != 0) writer.WriteTimestamp(master.LastModified);
            // Routing here is an array of vectors with a varint count, unlike the single vector
            // carried by status, insert and sync messages.
            if ((0b10000 & flags) != 0) SerializeRoutingList(writer, master.Routing);
        }

        private Message DeserializeMaster(MessageReader reader)
        {
            int flags = 0;
            MasterMessage master = new MasterMessage();

            flags = reader.ReadUInt16();
            
            if ((0b00001 & flags) != 0) master.Key = DeserializeConsensusKey(reader);
            if ((0b00010 & flags) != 0) master.List = DeserializeMasterList(reader);
            if ((0b00100 & flags) != 0) master.Disposition = (MasterDisposition) reader.ReadByte();
            if ((0b01000 & flags) != 0) master.LastModified = reader.ReadTimestamp();
            if ((0b10000 & flags) != 0) master.Routing = DeserializeRoutingList(reader);

            return master;
        }

        /// <summary>
        /// Uses a one-byte flags field. A BytesAffected of 0 is treated as absent and is simply not
        /// sent.
        /// </summary>
        private void SerializeQuota(MessageWriter writer, QuotaControlMessage quota)
        {
            int flags = 0;
            flags |= quota.Action != QuotaInquiryAction.Unspecified ? 0b001 : 0;
            flags |= quota.BytesAffected != 0 ? 0b010 : 0;
            flags |= quota.Promises != null ? 0b100 : 0;
            
            writer.Write((byte) flags);
            if ((0b001 & flags) != 0) writer.Write((byte) quota.Action);
            // Written with the writer's overload for the BytesAffected type. DeserializeQuota
            // reads it back with ReadInt64, so it takes 8 bytes.
            if ((0b010 & flags) != 0) writer.Write(quota.BytesAffected);
            if ((0b100 & flags) != 0) SerializeQuotaPromises(writer, quota.Promises);
        }

        private Message DeserializeQuota(MessageReader reader)
        {
            int flags;
            QuotaControlMessage quota = new QuotaControlMessage();

            flags = reader.ReadByte();
            if ((0b001 & flags) != 0) quota.Action = (QuotaInquiryAction) reader.ReadByte();
            if ((0b010 & flags) != 0) quota.BytesAffected = reader.ReadInt64();
            if ((0b100 & flags) != 0) quota.Promises = DeserializeQuotaPromises(reader);
            
            return quota;
        }

        /// <summary>
        /// Each promise is reduced to its Provider endpoint descriptor; no other promise data is
        /// written.
        /// </summary>
        private void SerializeQuotaPromises(MessageWriter writer, List<QuotaPromise> promises)
        {
            int count = promises.Count;
            
            writer.WriteRecordCount(count);

            for (int index = 0; index < count; ++index)
            {
                QuotaPromise promise = promises[index];
                S4781.SerializeServiceEndpointDescriptor(writer, promise.Provider);
            }
        }

        /// <summary>
        /// Rebuilds each promise with only Provider set. A count of 0 gives an empty list, never
        /// null.
        /// </summary>
        private List<QuotaPromise> DeserializeQuotaPromises(MessageReader reader)
        {
            int count = reader.ReadRecordCount();
            List<QuotaPromise> list = new List<QuotaPromise>();

            while (0 < count--)
            {
                ServiceEndpointDescriptor node = S4781.DeserializeServiceEndpointDescriptor(reader);
                list.Add(new QuotaPromise {Provider = node});
            }
                
            return list;
        }

        /// <summary>
        /// Read a routing vector from a message bit stream.
        /// </summary>
        /// <param name="reader">data stream</param>
        /// <returns>routing vector instance</returns>
        internal static RoutingVector DeserializeRouting(MessageReader reader)
        {
            // Reads two Int64 values, a 32-bit weight count, then that many 32-bit weights. For
            // example, a count of 3 consumes 8 + 8 + 4 + 3×4 = 32 bytes.
            RoutingVector routing;

            // These two values are read in the order in which SerializeRouting writes Version and
            // Quotient, and they are passed to the RoutingVector constructor in that order.
            long horizon = reader.ReadInt64();
            long hash = reader.ReadInt64();
            long[] weights;
            int index;

            int weightCount = reader.ReadInt32();

            // Bounds the count to 0 through 256 before allocating, so a corrupted length can
            // neither go negative nor force a large array. Both ends are inclusive: 256 is
            // accepted, 257 throws.
            if (weightCount < 0 || 256 < weightCount)
            {
                throw new DataElementMalformedException("E4781-09: routing vector malformed.");
            }
                
            weights = new long[weightCount];
            index = 0;

            for (; index < weightCount; index++)
            {
                // Each weight is read as a 32-bit value and widened into the long array.
                weights[index] = reader.ReadInt32();
            }

            routing = new RoutingVector(horizon, hash, weights);
            return routing;
        }

        /// <summary>
        /// Write a routing vector into a message bit stream.
        /// </summary>
        /// <param name="writer">data stream</param>
        /// <param name="routing">routing vector</param>
        internal static void SerializeRouting(MessageWriter writer, RoutingVector routing)
        {
            // The two leading values must be written as 64-bit integers for DeserializeRouting's
            // two ReadInt64 calls to line up.
            writer.Write(routing.Version);
            writer.Write(routing.Quotient);

            int index;
            int count = routing.Weights.Length;

            // The count is written as a fixed 32-bit int, matching ReadInt32 on the reading side
            // rather than a varint.
            writer.Write(count);
            
            for (index = 0; index < count; index++)
            {
                // Each long weight is cast to int so it takes 4 bytes, as DeserializeRouting
                // expects.
                writer.Write((int) routing.Weights[index]);
            }
        }

        private static RoutingVector[] DeserializeRoutingList(MessageReader reader)
        {
            // The count is a varint. Negative values are rejected, but the individual vectors are
            // still each limited to 256 weights by DeserializeRouting.
            var count = reader.ReadVarInt32();

            if (count < 0)
            {
                throw new DataElementMalformedException("E4781-09: routing vector malformed.");
            }

            // An empty list yields a zero-length array, not null, even though zero vectors were
            // sent.
            var routings = new List<RoutingVector>();

            for (int index = 0; index < count; index++)
                routings.Add(DeserializeRouting(reader));

            return routings.ToArray();
        }

        private static void SerializeRoutingList(MessageWriter writer, RoutingVector[] routing)
        {
            // Nothing at all is written for a null array. That is only consistent because
            // SerializeMaster calls this only when the Routing flag bit is set.
            if (routing != null)
            {
                writer.WriteVarInt32(routing.Length);
                
                foreach (RoutingVector vector in routing)
                    SerializeRouting(writer, vector);
            }
        }

        private void SerializeConsensusKey(MessageWriter writer, ConsensusKey key)
        {
            // Every message type that writes a key unconditionally (congregate, subscribe,
            // notification) throws here when its Key is null, and it does so after the header is
            // already written.
            key = key ?? throw new ArgumentNullException(nameof(key));
            // The key is sent as a length-prefixed buffer. The key list in SerializeKeyList uses a
            // different, unprefixed format.
            writer.WriteBuffer(key.Bytes);
        }
        
        private ConsensusKey DeserializeConsensusKey(MessageReader reader)
        {
            // Construction and any size validation of the key are left to ConsensusKeyFactory.
            return ConsensusKeyFactory.FromBytes(reader.ReadBuffer());
        }

        private void SerializeMasterList(MessageWriter writer, MasterList list)
        {
            // The master list is serialized to a standalone byte array first and then wrapped in a
            // buffer, so the reader can take it in one ReadBuffer call.
            writer.WriteBuffer(S4061.Serialize(list));
        }

        private MasterList DeserializeMasterList(MessageReader reader)
        {
            return S4061.Deserialize(reader.ReadBuffer());
        }

        /// <summary>
        /// Uses a one-byte flags field with four bits. Note that Lost is flagged only when it is
        /// non-null and non-empty.
        /// </summary>
        private void SerializeSynchronize(MessageWriter writer, SynchronizeMessage sync)
        {
            int flags = 0;
            // An empty Lost collection is treated like null: its bit stays clear, so the receiver
            // sees Lost as null rather than an empty array.
            flags |= sync.Lost?.Any() ?? false ? 0b0001 : 0;
            flags |= sync.Last != default(DateTime) ? 0b0010 : 0;
            flags |= sync.Certificate != null ? 0b0100 : 0;
            flags |= sync.Routing != null ? 0b1000 : 0;
            
            writer.Write((byte) flags);
            if ((0b0001 & flags) != 0) SerializeKeyList(writer, sync.Lost);
            // Last is sent as raw ticks without its DateTimeKind. DeserializeSynchronize always
            // rebuilds it as UTC, so a local or unspecified time returns relabelled as UTC with
            // the same tick count.
            if ((0b0010 & flags) != 0) writer.Write(sync.Last.Ticks);
            if ((0b0100 & flags) != 0) writer.WriteCertificate(sync.Certificate);
            if ((0b1000 & flags) != 0) SerializeRouting(writer, sync.Routing);
        }

        private Message DeserializeSynchronize(MessageReader reader)
        {
            int flags;
            SynchronizeMessage sync = new SynchronizeMessage();

            flags = reader.ReadByte();
            // The varint count is passed straight to Enumerable.Range inside DeserializeKeyList.
            if ((0b0001 & flags) != 0) sync.Lost = DeserializeKeyList(reader).ToArray();
            if ((0b0010 & flags) != 0) sync.Last = new DateTime(reader.ReadInt64(), DateTimeKind.Utc);
            if ((0b0100 & flags) != 0) sync.Certificate = reader.ReadCertificate();
            if ((0b1000 & flags) != 0) sync.Routing = DeserializeRouting(reader);

            return sync;
        }

        /// <summary>
        /// Layout: a record count, then each certificate in array order. cs must not be null; the
        /// callers either check their flag or substitute an empty array.
        /// </summary>
        private void SerializeCertificates(MessageWriter writer, CubeNetCertificate[] cs)
        {
            int count = cs.Length;
            writer.WriteRecordCount(count);

            for (int index = 0; index < count; index++)
            {
                writer.WriteCertificate(cs[index]);
            }
        }

        private CubeNetCertificate[] DeserializeCertificates(MessageReader reader)
        {
            int count = reader.ReadRecordCount();
            // The array is sized from the record count before any certificate is read.
            CubeNetCertificate[] cs = new CubeNetCertificate[count];

            for (int index = 0; index < count; index++)
                cs[index] = reader.ReadCertificate();
            
            return cs;
        }

        /// <summary>
        /// Each address is sent as its BAddress bytes in a length-prefixed buffer, after a record
        /// count.
        /// </summary>
        private void SerializeAddressArray(MessageWriter writer, NetworkAddress[] waiters)
        {
            writer.WriteRecordCount(waiters.Length);

            foreach (var waiter in waiters)
            {
                writer.WriteBuffer(waiter.BAddress);
            }
        }

        private NetworkAddress[] DeserializeAddressArray(MessageReader reader)
        {
            int count = reader.ReadRecordCount();
            NetworkAddress[] waiters = new NetworkAddress[count];

            for (int index = 0; index < count; index++)
            {
                // Turning raw address bytes back into a NetworkAddress is delegated to
                // NetworkAddressManager.LoadAddress.
                waiters[index] = NetworkAddressManager.LoadAddress(reader.ReadBuffer());
            }

            return waiters;
        }

        /// <summary>
        /// Wraps the sequence in an AttachParameterCollection, so the 4450 serializer writes one
        /// self-describing object that the reader can type-check.
        /// </summary>
        internal static void SerializeAttachParameters(MessageWriter writer,
            IEnumerable<AttachParameters> attachments)
        {
            S4450.SerializeToWriter(writer, new AttachParameterCollection
            {
                Items = attachments.ToList()
            });
        }

        internal static AttachParameters[] DeserializeAttachParameters(MessageReader reader)
        {
            // Builds a fresh serializer instance on each call rather than using the shared S4450
            // field.
            object element = new CUBE4450Serializer().DeserializeFromReader(reader);

            if (element is AttachParameterCollection collection)
            {
                // A collection with null Items comes back as an empty array, so callers never get
                // null from here.
                return collection.Items == null ? new AttachParameters[0] : collection.Items.ToArray();
            }
            else
                throw new ArgumentException(
                    $"E4781-07: attachment collection expected, got [{element}].");
        }

        /// <summary>
        /// Mirrors SerializeAttachParameters, but for results: the sequence is wrapped in an
        /// AttachResultCollection before the 4450 write.
        /// </summary>
        private void SerializeAttachResults(MessageWriter writer, IEnumerable<AttachResult> results)
        {
            AttachResultCollection collection = new AttachResultCollection();
            collection.Items = results.ToList();
            S4450.SerializeToWriter(writer, collection);
        }

        private IEnumerable<AttachResult> DeserializeAttachResults(MessageReader reader)
        {
            object element = new CUBE4450Serializer().DeserializeFromReader(reader);

            if (element is AttachResultCollection collection)
                return collection.Items;
            else
                throw new ArgumentException(
                    $"E4781-08: attachment collection expected, got [{element}].");
        }

        private void SerializeQueryParameters(MessageWriter writer, QueryParameters parameters)
        {
            // The parameters object is written directly, without a wrapper collection. The reader
            // therefore checks for a QueryParameters instance itself.
            S4450.SerializeToWriter(writer, parameters);
        }

        private QueryParameters DeserializeQueryParameters(MessageReader reader)
        {
            object element = S4450.DeserializeFromReader(reader);

            if (element is QueryParameters parameters)
                return parameters;
            else
                throw new DataElementMalformedException(
                    "E4781-10: expected query-parameters.");
        }

        private void SerializeKeyList(MessageWriter writer, IEnumerable<ConsensusKey> keys)
        {
            // Count() enumerates keys once to produce the varint count, and the foreach below
            // enumerates them a second time.
            var count = keys.Count();
            writer.WriteVarInt32(count);

            foreach (var key in keys)
            {
                // Key bytes are written without a buffer length, so DeserializeKeyList can only
                // stay aligned if each key is exactly ConsensusKeySize bytes long.
                writer.Write(key.Bytes);
            }
        }

        private IEnumerable<ConsensusKey> DeserializeKeyList(MessageReader reader)
        {
            var keys = new List<ConsensusKey>();
            var count = reader.ReadVarInt32();
            
            // Reads count keys of ConsensusKeySize bytes each. For example, a count of 2 consumes
            // 64 bytes after the varint.
            foreach (var index in Enumerable.Range(0, count))
                keys.Add(ConsensusKeyFactory.FromBytes(reader.ReadBytes(ConsensusKeySize)));

            return keys;
        }

        /// <summary>
        /// Layout: the key buffer first, then the address list and body buffers produced by
        /// CongregationWriter.
        /// </summary>
        private void SerializeCongregate(MessageWriter writer, CongregateMessage congregate)
        {
            // The congregate is packaged before any byte is written, so a failure while packaging
            // leaves only the header in the writer.
            CongregationWriter packagedCongregate = new CongregationWriter(congregate);
            
            SerializeConsensusKey(writer, congregate.Key);
            writer.WriteBuffer(packagedCongregate.AddressList);
            writer.WriteBuffer(packagedCongregate.Body);
        }

        private Message DeserializeCongregate(MessageReader reader)
        {
            ConsensusKey consensusKey = DeserializeConsensusKey(reader);

            byte[] addressList = reader.ReadBuffer();
            byte[] body = reader.ReadBuffer();

            // The key is decoded first and handed to CongregationReader along with both buffers,
            // because the reader rebuilds the whole message from them.
            CongregationReader unpacker = new CongregationReader(addressList, body, consensusKey);
            return unpacker.Message;
        }

        /// <summary>
        /// Unlike most messages here, the key comes before the flags byte. Bit 0b1 carries Enable,
        /// and the other bits are unused.
        /// </summary>
        private void SerializeSubscribe(MessageWriter writer, SubscribeMessage subscribe)
        {
            int flags = 0b0;
            flags |= subscribe.Enable ? 0b1 : 0b0;
            
            SerializeConsensusKey(writer, subscribe.Key);
            writer.Write((byte) flags);
        }

        private Message DeserializeSubscribe(MessageReader reader)
        {
            int flags;
            SubscribeMessage subscribe = new SubscribeMessage();

            subscribe.Key = DeserializeConsensusKey(reader);
            flags = reader.ReadByte();
            // Any other bits in the byte are ignored, so only the lowest bit decides Enable.
            subscribe.Enable = (0b1 & flags) != 0;

            return subscribe;
        }

        /// <summary>
        /// The body is just the key, with no flags. A null Key throws from SerializeConsensusKey.
        /// </summary>
        private void SerializeNotification(MessageWriter writer, NotificationMessage notification)
        {
            SerializeConsensusKey(writer, notification.Key);
        }

        private Message DeserializeNotification(MessageReader reader)
        {
            NotificationMessage notification = new NotificationMessage();

            notification.Key = DeserializeConsensusKey(reader);
            
            return notification;
        }

        /// <summary>
        /// Parse a serialized message and reconstruct the message.
        /// </summary>
        /// <param name="type">message type information</param>
        /// <param name="reader">generic input sink</param>
        /// <returns>the deserialized message</returns>
        public Message Deserialize(MessageType type, MessageReader reader)
        {
            Message message;
            // The kind comes from the caller's MessageType because the stream itself holds only
            // the header and body.
            var kind = (MessageKind) type.TypeID;
            // The header is always read first, even for an unsupported kind, which is only
            // rejected in the switch below.
            ProtocolHeader header = DeserializeProtocolHeader(reader);

            switch (kind)
            {
                case MessageKind.Status:
                    message = DeserializeStatus(reader);
                    break;
                case MessageKind.Certificate:
                    message = DeserializeCertificateMessage(reader);
                    break;
                case MessageKind.Failure:
                    message = DeserializeFailure(reader);
                    break;
                case MessageKind.Insert:
                    message = DeserializeInsert(reader);
                    break;
                case MessageKind.Attach:
                    message = DeserializeAttach(reader);
                    break;
                case MessageKind.Query:
                    message = DeserializeQuery(reader);
                    break;
                case MessageKind.Master:
                    message = DeserializeMaster(reader);
                    break;
                case MessageKind.Quota:
                    message = DeserializeQuota(reader);
                    break;
                case MessageKind.Sync:
                    message = DeserializeSynchronize(reader);
                    break;
                case MessageKind.Congregate:
                    message = DeserializeCongregate(reader);
                    break;
                case MessageKind.Subscribe:
                    message = DeserializeSubscribe(reader);
                    break;
                case MessageKind.Notice:
                    message = DeserializeNotification(reader);
                    break;
                default:
                    throw new NotSupportedException(
                        $"E4058-18: consensus message [{kind}] was not serializable.");
            }

            if (message is ContingentMessage msg)
            {
                // The header token fills in only when the decoded message has no token of its own.
                // Messages that are not ContingentMessage ignore it.
                msg.AccessToken = msg.AccessToken ?? header.AccessToken;
            }

            return message;
        }

        /// <summary>
        /// Holds the header fields between reading and writing. The nested class lives only inside
        /// this serializer.
        /// </summary>
        private class ProtocolHeader
        {
            /// <summary>
            /// On the write path this is always ProtocolVersionCurrent. On the read path it holds
            /// whatever the peer sent.
            /// </summary>
            public ushort Version;
            /// <summary>
            /// Null means the token flag bit is clear and no buffer follows the flags word.
            /// </summary>
            public byte[] AccessToken;
        }
    }
}
