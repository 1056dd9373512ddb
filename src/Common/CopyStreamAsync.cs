/*
 * Copies one stream into another asynchronously as a loop of events run through a private
 * EventStateMachine. A start event moves the state from Initial to Running, and entering Running
 * queues a read. Each completed read of more than zero bytes queues a write of those bytes, and
 * each completed write queues the next read. A zero-byte read ends the transfer, and any exception
 * caught along the way becomes an ErrorEvent; both lead to the Final state, where the Completed
 * handler runs and the task returned by Run finishes. A second start is rejected once the state
 * has left Initial.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Common
{
    public class CopyStreamAsync
    {
        /// <summary>
        /// 64 KiB; DetermineBufferSize derives buffer sizes from it, up to eight times this value
        /// for long seekable sources.
        /// </summary>
        public const int DefaultBufferSize = 65536;

        protected void AddHandler<E>(Action<E> action)
        {
            _machine.AddHandler<E>(action);
        }

        protected E QueueEvent<E>(E e)
        {
            _machine.QueueEvent(e);
            return e;
        }

        protected StateBase State => _machine.State;

        protected void SetState(StateBase snew) => _machine.SetState(snew);

        protected Stream From { get; }

        protected Stream To { get; }

        protected Action<Exception> Completed { get; private set; }

        protected Action<int> Progress { get; private set; }

        public long BytesTransferred { get; private set; }

        public int BufferSize { get; private set; }

        /// <summary>
        /// The buffer size is fixed from the source's position at construction, so seeking the
        /// source afterwards does not change it. Each event type is bound to its Process method
        /// here, before any event can be queued.
        /// </summary>
        public CopyStreamAsync(Stream source, Stream destination)
        {
            From = source;
            To = destination;
            BufferSize = DetermineBufferSize(source);
            _machine = new Machine(this);
            AddHandler<StartEvent>(ProcessStart);
            AddHandler<ReadBeginEvent>(ProcessReadBegin);
            AddHandler<ReadCompleteEvent>(ProcessReadComplete);
            AddHandler<WriteBeginEvent>(ProcessWriteBegin);
            AddHandler<WriteCompleteEvent>(ProcessWriteComplete);
            AddHandler<TransferCompleteEvent>(ProcessTransferComplete);
            AddHandler<ErrorEvent>(ProcessError);
        }

        /// <summary>
        /// The hash code lets log lines from different instances be told apart.
        /// </summary>
        public override string ToString() => GetType().Name + "(" + GetHashCode().ToString() + ")";

        protected abstract class StateBase
        {
            public override string ToString() => GetType().Name;
        }

        protected class Initial : StateBase
        {
        }

        /// <summary>
        /// Keeps the StartEvent that began the run so later steps can read its cancellation token
        /// and complete its task.
        /// </summary>
        protected class Running : StateBase
        {
            public StartEvent Trigger { get; }

            public Running(StartEvent e)
            {
                Trigger = e;
            }
        }

        /// <summary>
        /// Error is null for a normal end of transfer and holds the exception for failure or
        /// cancellation.
        /// </summary>
        protected class Final : StateBase
        {
            public readonly Exception Error;

            public Final(Exception error)
            {
                Error = error;
            }
        }

        protected abstract class CopyStreamEvent
        {
            public override string ToString() => GetType().Name;
        }

        /// <summary>
        /// Holds the caller's cancellation token and the TaskCompletionSource behind the task
        /// returned by Run. Complete may run only once, since a second SetResult or SetException
        /// throws InvalidOperationException.
        /// </summary>
        protected class StartEvent : CopyStreamEvent
        {
            private CancellationToken _cts;

            public CancellationToken Cancellation => _cts;

            public Task Task => _cs.Task;

            private readonly TaskCompletionSource<int> _cs = new TaskCompletionSource<int>();

            public StartEvent(CancellationToken cts)
            {
                _cts = cts;
            }

            public void Complete(Exception error = null)
            {
                if (error != null) _cs.SetException(error);
                else _cs.SetResult(0);
            }
        }

        protected class ReadBeginEvent : CopyStreamEvent
        {
        }

        protected class ReadCompleteEvent : CopyStreamEvent
        {
            public readonly IAsyncResult Result;

            public ReadCompleteEvent(IAsyncResult result)
            {
                Result = result;
            }
        }

        /// <summary>
        /// Length is the byte count the read returned, which can be less than the buffer size. The
        /// buffer itself is recovered from the read's AsyncState, which BeginRead sets to the newly
        /// allocated array.
        /// </summary>
        protected class WriteBeginEvent : CopyStreamEvent
        {
            public readonly ReadCompleteEvent Read;

            public readonly int Length;

            public byte[] Buffer => (byte[])Read.Result.AsyncState;

            public WriteBeginEvent(ReadCompleteEvent read, int length)
            {
                Read = read;
                Length = length;
            }
        }

        /// <summary>
        /// Write recovers the originating WriteBeginEvent from AsyncState, because BeginWrite
        /// passes it as the state object; this makes the written length available after completion.
        /// </summary>
        protected class WriteCompleteEvent : CopyStreamEvent
        {
            public readonly IAsyncResult Result;

            public WriteBeginEvent Write => (WriteBeginEvent)Result.AsyncState;

            public WriteCompleteEvent(IAsyncResult result)
            {
                Result = result;
            }
        }

        protected class TransferCompleteEvent : CopyStreamEvent
        {
        }

        protected class ErrorEvent : CopyStreamEvent
        {
            public readonly Exception Error;

            public ErrorEvent(Exception error)
            {
                Error = error;
            }
        }

        /// <summary>
        /// Connects the generic state machine to this class: after every state change it calls
        /// OnStateChanged, which turns the Running and Final states into actions. Logging happens
        /// only when ShowEvents is true.
        /// </summary>
        private class Machine : EventStateMachine<object, StateBase>
        {
            private readonly CopyStreamAsync _parent;

            public Machine(CopyStreamAsync parent) : base(new Initial())
            {
                _parent = parent;
            }

            protected override void OnAfterStateChange(StateBase sold, StateBase snew)
            {
                base.OnAfterStateChange(sold, snew);
                if (_parent.ShowEvents) Log.Highlight("[{0,-30}] state [{1,-30}] ====> [{2}]", _parent, sold, snew);
                _parent.OnStateChanged(sold, snew);
            }

            protected override void OnAfterEventProcess(object e)
            {
                base.OnAfterEventProcess(e);
                if (_parent.ShowEvents) Log.Debug("[{0,-30}] state [{1,-30}] ----- [{2}]", _parent, State, e);
            }
        }

        private Machine _machine;

        private IAsyncResult _reading;

        protected virtual bool ShowState => Verbose;

        protected virtual bool ShowEvents => Verbose;

        /// <summary>
        /// Turns on the state and event logging through ShowEvents.
        /// </summary>
        public bool Verbose { get; set; }

        /// <summary>
        /// Throws ApplicationException, which BeginWrite catches and turns into an ErrorEvent.
        /// </summary>
        protected void Check(bool condition, string message = null)
        {
            if (!condition) throw new ApplicationException(message ?? "E4294-09: copy stream async check.");
        }

        /// <summary>
        /// Only one completion handler is kept, so a later call replaces the earlier one. It
        /// receives null on success.
        /// </summary>
        public CopyStreamAsync WhenCompleted(Action<Exception> handler)
        {
            Completed = handler;
            return this;
        }

        /// <summary>
        /// Receives the length of each completed write, not a running total; the total is in
        /// BytesTransferred.
        /// </summary>
        public CopyStreamAsync WhenProgress(Action<int> handler)
        {
            Progress = handler;
            return this;
        }

        /// <summary>
        /// Accepts 4,096 to 16,777,216 bytes inclusive and overrides the size chosen from the
        /// source. Outside that range it throws and leaves BufferSize unchanged. Because each read
        /// allocates a new buffer, the change applies from the next read.
        /// </summary>
        public CopyStreamAsync WithBufferSize(int argument)
        {
            if (4 * 1024 <= argument && argument <= 1024 * 1024 * 16) BufferSize = argument;
            else throw new ArgumentException("E3159-09: copy buffer argument is out of range.");
            return this;
        }

        /// <summary>
        /// Starts without cancellation and discards the StartEvent's task, so the copy's outcome
        /// reaches the caller only through the WhenCompleted handler.
        /// </summary>
        public void Start()
        {
            this.QueueEvent(new StartEvent(default));
        }

        /// <summary>
        /// The returned task completes when the copy reaches Final from Running. It fails with the
        /// copy's error, or with an OperationCanceledException on cancellation. It fails with
        /// InvalidOperationException if this instance was already started.
        /// </summary>
        public Task Run(CancellationToken cts = default)
        {
            return this.QueueEvent(new StartEvent(cts)).Task;
        }

        /// <summary>
        /// Runs after every state change. Entering Running queues the first read. Entering Final
        /// passes the error (null on success) to the completion handler. The StartEvent task is
        /// completed only when Final follows Running directly, which keeps it to a single
        /// completion.
        /// </summary>
        protected virtual void OnStateChanged(StateBase sold, StateBase snew)
        {
            switch (snew)
            {
                case Running _:
                    this.QueueEvent(new ReadBeginEvent());
                    break;
                case Final signal:
                    Completed?.Invoke(signal.Error);
                    if (sold is Running running)
                    {
                        running.Trigger.Complete(signal.Error);
                    }
                    break;
            }
        }

        /// <summary>
        /// SetState triggers OnStateChanged, which queues the first read, and done then records
        /// that the task will be completed later when Final is reached. If the state is not
        /// Initial, or SetState throws, the task is completed here with that exception instead.
        /// </summary>
        private void ProcessStart(StartEvent e)
        {
            var done = false;
            Exception error = null;
            try
            {
                if (State is Initial)
                {
                    SetState(new Running(e));
                    done = true;
                }
                else
                {
                    throw new InvalidOperationException("E5162-03: cannot start in state [" + State + "].");
                }
            }
            catch (Exception x)
            {
                error = x;
            }
            if (!done)
            {
                e.Complete(error);
            }
        }

        /// <summary>
        /// Cancellation is checked only here, before each read, so a read or write already in
        /// progress finishes first. Read requests that arrive when the state is no longer Running
        /// are ignored.
        /// </summary>
        private void ProcessReadBegin(ReadBeginEvent e)
        {
            if (State is Running running)
            {
                if (running.Trigger.Cancellation.IsCancellationRequested)
                {
                    SetState(new Final(new OperationCanceledException("E5162-04: copy operation cancelled.")));
                }
                else
                {
                    BeginRead();
                }
            }
        }

        private void ProcessReadComplete(ReadCompleteEvent e)
        {
            EndRead(e);
        }

        private void ProcessWriteBegin(WriteBeginEvent e)
        {
            BeginWrite(e);
        }

        /// <summary>
        /// The count added comes from the WriteBeginEvent, which holds the number of bytes handed
        /// to BeginWrite.
        /// </summary>
        private void ProcessWriteComplete(WriteCompleteEvent e)
        {
            EndWrite(e);
            BytesTransferred += e.Write.Length;
            Progress?.Invoke(e.Write.Length);
        }

        /// <summary>
        /// Any error ends the copy with that exception as the Final error, whatever the current
        /// state.
        /// </summary>
        private void ProcessError(ErrorEvent e)
        {
            SetState(new Final(e.Error));
        }

        /// <summary>
        /// The state check stops a completion that arrives after an error or cancellation has
        /// already reached Final from replacing that outcome.
        /// </summary>
        private void ProcessTransferComplete(TransferCompleteEvent e)
        {
            if (State is Running)
            {
                SetState(new Final(null));
            }
        }

        /// <summary>
        /// Allocates a new buffer for every read and passes it as the async state, which is how
        /// WriteBeginEvent later finds the data. The callback only queues an event, so EndRead runs
        /// in the event handler rather than in the callback itself.
        /// </summary>
        private void BeginRead()
        {
            try
            {
                var buffer = new byte[BufferSize];
                _reading = From.BeginRead(buffer, 0, buffer.Length, CompleteRead, buffer);
            }
            catch (Exception error)
            {
                this.QueueEvent(new ErrorEvent(error));
            }
        }

        private void CompleteRead(IAsyncResult ar)
        {
            this.QueueEvent(new ReadCompleteEvent(ar));
        }

        /// <summary>
        /// A positive count moves on to writing that many bytes. A count of zero means the source
        /// is exhausted and ends the transfer. An exception from EndRead becomes an ErrorEvent.
        /// </summary>
        private void EndRead(ReadCompleteEvent e)
        {
            try
            {
                var x = From.EndRead(e.Result);
                if (0 < x)
                {
                    this.QueueEvent(new WriteBeginEvent(e, x));
                }
                else
                {
                    this.QueueEvent(new TransferCompleteEvent());
                }
            }
            catch (Exception error)
            {
                this.QueueEvent(new ErrorEvent(error));
            }
        }

        /// <summary>
        /// Passes the WriteBeginEvent itself as async state so that WriteCompleteEvent.Write can
        /// recover the buffer length afterwards.
        /// </summary>
        private void BeginWrite(WriteBeginEvent e)
        {
            try
            {
                Check(e.Buffer != null);
                To.BeginWrite(e.Buffer, 0, e.Length, CompleteWrite, e);
            }
            catch (Exception error)
            {
                this.QueueEvent(new ErrorEvent(error));
            }
        }

        private void CompleteWrite(IAsyncResult ar)
        {
            this.QueueEvent(new WriteCompleteEvent(ar));
        }

        /// <summary>
        /// The next read is queued only after EndWrite succeeds, so at most one read or write is
        /// outstanding at a time.
        /// </summary>
        void EndWrite(WriteCompleteEvent e)
        {
            try
            {
                To.EndWrite(e.Result);
                this.QueueEvent(new ReadBeginEvent());
            }
            catch (Exception error)
            {
                this.QueueEvent(new ErrorEvent(error));
            }
        }

        /// <summary>
        /// For a seekable source the size follows the bytes left. Fewer than 65,536 uses exactly
        /// that count, so 1,000 bytes left gives a 1,000-byte buffer. Fewer than 524,288 uses
        /// 65,536, and anything more uses 524,288. A non-seekable source, whose Length cannot be
        /// read, gets 65,536.
        /// </summary>
        private int DetermineBufferSize(Stream source)
        {
            int n;
            if (source.CanSeek)
            {
                var remaining = source.Length - source.Position;
                if (remaining < DefaultBufferSize) n = (int)remaining;
                else if (remaining < DefaultBufferSize * 8) n = DefaultBufferSize;
                else n = DefaultBufferSize * 8;
            }
            else
            {
                n = DefaultBufferSize;
            }
            return n;
        }
    }
}
