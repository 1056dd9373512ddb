/*
 * Base for read-only GCM streams that route each Stream call through an event state machine: Read
 * queues a ReadEvent and waits for a subclass handler to fill it, Seek(0) queues a ResetEvent, and
 * Close or Dispose queue a CloseEvent that disposes the machine. Subclasses register handlers,
 * call Initialize(iv) to set up GHASH, Y0 and KTag, and use PopulateReadBuffer and SatisfyRead to
 * move bytes through a Buffer of BufferSize bytes. Length, reading Position, Write and SetLength
 * are unsupported.
 */
using System;
using System.IO;
using Security.Interfaces;
using Security.Interfaces.Algorithms;
using Security.Interfaces.Protection;
using Common;
using System.Runtime.CompilerServices;

namespace Security.Protection.Streams
{


    /// <summary>
    /// implements an SP 800-38D GCM protection stream.
    /// </summary>


    public abstract class ProtectionStreamBase : Stream, IProtectionStreamOptions
    {

        /// <summary>
        /// Holds the current state and the event queue; it starts in Initial and handles CloseEvent
        /// from construction.
        /// </summary>
        private readonly Machine _machine;

        /// <summary>
        /// Capacity of each Buffer and the fill limit PopulateReadBuffer stops at.
        /// </summary>
        protected const int BufferSize = 1024;
        /// <summary>
        /// When true, the machine logs every state change and processed event.
        /// </summary>
        protected bool ShowEvents = false;

        protected virtual void OnStateChanged(StateBase snew)
        {
        }


        protected StateBase State => _machine.State;
        protected void SetState(StateBase snew)
        {
            _machine.SetState(snew);
        }


        /// <summary>
        /// The event is returned so the caller can wait on it, as Read does.
        /// </summary>
        protected E QueueEvent<E>(E e)
        {
            _machine.QueueEvent(e);
            return e;
        }

        protected void AddHandler<E>(Action<E> action)
        {
            _machine.AddHandler(action);
        }

        protected IStreamProtectionSupport P { get; }
        /// <summary>
        /// Y0 comes from hashing the IV with a child of GHASH; it starts the counter and, once
        /// encrypted, becomes KTag.
        /// </summary>
        protected byte[] Y0 { get; private set; }
        protected IGHASH GHASH { get; private set; }
        protected byte[] KTag { get; private set; }

        public int BlockSize => P.BlockSize;
        public StreamProtectOptions Options { get; }



        protected ProtectionStreamBase(IStreamProtectionSupport p, StreamProtectOptions options)
        {
            P = p;
            Options = options ?? new StreamProtectOptions();
            _machine = new Machine(this);
            _machine.AddHandler<CloseEvent>(ProcessClose);
        }



        public override string ToString()
            => GetType().Name;



        /// <summary>
        /// Creates a fresh GHASH on each call, so a reset also restarts the authentication sum. The
        /// child shares the root's subkey, and reading its Value flushes any partial block, so an
        /// IV shorter than 16 bytes is zero padded before hashing.
        /// </summary>
        protected void Initialize(byte[] iv)
        {
            GHASH = P.CreateGHASH();
            var h = GHASH.CreateChild();
            h.Write(iv);
            Y0 = h.Value;

            if (!Options.OmitTag)
            {
                // KTag is left unset with OmitTag; the tag is only computed when OmitTag is off.
                KTag = P.EncryptBlock(Y0);
            }
        }



        /// <summary>
        /// Reads until the buffer holds BufferSize bytes or the input returns 0, and returns true
        /// only in the second case. With 16 bytes present and 100 left in the input, W ends at 116
        /// and true is returned; if the buffer fills exactly, false is returned and the next call
        /// finds the end with no new bytes.
        /// </summary>
        protected bool PopulateReadBuffer(Buffer buffer, Stream input)
        {
            bool z = false;
            while (BufferSize > buffer.W)
            {
                int n = input.Read(buffer.Data, buffer.W, BufferSize - buffer.W);

                if (n > 0)
                {
                    buffer.W += n;
                }
                else
                {
                    z = true;
                    break;
                }
            }
            return z;
        }




        /// <summary>
        /// Copies buffered bytes into the request and returns false once it is full, which ends the
        /// handler loop. It returns true only when the buffer is empty and the request is unfilled,
        /// resetting R and W to 0 so the next fill starts at the front. With 10 requested and 4
        /// buffered, 4 are copied and true is returned; a request of 0 returns false at once.
        /// </summary>
        protected bool SatisfyRead(Buffer buffer, ReadEvent e)
        {

            bool z = false;

            while (e.Count > e.Result)
            {
                int n = buffer.W - buffer.R;

                if (n > 0)
                {
                    n = Math.Min(n, e.Count - e.Result);
                    Array.Copy(buffer.Data, buffer.R, e.Buffer, e.Offset + e.Result, n);
                    buffer.R += n;
                    e.Result += n;
                    continue;
                }

                z = true;
                buffer.R = buffer.W = 0;
                break;
            }

            return z;
        }






