/*
 * Holds the response's header collection and accepts new headers only while the current state
 * allows header writing (Initial or ContentBuffering); in any other state it throws. A
 * Content-Length header is not stored with the others; its value is parsed into
 * ExplicitContentLength.
 */
using Communication.Server.HTTP.Abstract;
using Common;
using System;
using System.Collections.Specialized;
using System.Web;

namespace Communication.Server.HTTP.Implementation.Response
{
    /// <summary>
    /// Base class for HTTP responses that need to be sent back as an answer to HTTP
    /// request from server. 
    /// </summary>
    public abstract class HttpResponse02Header : HttpResponse01State
    {
        private readonly NameValueCollection _headers;

        protected long? ExplicitContentLength { get; private set; }

        public sealed override NameValueCollection Headers => _headers;

        public override string RedirectLocation
        {
            get
            {
                return _headers["Location"];
            }
            set
            {
                // Uses the indexer, so it replaces any earlier Location value rather than adding a
                // second one.
                _headers["Location"] = value;
            }
        }

        public HttpResponse02Header()
        {
            _headers = new NameValueCollection();
        }

        public override void AddHeader(string name, string value)
        {
            lock (StateLock)
            {
                if (State is IAllowHeaderWriting)
                {
                    // The name is lowered before matching, so "Content-Length" and
                    // "CONTENT-LENGTH" both take the content-length path. Any other name is
                    // appended, and NameValueCollection.Add keeps earlier values for the same
                    // name.
                    switch (name.ToLower())
                    {
                        case "content-length":
                            {
                                AddContentLengthHeader(value);
                                break;
                            }
                        default:
                            {
                                _headers.Add(name, value);
                                break;
                            }
                    }
                }
                else
                {
                    throw new InvalidOperationException("E3153-01: HTTP response header cannot be added in state [" + State + "].");
                }
            }
        }

        private void AddContentLengthHeader(string value)
        {
            // "1024" sets ExplicitContentLength to 1024. "abc" fails to parse and raises
            // ArgumentException, leaving any earlier value unchanged.
            if (long.TryParse(value, out var length))
            {
                ExplicitContentLength = length;
            }
            else
            {
                throw new ArgumentException("E2269-04: HTTP response content-length malformed.");
            }
        }
    }
}
