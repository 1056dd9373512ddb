/*
 * A segment whose bytes come from an in-memory array, handed out as pooled cache streams on
 * demand.
 */
using System;
using DORLERIA.Streams.Data;
using DORLERIA.Streams.Caching;
using System.IO;
using Common;
using Common.Segmentation;

namespace DORLERIA.Streams.Segments
{
    public class BufferSegment : DirectStreamSegment
    {
        public byte[] Buffer { get; }

        public override SegmentFormat Format { get; }
        public override long StreamOffset { get; }
        public override long StreamLength { get; }
        public override long ContentLength => this.StreamLength;

        /// <summary>
        /// StreamOffset is never assigned, so it stays 0. StreamLength and ContentLength both equal
        /// the array length, and a null buffer throws when its length is read.
        /// </summary>
        public BufferSegment(byte[] buffer, SegmentFormat format=SegmentFormat.Inline)
        {
            this.Buffer = buffer;
            this.StreamLength = buffer.Length;
            this.Format = format;
        }

        public override string ToString() => $"{this.GetType().Name}(#{ID:D4}, {StreamLength:X6})";

        public override Stream GetStream()
        {
            return CacheStreamManager.Instance.Allocate(Buffer);
        }

        /// <summary>
        /// Opens only the requested slice; the offset and length go straight to CacheStreamManager.
        /// </summary>
        public override Stream GetStream(long offset, long length)
        {
            return CacheStreamManager.Instance.Allocate(Buffer, offset, length);
        }
    }
}
