/*
 * Builds the response body and hands it to the connection as a status line, headers and content.
 * Handler writes (WriteContentEvent) are appended to a MemoryStream; when WriteFinishEvent arrives
 * the response becomes either empty, fully buffered with a Content-Length, or, if the buffer grew
 * past DefaultChunkSize with buffering off and chunking supported, it has already switched to
 * chunked transfer and asked the context to start sending. The connection pulls bytes with
 * ReadHeaderEvent and ReadContentEvent. In chunked mode writer and reader throttle each other
 * through one parked write and one parked read, each released by requeuing it. Cleanup fails any
 * parked event so no waiter hangs.
 */
namespace Communication.Server.HTTP.Implementation.Response
{
    using System;
    using System.IO;
    using Common;
    using Exceptions;
    using Abstract;

    public abstract class HttpResponse04Content : HttpResponse03Cookies
    {
        //= Fields

        private MemoryStream                    _contentbuffer;
        /// <summary>
        /// At most one write and one read can be parked at a time; MakeWritePending and
        /// MakeReadPending throw on a second.
        /// </summary>
        private volatile WriteContentEvent      _pendingwrite;
        private volatile ReadContentEvent       _pendingread;
        /// <summary>
        /// Offset in _contentbuffer up to which bytes have been sent as chunks; unread data is
        /// Length minus this.
        /// </summary>
        private long                            _readposition;

        //= Properties

        public sealed override bool Buffer { get; set; }
        /// <summary>
        /// Chunking is only possible when the handler has turned buffering off and the transfer
        /// encoding is supported.
        /// </summary>
        private bool CanBeChunked => !Buffer && this.IsChunkedTransferEncodingSupported;

        private long BufferLimit => _contentbuffer?.Length ?? 0;
        private long BufferPending => this.BufferLimit - _readposition;
        /// <summary>
        /// Strictly greater: with DefaultChunkSize 4096, exactly 4096 unsent bytes is not yet full,
        /// 4097 is.
        /// </summary>
        private bool IsContentBufferFull => DefaultChunkSize < this.BufferPending;

        //= Construction

        public HttpResponse04Content()
        {
            // Each event type is routed to its handler; the handlers below assume they run one at
            // a time, since they read and change State and the pending fields without locks.
            this.AddHandler<WriteContentEvent>(this.ProcessWriteContent);
            this.AddHandler<ReadHeaderEvent>(this.ProcessReadHeader);
            this.AddHandler<WriteFinishEvent>(this.ProcessWriteFinish);
            this.AddHandler<ReadContentEvent>(this.ProcessReadContent);
        }

        protected override void OnStateChanged(StateBase sold, StateBase snew)
        {
            base.OnStateChanged(sold, snew);

            if (snew is SendBuffered)
            {
                // Rewinds the buffer so ProcessReadContent reads the buffered body from its first
                // byte.
                _contentbuffer.Position = 0L;
            }
            else if (snew is SendChunked)
            {
                // Entering chunked mode starts sending at once, before the handler has finished
                // writing.
                C2R.InitiateSending();
            }
        }

        //= Event Processing

        private void ProcessWriteContent(WriteContentEvent e)
        {
            bool _pending = false;
            Exception _failure = null;

            try
            {
                // The first write moves the response out of Initial so later writes accumulate in
                // the buffer.
                if (this.State is Initial)
                {
                    this.SetState(new ContentBuffering());
                }

                // Back-pressure: in chunked mode with more than a chunk unsent, the write is
                // parked and not completed until a read drains the buffer.
                if (this.State is SendChunked && this.IsContentBufferFull)
                {
                    _pending = this.MakeWritePending(e);
                }
                else if (this.State is IAllowContentWriting)
                {
                    _contentbuffer = _contentbuffer ?? new MemoryStream();
                    // Moves to the end before appending, because reads in buffered mode move
                    // Position.
                    _contentbuffer.Position = _contentbuffer.Length;
                    _contentbuffer.Write(e.Buffer, e.Offset, e.Length);

                    // Crossing the chunk threshold while still buffering switches to chunked
                    // transfer; the Transfer-Encoding header must be added before the header is
                    // built.
                    if (this.CanBeChunked && this.State is ContentBuffering && this.IsContentBufferFull)
                    {
                        this.AddHeader("Transfer-Encoding", "chunked");
                        this.SetState(new SendChunked());
                    }
                }
                else
                {
                    throw new InvalidOperationException($"R3154-12: HTTP response content cannot write in state [{this.State?.ToString()}].");
                }

                // New data may satisfy a read that was parked waiting for content.
                ContinueReading();
            }
            catch (Exception ex)
            {
                _failure = ex;
            }

            // A parked write is completed later, after ContinueWriting requeues it and it runs
            // through this handler again.
            if (!_pending)
            {
                e.Complete(_failure);
            }
        }

