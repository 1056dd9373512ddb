/*
 * Binary building blocks for locator serialization. The two bitmap types map ElementCode and
 * SegmentCode values to bit positions in a FlagsBitmap, marking which optional fields follow. The
 * reader and writer use UTF-8 and leave the underlying stream open. Buffers are written as a 7-bit
 * encoded length followed by the bytes, and integers use IntegerEncoding's variable-length form.
 */
using DORLERIA.Streams.Abstract;
using System.Collections.Generic;
using DORLERIA.Streams.Data;
using DORLERIA.Streams.Segments;
using System;
using System.IO;
using System.Text;
using Common;

namespace DORLERIA.Streams.Serialization
{
    internal class ElementBitmap : FlagsBitmap
    {
        public ElementBitmap() { }
        public ElementBitmap(IEnumerable<byte> list) : base(list) { }

        public bool this[ElementCode index]
        {
            get => GetBit((int)index);
            set => SetBit((int)index, value);
        }
    }

    internal class SegmentBitmap : FlagsBitmap
    {
        public SegmentBitmap() { }
        public SegmentBitmap(IEnumerable<byte> list) : base(list) { }

        public bool this[SegmentCode index]
        {
            get => GetBit((int)index);
            set => SetBit((int)index, value);
        }
    }

    public class SerializationReader : BinaryReader
    {
        public SerializationReader(Stream stream) : base(stream, Encoding.UTF8, true)
        {
        }

        public byte[]       ReadBuffer()
        {
            var length = Read7BitEncodedInt();

            // On a seekable stream, a length larger than what remains is cut down to the remaining
            // bytes, so a corrupt prefix cannot force a large allocation. ReadBytes may still
            // return fewer bytes at end of stream.
            if (0 < length && BaseStream.CanSeek)
                length = (int)Math.Min(length, Math.Max(0L, BaseStream.Length - BaseStream.Position));

            return ReadBytes(length);
        }
        public long         ReadVarInteger()    => IntegerEncoding
                                                    .Decode(()=>ReadByte());
        public DateTime     ReadDateTime()      => new DateTime(ReadInt64(), DateTimeKind.Utc);
    }

    public class SerializationWriter : BinaryWriter
    {
        public SerializationWriter(Stream output) : base(output, Encoding.UTF8, true)
        {
        }

        public void WriteBuffer(byte[] argument)
        {
            this.Write7BitEncodedInt(argument.Length);
            this.Write(argument, 0, argument.Length);
        }

        public void WriteVarInteger(long value)
        {
            // A scratch buffer that the encoder fills; Encode returns how many of its bytes were
            // used.
            var buffer = new byte[12];
            int size = IntegerEncoding.Encode(value, buffer);

            Write(buffer, 0, size);
        }

        /// <summary>
        /// Only the ticks are written, and ReadDateTime always marks the result as UTC.
        /// </summary>
        public void WriteDateTime(DateTime argument) => Write(argument.Ticks);
    }
}
