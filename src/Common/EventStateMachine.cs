using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Common.Exceptions;

namespace Common {
    /// <summary>
    /// Евент машина транслирует последовательность событий в реакции исполнителю, определяя
    /// сначала некоторое состояние, а потом реагируя на исходящие из процесса события уже в этом состоянии.
    /// 
    /// Правила применения:
    /// Любая реакция должна принадлежать какому-то определенному состоянию: новому или уже текущему. В реакции
    /// можно поменять состояние, но можно его и не менять.
    /// </summary>
    /// <typeparam name="E"> E is an event base type. </typeparam>
    /// <typeparam name="S"> S is a state base type. </typeparam>
    /// <remarks> 
    /// QueueEvent is thread safe. Other methods are not designed to be called from
    /// multiple threads.
    /// 
    /// Reaction on an event may include generating other events. From implementation point of view generating other
    /// event is just putting it into a queue, the order of event is preserved. Also when a reaction generates an event 
    /// builds new machine state, it may customize reaction to this event according to new state.
    /// 
    /// Note, because different machines may have different state it is better to keep state as a private member. Do not
    /// even share states between machines! If you need to control state externally, use virtual functions.
    /// </remarks>
    public class EventStateMachine<E,S> : IDisposable where S : class
    {
        /// <summary> 
        /// Machine state. Read only for direction access. 
        /// </summary>
        public S State => _state;

        /// <summary>
        /// Gets flag indicating the machine is processing events on the current thread.
        /// </summary>
        public bool IsProcessing => CheckIfProcessing();

