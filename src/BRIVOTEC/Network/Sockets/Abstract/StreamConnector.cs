/*
 * Moves framed data over a stream with asynchronous reads and writes, and drives every step
 * through queued state-machine events. Each read fills a pooled 8192-byte buffer, and its
 * completion callback queues a ReadCompleteEvent. The handler for that event appends the bytes to
 * an input buffer, pulls out whole frames, keeps any partial frame and arms the next read.
 * Outgoing frames collect in an output buffer that one write at a time flushes. At most one read
 * and one write are pending, and the final state waits until both are done.
 */
using System;
using System.IO;
using System.Linq;
using BRIVOTEC.Network.Physical;
using BRIVOTEC.Network.Physical.Serialization;
using Common.Stateful;
using static BRIVOTEC.Diagnostics.DebugVerifier;

namespace BRIVOTEC.Network.Sockets.Abstract
{
    /// <summary>
    /// <see cref="Connector"/> for socket based stream <see cref="Link"/> (TCP/SOCK_STREAM).
    /// </summary>
    internal abstract class StreamConnector : Connector
    {
        private IAsyncResult _readar;
        private readonly MemoryStream _inputbuffer;
        private IAsyncResult _writear;
        private readonly MemoryStream _outputbuffer;

        protected abstract Stream IO { get; }

        protected virtual bool IsIOAvailable => true;

        protected override bool CanEnterFinal => base.CanEnterFinal && _readar == null && _writear == null;

        public StreamConnector(INetworkAdapter adapter)
            : base(adapter)
        {
            _inputbuffer = new MemoryStream();
            _outputbuffer = new MemoryStream();

            AddHandler<ReadStartEvent>(ProcessReadStart);
            AddHandler<ReadCompleteEvent>(ProcessReadComplete);
            AddHandler<WriteStartEvent>(ProcessWriteStart);
            AddHandler<WriteCompleteEvent>(ProcessWriteComplete);
        }

        protected override void OnEnterState(StatefulObject.StateBase snew)
        {
            base.OnEnterState(snew);
        }

        private void ProcessReadStart(ReadStartEvent e)
        {
            // A read starts only when I/O is enabled and none is pending; in Closing or Final the
            // event is dropped quietly.
            if (IsIOEnabled && _readar == null)
                ReadStart();
            else if (State is Closing || State is Final)
                return;
            else
                ReportUnhandledEvent(e);
        }

        private void ProcessReadComplete(ReadCompleteEvent e)
        {
            ReadComplete(e);

            // While terminating, every completion retries the final state, which succeeds once
            // nothing is pending.
            if (State is Terminating)
                TryEnterFinal();
        }

        private void ProcessWriteStart(WriteStartEvent e)
        {
            // The whole pending output is copied and written in one call and then cleared, so
            // frames queued in the meantime collect in the emptied buffer; without available I/O
            // the data waits for a later WriteStartEvent.
            if (_writear == null && 0 < _outputbuffer.Length && IsIOAvailable)
            {
                var buffer = _outputbuffer.ToArray();
                _writear = WriteStart(buffer);
                _outputbuffer.SetLength(0);  // Truncate
            }
        }

        private void ProcessWriteComplete(WriteCompleteEvent e)
        {
            _writear = null;

            if (State is Terminating)
                TryEnterFinal();
            else if (0 < _outputbuffer.Length)
                QueueEvent(new WriteStartEvent());
        }

        private void ReadStart()
        {
            byte[] buffer = null;

            Assert(IsProcessing, "E3972-07: illegal connector context.");
            Assert(_readar == null, "E3972-10: asynchronous operation in progress.");

            try
            {
                buffer = BP.Allocate(8192L, "U4036-15-stream-connector-read-[" + IO?.ToString() + "]");
                // The callback runs outside event processing, so it only queues an event, and the
                // buffer travels along as the async state.
                _readar = IO.BeginRead(buffer, 0, buffer.Length, ar => QueueEvent(new ReadCompleteEvent(ar)), buffer);
                // After the hand-off the local is null, so the finally block passes the pooled
                // buffer back only if BeginRead threw; otherwise ReadComplete releases it.
                buffer = null;                                         // Transferred (to ReadCompleteEvent)
            }
            catch (Exception e)
            {
                QueueEvent(new ErrorEvent(e));
            }
            finally
            {
                BP.Release(buffer);                                     // Only on synchronous error
            }
        }

