/*
 * Buffers plaintext between a user side that uses the asynchronous Begin/End read and write calls
 * and a protected side that moves encrypted messages through ProtectedRead and ProtectedWrite.
 * User writes are appended to one memory buffer, which ProtectedRead drains as a 16-byte IV
 * followed by ciphertext. ProtectedWrite decrypts an IV-prefixed message into a second buffer,
 * which pending user reads consume. User requests, close and dispose are queued as events and
 * handled by the methods registered in the constructor, while the two protected calls lock the
 * buffers directly. DataAvailable and BufferAvailable tell the protected side when each call has
 * work.
 */
using Common;
using Common.Stateful;
using BRIVOTEC.Diagnostics;
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;

namespace BRIVOTEC.Security.Abstract
{
    /// <summary>
    /// Provides a simple implementation of a protected stream.
    /// </summary>
    /// <remarks>
    /// This class is extended into purpose-intended stream.
    /// </remarks>
    public abstract class ProtectedStream :
        StatefulStream
    {
        #region States

        /// <summary>
        /// Entered on close or dispose once user traffic has started; entering it fails any pending
        /// read.
        /// </summary>
        private class Closing : StateBase { }

        #endregion

        #region Events

        private class UserWriteEvent : IoEventBase
        {
            public UserWriteEvent(byte[] buffer, int offset, int count, AsyncCallback callback, object state) : base(buffer, offset, count, callback, state)
            {
                IsUserRequest = true;
            }
        }
        private class UserReadEvent : IoEventBase
        {
            /// <summary>
            /// Byte count handed back by EndRead; set only when bytes are copied out of the read
            /// buffer.
            /// </summary>
            public int result;

            public UserReadEvent(byte[] buffer, int offset, int count, AsyncCallback callback, object state) : base(buffer, offset, count, callback, state)
            {
                IsUserRequest = true;
            }
        }
        /// <summary>
        /// Queued by ProtectedWrite so that a waiting read is retried on the event path after new
        /// plaintext arrives.
        /// </summary>
        private class UserReadAvailable : EventBase { }
        private class CloseEvent : EventBase { }

        #endregion

        /// <summary>
        /// Provide a crypto stream over a given stream.
        /// </summary>
        /// <remarks>
        /// The underlying stream is left open when requested.
        /// </remarks>
        private class CryptoStream :
            System.Security.Cryptography.CryptoStream
        {
            private readonly bool _leaveopen;

            public CryptoStream(
                Stream stream,
                ICryptoTransform transform,
                CryptoStreamMode mode,
                bool leaveopen) : base(
                stream,
                transform,
                mode)
            {
                _leaveopen = leaveopen;
            }

            /// <summary>
            /// Finishes the final block if that has not happened yet, so the last encrypted bytes
            /// reach the wrapped stream before the wrapper goes away.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                if (!HasFlushedFinalBlock)
                {
                    FlushFinalBlock();
                }
                // When leave-open is requested, the base disposal gets false, which keeps it from
                // closing the wrapped stream.
                base.Dispose(!_leaveopen);
            }
        }

        /// <summary>
        /// Plaintext written by the user and waiting to be encrypted by ProtectedRead; locked while
        /// it is appended to or drained.
        /// </summary>
        private readonly MemoryStream _writebuffer;
        /// <summary>
        /// Plaintext decrypted by ProtectedWrite, which user reads consume from _readpos onward; it
        /// is cleared only after it has been read to the end.
        /// </summary>
        private readonly MemoryStream _readbuffer;
        /// <summary>
        /// Lazy, so the abstract factory runs on the first protected read or write rather than
        /// inside this constructor, before a derived constructor has run.
        /// </summary>
        private readonly Lazy<SymmetricAlgorithm> _protalg;
        /// <summary>
        /// The single pending user read, or null; a second read that arrives while one is pending
        /// fails.
        /// </summary>
        private UserReadEvent _readar;
        /// <summary>
        /// Offset of the next unread byte in _readbuffer.
        /// </summary>
        private long _readpos;

