using Communication.Server.HTTP.Implementation;
using System;
using System.Globalization;
using System.Text;

namespace Communication.Server.HTTP.Readers
{
    /// <summary>
    /// Support chunked data processing. This class tracks the per-chunk reading
    /// to resume processing in the event that it suspends broken into smaller
    /// pieces.
    /// </summary>
    /// <remarks>
    /// When a read completes, the caller computes the remaining data in the per-stream
    /// read buffer and calls ProcessData() with the length of the available data.
    /// </remarks>
    internal class ChunkedReader : HttpContentReader
    {
        /// <summary>
        /// Tracks the processing state for a chunk.
        /// </summary>
        private enum ChunkedState
        {
            /// <summary>
            /// States follow the chunk syntax: hex length, CRLF, data, CRLF, and after a zero chunk
            /// the final CRLF.
            /// </summary>
            lengthprefix, separator11, separator12, data, separator22,
            separator21, trailer, separator31, separator32, completed
        }

        private int _headerPosition;
        /// <summary>
        /// Holds the hex length text; longer than 256 bytes throws.
        /// </summary>
        private byte[] _header = new byte[256];
        private ChunkedState _chunkstate;
        private long _chunklength;
        private long _chunkremaining;
        private HttpLocalRequest _request;
        private bool _terminated;

        /// <summary>
        /// Creates a reader that passes the chunk data to the indicated request.
        /// </summary>
        /// <param name="request">The request receiving the content.</param>
        public ChunkedReader(HttpLocalRequest request)
        {
            _request = request;
        }

        private void Trace(string format, params object[] args)
        {
        }
        private void SetState(ChunkedState newstate)
        {
            if (_chunkstate != newstate)
            {
                Trace("{0} -> {1}", _chunkstate, newstate);
                _chunkstate = newstate;
            }
        }

        /// <summary>
        /// Receives input buffer and data length to process the data from the input buffer.
        /// </summary>
        /// <remarks>
        /// At the end of data from the input buffer before the end of the chunk, required processing
        /// is simply too small for processing and cannot produce the desired result. In such a case,
        /// the processing will be suspended and state maintenance will occur for this repetition when
        /// processing resumes.
        /// </remarks>
        /// <param name="buffer">Bytes.</param>
        /// <param name="j">Offset.</param>
        /// <param name="bytes">Length.</param>
        public override void ProcessData(byte[] buffer, ref int j, int bytes)
        {
            // Local copy of the maximum position within the buffer not to be exceeded.
            int limit = j + bytes;
            
            if (_chunkstate == ChunkedState.lengthprefix)
            {
                // Allow for a line's space.
                uint b = buffer[j++];
                if (b == '\x0d')
                {
                    string text = Encoding.UTF8.GetString(_header, 0, _headerPosition);
                    // Text that fails to parse gives zero, which is then treated as the
                    // terminating chunk. A length such as "1a" is 26 bytes.
                    Int64.TryParse(text, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out _chunkremaining);
                    _chunklength = _chunkremaining;
                    Trace("starting chunk {0}", _chunklength);
                    SetState(ChunkedState.separator11);
                }
                else
                {
                    if (_headerPosition >= _header.Length)
                        throw new Exception("chunked header length exceeded (1).");
                    _header[_headerPosition++] = (byte)b;
                }
            }
            else if (_chunkstate == ChunkedState.separator11)
            {
                uint b = buffer[j++];
                if (b == '\x0a')
                {
                    if (0 < _chunklength)
                        SetState(ChunkedState.data);
                    else
                    {
                        // A zero-length chunk ends the body; the next CRLF leads to completion.
                        _terminated = true;
                        SetState(ChunkedState.separator21);
                    }
                }
                else
                    throw new Exception("unexpected characted in chunked header (2).");
            }
            else if (_chunkstate == ChunkedState.data)
            {
                int minresult = limit - j;
                // Copies what is available up to the chunk's end, e.g. 100 bytes left with a
                // 40-byte chunk remainder copies 40.
                if (minresult > _chunkremaining)
                    minresult = (int)_chunkremaining;
                Trace("read {0} ...", minresult);
                _request.ProcessContent(buffer, j, minresult);
                j += minresult;
                _chunkremaining -= minresult;
                if (_chunkremaining == 0)
                {
                    SetState(ChunkedState.separator21);
                }
            }
            else if (_chunkstate == ChunkedState.separator21)
            {
                uint b = buffer[j++];
                if (b == '\x0d')
                {
                    // After data the CRLF leads to the next length prefix; after the last chunk it
                    // leads to completion.
                    if (!_terminated)
                        SetState(ChunkedState.separator22);
                    else
                        SetState(ChunkedState.separator32);
                }
                else
                    throw new Exception("unexpected characted in chunked header (3).");
            }
            else if (_chunkstate == ChunkedState.separator22)
            {
                uint b = buffer[j++];
                if (b == '\x0a')
                {
                    // Clears the length text for the next chunk.
                    _headerPosition = 0;
                    _chunkremaining = 0;
                    SetState(ChunkedState.lengthprefix);
                }
                else
                    throw new Exception("unexpected characted in chunked header (4).");
            }
            else if (_chunkstate == ChunkedState.separator31)
            {
                uint b = buffer[j++];
                if (b == '\x0d')
                    SetState(ChunkedState.separator32);
                else
                    throw new Exception("unexpected characted in chunked header (3).");
            }
            else if (_chunkstate == ChunkedState.separator32)
            {
                uint b = buffer[j++];
                // Any other byte here is consumed without changing state.
                if (b == '\x0a')
                    SetState(ChunkedState.completed);
            }
        }

        public override bool IsCompleted => (_chunkstate == ChunkedState.completed);
    }
}
