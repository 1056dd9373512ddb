/*
 * Reads and writes whole frames on a stream. A 16-bit bitmap says which optional parts follow, and
 * the parts that are present come in a fixed order: SCN, RCN, flags, the control-data buffer and
 * the data buffer. WriteFrame builds the bitmap from which header fields are non-zero or
 * non-empty, and ReadFrame reads back only the parts whose bits are set, so both methods must keep
 * the same order. Control elements are first packed into a separate length-prefixed buffer and
 * unpacked again on read. ReadFrame returns null at end of stream or on any read failure, and it
 * rewinds the stream when the frame was not read whole.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

using Common;
using BRIVOTEC.Diagnostics;
using BRIVOTEC.Network.Exceptions;
using BRIVOTEC.Network.Logical.Data;
using BRIVOTEC.Network.Physical.Elements;
using BRIVOTEC.Network.Routing;
using BRIVOTEC.Security;

namespace BRIVOTEC.Network.Physical.Serialization
{
    internal static class FrameSerializer
    {
        public static FrameHeader ReadFrame(Stream source)
        {
            // Remembered so that a frame which has only partly arrived can be rewound and read
            // again once more bytes exist.
            var streamposition = source.Position;

            FrameHeader frame = null;
            var framecomplete = false;
            try
            {
                // At or past the end of the stream nothing is read and null is returned.
                if (source.Position < source.Length)
                {
                    // leaveopen keeps the caller's stream open when this reader is disposed.
                    using (var reader = new NetworkFrameReader(source, Encoding.UTF8, true))
                    {
                        var bitmap = reader.ReadBitmap();

                        frame = new FrameHeader();

                        if (0 != (bitmap & FrameBitmap.SLCN))
                            frame.SCN = reader.ReadUInt16();

                        if (0 != (bitmap & FrameBitmap.RLCN))
                            frame.RCN = reader.ReadUInt16();

                        if (0 != (bitmap & FrameBitmap.Flags))
                            frame.Flags = (FrameFlags)reader.ReadByte();

                        Byte[] controldata = null;
                        if (0 != (bitmap & FrameBitmap.ControlData))
                            controldata = reader.ReadBuffer();

                        if (0 != (bitmap & FrameBitmap.Data))
                        {
                            frame.Data = reader.ReadBuffer();
                            frame.DataLength = frame.Data.Length;
                        }

                        // Set before the control elements are decoded, so a bad element drops only
                        // this frame while the stream stays positioned past it.
                        framecomplete = true;
                        if (controldata != null)
                            frame.ControlElements = DeserializeControlElements(controldata).ToList();
                    }
                }
            }
            catch (Exception e)
            {
                // An incomplete or corrupted frame or an unsupported element does happen from time to time.
                // When the frame is incomplete, reset the stream to where the frame reading started; when
                // it was read whole but is faulty, leave it consumed so the next frame can be read.
                if (IsExceptionExpected(e) == false)
                {
                    Common.Log.CreateWarning()
                        .WithHeader("W3965-17: frame reading error [" + e.GetType().Name + "]:\n" + e.ToSummaryString())
                        .WithExceptionData(e)
                        .Submit();
                }

                if (framecomplete == false)
                    source.Position = streamposition;
                frame = null;
            }

            return frame;
        }
        static Boolean IsExceptionExpected(Exception ex)
        {
            // Only incomplete buffers count as normal; other failures, such as an unsupported
            // element or end of stream inside a fixed-size field, are logged.
            if (ex is BufferIncompleteException) return true;
            return false;
        }

        public static void
        WriteFrame(FrameHeader frame, Stream s)
        {
            var bitmap = (FrameBitmap)0;
            // A zero SCN or RCN is not sent at all, and the reader then leaves that header field
            // untouched.
            var slcn = (0 != frame.SCN);
            var rlcn = (0 != frame.RCN);
            var hasCCI = 0 < frame.ControlElements.Count;
            var hasFlags = 0 != (UInt32)frame.Flags;
            // Whether data is present depends on DataLength, not on Data, so a frame with
            // DataLength zero sends no data part.
            var hasData = 0 < frame.DataLength;

            using (var writer = new NetworkFrameWriter(s, Encoding.UTF8, true))
            {
                // Enter element bitmap.
                bitmap |= slcn ? FrameBitmap.SLCN : 0;
                bitmap |= rlcn ? FrameBitmap.RLCN : 0;
                bitmap |= hasFlags ? FrameBitmap.Flags : 0;
                bitmap |= hasCCI ? FrameBitmap.ControlData : 0;
                bitmap |= hasData ? FrameBitmap.Data : 0;
                // Example: SCN 5, RCN 0, no flags, no control elements and 3 data bytes give the
                // bitmap SLCN|Data, then the UInt16 5, a one-byte length of 3 and the 3 bytes.
                writer.WriteBitmap(bitmap);


                if (slcn)
                    writer.Write(frame.SCN);

                if (rlcn)
                    writer.Write(frame.RCN);

                if (hasFlags)
                    writer.Write((Byte)frame.Flags);

                // Control elements go out as one length-prefixed buffer, so the reader can take
                // the whole block before decoding it.
                if (hasCCI)
                    writer.WriteBuffer(SerializeControlElements(frame.ControlElements));

                if (hasData)
                {
                    DebugVerifier.Assert(frame.Data != null);
                    // DataOffset and DataLength select a slice of Data; only that slice is
                    // written, and the reader gets back just those bytes.
                    DebugVerifier.Assert((frame.DataOffset + frame.DataLength) <= frame.Data.Length);
                    writer.WriteBuffer(frame.Data, frame.DataOffset, frame.DataLength);
                }
            }
        }

        static Byte[] SerializeControlElements(IEnumerable<Object> arguments)
        {
            // Elements are written back to back with no count; the length of the enclosing buffer
            // marks where they end.
            using (var mswriter = new MemoryStream())
            using (var writer = new NetworkFrameWriter(mswriter, Encoding.UTF8, false))
            {
                foreach (var arg in arguments)
                    writer.WriteControlElement(arg);

                // Taken inside the using blocks, before the writer disposes the memory stream,
                // which it does not leave open.
                return mswriter.ToArray();
            }
        }
        static IEnumerable<Object> DeserializeControlElements(Byte[] buffer)
        {
            // Lazy: nothing is read until enumeration. Decoding stops when the buffer is used up,
            // and an element that runs past its end throws from the reader.
            using (var ms = new MemoryStream(buffer))
            using (var reader = new NetworkFrameReader(ms, Encoding.UTF8, false))
            {
                while (ms.Position < ms.Length)
                    yield return reader.ReadControlElement();
            }
        }
    }
}