        protected abstract class StateBase
        {
            public override string ToString()
                => GetType().Name;
        }


        protected class Initial : StateBase { }
        protected class Reading : StateBase { }
        protected class EndOfFile : StateBase { }
        protected class Final : StateBase { }
        protected class Closed : StateBase { }



        /// <summary>
        /// Result counts bytes already copied across handler passes; Read returns it, and 0 means
        /// the stream has ended.
        /// </summary>
        protected class ReadEvent : WaitableEvent
        {
            public readonly byte[] Buffer;
            public readonly int Offset;
            public readonly int Count;
            public int Result;

            public ReadEvent(byte[] buffer, int offset, int count)
            {
                Buffer = buffer;
                Offset = offset;
                Count = count;
            }
        }

        protected class ResetEvent { }
        protected class CloseEvent { }


        protected class Machine : EventStateMachine<object, StateBase>
        {
            private readonly ProtectionStreamBase _parent;

            public Machine(ProtectionStreamBase parent)
                : base(new Initial())
            {
                _parent = parent;
            }


            protected override void OnAfterStateChange(StateBase sold, StateBase snew)
            {

                base.OnBeforeStateChange(sold, snew);

                if (_parent.ShowEvents)
                {
                    Log.Pimp("[{0,-30}] state [{1,-30}] ====> [{2}]", _parent, sold, snew);
                }

                // Subclasses see each new state through the OnStateChanged hook, after any
                // logging.
                _parent.OnStateChanged(snew);

            }


            protected override void OnAfterEventProcess(object e)
            {

                base.OnAfterEventProcess(e);

                if (_parent.ShowEvents)
                {
                    Log.Debug("[{0,-30}] event [{1,-30}] ----- [{2}]", _parent, this.State, e);
                }
            }
        }

        /// <summary>
        /// R is the next byte to hand out and W the end of valid data; the fill and drain methods
        /// keep 0 ≤ R ≤ W ≤ BufferSize.
        /// </summary>
        protected class Buffer
        {

            public byte[] Data;
            public int R;
            public int W;

            public Buffer()
            {
                Data = new byte[BufferSize];
                R = W = 0;
            }

            public void Clear()
            {
                R = W = 0;
            }

        }


        /// <summary>
        /// Defaults to no reset; CanSeek, Seek and the ProtectStream Position getter all follow
        /// this value.
        /// </summary>
        protected virtual bool IsResetSupported() => false;


        protected virtual void ProcessClose(CloseEvent e)
        {
            // cannot re-open the stream, just dispose it.
            _machine.Dispose();
        }



        public override bool CanRead => true;
        public override bool CanSeek => this.IsResetSupported();
        public override bool CanWrite => false;
        /// <summary>
        /// Blocks until a handler completes the event; the result is the number of bytes copied
        /// into buffer.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            return this.QueueEvent(new ReadEvent(buffer, offset, count)).WaitAndValidate().Result;
        }


        public override void Close()
        {
            // state machine will handle the actual close.
            QueueEvent(new CloseEvent());
        }

        public override long Length => throw new NotSupportedException($"E2512-04: protected stream [{this}] does not support length.");

        public override long Position
        {
            get => throw new NotSupportedException($"E2512-05: protected stream [{this}] does not support positioning.");
            set => Seek(value, SeekOrigin.Begin);
        }



        public override void Flush()
        {
        }


        /// <summary>
        /// Only the offset is checked, so with reset supported any origin with offset 0 queues a
        /// reset and returns 0 without waiting for it.
        /// </summary>
        public override long Seek(long offset, SeekOrigin origin)
        {

            if (IsResetSupported())
            {
                if (offset == 0)
                {
                    // state machine will handle the actual reset.
                    QueueEvent(new ResetEvent());
                    return 0;
                }
                else
                    throw new NotSupportedException("E2107-05: seeking is only supported to position zero.");
            }
            else
                throw new NotSupportedException($"E2107-04: unable to reset [{this}].");
        }




        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }


        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Queues a CloseEvent before base disposal so the machine is disposed by its own close
        /// handler.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            QueueEvent(new CloseEvent());
            base.Dispose(disposing);
        }

    }  // ProtectionStreamBase


}