        protected abstract SymmetricAlgorithm CreateProtectionAlgorithm();
        protected abstract byte[] CreateNextIV();
        /// <summary>
        /// Receives the 16 bytes that lead each incoming message and returns the IV to decrypt it
        /// with; an exception here propagates out of ProtectedWrite before anything is decrypted.
        /// </summary>
        protected abstract byte[] ValidateIV(byte[] argument);

        public override bool CanRead => true;
        public override bool CanSeek => false;
        public override bool CanWrite => true;
        /// <summary>
        /// True once the read buffer is empty (nothing decrypted yet, or all of it read and reset),
        /// which is the point at which the next message can be delivered.
        /// </summary>
        public bool IsWriteProtectedBufferAvailable => 0L == _readbuffer.Length;
        /// <summary>
        /// True when user writes are waiting for ProtectedRead.
        /// </summary>
        public bool IsDataAvailable => 0L < _writebuffer.Length;
        public override long Length => throw new NotSupportedException();
        public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        protected SymmetricAlgorithm ProtectionAlgorithm => _protalg.Value;
        /// <summary>
        /// Length of every IV written by ProtectedRead and read by ProtectedWrite.
        /// </summary>
        protected int BlockByteSize => 16;

        /// <summary>
        /// Raised only when a user write lands in an empty write buffer, not on every write.
        /// </summary>
        public event EventHandler DataAvailable;
        /// <summary>
        /// Raised when a user read finds the read buffer fully consumed and resets it.
        /// </summary>
        public event EventHandler BufferAvailable;

        public ProtectedStream()
        {
            Tag = ObjectNumberFactory.GetNextTag();
            _writebuffer = new System.IO.MemoryStream();
            _readbuffer = new System.IO.MemoryStream();
            _protalg = new Lazy<SymmetricAlgorithm>(CreateProtectionAlgorithm);
            AddHandler<UserWriteEvent>(ProcessUserWrite);
            AddHandler<UserReadEvent>(ProcessUserRead);
            AddHandler<UserReadAvailable>(ProcessReadAvailable);
            AddHandler<CloseEvent>(ProcessClose);
            AddHandler<DisposeEvent>(ProcessDispose);
        }

        public string Tag { get; set; }

        public override string ToString() => $"{GetType().Name}({Tag})";

        #region StatefulStream

        protected override bool ShowEvents => false;

        protected override bool ShowState => false;

        /// <summary>
        /// Fails any pending read with ObjectDisposedException as soon as Closing is entered, so an
        /// EndRead waiting on it gets an error instead of staying pending.
        /// </summary>
        protected override void OnEnterState(StateBase snew)
        {
            if (snew is Closing)
            {
                if (null != _readar)
                {
                    _readar.Complete(new ObjectDisposedException("W4045-13: protected stream closed."));
                    _readar = null;
                }
            }
        }

        /// <summary>
        /// Moves the stream out of Initial, appends the caller's bytes to the write buffer and
        /// completes the request, carrying any exception as its error.
        /// </summary>
        private void ProcessUserWrite(UserWriteEvent e)
        {
            bool wasempty;
            Exception ex = default;
            try
            {
                Initialize();
                lock (_writebuffer)
                {
                    // Checked under the same lock as the append, so only the change from empty to
                    // non-empty raises DataAvailable; the event itself fires outside the lock.
                    wasempty = 0 == _writebuffer.Length;
                    _writebuffer.Seek(0, SeekOrigin.End);
                    _writebuffer.Write(e.Buffer, e.Offset, e.Count);
                }
                if (wasempty)
                {
                    DataAvailable?.Invoke(this, null);
                }
            }
            catch (Exception exfault)
            {
                ex = exfault;
            }
            CompleteWaitableEvent(e, ex);
        }

        /// <summary>
        /// Registers the request as the pending read and tries to satisfy it at once from buffered
        /// plaintext; if nothing is buffered, it stays pending until ProtectedWrite queues
        /// UserReadAvailable.
        /// </summary>
        private void ProcessUserRead(UserReadEvent e)
        {
            bool shouldindicate = false;
            Exception ex = default;
            try
            {
                if (null != _readar)
                {
                    throw new InvalidOperationException("E4036-07: read already pending.");
                }
                Initialize();
                _readar = e;
                UserReadTryComplete();
                // Once the read is registered, completing it belongs to UserReadTryComplete or
                // OnEnterState, so it is not completed here.
                shouldindicate = true;
            }
            catch (Exception exfault)
            {
                ex = exfault;
            }
            // Reached only when registration failed, for example on a second read while one is
            // pending.
            if (!shouldindicate)
            {
                CompleteWaitableEvent(e, ex);
            }
        }

