using System;

namespace Communication.Client.WebSocket
{
    /// <summary>
    /// Bytes of web socket frames on their way: Length is what the buffer holds, Position how far
    /// into it the frame being worked on reaches.
    /// </summary>
    public abstract class WebSocketFrameBuffer : IDisposable
    {
        public abstract long Position { get; }

        public abstract long Length { get; }

        public abstract void Write(byte[] buffer, int offset, int count);

        public abstract void Dispose();
    }
}
