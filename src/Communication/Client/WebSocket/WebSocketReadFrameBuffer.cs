using System;
using System.IO;

namespace Communication.Client.WebSocket
{
    /// <summary>
    /// Collects received bytes and decodes RFC 6455 frames from them: once a frame's header and
    /// whole payload are in, its payload is read unmasked, and ClearFrame drops the frame so the
    /// next one can be decoded.
    /// </summary>
    public class WebSocketReadFrameBuffer : WebSocketFrameBuffer
    {
        private MemoryStream            _data = new MemoryStream();
        private WebSocketFrameHeader    _frame;
        private long                    _payloadread;

        /// <summary>
        /// True when a whole frame, header and payload, has been received.
        /// </summary>
        public bool IsFrameComplete => (_frame ?? (_frame = DecodeHeader())) != null && _frame.Limit <= _data.Length;

        public WebSocketFrameHeader CurrentFrame => IsFrameComplete ? _frame : null;

        /// <summary>
        /// True when the current frame's payload has been read to its end.
        /// </summary>
        public bool IsAtEof => IsFrameComplete && _payloadread == _frame.PayloadLength;

        /// <summary>
        /// The end of the current frame's payload read so far.
        /// </summary>
        public override long Position => (_frame == null) ? 0 : _frame.PayloadOffset + _payloadread;

        public override long Length => _data.Length;

        public override void Write(byte[] buffer, int offset, int count)
        {
            _data.Position = _data.Length;
            _data.Write(buffer, offset, count);
        }

        /// <summary>
        /// Copies unread payload bytes of the current frame, unmasked; zero at its end.
        /// </summary>
        public int Read(byte[] buffer, int offset, int count)
        {
            if (!IsFrameComplete) throw new InvalidOperationException("E4556-20: web-socket frame incomplete.");

            var n = (int)Math.Min(count, _frame.PayloadLength - _payloadread);
            var data = _data.GetBuffer();
            for (int i = 0; i < n; i++, _payloadread++)
            {
                var b = data[_frame.PayloadOffset + _payloadread];
                buffer[offset + i] = _frame.IsMasked ? (byte)(b ^ _frame.MaskingKey[_payloadread % 4]) : b;
            }
            return n;
        }

        /// <summary>
        /// The rest of the current frame's payload.
        /// </summary>
        public byte[] ReadContent()
        {
            var result = new byte[IsFrameComplete ? _frame.PayloadLength - _payloadread : 0];
            Read(result, 0, result.Length);
            return result;
        }

        /// <summary>
        /// Drops the current frame; bytes of the following frames stay.
        /// </summary>
        public void ClearFrame()
        {
            if (!IsFrameComplete) return;

            var rest = new MemoryStream();
            rest.Write(_data.GetBuffer(), (int)_frame.Limit, (int)(_data.Length - _frame.Limit));
            _data.Dispose();
            _data = rest;
            _frame = null;
            _payloadread = 0;
        }

        /// <summary>
        /// The header at the start of the buffer; null while not all of it is in.
        /// </summary>
        private WebSocketFrameHeader DecodeHeader()
        {
            var data = _data.GetBuffer();
            var length = _data.Length;
            if (length < 2) return null;

            var header = new WebSocketFrameHeader
            {
                IsFinal = (data[0] & 0x80) != 0,
                Code = (WebSocketCode)(data[0] & 0x0F),
                IsMasked = (data[1] & 0x80) != 0,
            };

            int position = 2;
            long payload = data[1] & 0x7F;
            int extra = (payload == 126) ? 2 : (payload == 127) ? 8 : 0;
            if (length < position + extra) return null;
            if (extra > 0)
            {
                payload = 0;
                for (int i = 0; i < extra; i++) payload = (payload << 8) | data[position++];
            }

            if (header.IsMasked)
            {
                if (length < position + 4) return null;
                header.MaskingKey = new byte[4];
                Array.Copy(data, position, header.MaskingKey, 0, 4);
                position += 4;
            }

            header.PayloadLength = payload;
            header.PayloadOffset = position;
            return header;
        }

        public override void Dispose() => _data.Dispose();
    }
}
