/*
 * Wraps another segment and passes through its lengths, offset, compression and protection
 * unchanged, replacing only the format with the one given, which defaults to Undefined.
 */
using Common;

using DORLERIA.Streams.Data;

namespace DORLERIA.Streams.Segments 
{
    /// <summary>
    /// streamable segment that performs optional re-formatting on top
    /// of an input stream segment.
    /// </summary>
    public class ReformatSegment : StreamSegment 
    {
        public StreamSegment BaseSegment
            { get; }

        public override long ContentLength => BaseSegment.ContentLength;
        public override CompressionMethod Compression => BaseSegment.Compression;
        public override SegmentFormat Format { get; }
        public override ProtectionParameters Protection => BaseSegment.Protection;
        public override long StreamLength => BaseSegment.StreamLength;
        public override long StreamOffset => BaseSegment.StreamOffset;

        public ReformatSegment(
            StreamSegment               other,
            SegmentFormat               format = SegmentFormat.Undefined
            ) 
        {
            // The wrapped segment is read on every property access, so changes to it show through
            // this wrapper.
            BaseSegment = other;
            Format = format;
        }

        public override string ToString()
            => $"{GetType().Name}({BaseSegment})";
    }
}