        private void ReadComplete(ReadCompleteEvent e)
        {
            int count;

            var buffer = e.AR.AsyncState as byte[];
            Assert(buffer != null, "E3973-50: data buffer not found.");
            Assert(e.AR == _readar, "E3973-12: unexpected async-result [" + e.AR?.ToString() + "]");

            EnsureIsProcessing();

            try
            {
                // Read socket

                _readar = null;
                // _readar is cleared first, so a failed read leaves nothing pending. A zero count
                // means end of stream and closes the link; only a positive count reaches
                // ReadCapture, which arms the next read.
                count = IO.EndRead(e.AR);

                // Handle results

                if (0 < count)
                    ReadCapture(buffer, 0, count);
                else
                    QueueEvent(new CloseEvent());                     // EOF, exit link
            }
            catch (ObjectDisposedException)
            {
                // A disposed stream, such as one left after the client is closed on terminating,
                // ends the link instead of raising an error.
                QueueEvent(new CloseEvent());                         // Exit link
            }
            catch (Exception m)
            {
                QueueEvent(new ErrorEvent(m));                        // Log error
            }
            finally
            {
                BP.Release(buffer);
            }
        }

        private void ReadCapture(byte[] buffer, int offset, int count)
        {
            _inputbuffer.Position = _inputbuffer.Length;           // Append new data
            _inputbuffer.Write(buffer, offset, count);
            _inputbuffer.Position = 0;

            while (true)
            {
                // ReadFrame returns null when the remaining bytes do not yet make a whole frame;
                // those bytes stay for the next read. A whole but faulty frame is consumed and
                // also returns null, so reading goes on with the frames after it.
                var position = _inputbuffer.Position;
                var e = FrameSerializer.ReadFrame(_inputbuffer);   // Process and capture frames
                // Example: 150 bytes holding a 100-byte frame plus 50 bytes of the next frame; the
                // first pass returns the frame at position 100, and the second returns null with
                // the position unchanged, which ends the loop.
                if (e == null && _inputbuffer.Position == position) break;
                if (e != null) FrameReceive(e);
            }

            TruncateLeft(_inputbuffer);                            // Remove used bytes, compact
            QueueEvent(new ReadStartEvent());                        // Re-arm read completion
        }

        private IAsyncResult WriteStart(byte[] buffer)
        {
            return IO.BeginWrite(buffer, 0, buffer.Length, WriteComplete, buffer);
        }

        /// <summary>
        /// Runs in the stream's callback; a failure queues ErrorEvent and then
        /// WriteCompleteEvent(0), so the pending write is still cleared and termination is not
        /// blocked.
        /// </summary>
        private void WriteComplete(IAsyncResult ar)
        {
            try
            {
                IO.EndWrite(ar);

                if (ar.AsyncState is byte[] buffer)
                    QueueEvent(new WriteCompleteEvent(buffer.Length));
                else
                    throw new InvalidOperationException("E3965-14: unexpected async-state [" + ar.AsyncState?.ToString() + "].");
            }
            catch (Exception e)
            {
                QueueEvent(new ErrorEvent(e));
                QueueEvent(new WriteCompleteEvent(0));
            }
        }

        protected override void FrameSendWork(FrameHeader frame)
        {
            FrameSerializer.WriteFrame(frame, _outputbuffer);
            FrameCleanup(frame);

            // While a write is pending, the new bytes wait until its completion queues the next
            // flush.
            if (_writear == null)
                QueueEvent(new WriteStartEvent());
        }

        /// <summary>
        /// Example: length 100 at position 60 copies the 40 unread bytes to the front, leaving
        /// length 40; position 0 leaves the stream unchanged.
        /// </summary>
        protected void TruncateLeft(MemoryStream s)
        {
            if (s.Position == s.Length)
                s.SetLength(0);
            else if (0 < s.Position)
            {
                byte[] buffer;
                var count = (int)(s.Length - s.Position);

                buffer = new byte[count];
                s.Read(buffer, 0, count);
                s.SetLength(0);
                s.Write(buffer, 0, count);
            }
        }

        protected class ReadStartEvent : StatefulObject.EventBase
        {
        }

        protected class ReadCompleteEvent : TransferEvent
        {
            public ReadCompleteEvent(IAsyncResult ar)
                : base(ar)
            {
            }
        }

        protected class WriteStartEvent : StatefulObject.EventBase
        {
        }

        protected class WriteCompleteEvent : StatefulObject.EventBase
        {
            public int BytesWritten { get; }

            public WriteCompleteEvent(int count)
            {
                BytesWritten = count;
            }
        }
    }
}