        private void ProcessWriteFinish(WriteFinishEvent e)
        {
            // Finishing without any write means an empty body.
            if (this.State is Initial)
            {
                this.SetState(new SendEmptyContent());
            }
            else if (this.State is ContentBuffering)
            {
                // All content is in the buffer, so it can be sent with a known length.
                this.SetState(new SendBuffered());
            }
            else if (this.State is SendBuffered || this.State is SendEmptyContent)
            {
                // Ignore
            }
            else if (this.State is SendChunked chunked)
            {
                // Tells PopulateChunk that once the buffer drains it may emit the final chunk and
                // complete.
                chunked.HandlerFinished = true;

                // A read parked for more data must run again to send the rest or the terminating
                // chunk.
                this.ContinueReading();
            }
            else
            {
                ReportUnhandledEvent(e);
            }
        }
        private void ProcessReadHeader(ReadHeaderEvent e)
        {
            Exception _failure = null;

            try
            {
                if (this.State is SendingState)
                {
                    // Headers can be read only once a sending state is chosen, since that decides
                    // between Content-Length and chunked framing.
                    this.PopulateEncodedHeader(e);

                    // An empty body is complete as soon as the header is delivered.
                    if (this.State is SendEmptyContent)
                    {
                        this.SetState(new SendCompleted());
                    }
                }
                else
                {
                    throw new InvalidOperationException($"E3153-06: HTTP response header unavailable in state [{this.State?.ToString()}].");
                }
            }
            catch (Exception ex)
            {
                Warning($"W3153-14: HTTP response read header failed:", ex);
                _failure = ex;
            }

            e.Complete(_failure);
        }

        private void ProcessReadContent(ReadContentEvent e)
        {
            bool _pending = false;
            Exception _failure = null;

            try
            {
                if (this.State is SendBuffered)
                {
                    // Reads up to the caller's length from the rewound buffer; Result is the byte
                    // count copied.
                    e.Result = _contentbuffer.Read(e.Buffer, e.Offset, e.Length);
                    // Reaching the end of the buffer marks the response as fully sent.
                    if (_contentbuffer.Position == _contentbuffer.Length)
                    {
                        this.SetState(new SendCompleted());
                    }
                }
                else if (this.State is SendChunked chunked)
                {
                    // A parked write with the buffer fully drained is resumed first; this read is
                    // then parked until the new data arrives.
                    if (this.ContinuePendingWrite(chunked, e))
                    {
                        _pending = true;
                    }
                    else if (this.BufferPending == 0 && chunked.HandlerFinished == false)
                    {
                        this.ContinueWriting();

                        _pending = this.MakeReadPending(e);
                    }
                    else if (this.PopulateChunk(chunked, e))
                    {
                        this.SetState(new SendCompleted());
                    }
                }
                else if (this.State is SendCompleted)
                {
                    // Reads after completion return 0, signalling end of content.
                    e.Result = 0;
                }
                else
                {
                    throw new InvalidOperationException($"E3153-08: HTTP response content unavailable in state [{this.State?.ToString()}].");
                }
            }
            catch (Exception ex)
            {
                Warning($"W3153-13: HTTP response read content failed:\n{ex.ToSummaryString()}");
                _failure = ex;
            }

            if (!_pending)
            {
                e.Complete(_failure);
            }
        }

        /// <summary>
        /// True only while body bytes may still be read: buffered or chunked sending.
        /// </summary>
        internal override bool HasPendingContent()
        {
            return this.State is SendBuffered
                || this.State is SendChunked;
        }

        //= Context Processing

        protected override void OnCleanup()
        {
            base.OnCleanup();

            // Parked events are completed with a termination error so any waiter on them is
            // released.
            _contentbuffer?.Dispose();

            _pendingwrite?.Complete(new HttpServerTerminatedException("E3154-19: server terminates."));
            _pendingread?.Complete(new HttpServerTerminatedException("E3154-20: server terminates."));
        }

        //= Asynchronous Processing

        private bool MakeReadPending(ReadContentEvent read)
        {
            if (_pendingread != null)
            {
                throw new InvalidOperationException("E3154-17: HTTP response content read already pending.");
            }

            _pendingread = read;
            return true;
        }
        private void ContinueReading()
        {
            ReadContentEvent read = _pendingread;
            if (read != null)
            {
                // Cleared before requeueing so the requeued read can be parked again if there is
                // still nothing to send.
                _pendingread = null;

                this.QueueEvent(read);
            }
        }

        private bool MakeWritePending(WriteContentEvent write)
        {
            if (_pendingwrite != null)
            {
                throw new InvalidOperationException("E3154-16: HTTP response content write already pending.");
            }

            _pendingwrite = write;
            return true;
        }
        private void ContinueWriting()
        {
            WriteContentEvent write = _pendingwrite;
            if (write != null)
            {
                _pendingwrite = null;

                this.QueueEvent(write);
            }
        }