        private void ProcessReadAvailable(UserReadAvailable e)
        {
            UserReadTryComplete();
        }

        /// <summary>
        /// Initial goes straight to Final and Writing goes to Closing. Repeats in Closing or Final
        /// are ignored, which keeps the CloseEvent that both Close and Dispose queue harmless.
        /// </summary>
        private void ProcessClose(CloseEvent e)
        {
            if (State is Initial)
            {
                SetState(new Final());
            }
            else
            {
                if (State is Writing)
                {
                    SetState(new Closing());
                }
                else
                {
                    if (State is Closing || State is Final)
                    {
                        //  Discard
                    }
                    else
                    {
                        ReportUnhandledEvent(e);
                    }
                }
            }
        }

        /// <summary>
        /// Unlike close, dispose advances Closing to Final and moves any other active state to
        /// Closing.
        /// </summary>
        private void ProcessDispose(DisposeEvent e)
        {
            if (State is Initial)
            {
                SetState(new Final());
            }
            else
            {
                if (State is Closing)
                {
                    SetState(new Final());
                }
                else
                {
                    if (State is Final)
                    {
                        //  No action.
                    }
                    else
                    {
                        SetState(new Closing());
                    }
                }
            }
        }

        #endregion

        #region Stream

        public override IAsyncResult BeginRead(
            byte[] buffer,
            int offset,
            int count,
            AsyncCallback callback,
            object state)
        {
            // Asserts that the call does not come while the base is processing events.
            DebugVerifier.Assert(!IsProcessing);
            return QueueEvent(new UserReadEvent(buffer, offset, count, callback, state));
        }

        public override int EndRead(IAsyncResult ar)
        {
            DebugVerifier.Assert(!IsProcessing);
            try
            {
                if (ar is UserReadEvent e)
                {
                    // Waits for the read to finish, then returns its byte count; exceptions raised
                    // here pass through ConvertException before being rethrown.
                    return e.WaitAndValidate().result;
                }
                throw new ArgumentException("E4036-08: argument was not a read request.");
            }
            catch (Exception ex)
            {
                throw ConvertException(ex).PreserveStackTrace();
            }
        }

        public override IAsyncResult BeginWrite(
            byte[] buffer,
            int offset,
            int count,
            AsyncCallback callback,
            object state)
        {
            DebugVerifier.Assert(!IsProcessing);
            return QueueEvent(new UserWriteEvent(buffer, offset, count, callback, state));
        }

        public override void EndWrite(IAsyncResult ar)
        {
            DebugVerifier.Assert(!IsProcessing);
            if (ar is UserWriteEvent e)
            {
                e.WaitAndValidate();
            }
            else
            {
                throw new ArgumentException("E4036-08: argument was not a write request.");
            }
        }

        /// <summary>
        /// Close and Dispose both queue a CloseEvent; ProcessClose ignores it once Closing or Final
        /// is reached.
        /// </summary>
        public override void Close()
        {
            QueueEvent(new CloseEvent());
            base.Close();
        }

        protected override void Dispose(bool disposing)
        {
            QueueEvent(new CloseEvent());
            base.Dispose(disposing);
        }

        /// <summary>
        /// Completes the pending read from unread plaintext, copying at most the requested count.
        /// Example: with 100 bytes buffered, reads of 64 return 64 and then 36, leaving _readpos at
        /// 100. A third read finds nothing unread, resets the buffer, raises BufferAvailable and
        /// stays pending.
        /// </summary>
        private void UserReadTryComplete()
        {
            var indicated = false;
            var completed = false;
            var ev = _readar;
            if (null != ev)
            {
                lock (_readbuffer)
                {
                    if (_readpos < _readbuffer.Length)
                    {
                        _readbuffer.Position = _readpos;
                        ev.result = _readbuffer.Read(ev.Buffer, ev.Offset, ev.Count);
                        _readpos = _readbuffer.Position;
                        _readar = null;
                        completed = true;
                    }
                    else
                    {
                        // An already empty buffer is left alone, so BufferAvailable is not raised
                        // again while nothing new has arrived.
                        if (0 < _readbuffer.Length)
                        {
                            _readbuffer.SetLength(0);
                            _readpos = 0;
                            indicated = true;
                        }
                    }
                }
                // The read is completed and the event is raised outside the lock.
                if (completed)
                {
                    CompleteWaitableEvent(ev, null);
                }
                if (indicated)
                {
                    BufferAvailable?.Invoke(this, null);
                }
            }
        }

