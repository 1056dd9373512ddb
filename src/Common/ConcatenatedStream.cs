using System;
using System.IO;

namespace Common
{
    /// <summary>
    /// A read-only stream that reads each of its streams to its end in turn; the streams stay
    /// their owners' to dispose.
    /// </summary>
    public class ConcatenatedStream : Stream
    {
        private readonly Stream[] _streams;
        private int _current;

        public ConcatenatedStream(params Stream[] streams)
        {
            _streams = streams;
        }

        public override bool CanRead => true;
        public override bool CanSeek => false;
        public override bool CanWrite => false;
        public override long Length => throw new NotSupportedException();

        public override long Position
        {
            get => throw new NotSupportedException();
            set => throw new NotSupportedException();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            while (_current < _streams.Length)
            {
                var n = _streams[_current].Read(buffer, offset, count);
                if (n > 0 || count == 0)
                    return n;
                _current++;
            }
            return 0;
        }

        public override void Flush()
        {
        }

        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
        public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();
    }
}
