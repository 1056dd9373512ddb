/*
 * Serves content from one lazily acquired stream through an event-driven state machine that
 * computes the content's SHA-256 digest and size on a background task. CalculateDigest queues an
 * event and blocks. The first request moves the machine from Initial to Digesting, which starts
 * CalculateDigestWork; its DigestCompletedEvent, or a fault in the task, then moves the machine to
 * Digested or Failed and completes the queued waiters. GetContent and the digest task share the
 * acquired stream and read it under Lock at explicit positions through multiplex reader streams.
 * CloseStream is called only when no counted reader, no pin (when KeepWhenPinned) and no digest
 * waiter is left.
 */
using DORLERIA.Diagnostics;
using DORLERIA.Exceptions;
using DORLERIA.Interfaces;
using DORLERIA.Streams;
using Common;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace DORLERIA.Content
{
    /// <summary>
    /// <see cref="IDynamicStreamContent"/> driven by an event-oriented state machine.
    /// </summary>
    public abstract class DynamicStreamContent : Streams.StreamContentBase, IDisposable, IDynamicStreamContent, IMultiplexStreamSource
    {
        /// <summary>
        /// States and events print their type name, which is what the ShowEvents log lines show.
        /// </summary>
        protected abstract class StateBase { public override string ToString() => GetType().Name; }
        private class Initial : StateBase { }
        private class Digesting : StateBase { }
        /// <summary>
        /// Digested keeps the completion event so that OnStateChanged can copy its digest and size
        /// into the fields and hand the digest to the waiters.
        /// </summary>
        private class Digested : StateBase { public readonly DigestCompletedEvent E; public Digested(DigestCompletedEvent e) { E = e; } }
        /// <summary>
        /// Failed keeps the error that pending waiters are completed with; later digest requests
        /// get an E3155-10 InvalidOperationException instead. No handler leaves this state.
        /// </summary>
        private class Failed : StateBase { public readonly Exception Error; public Failed(Exception error) { Error = error; } }

        protected class DynamicStreamWaitableEvent : WaitableEvent { public override string ToString() => GetType().Name; }
        protected class DynamicStreamEvent { public override string ToString() => GetType().Name; }
        /// <summary>
        /// This is the only waitable event: CalculateDigest blocks on it, and the machine stores
        /// the result in Digest before completing it.
        /// </summary>
        private class CalculateDigestEvent : DynamicStreamWaitableEvent { public byte[] Digest; }
        protected class DigestCompletedEvent : DynamicStreamEvent
        { public readonly byte[] Digest; public readonly long FileSize; public DigestCompletedEvent(byte[] d, long size) { Digest = d; FileSize = size; } }
        /// <summary>
        /// A SetFileSizeEvent is honoured only in Initial; once digesting starts, the size comes
        /// from the length of the hashed stream.
        /// </summary>
        protected class SetFileSizeEvent : DynamicStreamEvent { public readonly long FileSize; public SetFileSizeEvent(long size) { FileSize = size; } }
        /// <summary>
        /// An ErrorEvent is accepted in every state and always leads to Failed.
        /// </summary>
        protected class ErrorEvent : DynamicStreamEvent { public readonly Exception Error; public ErrorEvent(Exception error) { Error = error; } }

        /// <summary>
        /// Machine forwards every state change to the owning content, so side effects such as
        /// starting the digest task live in OnStateChanged rather than in the event handlers.
        /// </summary>
        private class Machine : EventStateMachine<object, StateBase>
        {
            readonly DynamicStreamContent _parent;
            public Machine(DynamicStreamContent parent) : base(new Initial()) { _parent = parent; }

            protected override void OnAfterStateChange(StateBase sold, StateBase snew)
            { base.OnAfterStateChange(sold, snew); if (_parent.ShowEvents) Log.Debug("[{0,-30}] state [{1,-30}] ====> [{2}].", _parent, sold, snew); _parent.OnStateChanged(sold, snew); }

            protected override void OnAfterEventProcess(object e)
            { base.OnAfterEventProcess(e); if (_parent.ShowEvents) Log.Highlight("[{0,-30}] state [{1,-30}] ----- [{2}].", _parent, State, e); }
        }

        /// <summary>
        /// Called under Lock, and only while _acquiredstream is null, from GetContent or the digest
        /// task; the result stays cached in _acquiredstream until cleanup clears it.
        /// </summary>
        protected abstract System.IO.Stream AcquireStream();
        /// <summary>
        /// Called under Lock, only from CleanupIfPossible, right before _acquiredstream is cleared.
        /// </summary>
        protected abstract void CloseStream();

        /// <summary>
        /// <see langword="true"/> if content is immutable and may be considered disposed content is actually preserved.
        /// </summary>  
        /// <see cref="StreamContentBase.PinCount"/>
        protected virtual bool KeepWhenPinned => true;

        /// <summary>
        /// Readers of this type serve the digest task and are kept out of _readers by
        /// ShouldCountReader, so they never hold the stream open on their own.
        /// </summary>
        private class DigestReadStream: Common.MultiplexReadStream
        {
            public DigestReadStream(IMultiplexStreamSource parent) : base(parent) { }
        }

        readonly Machine _machine;
        /// <summary>
        /// Counts the open content readers; while this set is non-empty, cleanup keeps the stream
        /// open.
        /// </summary>
        readonly HashSet<MultiplexReadStream> _readers;
        /// <summary>
        /// Holds the CalculateDigestEvents that arrived in Initial or Digesting; they are all
        /// completed together when digesting ends.
        /// </summary>
        readonly WaitableEventQueue<CalculateDigestEvent> _digestwaiters;
        Stream _acquiredstream;
        /// <summary>
        /// Lock guards the acquired stream, the reader set and the waiter queue. It is held across
        /// each read so that positioning and reading stay paired when readers run concurrently.
        /// </summary>
        protected object Lock { get; }
        bool _disposed;
        byte[] _digest = null; long? _filesize = null;

        protected StateBase State => _machine.State;
        void SetState(StateBase snew) { _machine.SetState(snew); }
        /// <summary>
        /// Returns the queued event so that callers such as CalculateDigest can wait on it.
        /// </summary>
        protected T QueueEvent<T>(T e) { _machine.QueueEvent(e); return e; }

        public override byte[] OriginalDigest => _digest;
        public override long? FileSize => _filesize;
        public override string Source => null;
        public bool IsInRepository => false;
        public override bool IsDynamic => !IsInRepository;
        protected DynamicStreamContent()
        {
            // _index comes from a static counter of this class, so it is distinct from the base ID
            // and appears only in ToString.
            _index = Interlocked.Increment(ref _counter);
            _machine = new Machine(this);
            _digestwaiters = new WaitableEventQueue<CalculateDigestEvent>();
            _readers = new HashSet<MultiplexReadStream>(); Lock = new object();
            //.. install state-transition-event handlers
            _machine.AddHandler<CalculateDigestEvent>(ProcessCalculateDigest);
            _machine.AddHandler<DigestCompletedEvent>(ProcessDigestCompleted);
            _machine.AddHandler<SetFileSizeEvent>(ProcessSetFileSize);
            _machine.AddHandler<ErrorEvent>(ProcessError);
        }

        /// <summary>
        /// Event and state logging is on when the StreamContentEventsTraceFlag trace is enabled;
        /// subclasses may widen this.
        /// </summary>
        public virtual bool ShowEvents => ClassTrace.IsTraceEnabled(typeof(StreamContentEventsTraceFlag));
        /// <summary>
        /// The digest is appended only once it is known, which is after the Digested state was
        /// reached.
        /// </summary>
        public override string ToString() { return GetType().Name + "(" + _index.ToString() + ((_digest == null) ? string.Empty : ", " + DigestFormatter.To7String(this._digest)) + ")"; }

        public override byte[] CalculateDigest()
        {
            //^ return digest, wait if necesary ....
            var e = QueueEvent(new CalculateDigestEvent());
            // Blocks until the event is completed: at once in the Digested or Failed state,
            // otherwise later through CompleteWaiters.
            e.WaitAndValidate();
            return e.Digest;
        }

        /// <summary>
        /// Retrieve read-only stream for reading from content via <see cref="MultiplexReadStream"/>.
        /// </summary>
        /// <returns></returns>
        public override Stream GetContent()
        {
            lock (Lock)
            {
                // The stream must be acquired before the reader exists, because RegisterReader
                // throws while nothing is acquired.
                _acquiredstream = _acquiredstream ?? AcquireStream();
                MultiplexReadStream s = new DynamicStreamContentReader(this);
                return s;
            }
        }

        public void Close() { }

        #region STATE-MACHINE

        /// <summary>
        /// Runs inside the Digested transition. FileSize here is the length of the digest stream
        /// after hashing, and it overwrites any size that a SetFileSizeEvent stored.
        /// </summary>
        protected virtual void SetDigest(DigestCompletedEvent e)
        {
            _filesize = e.FileSize;
            _digest = e.Digest;
        }

        private void OnStateChanged(StateBase sold, StateBase snew)
        {
            // Entering Digesting is the one place the digest task starts, and no handler returns
            // to Initial, so the task starts at most once.
            if (snew is Digesting) BeginTask(() => CalculateDigestWork());
            else if (snew is Digested t1)
            {
                SetDigest(t1.E);
                // The waiters are completed without error, and each one receives the digest
                // through the post action.
                CompleteWaiters(null, e => e.Digest = t1.E.Digest);
            }
            else if (snew is Failed t2)
            { CompleteWaiters(t2.Error); }
        }

        private void BeginTask(Action action)
        {
            //^ we could begin a planned task arbitrary later.....
            var task = new Task(action);
            // The continuation runs for every outcome, but CheckTask reacts only to faults; a
            // successful run relies on CalculateDigestWork queuing its own completion event.
            task.ContinueWith(t => CheckTask(t));
            task.Start();
        }
        private void CheckTask(Task t)
        {
            // t.Exception is an AggregateException, so Failed and the waiters receive the wrapper
            // rather than the original exception.
            if (t.Exception != null) QueueEvent(new ErrorEvent(t.Exception));
        }
        #endregion

        private void EnqueueWaiter(CalculateDigestEvent e)
        { lock (Lock) { _digestwaiters.Enqueue(e); } }
        /// <summary>
        /// Waiters are detached and cleanup is checked under Lock, but the waiters are completed
        /// only after the lock is released.
        /// </summary>
        private void CompleteWaiters(Exception error, Action<CalculateDigestEvent> post = null)
        { WaitableEventQueue<CalculateDigestEvent> copy; lock (Lock) { copy = _digestwaiters.Detach(); CleanupIfPossible(); } copy.Complete(error, post); }

        private void ProcessSetFileSize(SetFileSizeEvent e)
        {
            // Only a size given before digesting starts is stored; a later one is reported as
            // unhandled.
            if (State is Initial) _filesize = e.FileSize;
            else ReportUnhandledEvent(e);
        }

        private void ProcessDigestCompleted(DigestCompletedEvent e)
        {
            // A completion that arrives outside Digesting, for instance after Failed, is logged
            // and dropped.
            if (State is Digesting) SetState(new Digested(e));
            else ReportUnhandledEvent(e);
        }

        private void ProcessCalculateDigest(CalculateDigestEvent e)
        {
            // deferred marks requests parked in the waiter queue. All other requests, including
            // the one that hits the exception in the Failed state, are completed at the end of
            // this handler.
            Exception error = null; bool deferred = false;
            try
            {
                if (State is Initial)
                {
                    EnqueueWaiter(e);// Queue before Digesting to avoid interrupt.
                    SetState(new Digesting());
                    deferred = true;
                }
                else if (State is Digesting)
                { EnqueueWaiter(e); deferred = true; }
                else if (State is Digested)
                { e.Digest = _digest; }
                else
                    throw new InvalidOperationException($"E3155-10: stream [{this}] " +
                        $"was unable to calculate digest in state [{State}].");
            }
            catch (Exception x) { error = x; }
            if (!deferred) e.Complete(error);
        }

        private void ProcessError(ErrorEvent e)
        {
            Log.CreateWarning().WithHeader($"W2520-20: stream content [{this}] error [{e.Error?.GetType()?.Name}]:").WithExceptionData(e.Error).Submit();
            // ProcessError switches to Failed from whatever state is current, and entering Failed
            // completes the pending waiters with this error.
            SetState(new Failed(e.Error));
        }

        private void CalculateDigestWork()
        {
            //^ This is the first begin task, here we acquire the content-stream ......
            byte[] digest; Stream s = null; long size;
            // The hash reads the whole stream through a DigestReadStream, and the size is taken
            // from that stream's length. The reader is disposed even when hashing throws; in that
            // case no completion event is queued, and the fault of the task leads to an
            // ErrorEvent.
            try { lock (Lock) { _acquiredstream = _acquiredstream ?? AcquireStream(); s = new DigestReadStream(this); } digest = s.ToSHA256(); size = s.Length; } finally { s?.Dispose(); }
            //^ Reached if the task completes normally
            QueueEvent(new DigestCompletedEvent(digest, size));
        }

        /// <summary>
        /// Implement set of RegisterReader in an encapsulated fashion.
        /// </summary>
        /// <returns>Returns its current length.</returns>
        long IMultiplexStreamSource.RegisterReader(MultiplexReadStream reader)
        {
            long l = 0;
            lock (Lock)
            {
                // Readers can register only while a stream is acquired; the value returned is the
                // current length of the acquired stream.
                if (_acquiredstream == null) throw new InvalidOperationException("E3156-07: dynamic stream content is not acquired.");
                l = _acquiredstream.Length;
                // Digest readers are not added, so only content readers keep the stream from being
                // closed.
                if (ShouldCountReader(reader)) _readers.Add(reader);
            }
            return l;
        }
        int IMultiplexStreamSource.ReadAcquiredStream(long position, byte[] buffer, int offset, int count)
        {
            int n;
            lock (Lock)
            {
                // A source that is itself multiplexed gets the read delegated to it; a plain
                // stream is positioned and then read. Both run under Lock, so one reader's
                // position never leaks into another reader's read.
                if (_acquiredstream is IMultiplexStreamSource m)
                    n = m.ReadAcquiredStream(position, buffer, offset, count);
                else if (_acquiredstream is Stream s)
                { s.Position = position; n = s.Read(buffer, offset, count); }
                else
                    throw new InvalidOperationException("E2106-01: dynamic stream content is not acquired.");
            }
            return n;
        }
        void IMultiplexStreamSource.UnRegisterReader(MultiplexReadStream reader)
        {
            if (ShouldCountReader(reader)) lock (Lock)
                {
                    // Removing the last counted reader is what triggers cleanup; removing a reader
                    // twice, or one that was never counted, has no effect.
                    if (_readers.Remove(reader))
                    {
                        if (_readers.Count == 0)
                        {
                            Trace("all readers have gone.");
                            CleanupIfPossible();
                        }
                    }
                }
        }

        /// <summary>
        /// This stream is immutable; its discarded if all reader are closed.
        /// </summary>
        public void Dispose() { Dispose(true); }
        protected virtual void Dispose(bool disposing)
        {
            // Dispose only sets the flag and tries cleanup; readers, pins or waiters that are
            // still present keep the stream open until they leave.
            lock (Lock) { if (!_disposed) { _disposed = true; CleanupIfPossible(); } }
        }

        private void CleanupIfPossible()
        {
            lock (Lock)
            {
                // Cleanup checks in this order: nothing acquired, counted readers, pins (when
                // KeepWhenPinned), then digest waiters. The stream is closed only when none of
                // them holds it.
                if (_acquiredstream == null)
                { /* noop */ }
                else if (0 < _readers.Count)
                    Trace("readers are present, keep open.");
                else if (KeepWhenPinned && 0 < PinCount)
                    Trace($"still pinned.");
                else if (0 < _digestwaiters.Count)
                    Trace("digestwaiters pending.");
                else
                {
                    Trace("closing resource stream [" + _acquiredstream?.ToString() + "] ...");
                    CloseStream(); _acquiredstream = null;
                }
            }
        }

        /// <summary>
        /// Called by the base class when the last pin is released, which may be the last thing
        /// holding the stream open.
        /// </summary>
        protected override void OnPinReleased()
        {
            base.OnPinReleased();
            CleanupIfPossible();
        }

        /// <summary>
        /// Subclasses may change which readers count toward keeping the stream open; by default
        /// every reader except a DigestReadStream counts.
        /// </summary>
        protected virtual bool ShouldCountReader(MultiplexReadStream reader) { return !(reader is DigestReadStream); }
        private void ReportUnhandledEvent(object e) { Log.Warning("[{0}] state [{1}] event [{2}] unhandled.", this, State, e); }
        /// <summary>
        /// _counter is shared by all DynamicStreamContent instances and is incremented atomically.
        /// </summary>
        static int _counter; readonly int _index;
    }

    /// <summary>Dynamic Reader-Stream</summary>
    class DynamicStreamContentReader : MultiplexReadStream
    {
        public DynamicStreamContentReader(IMultiplexStreamSource parent) : base(parent) { }
    }
}
