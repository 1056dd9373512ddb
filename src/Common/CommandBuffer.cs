using System;
using System.Text;

namespace Common
{
    /// <summary>
    /// The receive buffer of a line based protocol session: reads are done into its free space,
    /// then lines, or the content of a multi-line response up to its "." line, are taken from it.
    /// </summary>
    public class CommandBuffer
    {
        private int _rposition;
        private bool _atlinestart = true;

        public CommandBuffer(int size = 16384)
        {
            Buffer = new byte[size];
        }

        public byte[] Buffer { get; }

        /// <summary>
        /// Where the next received bytes go.
        /// </summary>
        public int WPosition { get; private set; }

        public bool DataAvailable => _rposition < WPosition;

        /// <summary>
        /// The free space to receive into; false when there is none.
        /// </summary>
        public bool GetBuffer(out int start, out int length)
        {
            if (0 < _rposition)
            {
                Array.Copy(Buffer, _rposition, Buffer, 0, WPosition - _rposition);
                WPosition -= _rposition;
                _rposition = 0;
            }
            start = WPosition;
            length = Buffer.Length - WPosition;
            return 0 < length;
        }

        /// <summary>
        /// Counts received bytes as data.
        /// </summary>
        public void CommitBytes(int count) => WPosition += count;

        /// <summary>
        /// The next complete line without its line end, or null when no complete line is there.
        /// </summary>
        public string ReadLine()
        {
            var end = Array.IndexOf(Buffer, (byte)'\n', _rposition, WPosition - _rposition);
            if (end < 0)
                return null;
            var length = end - _rposition;
            if (0 < length && Buffer[end - 1] == '\r')
                length--;
            var line = Encoding.UTF8.GetString(Buffer, _rposition, length);
            _rposition = end + 1;
            return line;
        }

        /// <summary>
        /// Copies content of a multi-line response: at most len bytes, which len then holds the
        /// count of. The closing "." line is taken but not copied; unless keepstuffing, the dot put
        /// before a content line that starts with a dot is removed.
        /// </summary>
        /// <returns>True when the closing line was reached.</returns>
        public bool ReadContent(byte[] buffer, int offset, ref int len, bool keepstuffing)
        {
            int copied = 0;
            while (copied < len && _rposition < WPosition)
            {
                if (_atlinestart && Buffer[_rposition] == '.')
                {
                    var available = WPosition - _rposition;
                    if (available < 2 || (Buffer[_rposition + 1] == '\r' && available < 3))
                        break;
                    var closing = Buffer[_rposition + 1] == '\n' ? 2 : (Buffer[_rposition + 1] == '\r' && Buffer[_rposition + 2] == '\n') ? 3 : 0;
                    if (0 < closing)
                    {
                        _rposition += closing;
                        len = copied;
                        return true;
                    }
                    if (!keepstuffing)
                        _rposition++;
                }
                _atlinestart = false;
                var n = 0;
                while (_rposition + n < WPosition && copied + n < len)
                {
                    if (Buffer[_rposition + n++] == '\n')
                    {
                        _atlinestart = true;
                        break;
                    }
                }
                Array.Copy(Buffer, _rposition, buffer, offset + copied, n);
                _rposition += n;
                copied += n;
            }
            len = copied;
            return false;
        }
    }
}
