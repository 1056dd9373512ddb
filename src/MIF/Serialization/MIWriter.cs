using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace MIF.Serialization
{
    /// <summary>
    /// Writes what MIReader reads: bitmaps, 7-bit encoded flags and tags, and lists with a
    /// four-byte count.
    /// </summary>
    public class MIWriter : BinaryWriter
    {
        public MIWriter(Stream output, bool leaveOpen)
            : base(output, Encoding.UTF8, leaveOpen)
        {
        }

        /// <summary>
        /// An empty bitmap is written as one zero byte, since the reader always reads one.
        /// </summary>
        public void WriteBitmap(MIBitmap bitmap)
        {
            var bytes = bitmap.GetBytes();
            Write(0 < bytes.Length ? bytes : new byte[1]);
        }

        public void WriteFlags<T>(T value) where T : Enum => Write7BitEncodedInt(Convert.ToInt32(value));

        public void WriteTag(int tag) => Write7BitEncodedInt(tag);

        public void WriteList<T>(ICollection<T> items, Action<MIWriter, T> es)
        {
            Write(items.Count);

            foreach (var item in items)
                es(this, item);
        }

        public void WriteStringList(ICollection<string> values)
        {
            Write(values.Count);

            foreach (var value in values)
                Write(value);
        }
    }
}
