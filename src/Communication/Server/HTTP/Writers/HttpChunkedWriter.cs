/*
 * Copies a stream to an HTTP response using chunked transfer encoding, reading up to ChunkSize
 * bytes per chunk.
 */
using System.IO;
using System.Web;
using Common;

namespace Communication.Server.HTTP.Writers
{
    public class HttpChunkedWriter
    {
        protected long? ContentLength { get; private set; }

        public int ChunkSize = 16384;

        public HttpChunkedWriter()
        {

        }

        public HttpChunkedWriter WithContentLength(long? argument)
        {
            this.ContentLength = argument;
            return this;
        }

        public void Transfer(HttpResponseBase response, Stream content)
        {
            Stream output = response.OutputStream;
            // Added before any body bytes are written to the output stream.
            response.AddHeader("Transfer-Encoding", "chunked");

            byte[] data = new byte[ChunkSize];
            byte[] next;
            int count;

            // Each pass writes the byte count in hex, CRLF, the bytes, then CRLF, so a full
            // 16384-byte chunk is prefixed "4000". The final read of 0 writes "0\r\n\r\n", the
            // terminating chunk, and ends the loop.
            do
            {
                // read next chunk.
                count = content.Read(data, 0, data.Length);
                // write hexadecimal content size.
                next = (count.ToString("X") + "\r\n").ToUTF8();
                output.Write(next, 0, next.Length);
                // write actual content.
                output.Write(data, 0, count);
                // conclude content with a newline.
                output.Write("\r\n".ToUTF8(), 0, 2);
            }
            while (0 < count);
        }
    }
}