        /// <summary>
        /// Optional debug tag.
        /// </summary>
        public string DebugTag { get; set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="initialstate"><see cref="State"/></param>
        public EventStateMachine(S initialstate = null)
        {
            _state = initialstate;
        }

        /// <summary>
        /// Machine to text conversion.
        /// </summary>
        /// <returns>Optional debug tag or default conversion.</returns>
        public override string ToString() => DebugTag ?? base.ToString();

        /// <summary>
        /// Indicates if machine instance should print warnings about possible software defects.
        /// Usually you may want to make sure warnings are on in DEBUG mode and off in RELEASE
        /// mode. 
        /// </summary>
        protected virtual bool ShowWarnings
        {
            get { return ClassTrace.IsTraceEnabled ( typeof(Common.Diagnostics.EventStateMachineWarningsTraceFlag) ); }
        }

        /// <summary>
        /// Terminates the event processing.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Override to free resources if IDisposable pattern is needed.
        /// </summary>
        /// <param name="disposing"><see cref="IDisposable"/></param>
        protected virtual void Dispose(bool disposing)
        {
            _queue.Clear();
            _handlers.Clear();
            _wasdisposed = true;
        }

        /// <summary>
        /// Sets an event handler for a given event type. Multiple calls are allowed, extra hanlders
        /// will be added to the event processing chain
        /// </summary>
        /// <typeparam name="T">Event type.</typeparam> <see cref="ActionHandler{T}"/>
        /// <param name="action">Method, being called on the event.</param>
        public void AddHandler<T>(Action<T> action)
        {
            if (!_handlers.TryGetValue(typeof(T), out var ah))
            {
                ah = new ActionHandlers();
                _handlers.Add(typeof(T), ah);
            }
            ah.Add(new ActionHandler<T>(action));
        }

        /// <summary>
        /// Queues a given event. Events are being processed in a queue order.
        /// </summary>
        /// <param name="e">Event <see cref="E"/>.</param>
        public void QueueEvent(E e)
        {
            var processing = false;
            var locked     = false;
            var completed  = false;
            try
            {
                if (_wasdisposed)
                {
                    if (ThrowOnDisposed)
                        throw new System.ObjectDisposedException($"E4055-19: machine [{this}] was disposed, event [{e}] discarded.", (Exception)null);
                    if(ShowWarnings)
                    {
                        Log.CreateWarning()
                        .WithHeader($"W4055-20: machine [{this}] was disposed, event [{e}] discarded.")
                        .WithStackTrace()
                        .Submit();
                    }
                    if(e is WaitableEvent we)
                        we.Complete(new System.ObjectDisposedException($"E4707-15: machine [{this}] disposed.", (Exception)null));
                    return;
                }
                // The disposed check runs before the lock is taken; once disposed, a waitable
                // event is completed with an error and the event is discarded.
                Monitor.Enter(_syncroot);
                locked = true;
                _queue.Enqueue(e);
                if (!_processing)
                {
                    // Only the first caller becomes the processing thread; a nested or concurrent
                    // call just enqueues and returns, so reactions that queue events never recurse
                    // and the queue order is kept.
                    _processing = processing = true;
                    _threadid = Thread.CurrentThread.ManagedThreadId;
                }
                // Each pass takes the lock only to dequeue, then releases it before the handler
                // runs, so other threads can queue events while a handler is running.
                while (processing && !_wasdisposed)
                {
                    if (!locked)
                    {
                        Monitor.Enter(_syncroot);
                        locked = true;
                    }
                    if (0 < _queue.Count)
                    {
                        e = _queue.Dequeue();
                    }
                    else
                    {
                        // The processing flag is cleared under the same lock that saw the empty
                        // queue, so an event queued after this point starts a new processing loop
                        // on its own thread instead of being lost.
                        _processing = processing = false;
                        completed = true;
                        _threadid = 0;
                        break;
                    }
                    // Cleared before Exit so the finally block never releases the monitor twice if
                    // the handler throws.
                    locked = false;
                    Monitor.Exit(_syncroot);
                    ProcessEvent(e);
                }
            }
            finally
            {
                // processing is still set when a handler threw or the loop stopped on dispose; the
                // flag is then cleared so a later call can resume processing the queue.
                if (processing)
                {
                    if (!locked)
                    {
                        Monitor.Enter(_syncroot);
                        locked = true;
                    }
                    _processing = false;
                    _threadid = 0;
                }
                if (locked) Monitor.Exit(_syncroot);
            }
            // Called outside the lock, and only by the thread that drained the queue to empty.
            if (completed) OnProcessingCompleted();
        }

        private int      _threadid;
        private bool     _processing;

        /// <summary>
        /// Sets new machine state.
        /// </summary>
        /// <param name="snew">New state <see cref="S"/>.</param>
        /// <returns>True if state was changed, false otherwise.</returns>
        public virtual bool SetState(S snew)
        {
            var changed = false;
            var sold = _state;
            // Hooks and StateChanged run only on a real change; the before hook sees the old state
            // still current.
            if (!AreStatesEqual(sold, snew))
            {
                OnBeforeStateChange(sold, snew);
                _state = snew;
                OnAfterStateChange(sold, snew);
                StateChanged?.Invoke(this, null);
                changed = true;
            }
            return changed;
        }

        /// <summary>
        /// State change event.
        /// </summary>
        public event EventHandler StateChanged;

        private S _state;

        /// <summary>
        /// Event processing method.
        /// </summary>
        /// <param name="e">Event <see cref="E"/>.</param>
        protected virtual void ProcessEvent(E e)
        {
            var handled = 0;
            var eventtype = e.GetType();
            OnBeforeEventProcess(e);
            // Walks the event type and then each base class up to object, so handlers registered
            // for a base type also run; the handled count counts matching types, not single
            // handlers.
            while (null != eventtype)
            {
                if(_handlers.TryGetValue(eventtype, out var ah))
                {
                    // A failing handler chain is logged and skipped, so the remaining base-type
                    // handlers and later events still run; interfaces are never matched.
                    try
                    {
                        ah.Invoke(e);
                        handled ++;
                    }
                    catch (System.Threading.ThreadAbortException)
                    {
                        // ignore during tear down
                    }
                    catch (System.Exception x)
                    {
                        if (ShowWarnings)
                        {
                            Log.CreateWarning()
                            .WithHeader($"E2188-05: [{this}] event [{(e==null ? null : e.ToString())}] processing error [{x.GetType().Name}]:\n{x.ToSummaryString()}")
                            .WithExceptionData(x).Submit();
                        }
                    }
                }
                eventtype = eventtype.BaseType;
            }
            // When nothing handled a waitable event, its waiter is completed with an error.
            if (0 == handled && !_wasdisposed)
            {
                // The tag is padded to 30 characters so warnings from several machines line up in
                // the log.
                var sorry = $"[{(""+ToString()).PadRight(30)}] E2214-10: event [{e.GetType().Name}] was not handled in state [{State}].";
                if (ShowWarnings)
                {
                    Log.CreateWarning()
                    .WithHeader(sorry)
                    .WithStackTrace()
                    .Submit();
                }
                if (typeof(WaitableEvent).IsAssignableFrom(e.GetType()))
                {
                    ((WaitableEvent)(object)e).Complete(new UnhandledEventException(sorry));
                }
            }
            OnAfterEventProcess(e);
        }

        protected virtual void OnBeforeEventProcess(E e)
        {
        }

        protected virtual void OnAfterEventProcess(E e)
        {
        }

        protected virtual void OnBeforeStateChange(S sold, S snew)
        {
        }

        protected virtual void OnAfterStateChange(S sold, S snew)
        {
        }

        protected virtual void OnProcessingCompleted()
        {
        }

        protected virtual bool ThrowOnDisposed => false;

        /// <summary>
        /// States compare by runtime type only, so two instances of one state class count as equal.
        /// A null old state always counts as a change; a null new state with a non-null old state
        /// throws.
        /// </summary>
        protected virtual bool AreStatesEqual(S sold, S snew)
        {
            return null != sold && sold.GetType() == snew.GetType();
        }

        private bool CheckIfProcessing()
        {
            var result = false;
            var threadid = Thread.CurrentThread.ManagedThreadId;
            // Compares against the id recorded by the thread that is draining the queue; 0 means
            // no thread is draining.
            result = _threadid == threadid;
            return result;
        }

        private interface IActionHandler
        {
            void Invoke ( object e ) ;
        }

        private class ActionHandler<T> : IActionHandler
        {
            private readonly Action<T> _action;
            public ActionHandler ( Action<T> action ) { _action = action; }
            /// <summary>
            /// The cast always succeeds because the handler is stored under typeof(T) and is only
            /// invoked for events of T or a type derived from it.
            /// </summary>
            public void Invoke ( object e ) { _action.Invoke ( (T)e ); }
        }
        private class ActionHandlers
        {
            private readonly List<IActionHandler> _actions = new List<IActionHandler>();
            public void Add ( IActionHandler handler ) { _actions.Add ( handler ); }
            public void Invoke ( object e ) { foreach(var x in _actions) x.Invoke(e); }
        }
        private readonly object _syncroot = new object();
        private readonly Queue<E> _queue = new Queue<E>();
        private readonly Dictionary<Type, ActionHandlers> _handlers = new Dictionary<Type, ActionHandlers>();
        private bool _wasdisposed;
    }
}
