using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Common
{
    /// <summary>
    /// Shares one seekable base stream among readers: each read positions the base stream under a
    /// lock. Disposing closes the base stream unless leaveOpen was given.
    /// </summary>
    public class MultiplexStreamSourceAsync : IMultiplexStreamSource, IMultiplexStreamSourceAsync, IDisposable
    {
        private readonly Stream _base;
        private readonly bool _leaveopen;
        private readonly SemaphoreSlim _lock = new SemaphoreSlim(1, 1);

        public MultiplexStreamSourceAsync(Stream basestream, bool leaveOpen)
        {
            _base = basestream;
            _leaveopen = leaveOpen;
        }

        /// <summary>
        /// A reader of length bytes from offset on.
        /// </summary>
        public Stream OpenReader(long offset, long length) => new MultiplexReadStream(this, offset, length);

        public long RegisterReader(MultiplexReadStream reader) => _base.Length;

        public void UnRegisterReader(MultiplexReadStream reader)
        {
        }

        public int ReadAcquiredStream(long position, byte[] buffer, int offset, int count)
        {
            _lock.Wait();
            try
            {
                _base.Position = position;
                return _base.Read(buffer, offset, count);
            }
            finally
            {
                _lock.Release();
            }
        }

        public async Task<int> ReadAcquiredStreamAsync(long position, byte[] buffer, int offset, int count)
        {
            await _lock.WaitAsync();
            try
            {
                _base.Position = position;
                return await _base.ReadAsync(buffer, offset, count);
            }
            finally
            {
                _lock.Release();
            }
        }

        public void Dispose()
        {
            if (!_leaveopen)
                _base.Dispose();
        }
    }
}
