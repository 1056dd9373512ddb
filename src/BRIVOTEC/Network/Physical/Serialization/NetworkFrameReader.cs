/*
 * Decodes the wire format that the frame writer produces, on top of BinaryReader. It handles
 * addresses, length-prefixed buffers, 16-bit bitmaps, counts and metrics, tick timestamps and the
 * control elements carried in a frame's control buffer. ReadControlElement reads a 16-bit
 * identifier and dispatches to the decoder for that element, whose field order and flag bits must
 * match the writer's. Several elements carry a flag byte whose bits mark optional fields, and only
 * the fields whose bits are set are read. Short input surfaces as BufferIncompleteException from
 * ReadBuffer, which FrameSerializer treats as a frame that has not fully arrived.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

using BRIVOTEC.Network.Exceptions;
using BRIVOTEC.Network.Logical;
using BRIVOTEC.Network.Logical.Data;
using BRIVOTEC.Network.Physical.Elements;
using BRIVOTEC.Network.Routing;
using BRIVOTEC.Security;
using BRIVOTEC.Security.Data;

namespace BRIVOTEC.Network.Physical.Serialization
{
    public class NetworkFrameReader
        : BinaryReader
    {
        public NetworkFrameReader(Stream input, Encoding encoding, Boolean leaveopen)
            : base(input, encoding, leaveopen)
            { }

        public NetworkFrameReader(Stream input, Boolean leaveopen)
            : base(input, Encoding.UTF8, leaveopen)
            { }


        /// <summary>
        /// A format byte picks the layout. Binary is one buffer handed to
        /// NetworkAddressManager.LoadAddress; NameAndKey is a key-format byte, the key buffer and
        /// the name string, from which the address is recomputed. Any other byte throws
        /// NotSupportedException.
        /// </summary>
        public NetworkAddress
        ReadAddress()
        {
            var fmt = (NetworkAddressFormat)ReadByte();
            switch (fmt)
            {
                case NetworkAddressFormat.Binary:
                    var ba = ReadBuffer();
                    var nad = NetworkAddressManager.LoadAddress(ba);
                    return nad;
                case NetworkAddressFormat.NameAndKey:
                    var kty = (CubeNetKeyFormat)ReadByte();
                    var key = ReadBuffer();
                    var nme = ReadString();

                    CubeNetPublicKeyInfo pub;
                    pub = new RawPublicKeyInfo(key, kty);

                    var nad2 = NetworkAddressManager.ComputeAddress(nme, pub);
                    return nad2;
                default:
                    throw new NotSupportedException("E5249-07: network address serialization format " + fmt + " was not supported.");
            }
        }
        /// <summary>
        /// Lazy: the count is read only on the first enumeration, so the caller must enumerate the
        /// whole list before reading anything else from the stream.
        /// </summary>
        public IEnumerable<NetworkAddress>
        ReadAddressList()
        {
            var count = ReadRecordCount();
            foreach (var i in Enumerable.Range(0, count))
                yield return ReadAddress();
        }

        public FrameBitmap
        ReadBitmap()
        {
            var fbp = (FrameBitmap)ReadUInt16();
            return fbp;
        }

        /// <summary>
        /// Reads a 7-bit-encoded length and then that many bytes; a length of 200, for example,
        /// arrives as the two bytes 0xC8 0x01.
        /// </summary>
        public Byte[] ReadBuffer()
        {
            var len = Read7BitEncodedInt();
            // A length whose encoding sets the sign bit decodes as negative and is rejected as bad
            // data, not as an incomplete buffer.
            if (len < 0)
                throw new InvalidDataException("E3969-08: binary buffer length " + len + " is invalid.");

            var stream = BaseStream;
            // On seekable streams this check runs before any allocation, while non-seekable
            // streams rely on the short-result check below. Example: 10 bytes left for a length of
            // 20 throws BufferIncompleteException.
            if (stream.CanSeek)
            {
                var remaining = stream.Length - stream.Position;
                if (remaining < len)
                    throw new BufferIncompleteException("E3969-07: binary buffer incomplete (" + remaining + "," + len + ").");
            }

            var buf = ReadBytes(len);
            if (buf.Length < len)
                throw new BufferIncompleteException("E3969-07: binary buffer incomplete (" + buf.Length + "," + len + ").");

            return buf;
        }

        public ControlElementIdentifier
        ReadCEI()
        {
            var cei = (ControlElementIdentifier)ReadUInt16();
            return cei;
        }

        public MessageType
        ReadMessageType()
        {
            var tid = ReadUInt16();
            var imt = new MessageType
                {
                    TypeID = tid,
                };
            return imt;
        }

        public Int32 ReadMetric()
        {
            // Metrics and record counts are UInt16 on the wire, so the result is always in the
            // range 0..65535.
            var met = (Int32)ReadUInt16();
            return met;
        }

        public Int32 ReadRecordCount()
        {
            Int32 cnt;
            cnt = ReadUInt16();
            return cnt;
        }

        public DateTime
        ReadTimestamp()
        {
            // The tick count is read back as UTC, whatever kind the writer's DateTime had.
            var ts = new DateTime(ReadInt64(), DateTimeKind.Utc);
            return ts;
        }
        public IEnumerable<String> ReadStringList()
        {
            // Unlike ReadRecordCount, this count is 7-bit-encoded, and a zero or negative count
            // yields no strings. It is lazy in the same way as ReadAddressList.
            var count = Read7BitEncodedInt();
            while (0 < count--)
                yield return ReadString();
        }

        /// <summary>
        /// An unknown identifier throws NotSupportedException, which stops decoding of the rest of
        /// the control buffer.
        /// </summary>
        public Object
        ReadControlElement()
        {
            var cei = ReadCEI();
            switch (cei)
            {
                case ControlElementIdentifier.AdapterData:
                    return ReadAdapterData();
                case ControlElementIdentifier.RoutingData:
                    return ReadRoutingData();
                case ControlElementIdentifier.RoutingAck:
                    return ReadRoutingAck();
                case ControlElementIdentifier.RelayMessage:
                    return ReadRelayMessage();
                case ControlElementIdentifier.DataAck:
                    // The only field of DataAck is a UInt16, which is passed to its constructor.
                    var bra = ReadUInt16();
                    var ack = new DataAck(bra);
                    return ack;
                default:
                    throw new NotSupportedException("E3965-21: control element " + cei + " was not supported.");
            }
        }
        RoutingData
        ReadRoutingData()
        {
            var rd = new RoutingData();
            var rules = new List<RoutingRule>();

            // The flag byte comes before the rule count; only bit 0 is used, and it sets More.
            var flags = ReadByte();

            var cnt = ReadRecordCount();
            for (var i = 0; i < cnt; i++)
            {
                // The initializer order is the wire order: timestamp, then address, then metric.
                var rule = new RoutingRule
                    {
                        Timestamp = ReadTimestamp(),
                        Destination = ReadAddress(),
                        Metric = ReadMetric(),
                    };

                rules.Add(rule);
            }
            rd.Rules = rules.ToArray();
            rd.More = (1 & flags) != 0;

            return rd;
        }
        RoutingAck
        ReadRoutingAck()
        {
            var rad = new RoutingAck
                {
                    TimestampCommited = ReadTimestamp(),
                };
            return rad;
        }
        public AdapterData
        ReadAdapterData()
        {
            var ad = new AdapterData();

            ad.AdapterAddress = ReadAddress();

            var flags = ReadByte();

            // Bit 0 marks an endpoint list; ToList reads it at once so the stream stays in step.
            if (0 != (0x01 & flags))
                ad.PhysicalEndpoints = ReadStringList().ToList();

            return ad;
        }
        /// <summary>
        /// Sender, recipient, timestamp and type are always present. The flag byte then gates hop,
        /// request timestamp, session, setup data and authentication data, which are read in bit
        /// order from 0x01 to 0x10.
        /// </summary>
        RelayMessage
        ReadRelayMessage()
        {
            var rly = new RelayMessage(null);
            rly.Sender = ReadAddress();
            rly.Recipient = ReadAddress();
            rly.Timestamp = ReadTimestamp();
            rly.Type = ReadMessageType();

            var flags = ReadByte();
            if (0 != (0x01 & flags)) rly.Hop = ReadByte();
            if (0 != (0x02 & flags)) rly.RequestTimestamp = ReadTimestamp();
            if (0 != (0x04 & flags)) rly.Session = ReadInt64();
            if (0 != (0x08 & flags)) rly.Setup = ReadRelaySetupData();
            if (0 != (0x10 & flags)) rly.AuthenticationData = ReadBuffer();

            // Each decode adds one hop, so a sent hop byte of 3 comes out as 4.
            rly.Hop++;

            return rly;
        }
        RelaySetupData
        ReadRelaySetupData()
        {
            // Setup data has its own flag byte: bit 0x01 for the destination string and 0x02 for
            // the token buffer.
            var flg = ReadByte();
            var set = new RelaySetupData();
            if (0 != (0x01 & flg)) set.NetworkDestination = ReadString();
            if (0 != (0x02 & flg)) set.AccessToken = ReadBuffer();
            return set;
        }
    }
}
