using System;
using System.IO;

namespace Common
{
    /// <summary>
    /// A read-only, forward-only view of the next length bytes of a source stream. Reading stops
    /// at that length; disposing leaves the source open where the reading stopped.
    /// </summary>
    public class PartialReadStream : Stream
    {
        private readonly Stream _source;
        private readonly long _length;
        private long _position;

        public PartialReadStream(Stream source, long length)
        {
            _source = source ?? throw new ArgumentNullException(nameof(source));
            _length = length;
            BasePosition = source.CanSeek ? source.Position : 0;
        }

        /// <summary>
        /// The position of the source where this view begins.
        /// </summary>
        public long BasePosition { get; }

        public override bool CanRead => true;
        public override bool CanSeek => false;
        public override bool CanWrite => false;
        public override long Length => _length;

        public override long Position
        {
            get => _position;
            set => throw new NotSupportedException();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            var n = (int)Math.Min(count, _length - _position);
            if (n <= 0)
                return 0;
            n = _source.Read(buffer, offset, n);
            _position += n;
            return n;
        }

        public override void Flush()
        {
        }

        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
        public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();
    }
}
