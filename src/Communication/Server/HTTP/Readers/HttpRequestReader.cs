using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Communication.Exceptions;

namespace Communication.Server.HTTP.Readers
{
    /// <summary>
    /// Parses one request at a time from the bytes the connection receives: the header up to its
    /// blank line, then the content through the content reader the context starts. Bytes past the
    /// end of the request are left unread for the next one.
    /// </summary>

    public class HttpRequestReader : IDisposable
    {
        private enum ReaderState { Header, HeaderComplete, Content, ContentReady, Ended }

        private const int MaximumHeaderBytes = 64 * 1024;

        private readonly MemoryStream   _header = new MemoryStream();
        /// <summary>
        /// 0: none, 1: CR seen, 2: CR LF seen, 3: CR LF CR seen.
        /// </summary>
        private int                     _crlf;
        private ReaderState             _state;
        private HttpContentReader       _content;
        private string                  _text;
        private string[]                _lines;

        public bool IsReadPending       => _state == ReaderState.Header || _state == ReaderState.Content;
        public bool IsHeaderComplete    => _state == ReaderState.HeaderComplete;
        public bool IsContentReady      => _state == ReaderState.ContentReady;

        /// <summary>
        /// The request line, for example "GET /a?b=1 HTTP/1.1".
        /// </summary>
        public string Query             => _lines?.FirstOrDefault();
        public IEnumerable<string> HeaderLines => _lines?.Skip(1) ?? Enumerable.Empty<string>();
        public string HeaderText        => _text;
        public string DebugState        => _state.ToString();

        /// <summary>
        /// Consumes bytes of the current request and returns how many it took; zero when the
        /// request waits for the context (header complete, content ready or ended).
        /// </summary>
        public int ReadBytes(byte[] buffer, int offset, int count)
        {
            int j = offset, limit = offset + count;

            if (_state == ReaderState.Header)
            {
                while (j < limit && _state == ReaderState.Header)
                {
                    var b = buffer[j++];

                    // Blank lines before a request line are skipped.
                    if (_header.Length == 0 && (b == '\r' || b == '\n')) continue;

                    if (_header.Length >= MaximumHeaderBytes)
                        throw new HttpHeaderFormatException("E2388-03: HTTP request header exceeds " + MaximumHeaderBytes + " bytes.");

                    _header.WriteByte(b);

                    switch (_crlf)
                    {
                        case 0: _crlf = (b == '\r') ? 1 : 0; break;
                        case 1: _crlf = (b == '\n') ? 2 : (b == '\r') ? 1 : 0; break;
                        case 2: _crlf = (b == '\r') ? 3 : 0; break;
                        case 3: _crlf = 0; if (b == '\n') CompleteHeader(); break;
                    }
                }
            }
            else if (_state == ReaderState.Content)
            {
                while (j < limit && !_content.IsCompleted)
                    _content.ProcessData(buffer, ref j, limit - j);

                if (_content.IsCompleted)
                    _state = ReaderState.ContentReady;
            }

            return j - offset;
        }

        private void CompleteHeader()
        {
            _text = Encoding.UTF8.GetString(_header.GetBuffer(), 0, (int)_header.Length);
            _lines = _text.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            _state = ReaderState.HeaderComplete;
        }

        public void StartContent(HttpContentReader reader)
        {
            _content = reader;
            _state = reader.IsCompleted ? ReaderState.ContentReady : ReaderState.Content;
        }

        public void EndContent()
        {
            _state = ReaderState.Ended;
        }

        /// <summary>
        /// Makes the reader ready for the next request on the connection.
        /// </summary>
        public void Finish()
        {
            _header.SetLength(0);
            _crlf = 0;
            _content = null;
            _text = null;
            _lines = null;
            _state = ReaderState.Header;
        }

        public void Dispose()
        {
            _header.Dispose();
        }
    }
}
