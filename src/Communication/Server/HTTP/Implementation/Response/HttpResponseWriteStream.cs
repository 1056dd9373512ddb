namespace Communication.Server.HTTP.Implementation.Response
{
    using System;
    using System.IO;
    using Abstract;

    /// <summary>
    /// Write-only stream over a response's content: every write is handed to the response's state
    /// machine and returns once it has been taken.
    /// </summary>
    public class HttpResponseWriteStream : Stream
    {
        //= Fields

        private readonly IHttpResponseToWriteStream _response;
        private long _written;

        //= Construction

        internal HttpResponseWriteStream(IHttpResponseToWriteStream response)
        {
            _response = response;
        }

        //= Properties

        public override bool CanRead => false;
        public override bool CanSeek => false;
        public override bool CanWrite => true;
        public override long Length => _written;
        public override long Position { get => _written; set => throw new NotSupportedException(); }

        //= Writing

        public override void Write(byte[] buffer, int offset, int count)
        {
            if (count <= 0) return;
            _response.WriteContent(buffer, offset, count);
            _written += count;
        }

        /// <summary>
        /// Content goes to the response as it is written, so there is nothing to flush.
        /// </summary>
        public override void Flush() { }

        public override int Read(byte[] buffer, int offset, int count) => throw new NotSupportedException();
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
    }
}
