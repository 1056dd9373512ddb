/*
 * Reads the binary format of the monitoring data using UTF-8 strings, with extra readers for
 * bitmaps, enum flags, tags and counted lists.
 */
using System.Collections.Generic;
using System.IO;
using System;
using System.Text;
using Common;

namespace MIF.Serialization
{
    public class MIReader : BinaryReader
    {
        public MIReader(Stream input, bool leaveOpen) 
            : base(input, Encoding.UTF8, leaveOpen)
        {
        }

        public MIBitmap ReadBitmap()
        {
            byte b;

            List<byte> bytes = new List<byte>();

            // A bitmap is a run of bytes where the high bit 0x80 means another byte follows, so a
            // single byte of 0x05 ends the read.
            do
            {
                b = ReadByte();
                bytes.Add(b);
            } 
            while ((b & 0x80) != 0);

            return new MIBitmap(bytes);
        }

        public T ReadFlags<T>() where T : Enum
        {
            var value = Read7BitEncodedInt();
            // The value is read as a 7-bit encoded integer and cast to the enum whether or not it
            // names a defined member.
            return (T)Enum.ToObject(typeof(T), value);
        }

        public int ReadTag() => Read7BitEncodedInt();

        public List<T> ReadList<T>(Func<MIReader, T> es)
        {
            var result = new List<T>();

            // The count is a fixed 4-byte integer, not 7-bit encoded, and the element reader is
            // called that many times.
            var length = ReadInt32();

            for (int i=0; i<length; i++)
                result.Add(es(this));

            return result;
        }

        public List<string> ReadStringList()
        {
            var  length = ReadInt32();
            var values = new List<string>();

            // Each string uses BinaryReader's own length prefix; a zero or negative count yields
            // an empty list.
            while (0 < length--)
                values.Add(base.ReadString());

            return values;
        }
    }
}
