/*
 * Encodes frame contents onto a stream on top of BinaryWriter, in the layout the frame reader
 * decodes. WriteControlElement switches on the runtime type of an element, writes its 16-bit
 * identifier and then its fields. Optional fields are announced by a flag byte whose bits follow
 * null, zero or default values, and fields holding such values are not sent. Values are narrowed
 * where the wire has fixed widths, such as UInt16 counts and metrics and a single byte for relay
 * hops. The leaveopen choice given to the constructor also decides whether disposal touches the
 * stream at all.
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

namespace BRIVOTEC.Network.Physical.Serialization
{
    public class NetworkFrameWriter
        : BinaryWriter
    {
        /// <summary>
        /// Checked in Dispose to decide whether base disposal runs.
        /// </summary>
        private readonly Boolean _leaveopen;

        public NetworkFrameWriter(Stream output, Encoding encoding, Boolean leaveopen)
            : base(output, encoding, leaveopen)
            {
                _leaveopen = leaveopen;
            }

        public NetworkFrameWriter(Stream output, Boolean leaveopen)
            : base(output, Encoding.UTF8, leaveopen)
            {
                _leaveopen = leaveopen;
            }

        /// <summary>
        /// With leaveopen set, the base disposal, which would flush or close the output, is skipped
        /// entirely; otherwise the base disposal runs and closes the output stream.
        /// </summary>
        protected override void Dispose(Boolean disposing)
        {
            if (_leaveopen)
            { }
            else
                base.Dispose(disposing);
        }

        public void WriteCEI(ControlElementIdentifier value) => Write((UInt16)value);

        public void
        WriteAddress(NetworkAddress value, NetworkAddressFormat format = NetworkAddressFormat.Unspecified)
        {
            // Unspecified falls back to the Binary layout.
            if (format == NetworkAddressFormat.Unspecified)
                format = NetworkAddressFormat.Binary;

            switch (format)
            {
                case NetworkAddressFormat.Binary:
                    Write((Byte)format);
                    WriteBuffer(value.BAddress);
                    break;
                case NetworkAddressFormat.NameAndKey:
                    var pubkey = value.PublicKey;
                    // Both key and name are checked before anything is written, so a failure
                    // leaves no partial address in the stream.
                    if ((null != pubkey)
                            &&
                        (null != value.NetworkName))
                    {
                        var nme = value.NetworkName;
                        Write((Byte)format);
                        Write( (Byte)pubkey.Format);
                        WriteBuffer(pubkey.Encoded);
                        Write(nme);
                    }
                    else
                    {
                        throw new ArgumentException("E5249-12: network address missing key.");
                    }
                    break;
                default:
                    throw new NotSupportedException("R5249-06: address format " + format + " was not supported.");
            }
        }

        public void WriteAddressList(IEnumerable<NetworkAddress> value)
        {
            // The sequence is enumerated twice, once to count and once to write, so it must yield
            // the same items both times. The count is cast to UInt16, so more than 65535 items do
            // not fit.
            WriteRecordCount(value.Count());
            foreach (var v in value) WriteAddress(v);
        }

        public void WriteBuffer(Byte[] buffer, Int32 offset, Int32 length)
        {
            // The length prefix uses the same 7-bit encoding that ReadBuffer expects, and only the
            // selected slice follows it.
            Write7BitEncodedInt(length);
            Write(buffer, offset, length);
        }
        public void WriteBuffer(Byte[] buffer) { WriteBuffer(buffer, 0, buffer.Length); }
        public void WriteBitmap(FrameBitmap bitmap) => Write((UInt16)bitmap);
        public void Write(MessageType messagetype) => Write(messagetype.TypeID);

        /// <summary>
        /// Values are cast to UInt16, so the reader sees them in the range 0..65535.
        /// </summary>
        public void WriteMetric(Int32 metric) => Write((UInt16)metric);
        public void WriteRecordCount(Int32 count) => Write((UInt16)count);

        /// <summary>
        /// Only the ticks are written; the reader restores them as UTC.
        /// </summary>
        public void WriteTimestamp(DateTime ts) => Write(ts.Ticks);

        public void WriteStringList(IEnumerable<String> arguments)
        {
            // Materialized once so that the count and the items written agree.
            var arr = arguments.ToArray();
            Write7BitEncodedInt(arr.Length);
            foreach (var a in arr) Write(a);
        }
        public void WriteControlElement(Object argument)
        {
            // AdapterData and DataAck get their identifier here, while the other helpers write
            // their own. An unknown type throws NotSupportedException.
            switch (argument)
            {
                case AdapterData cead:
                    WriteCEI(ControlElementIdentifier.AdapterData);
                    WriteAdapterData(cead);
                    break;
                case RoutingData rd:
                    WriteRoutingData(rd);
                    break;
                case RoutingAck rack:
                    WriteRoutingAck(rack);
                    break;
                case RelayMessage rel:
                    WriteRelay(rel);
                    break;
                case DataAck ack:
                    WriteCEI(ControlElementIdentifier.DataAck);
                    base.Write(ack.BufferAvailable);
                    break;
                default:
                    throw new NotSupportedException();
            }
        }

        public void
        WriteAdapterData(AdapterData ad)
        {
            var flags = 0;
            var plist = ad.PhysicalEndpoints;
            // An empty list is treated like null and not sent, so the reader skips the endpoint
            // list.
            flags |= ((null != plist) && (0 < plist.Count)) ? 1 : 0;

            WriteAddress(ad.AdapterAddress);
            Write((Byte)flags);

            if (0 != (flags & 0x01))
            {
                WriteStringList(plist);
            }
        }

        private void WriteRoutingData(RoutingData routingdata)
        {
            Byte flags = (Byte)(routingdata.More ? 1 : 0);
            // Null Rules are written as a count of zero.
            var rules = (routingdata.Rules ?? (new RoutingRule[0]));

            WriteCEI(ControlElementIdentifier.RoutingData);
            // The flags come before the count, matching ReadRoutingData; bit 0 carries More.
            Write(flags);

            WriteRecordCount(rules.Length);
            foreach (var rule in rules)
            {
                WriteTimestamp(rule.Timestamp);
                WriteAddress(rule.Destination);
                WriteMetric(rule.Metric);
            }
        }

        private void WriteRoutingAck(RoutingAck routingack)
        {
            WriteCEI(ControlElementIdentifier.RoutingAck);
            WriteTimestamp(routingack.TimestampCommited);
        }

        void WriteRelay(RelayMessage relay)
        {
            var flags = 0;
            // Each field that is zero, default or null is left out, with its bit clear.
            flags |= (0 < relay.Hop) ? 0x01 : 0;
            flags |= (relay.RequestTimestamp != default(DateTime)) ? 0x02 : 0;
            flags |= (0 != relay.Session) ? 0x04 : 0;
            flags |= (null != relay.Setup) ? 0x08 : 0;
            flags |= (null != relay.AuthenticationData) ? 0x10 : 0;

            WriteCEI(ControlElementIdentifier.RelayMessage);
            WriteAddress(relay.Sender);
            WriteAddress(relay.Recipient);
            WriteTimestamp(relay.Timestamp);
            // The fixed part must stay in this order, with the type ID before the flag byte,
            // because the reader reads it the same way.
            Write(relay.Type.TypeID);
            Write((Byte)flags);

            // Hop is narrowed to a single byte here.
            if (0 != (0x01 & flags)) Write((Byte)relay.Hop);
            if (0 != (0x02 & flags)) WriteTimestamp(relay.RequestTimestamp);
            if (0 != (0x04 & flags)) Write(relay.Session);
            if (0 != (0x08 & flags)) WriteRelaySetupData(relay.Setup);
            if (0 != (0x10 & flags)) WriteBuffer(relay.AuthenticationData);
        }
        void WriteRelaySetupData(RelaySetupData setup)
        {
            // The setup flags mirror ReadRelaySetupData: 0x01 for the destination and 0x02 for the
            // access token.
            var flg = 0;
            flg |= (null != setup.NetworkDestination) ? 0x01 : 0;
            flg |= (null != setup.AccessToken) ? 0x02 : 0;

            Write((Byte)flg);

            if (0 != (0x01 & flg)) Write(setup.NetworkDestination);
            if (0 != (0x02 & flg)) WriteBuffer(setup.AccessToken);
        }
    }
}
