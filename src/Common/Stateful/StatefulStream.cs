using System;
using System.IO;

namespace Common.Stateful
{
    /// <summary>
    /// Stream whose operations are events handled one at a time, as by
    /// <see cref="StatefulObject"/>: reads, writes, seeks and flushes are queued as waitable
    /// events that the subclass completes, and disposal queues a <see cref="DisposeEvent"/>.
    /// The stream starts in <see cref="Initial"/>; entering <see cref="Final"/> calls
    /// OnEnterFinal.
    /// </summary>
    public abstract class StatefulStream : Stream
    {
        public abstract class StateBase
        {
            public override string ToString() => GetType().Name;
        }

        public class Initial : StateBase
        {
        }

        public class Writing : StateBase
        {
        }

        public class Reading : StateBase
        {
        }

        public class Final : StateBase
        {
        }

        public abstract class EventBase
        {
            public override string ToString() => GetType().Name;
        }

        public abstract class WaitableEventBase : WaitableEventAsyncResult
        {
        }

        /// <summary>
        /// A read or write of Count bytes at Offset of Buffer; a user request comes from the
        /// stream's public methods.
        /// </summary>
        public abstract class IoEventBase : WaitableEventBase
        {
            public byte[] Buffer { get; }

            public int Offset { get; private set; }

            public int Count { get; private set; }

            public int InitialCount { get; }

            /// <summary>
            /// Bytes read.
            /// </summary>
            public int Result { get; set; }

            public bool IsUserRequest { get; protected set; }

            public bool IsAsynchronous { get; set; }

            public bool IsAtEndOfStream { get; set; }

            protected IoEventBase(byte[] buffer, int offset, int count, AsyncCallback callback = null, object state = null)
            {
                Buffer = buffer;
                Offset = offset;
                Count = InitialCount = count;
                AsyncState = state;
                if (callback != null)
                    OnComplete += (sender, args) => callback(this);
            }

            /// <summary>
            /// Moves past bytes already transferred.
            /// </summary>
            public void Consume(int count)
            {
                Offset += count;
                Count -= count;
            }

            public override string ToString() => $"{GetType().Name}({InitialCount})";
        }

        public class ReadEvent : IoEventBase
        {
            public ReadEvent(byte[] buffer, int offset, int count, bool forsync) : base(buffer, offset, count)
            {
                IsUserRequest = forsync;
            }
        }

        public class WriteEvent : IoEventBase
        {
            public WriteEvent(byte[] buffer, int offset, int count, bool forsync) : base(buffer, offset, count)
            {
                IsUserRequest = forsync;
            }
        }

        public class SeekEvent : WaitableEventBase
        {
            public SeekOrigin Origin { get; }

            public long Position { get; }

            /// <summary>
            /// New position.
            /// </summary>
            public long Result { get; set; }

            public SeekEvent(SeekOrigin origin, long position)
            {
                Origin = origin;
                Position = position;
            }
        }

        public class FlushEvent : WaitableEventTask<int>
        {
        }

        public class DisposeEvent : EventBase
        {
        }

        private readonly Machine _machine;

        protected StatefulStream()
        {
            _machine = new Machine(this);
        }

        public StateBase State => _machine.State;

        protected bool IsProcessing => _machine.IsProcessing;

        protected bool WasDisposed { get; private set; }

        protected virtual bool ShowEvents => false;

        protected virtual bool ShowState => false;

        public override string ToString() => GetType().Name;

        /// <summary>
        /// Queues the DisposeEvent once; its handler takes the stream to Final.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!WasDisposed)
            {
                WasDisposed = true;
                QueueEvent(new DisposeEvent());
            }
            base.Dispose(disposing);
        }

        protected void AddHandler<T>(Action<T> handler) => _machine.AddHandler(handler);

        protected T QueueEvent<T>(T e)
        {
            _machine.QueueEvent(e);
            return e;
        }

        protected void SetState(StateBase snew) => _machine.SetState(snew);

        protected virtual void OnEnterState(StateBase snew)
        {
            if (snew is Final)
                OnEnterFinal();
        }

        protected virtual void OnExitState(StateBase sold)
        {
        }

        protected virtual void OnStateChanged(StateBase sold, StateBase snew)
        {
        }

        protected virtual void OnEnterFinal()
        {
        }

        /// <summary>
        /// Completes off the processing thread, so completion callbacks such as an EndRead never
        /// run inside event processing.
        /// </summary>
        protected void CompleteWaitableEvent(WaitableEvent e, Exception error) => DeferredCompletionWorker.Instance.QueueWork(() => e.Complete(error));

        protected void ReportUnhandledEvent(object e)
        {
            Warning(true, $"W4055-23: event [{e}] was not handled in state [{State}].");
        }

        protected static string GetStackTrace() => Environment.StackTrace;

        protected void Trace(bool t, string f, params object[] data)
        {
            if (t)
                Log.CreateDebug().WithHeader("[{0,-30}] {1}", this, f).WithData(data).Submit();
        }

        protected void Warning(bool displaystate, string message, params object[] data)
        {
            if (displaystate)
                Log.CreateWarning().WithHeader("[{0,-30}] {1}", this, message).WithData(data).Submit();
        }

        private class Machine : EventStateMachine<object, StateBase>
        {
            private readonly StatefulStream _parent;

            public Machine(StatefulStream parent) : base(new Initial())
            {
                _parent = parent;
            }

            public override string ToString() => _parent.ToString();

            protected override void OnBeforeEventProcess(object e)
            {
                base.OnBeforeEventProcess(e);
                if (_parent.ShowEvents)
                    _parent.Trace(true, $"state [{State,-40}] ----- [{e}]");
            }

            protected override void OnAfterStateChange(StateBase sold, StateBase snew)
            {
                base.OnAfterStateChange(sold, snew);
                _parent.Trace(_parent.ShowState || _parent.ShowEvents, $"state [{sold,-40}] ====> [{snew}]");
                _parent.OnExitState(sold);
                _parent.OnEnterState(snew);
                _parent.OnStateChanged(sold, snew);
            }
        }
    }
}