        /// <summary>
        /// Resumes a parked writer only when every buffered byte has been sent; the buffer is then
        /// emptied and offsets reset to 0, so memory does not grow across chunks.
        /// </summary>
        private bool ContinuePendingWrite(SendChunked chunked, ReadContentEvent e)
        {
            bool _pending = false;
            WriteContentEvent pending = _pendingwrite;
            if (pending != null)
            {
                if (this.BufferPending == 0)
                {
                    this.MakeReadPending(e);
                    _contentbuffer.SetLength(0L);
                    _readposition = 0L;

                    this.ContinueWriting();
                    _pending = true;
                }
            }
            return _pending;
        }

        private bool PopulateChunk(SendChunked state, ReadContentEvent e)
        {
            bool _complete = false;

            long _pending = -1, _padding, _position;
            int _limit = e.Offset;
            int _length;

            // Holds back 10 bytes of the read buffer for the hex size line and trailing CRLF.
            // Example: Length 4096 with 10000 bytes unsent gives a 4086-byte chunk, header
            // "FF6\r\n" (5 bytes), data, then "\r\n" (2), so Result is 4093.
            _padding = e.Length;
            _padding -= 10;

            _pending = _contentbuffer.Length - _readposition;

            _padding = Math.Min(_padding, _pending);

            // With nothing unsent the chunk size is 0, which produces the terminating "0\r\n\r\n".
            int _chunk = (int)_padding;

            if (_chunk == 0 && _pendingwrite != null)
            {
                Log.Restraint($"-- chunk empty???");
            }

            // Start chunk

            byte[] size = $"{_chunk:X}\r\n".ToUTF8();

            Array.Copy(size, 0, e.Buffer, _limit, size.Length);
            _limit += size.Length;

            // Read chunk bytes

            _position = _contentbuffer.Position;
            try
            {
                // Reads from the chunk read offset, not from Position, which the writer uses for
                // appending.
                _contentbuffer.Position = _readposition;
                _length = _contentbuffer.Read(e.Buffer, _limit, _chunk);
                if (_length != _chunk)
                {
                    throw new InvalidOperationException("E3154-02: HTTP response unexpected read underflow.");
                }

                _limit += _length;
                _readposition += _length;
            }
            finally
            {
                // Restores Position so the stream is left where it was before the chunk was taken.
                _contentbuffer.Position = _position;
            }

            // End chunk

            size = "\r\n".ToUTF8();

            Array.Copy(size, 0, e.Buffer, _limit, size.Length);
            _limit += size.Length;

            e.Result = _limit - e.Offset;

            // Termination conditions

            if (_pending == 0)
            {
                // Tested with the count taken before this read, so a data chunk never completes
                // the response; only a later call with nothing left, after the handler finished,
                // emits the empty chunk and completes.
                if (state.HandlerFinished)
                {
                    _complete = true;
                }
            }
            return _complete;
        }

        //= Private Methods

        private void PopulateEncodedHeader(ReadHeaderEvent e)
        {
            // The whole header must fit in the caller's buffer in one read; a larger header throws
            // instead of being split.
            string _header = this.BuildHeader();
            byte[] _buffer = System.Text.Encoding.UTF8.GetBytes(_header);

            if (_buffer.Length > e.Length)
            {
                throw new InternalBufferOverflowException($"E2075-20: response header exceeds write buffer ({_buffer.Length} bytes)");
            }

            this.TraceHeader(_header);

            // Populate the buffer

            Array.Copy(_buffer, 0, e.Buffer, e.Offset, _buffer.Length);
            e.Result = _buffer.Length;
        }

        /// <summary>
        /// Status line, then Content-Length for buffered bodies (the whole buffer size) or empty
        /// bodies; chunked responses get none and rely on the Transfer-Encoding entry in Headers.
        /// OnComposeHeader can append more lines before the blank line that ends the header.
        /// </summary>
        protected string BuildHeader()
        {
            System.Text.StringBuilder _buffer = new System.Text.StringBuilder();

            System.Diagnostics.Contracts.Contract.Assert(this.State is SendingState);

            _buffer.AppendFormat("HTTP/1.1 {0}\r\n", this.Status);

            if (this.State is SendBuffered)
            {
                _buffer.AppendFormat("Content-Length: " + _contentbuffer.Length.ToString() + "\r\n");
            }
            else if (this.State is SendEmptyContent)
            {
                if (this.Request.HttpMethod == "HEAD")
                {
                    // A HEAD response has no body but reports the declared length, 0 if none was
                    // set.
                    _buffer.AppendFormat("Content-Length: " + this.ExplicitContentLength.GetValueOrDefault().ToString() + "\r\n");
                }
                else
                {
                    _buffer.AppendFormat("Content-Length: 0\r\n");
                }
            }

            if (this.ContentType != null)
            {
                _buffer.AppendFormat("Content-Type: {0}\r\n", this.ContentType);
            }

            foreach (string key in this.Headers.Keys)
            {
                _buffer.AppendFormat("{0}: {1}\r\n", key, this.Headers[key]);
            }

            this.OnComposeHeader(_buffer);

            _buffer.Append("\r\n");
            return _buffer.ToString();
        }
    }
}
