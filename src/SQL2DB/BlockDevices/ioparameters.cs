/*
 * Describes one transfer: a file offset and length, and either a managed array with an offset or a
 * native pointer. Each of the first two constructors sets only one buffer kind and leaves the
 * other at null or IntPtr.Zero.
 */
namespace SQL2DB.BlockDevices
{
    using System;

    public class IOParameters
    {
        public readonly IntPtr BufferPtr;
        public readonly byte[] Buffer;
        public readonly Int32 BufferOffset;
        public readonly Int64 FileOffset;
        public readonly Int32 Length;


        public IOParameters(
            Int64 fileoffset,
            Int32 length,
            byte[] buffer,
            Int32 bufferoffset)
        {
            this.FileOffset = fileoffset;
            this.BufferOffset = bufferoffset;
            this.Buffer = buffer;
            this.Length = length;
        }

        public IOParameters(
            Int64 fileoffset,
            Int32 length,
            IntPtr buffer,
            Int32 bufferoffset)
        {
            this.FileOffset = fileoffset;
            this.BufferOffset = bufferoffset;
            this.BufferPtr = buffer;
            this.Length = length;
        }

        /// <summary>
        /// Describes part of a larger request. Both buffer references are copied from higher, and
        /// the caller supplies the new file offset, length and buffer offset. For example, with
        /// higher at file offset 1000 and buffer offset 0, a piece at 1200 needs a buffer offset of
        /// 200.
        /// </summary>
        public IOParameters(
            IOParameters higher,
            Int64 fileoffset,
            Int32 length,
            Int32 offset)
        {
            this.BufferPtr = higher.BufferPtr;
            this.Buffer = higher.Buffer;
            this.Length = length;
            this.FileOffset = fileoffset;
            this.BufferOffset = offset;
        }
    }
}
