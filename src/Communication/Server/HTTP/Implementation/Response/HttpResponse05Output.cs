/*
 * Gives the response a lazily created write stream and routes string and byte writes through it,
 * with strings encoded as UTF-8.
 */
namespace Communication.Server.HTTP.Implementation.Response
{
    using System;
    using System.IO;
    using Common;
    using Abstract;

    public abstract class HttpResponse05Output : HttpResponse04Content
    {
        //= Fields

        private readonly Lazy<HttpResponseWriteStream>      _outputstream;

        //= Properties

        public sealed override Stream OutputStream => _outputstream.Value;

        //= Construction

        public HttpResponse05Output()
        {
            // The stream is built on first OutputStream access and reused for the rest of the
            // response.
            _outputstream = new Lazy<HttpResponseWriteStream>(this.AcquireOutputStream);
        }

        //= Acquire Members

        private HttpResponseWriteStream AcquireOutputStream()
        {
            return new HttpResponseWriteStream(this);
        }

        //= Synchronous Writing

        public sealed override void Write(string s)
        {
            this.OutputStream.Write(s.ToUTF8());
        }

        public sealed override void BinaryWrite(byte[] buffer)
        {
            this.OutputStream.Write(buffer);
        }
    }
}
