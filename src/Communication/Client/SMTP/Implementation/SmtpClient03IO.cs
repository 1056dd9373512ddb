/*
 * Moves bytes between the active stream and the SMTP dialogue with at most one asynchronous
 * operation at a time, since ReadBegin and WriteBegin do nothing while either a read or a write is
 * pending. SendCommand and SendData append to a send buffer. The first bytes added to an empty
 * buffer queue a WriteEvent, and WriteBegin hands all buffered bytes to one write. After a write
 * completes, the client either starts a read or queues another write. Completed reads go into the
 * command buffer, which is split into lines and turned into ResponseReceivedEvents, gathering EHLO
 * capabilities and greeting text on the way.
 */
namespace Communication.Client.SMTP.Implementation
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;
    using Common;
    using StringExtensions = Common.StringExtensions;

    public abstract class SmtpClient03IO : SmtpClient02Connect
    {
        public override ICollection<string> Capabilities { get => _capabilities; }
        protected CommandBuffer CB { get => _cb; }
        protected String ResponseText { get => _responselines.ToSeparatorList("\n"); }
        /// <summary>
        /// True while bytes are buffered that WriteBegin has not yet handed to the stream.
        /// </summary>
        private Boolean IsSendPending { get => 0 < _sendbuffer.Length; }

        protected SmtpClient03IO()
        {
            AddHandler<ReadCompleteEvent>(e => ReadEnd(e.AR));
            AddHandler<WriteEvent>(ProcessWrite);
            AddHandler<WriteCompleteEvent>(ProcessWriteComplete);
        }

        protected override void ProcessWrite(WriteEvent e)
        {
            try
            {
                WriteBegin(e);
            }
            catch (Exception ex) { QueueEvent(new ErrorEvent(ex)); }
        }
        private void ProcessWriteComplete(WriteCompleteEvent e)
        {
            if (WriteEnd(e.AR))
            {
                // Transmission implements the marker interface, so it gets a SentEvent for each
                // completed write.
                if (State is INotifyWriteCompletionRequested) QueueEvent(new SentEvent());
                // When nothing is left to send, the client turns to reading the reply. During
                // Transmission it queues another write instead of reading.
                if (!IsSendPending && !(State is Transmission))
                {
                    ReadBegin();
                }
                else
                {
                    QueueEvent(new WriteEvent());
                }
            }
            else
            {
                ReportUnhandledEvent(e);
            }
        }

        protected override void ProcessReceive(ReceiveEvent e)
        {
            try
            {
                var completelater = false;
                var s = (String)null;
                // Stops at the first line that completes a reply, so any lines after it are not
                // read in this pass.
                while (!completelater && (null != (s = CB.ReadLine())))
                {
                    completelater = ReceiveResponseLine(s);
                }
                // A new read starts only if the buffered lines ended mid-reply or ran out. In
                // EnableSecurity no read starts, leaving the stream free for the TLS switch.
                if (!(State is EnableSecurity) && !completelater) ReadBegin();
            }
            catch (Exception ex) { QueueEvent(new ErrorEvent(ex)); }
        }

        protected void ReadBegin()
        {
            if (_readar == null && _writear == null)
            {
                // A read is started only when the command buffer hands out a free region.
                if (_cb.GetBuffer(out var offset, out var count))
                {
                    TraceAPI($"BeginRead ({count})");
                    _readar = ActiveStream.BeginRead(_cb.Buffer, offset, count, ReadComplete, null);
                }
            }
        }
        private void ReadComplete(IAsyncResult ar) => QueueEvent(new ReadCompleteEvent(ar));
        private void ReadEnd(IAsyncResult ar)
        {
            // A completion that is not the pending read is logged and dropped, and _readar is left
            // unchanged.
            if (ar != _readar) { Warning($"W3094-03: SMTP client received unexpected [IAsyncResult] in [EndRead]."); return; }
            try
            {
                TraceAPI("EndRead ...");
                var count = ActiveStream.EndRead(ar);
                _readar = null;
                // A read of zero bytes means the server closed the connection, so it is reported
                // as ConnectionClosedEvent.
                if (0 < count)
                {
                    // The dump is taken before CommitBytes records the new bytes.
                    TraceAPI($"EndRead received {count} bytes:\n{HexDump.Convert(CB.Buffer, CB.WPosition, count, 16)}");
                    _cb.CommitBytes(count);
                    QueueEvent(new ReceiveEvent());
                }
                else
                {
                    QueueEvent(new ConnectionClosedEvent());
                }
            }
            catch (ObjectDisposedException)
            {//忽略，断开导致的错误
            }
            catch (Exception ex) { Warning($"E3099-05: SMTP client I/O in [ReadEnd] error [{ex.GetType().Name}]:", ex); QueueEvent(new ErrorEvent(ex)); }
        }

        private Boolean ReceiveResponseLine(String line)
        {
            // For example, "250-SIZE 1000" gives code 250, ismore true and remainder "SIZE 1000",
            // while "250 OK" ends the reply. A line that does not match is dropped and does not
            // end the reply.
            var rgx = new Regex("^([0-9]{3})( |-)\\s*(.*)$"); var m = rgx.Match(line);
            if (!m.Success) { Warning($"E3099-06: SMTP received malformed response line, ignored:", line); return false; }
            var (code, ismore, remainder) = (int.Parse(m.Groups[1].Value), "-" == m.Groups[2].Value, m.Groups[3].Value);
            if (ShowIO) Log.Information("====> {0}{1}{2}", code, ismore ? "-" : " ", remainder);
            if (State is InquiryCapabilities)
            {
                // The first line of the EHLO reply has _linenumber 0 and is skipped. Only the
                // lines after it are capabilities.
                if (0 < _linenumber) ProcessCapabilityLine(remainder);
            }
            else if (State is ReadPrompt)
            {
                // Greeting lines pile up here, feed ResponseText, and are not cleared in this
                // class.
                _responselines.Add(remainder);
            }
            Boolean complete;
            // The last line resets the counter and reports the reply with its code and that line's
            // text.
            if (!ismore) { _linenumber = 0; QueueEvent(new ResponseReceivedEvent(code, remainder)); complete = true; }
            else { ++_linenumber; complete = false; }
            return complete;
        }
        /// <summary>
        /// For example, "AUTH LOGIN PLAIN" adds "AUTH-LOGIN" and "AUTH-PLAIN", while "SIZE 1000"
        /// adds "SIZE". The case-insensitive set merges repeats.
        /// </summary>
        private void ProcessCapabilityLine(String remainder)
        {
            var parts = remainder.Split(' ');
            if ("auth".Equals(parts[0], StringComparison.InvariantCultureIgnoreCase))
            {
                foreach (var e in parts.Skip(1).Select(e => $"{parts[0]}-{e}")) _capabilities.Add(e);
            }
            else
            {
                _capabilities.Add(parts[0]);
            }
        }
        protected void SendCommand(String text)
        {
            ValidateEventProcessing(true);
            // Each command is sent as its text, then CRLF, encoded as UTF-8.
            var outbuf = $"{text}\r\n".ToUTF8();
            if (ShowIO) Log.Information("<==== {0}", text.TrimStart('\r', '\n'));
            WriteToBuffer(outbuf, 0, outbuf.Length);
        }
        protected void SendData(Byte[] buffer, int offset, int count)
        {
            ValidateEventProcessing(true);
            WriteToBuffer(buffer, offset, count);
        }
        private void WriteToBuffer(Byte[] buffer, int offset, int count)
        {
            // Only an append to an empty buffer queues a WriteEvent; later appends join the same
            // batch.
            var firsttowrite = _sendbuffer.Length == 0;
            _sendbuffer.Write(buffer, offset, count);
            if (firsttowrite) { QueueEvent(new WriteEvent()); }
        }
        private void WriteBegin(WriteEvent e)
        {
            if (_writear == null && _readar == null)
            {
                var outbytes = _sendbuffer.ToArray();
                TraceAPI($"WriteBegin ({outbytes.Length}) ...");
                // The buffer is emptied before BeginWrite, so bytes appended during the write form
                // the next batch.
                _sendbuffer.SetLength(0);
                _writear = ActiveStream.BeginWrite(outbytes, 0, outbytes.Length, WriteComplete, null);
            }
        }
        private void WriteComplete(IAsyncResult ar) => QueueEvent(new WriteCompleteEvent(ar));
        /// <summary>
        /// Returns true only when ar is the pending write and EndWrite succeeds. A failing EndWrite
        /// queues an ErrorEvent and returns false.
        /// </summary>
        private Boolean WriteEnd(IAsyncResult ar)
        {
            var complete = false;
            if (ar == _writear)
            {
                _writear = null;
                TraceAPI($"WriteEnd ...");
                try
                {
                    ActiveStream.EndWrite(ar);
                    complete = true;
                }
                catch (Exception ex) { QueueEvent(new ErrorEvent(ex)); }
            }
            return complete;
        }
        private readonly HashSet<String> _capabilities = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);
        private readonly List<String> _responselines = new List<string>();
        private readonly MemoryStream _sendbuffer = new MemoryStream();
        private readonly CommandBuffer _cb = new CommandBuffer();
        private IAsyncResult _readar = null;
        private IAsyncResult _writear = null;
        private Int32 _linenumber = 0;
    }

}
