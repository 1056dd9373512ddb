/*
 * Buffers written bytes in memory and serves them to readers, with every operation routed through
 * the StatefulStream event queue. Writes append to the buffer and complete at once. A read parks
 * as the single pending read until bytes are available, and ReadFlush, called after each write and
 * each new read, hands over what it can. The first read or write moves Initial to Writing, and
 * disposal moves to Final and frees the buffer. The synchronous and Begin/End methods only queue
 * events and wait on them.
 */
using System;
using System.IO;

using Common;
using Common.Stateful;
using BRIVOTEC.Diagnostics;

namespace BRIVOTEC.Infrastructure
{
    // an echo stream returns the same data that has been written to it (in sequence, but not synchronous)

    public class EchoStream : StatefulStream
    {
        /// <summary>
        /// The one read waiting for data; a second read while this is set fails.
        /// </summary>
        private ReadEvent _readar = null;
        /// <summary>
        /// Holds bytes not yet read, from _readposition up to its length.
        /// </summary>
        readonly private MemoryStream _buffer;
        private long _readposition;

        public EchoStream()
        {
            _buffer = new MemoryStream();
            AddHandler<ReadEvent>(ProcessRead);
            AddHandler<WriteEvent>(ProcessWrite);
            AddHandler<DisposeEvent>(ProcessDispose);
        }

        override protected bool ShowEvents => false;

        public override bool CanRead => true;

        public override bool CanSeek => false;

        public override bool CanWrite => true;

        public override long Length => throw new NotImplementedException();

        public override long Position { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }

        public override string ToString() => GetType().Name + "(" + _readposition.ToString() + ", " + _buffer.Length.ToString() + ")";

        protected override void OnEnterFinal()
        {
            base.OnEnterFinal();
            _buffer.Dispose();
        }

        private void ProcessWrite(WriteEvent e)
        {
            bool waiting = false;
            Exception error = null;

            try
            {
                if (State is Initial) SetState(new Writing());

                if (State is Writing)
                {
                    // ReadFlush leaves the position at the read point, so each write first moves
                    // to the end to append.
                    _buffer.Position = _buffer.Length;
                    _buffer.Write(e.Buffer, e.Offset, e.Count);
                    // A pending read is completed inside this write, before the write's own
                    // completion.
                    ReadFlush();
                }
                else throw new InvalidOperationException("E4051-22: echo stream can not write in state [" + State + "].");
            }
            catch (Exception x)
            {
                error = x;
            }

            if (!waiting)
            {
                CompleteWaitableEvent(e, error);
            }
        }

        private void ProcessRead(ReadEvent e)
        {
            bool waiting = false;
            Exception error = null;

            try
            {
                if (State is Initial) SetState(new Writing());

                if (State is Writing)
                {
                    if (_readar != null)
                    {
                        throw new InvalidOperationException("E4051-21: another read operation is already in progress.");
                    }

                    _readar = e;
                    // Set before ReadFlush because ReadFlush may complete this read itself; the
                    // flag stops a second completion below.
                    waiting = true;
                    ReadFlush();
                }
                else throw new InvalidOperationException("E4051-20: echo stream can not read in state [" + State + "].");
            }
            catch (Exception x)
            {
                error = x;
            }

            if (!waiting)
            {
                CompleteWaitableEvent(e, error);
            }
        }

        private void ProcessDispose(DisposeEvent e)
        {
            // Disposing a second time reaches the else branch and is reported as unhandled.
            if (!(State is Final))
            {
                ReadEvent pending = _readar;
                _readar = null;
                if (pending != null)
                {
                    // A read still waiting at dispose ends as end of stream.
                    pending.Result = 0;
                    CompleteWaitableEvent(pending, null);
                }
                SetState(new Final());
            }
            else
            {
                ReportUnhandledEvent(e);
            }
        }

        private void ReadFlush()
        {
            long available;
            ReadEvent e = null;
            ReadEvent pending = _readar;

            if (pending != null)
            {
                available = _buffer.Length - _readposition;
                if (0 < available)
                {
                    // A read takes whatever is there up to its count and may return fewer bytes:
                    // with 10 bytes buffered, a read of 4 returns 4 and leaves _readposition at 4,
                    // and a following read of 8 returns the remaining 6.
                    int count = Math.Min(pending.Count, (int)available);
                    _buffer.Position = _readposition;
                    _buffer.Read(pending.Buffer, pending.Offset, count);
                    _readposition = _buffer.Position;
                    _readar = null;
                    pending.Result = count;
                    e = pending;
                }
            }

            // Once every buffered byte has been read, the buffer is emptied and the position
            // reset, so it does not grow over the stream's life; after the 6-byte read above, 10
            // equals the length and both drop to 0.
            if (_readposition == _buffer.Length)
            {
                _buffer.SetLength(0);
                _readposition = 0;
            }

            if (e != null)
            {
                CompleteWaitableEvent(e, null);
            }
        }

        /// <summary>
        /// Nothing to flush: each write is already in the buffer by the time it completes.
        /// </summary>
        override public void Flush()
        {
        }

        override public int Read(byte[] buffer, int offset, int count)
        {
            DebugVerifier.Assert(!IsProcessing);
            // Blocks until the queued read is completed, which needs a write or disposal when no
            // bytes are buffered.
            return QueueEvent(new ReadEvent(buffer, offset, count, true)).WaitAndValidate().Result;
        }

        override public IAsyncResult BeginRead(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
        {
            DebugVerifier.Assert(!IsProcessing);
            ReadEvent e = new ReadEvent(buffer, offset, count, true);
            e.AsyncState = state;
            e.IsAsynchronous = true;
            // The callback receives the event itself, which is the IAsyncResult that EndRead
            // expects.
            e.OnComplete += (sender, args) => { callback?.Invoke(e); };
            QueueEvent(e);
            return e;
        }

        public override int EndRead(IAsyncResult argument)
        {
            DebugVerifier.Assert(!IsProcessing);
            // Only a ReadEvent from BeginRead is accepted; anything else throws ArgumentException.
            ReadEvent e = argument as ReadEvent;
            if (e != null)
            {
                return e.WaitAndValidate().Result;
            }
            else throw new ArgumentException();
        }

        override public long Seek(long offset, SeekOrigin origin)
        {
            throw new NotImplementedException();
        }

        override public void SetLength(long value)
        {
            throw new NotImplementedException();
        }

        override public void Write(byte[] buffer, int offset, int count)
        {
            DebugVerifier.Assert(!IsProcessing);
            // Returns once the bytes are appended; it does not wait for a reader.
            QueueEvent(new WriteEvent(buffer, offset, count, true)).WaitAndValidate();
        }

        override public IAsyncResult BeginWrite(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
        {
            DebugVerifier.Assert(!IsProcessing);
            DebugVerifier.Assert(0 < count);
            WriteEvent e = new WriteEvent(buffer, offset, count, true);
            e.AsyncState = state;
            e.IsAsynchronous = true;
            e.OnComplete += (sender, args) => { callback?.Invoke(e); };
            QueueEvent(e);
            return e;
        }

        override public void EndWrite(IAsyncResult asyncResult)
        {
            DebugVerifier.Assert(!IsProcessing);
            WriteEvent e = asyncResult as WriteEvent;
            if (e != null)
            {
                e.WaitAndValidate();
            }
            else throw new ArgumentException();
        }
    }

}
