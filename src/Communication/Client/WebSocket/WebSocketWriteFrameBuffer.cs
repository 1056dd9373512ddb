using System;
using System.IO;
using System.Security.Cryptography;

namespace Communication.Client.WebSocket
{
    /// <summary>
    /// Collects payload to send and encodes it as one final RFC 6455 frame. A client masks its
    /// frames with a fresh random key each; a server does not.
    /// </summary>
    public class WebSocketWriteFrameBuffer : WebSocketFrameBuffer
    {
        private readonly bool           _masked;
        private readonly MemoryStream   _payload = new MemoryStream();
        private readonly RandomNumberGenerator _random = RandomNumberGenerator.Create();

        public WebSocketWriteFrameBuffer(bool masked)
        {
            _masked = masked;
        }

        /// <summary>
        /// Payload bytes waiting to be sent.
        /// </summary>
        public override long Length => _payload.Length;

        public override long Position => _payload.Position;

        public override void Write(byte[] buffer, int offset, int count) => _payload.Write(buffer, offset, count);

        /// <summary>
        /// The frame of all payload written so far; the buffer is empty afterwards.
        /// </summary>
        public ArraySegment<byte> PrepareToSend(WebSocketCode code)
        {
            var length = _payload.Length;
            var frame = new MemoryStream();

            frame.WriteByte((byte)(0x80 | (byte)code));

            var maskbit = _masked ? 0x80 : 0;
            if (length < 126)
                frame.WriteByte((byte)(maskbit | (int)length));
            else if (length <= ushort.MaxValue)
            {
                frame.WriteByte((byte)(maskbit | 126));
                for (int shift = 8; shift >= 0; shift -= 8) frame.WriteByte((byte)(length >> shift));
            }
            else
            {
                frame.WriteByte((byte)(maskbit | 127));
                for (int shift = 56; shift >= 0; shift -= 8) frame.WriteByte((byte)(length >> shift));
            }

            var payload = _payload.ToArray();
            if (_masked)
            {
                var key = new byte[4];
                _random.GetBytes(key);
                frame.Write(key, 0, 4);
                for (int i = 0; i < payload.Length; i++) payload[i] ^= key[i % 4];
            }
            frame.Write(payload, 0, payload.Length);

            _payload.SetLength(0);
            return new ArraySegment<byte>(frame.GetBuffer(), 0, (int)frame.Length);
        }

        public override void Dispose()
        {
            _payload.Dispose();
            _random.Dispose();
        }
    }
}
