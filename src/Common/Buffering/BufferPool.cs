using System.Collections.Generic;
using System.Linq;

namespace Common.Buffering
{
    /// <summary>
    /// Hands out byte arrays and takes them back for reuse. A buffer comes back with the exact
    /// length asked for; released buffers are kept by length. The tag tells what a buffer in use
    /// was taken for.
    /// </summary>
    public class BufferPool
    {
        public static BufferPool Instance { get; } = new BufferPool();

        private readonly object _syncroot = new object();
        private readonly Dictionary<int, Stack<byte[]>> _free = new Dictionary<int, Stack<byte[]>>();
        private readonly Dictionary<byte[], string> _active = new Dictionary<byte[], string>();
        private int _bytesused;
        private int _bytesactive;

        /// <summary>
        /// Bytes of all buffers the pool has made, in use or kept for reuse.
        /// </summary>
        public int BytesUsed { get { lock (_syncroot) return _bytesused; } }

        /// <summary>
        /// Bytes of the buffers in use.
        /// </summary>
        public int BytesActive { get { lock (_syncroot) return _bytesactive; } }

        /// <summary>
        /// The tags of the buffers in use.
        /// </summary>
        public IEnumerable<string> Tags { get { lock (_syncroot) return _active.Values.ToList(); } }

        public byte[] Allocate(long size, string tag = null)
        {
            var length = checked((int)size);
            lock (_syncroot)
            {
                byte[] buffer;
                if (_free.TryGetValue(length, out var stack) && stack.Count > 0)
                    buffer = stack.Pop();
                else
                {
                    buffer = new byte[length];
                    _bytesused += length;
                }
                _active[buffer] = tag;
                _bytesactive += length;
                return buffer;
            }
        }

        /// <summary>
        /// Takes a buffer back; a null or unknown buffer is ignored.
        /// </summary>
        public void Release(byte[] buffer)
        {
            if (buffer == null)
                return;
            lock (_syncroot)
            {
                if (!_active.Remove(buffer))
                    return;
                _bytesactive -= buffer.Length;
                if (!_free.TryGetValue(buffer.Length, out var stack))
                    _free[buffer.Length] = stack = new Stack<byte[]>();
                stack.Push(buffer);
            }
        }
    }
}
