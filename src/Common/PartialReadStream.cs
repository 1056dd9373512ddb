using System;
using System.IO;

namespace Common
{
    /// <summary>
    /// Reads at most the given number of bytes of a stream from its current position; disposing
    /// it leaves the stream open.
    /// </summary>
    public class PartialReadStream : Stream
    {
        private readonly Stream _stream;
        private long _remaining;

        public PartialReadStream(Stream stream, long length)
        {
            _stream = stream ?? throw new ArgumentNullException(nameof(stream));
            _remaining = length;
            Length = length;
            BasePosition = stream.CanSeek ? stream.Position : 0;
        }

        /// <summary>
        /// The position of the stream where this view begins.
        /// </summary>
        public long BasePosition { get; }

        public override bool CanRead => true;
        public override bool CanSeek => false;
        public override bool CanWrite => false;
        public override long Length { get; }
        public override long Position { get => Length - _remaining; set => throw new NotSupportedException(); }

        public override int Read(byte[] buffer, int offset, int count)
        {
            var n = _stream.Read(buffer, offset, (int)Math.Min(count, _remaining));
            _remaining -= n;
            return n;
        }

        public override void Flush() { }
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
        public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();
    }
}