        /// <summary>
        /// Provide encrypted data on the given stream.
        /// </summary>
        /// <param name="destination">The destination of the raw data.</param>
        public void ProtectedRead(System.IO.Stream destination)
        {
            lock (_writebuffer)
            {
                // Rewinds so that CopyTo sends the whole buffer, meaning everything written since
                // the last drain.
                _writebuffer.Position = 0;
                var pkey = ProtectionAlgorithm.Key;
                var iv = CreateNextIV();
                DebugVerifier.Assert(iv.Length == BlockByteSize);
                // The IV goes out in clear ahead of the ciphertext, so ProtectedWrite can read it
                // back as the message's first 16 bytes.
                destination.Write(iv);
                // Disposing the crypto stream at the end of this block writes the final block,
                // while the destination itself stays open.
                using (var encryptor = ProtectionAlgorithm.CreateEncryptor(pkey, iv))
                using (var cryptostream = new CryptoStream(destination, encryptor, CryptoStreamMode.Write, true))
                {
                    _writebuffer.CopyTo(cryptostream);
                }
                // Cleared inside the lock, so a user write cannot slip in between the copy and the
                // reset.
                _writebuffer.SetLength(0);
            }
        }

        /// <summary>
        /// Handle encrypted data on the given stream.
        /// </summary>
        /// <param name="source">The source of the raw data.</param>
        /// <param name="bytes">The amount of data to read from the source.</param>
        public void ProtectedWrite(System.IO.Stream source, int bytes)
        {
            // Limits reading to the given byte count, so the decryptor cannot run into whatever
            // follows this message.
            var partialstream = new Common.PartialReadStream(source, bytes);
            using (partialstream)
            {
                lock (_readbuffer)
                {
                    // Appends after any plaintext not yet read; start marks where this message
                    // begins.
                    _readbuffer.Seek(0, SeekOrigin.End);
                    var start = _readbuffer.Length;
                    var pkey = ProtectionAlgorithm.Key;
                    var iv = ValidateIV(partialstream.ReadBuffer(BlockByteSize));
                    using (var decryptor = ProtectionAlgorithm.CreateDecryptor(pkey, iv))
                    using (var cryptostream = new CryptoStream(partialstream, decryptor, CryptoStreamMode.Read, true))
                    {
                        try
                        {
                            cryptostream.CopyTo(_readbuffer);
                        }
                        catch
                        {
                            // A message that fails to decrypt leaves no partial plaintext behind.
                            _readbuffer.SetLength(start);
                            throw;
                        }
                    }
                }
            }
            // Reached only on success: it leaves the source just past this message however much
            // the crypto stream consumed, then wakes a pending read on the event path.
            source.Position = partialstream.BasePosition + partialstream.Length;
            QueueEvent(new UserReadAvailable());
        }

        /// <summary>
        /// Only the asynchronous Begin/End calls are supported; synchronous access, seeking and
        /// flushing throw.
        /// </summary>
        public override void Flush() => throw new NotSupportedException();
        public override int Read(byte[] buffer, int offset, int count) => throw new NotSupportedException();
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
        public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();

        #endregion

        /// <summary>
        /// Called on the first user read or write; later calls leave the state unchanged.
        /// </summary>
        private void Initialize()
        {
            if (State is Initial)
            {
                SetState(new Writing());
            }
        }

        /// <summary>
        /// Unwraps one level of TargetInvocationException so that EndRead surfaces the inner error.
        /// </summary>
        private Exception ConvertException(Exception ex)
        {
            if ((ex as TargetInvocationException)?.InnerException is Exception inner)
            {
                ex = inner;
            }
            return ex;
        }
    }
}
