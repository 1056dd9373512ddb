/*
 * Describes a fixed byte range of a base stream and opens readers over it through a multiplex
 * stream source that is created on first use. Content starts at the segment start and is as long
 * as the segment. Positions given to GetStream are therefore relative to StreamOffset.
 */
using System;
using System.IO;

using Common;

using DORLERIA.Streams.Data;

namespace DORLERIA.Streams.Segments 
{
    /// <summary>
    /// stream segment with static and fixed format properties.
    /// </summary>
    internal class StaticSegment : DirectStreamSegment 
    {
        protected readonly Lazy<MultiplexStreamSourceAsync> _multiplexsource;

        protected Stream BaseStream { get; }

        public override long StreamOffset { get; }
        public override long StreamLength { get; }

        public override long ContentOffset => 0;
        public override long ContentLength => StreamLength;

        public override SegmentFormat Format { get; } 

        protected MultiplexStreamSourceAsync StreamSource 
            => _multiplexsource.Value;

        public StaticSegment(
            Stream                      basestream,
            long                        offset,
            long                        length,
            SegmentFormat               format = SegmentFormat.Undefined
            ) 
        {
            BaseStream = basestream;
            StreamOffset = offset;
            StreamLength = length;

            Format = format;

            // The base stream is handed to the source with leaveOpen false, and the source is not
            // built until the first GetStream call reads StreamSource.
            _multiplexsource = new Lazy<MultiplexStreamSourceAsync>(() => new MultiplexStreamSourceAsync(basestream, leaveOpen: false));
        }

        public override string ToString()
            => $"{GetType().Name}({Format}, {StreamOffset:X6}..{(StreamOffset + StreamLength):X6})";
            
        public override Stream GetStream()
            => StreamSource.OpenReader(StreamOffset + ContentOffset, StreamLength);

        /// <summary>
        /// Offset and length are not checked against StreamLength; with StreamOffset 0x100,
        /// GetStream(0x10, 0x20) opens 0x20 bytes starting at 0x110.
        /// </summary>
        public override Stream GetStream(long offset, long length)
            => StreamSource.OpenReader(StreamOffset + ContentOffset + offset, length);
        }
}
