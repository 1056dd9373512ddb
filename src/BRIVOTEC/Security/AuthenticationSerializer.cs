using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BRIVOTEC.Network.Physical.Serialization;
using BRIVOTEC.Security.Data;
using Serialization.S4450;

namespace BRIVOTEC.Security
{
    /// <summary>
    /// Serializes a CUBE4765 structure.
    /// </summary>
    public class AuthenticationSerializer
    {
        /// <summary>
        /// Serializes a CUBE4765 structure to a data stream.
        /// </summary>
        /// <param name="data">The data to serialize.</param>
        /// <param name="s">The target stream of serialization.</param>
        public static void Serialize(AuthenticationFrame data, Stream s)
        {
            // The frame is built completely in memory and copied to the target only afterwards, so
            // s receives the frame bytes in one copy.
            using (MemoryStream m = new MemoryStream())
            using (NetworkFrameWriter writer = new NetworkFrameWriter(m, true))
            {
                /// Write the frame.
                Serialize(data, writer);

                /// Reset the memory stream.
                m.Position = 0;

                /// Copy the memory stream to the target data stream.
                m.CopyTo(s);
            }
        }

        /// <summary>
        /// Deserialize a network frame from the stream.
        /// </summary>
        /// <param name="s">The source of the data stream.</param>
        /// <returns>The deserialized frame.</returns>
        public static AuthenticationFrame Deserialize(Stream s)
        {
            // Reading starts at the current position of s, so callers must rewind a buffered
            // stream first, as TransactWork does.
            using (NetworkFrameReader reader = new NetworkFrameReader(s, true))
            {
                /// Use the frame reader
                return Deserialize(reader);
            }
        }

        /// <summary>
        /// Serializes a CUBE4765 network frame.
        /// </summary>
        /// <param name="data">The data to serialize.</param>
        /// <param name="writer">The target writer.</param>
        private static void Serialize(AuthenticationFrame data, NetworkFrameWriter writer)
        {
            // Set the flags.
            int flags = 0;
            // Each bit marks an optional field as present. A zero ID or disposition and a null
            // buffer or message are omitted. For example, ID 0 with data and disposition 1 gives
            // flags 0x2 | 0x4 = 6.
            flags |= data.ProtocolID != 0 ? 0x00000001 : 0;
            flags |= data.ProtocolData != null ? 0x00000002 : 0;
            flags |= data.Disposition != 0 ? 0x00000004 : 0;
            flags |= data.ErrorMessage != null ? 0x00000008 : 0;

            // Write the frame identifier.
            writer.Write((byte)2);

            /// Write the flags
            writer.WriteVarInt32(flags);

            // Write the input arguments.
            if ((flags & 0x00000001) != 0) writer.WriteVarInt32(data.ProtocolID);
            // Fields follow the fixed bit order 1, 2, 4, 8, and Deserialize reads them in that
            // same order.
            if ((flags & 0x00000002) != 0) writer.WriteBuffer(data.ProtocolData);
            if ((flags & 0x00000004) != 0) writer.WriteVarInt32(data.Disposition);
            if ((flags & 0x00000008) != 0) writer.Write(data.ErrorMessage);
        }

        /// <summary>
        /// Deserializes a CUBE4765 net work from the specified frame.
        /// </summary>
        /// <param name="reader">The source reader.</param>
        /// <returns>The deserialized frame.</returns>
        private static AuthenticationFrame Deserialize(NetworkFrameReader reader)
        {
            // The data to load.
            AuthenticationFrame data = new AuthenticationFrame();

            /// Read the frame identifier.
            int identifier = reader.ReadByte();

            // Read the flags.
            int flags = reader.ReadVarInt32();

            // Read the input structure
            if ((flags & 0x00000001) != 0) data.ProtocolID = reader.ReadVarInt32();
            // An absent field keeps its default, so zero and null values round-trip as "not
            // present".
            if ((flags & 0x00000002) != 0) data.ProtocolData = reader.ReadBuffer();
            if ((flags & 0x00000004) != 0) data.Disposition = reader.ReadVarInt32();
            if ((flags & 0x00000008) != 0) data.ErrorMessage = reader.ReadString();

            /// Return the frame.
            return data;
        }
    }
}
