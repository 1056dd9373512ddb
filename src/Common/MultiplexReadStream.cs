using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Common
{
    /// <summary>
    /// A read-only, seekable reader of a multiplex stream source, over the whole content or a
    /// window of it. It registers with the source when made and unregisters when disposed.
    /// </summary>
    public class MultiplexReadStream : Stream
    {
        private readonly long _offset;
        private readonly long _length;
        private long _position;
        private bool _closed;

        public MultiplexReadStream(IMultiplexStreamSource parent) : this(parent, 0, -1)
        {
        }

        /// <param name="length">The window length; negative for all from offset on.</param>
        public MultiplexReadStream(IMultiplexStreamSource parent, long offset, long length)
        {
            Parent = parent;
            var total = parent.RegisterReader(this);
            _offset = offset;
            _length = length < 0 ? total - offset : Math.Min(length, total - offset);
        }

        public IMultiplexStreamSource Parent { get; }

        public override bool CanRead => !_closed;
        public override bool CanSeek => !_closed;
        public override bool CanWrite => false;
        public override long Length => _length;

        public override long Position
        {
            get => _position;
            set => _position = value < 0 ? throw new ArgumentOutOfRangeException(nameof(value)) : value;
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            var n = (int)Math.Min(count, _length - _position);
            if (n <= 0)
                return 0;
            n = Parent.ReadAcquiredStream(_offset + _position, buffer, offset, n);
            _position += n;
            return n;
        }

        public override async Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
        {
            if (!(Parent is IMultiplexStreamSourceAsync source))
                return Read(buffer, offset, count);
            var n = (int)Math.Min(count, _length - _position);
            if (n <= 0)
                return 0;
            n = await source.ReadAcquiredStreamAsync(_offset + _position, buffer, offset, n);
            _position += n;
            return n;
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            Position = origin == SeekOrigin.Begin ? offset : origin == SeekOrigin.Current ? _position + offset : _length + offset;
            return _position;
        }

        public override void Flush()
        {
        }

        public override void SetLength(long value) => throw new NotSupportedException();

        public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();

        protected override void Dispose(bool disposing)
        {
            if (!_closed)
            {
                _closed = true;
                Parent.UnRegisterReader(this);
            }
            base.Dispose(disposing);
        }
    }
}
