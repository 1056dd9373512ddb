/*
 * Opens one file of a collection manager under a lock and closes it again, driven by an
 * event-based state machine. Open and Close queue events whose tasks the callers await. The
 * Process handlers act on each event according to the current state. When Opening or Closing is
 * entered, OnEnterState starts OpenWork or CloseWork on the thread pool, and these report back
 * with completion or error events. Requests that arrive during a transition wait in _openwaiters
 * and _closewaiters until a stable state completes them or feeds them back through QueueEvent.
 */
using Common;
using Common.Stateful;

using DORLERIA.Interfaces;
using DORLERIA.Diagnostics;
using DORLERIA.Extensions;
using DORLERIA.Namespaces;
using DORLERIA.Streams;
using DORLERIA.Changes;
using DORLERIA.Collections.Data;

using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace DORLERIA.Collections
{
	/// <summary>
	/// The states run Initial, Opening, Opened, Closing, Closed (or Failed), then Final. The stream
	/// and lock handle exist only while the state is Opened or Closing.
	/// </summary>
	public class SynchronizedFileAccessor: StatefulObject, IFileAccessor
    {
        public SynchronizedFileAccessor(ICollectionManager collections, string filename,
            LockDomain domain = LockDomain.Local, FileMode? mode = default,
            FileAccess? access = default, bool enablenotifications = false)
        {
            // The normalized path is the key used for locking, opening the file and matching
            // change notifications; a null name throws.
            FileName = ValidateFileName(filename);
            Collections = collections ?? throw new ArgumentNullException(nameof(collections));
            Domain = domain;
            Access = access ?? FileAccess.ReadWrite;
            Mode = mode ?? FileMode.OpenOrCreate;
            _openwaiters = new WaitableEventQueue<OpenStartEvent>();
            _closewaiters = new WaitableEventQueue<CloseStartEvent>();
            AddHandler<OpenStartEvent>(ProcessOpen);
            AddHandler<OpenCompleteEvent>(ProcessOpenComplete);
            AddHandler<CloseStartEvent>(ProcessCloseStart);
            AddHandler<CloseCompleteEvent>(ProcessCloseComplete);
            AddHandler<ModifiedEvent>(ProcessModified);
            AddHandler<DisposeEvent>(ProcessDispose);
            AddHandler<ErrorEvent>(ProcessError);

            // The handler is removed again when the Final state is entered.
            if (enablenotifications)
            {
                Collections.CollectionChanged += OnCollectionChanged;
            }
        }

        //
        // Properties
        //

        public ICollectionManager Collections { get; }

        #region IContentAccessor Implementation

        /// <summary>
        /// Available only in Opened. While Closing, the stream has not yet been disposed, but this
        /// property already throws.
        /// </summary>
        public Stream Content =>
            (State as Opened)?.E?.Content ??
                throw new InvalidOperationException("E4614-06: content unavailable when accessor is closed.");

        public LockDomain Domain { get; }
        public string FileName { get; }
        public bool IsOpen => State is Opened;

        protected bool WasDisposed { get; private set; }

        #endregion

        public FileMode Mode { get; }
        public FileAccess Access { get; }

        #region Synchronization

        /// <summary>
        /// Subscriptions change under _syncroot so that ProcessModified can take a consistent copy
        /// of the delegate.
        /// </summary>
        public event EventHandler? FileModified
        {
            add
            {
                lock (_syncroot) { _filemodified += value; }
            }
            remove
            {
                lock (_syncroot) { _filemodified -= value; }
            }
        }

        protected bool Verbose => ClassTrace.IsTraceEnabled(typeof(DORLERIAFileAccessorVerboseTraceFlag));
        protected override bool ShowEvents => ClassTrace.IsTraceEnabled(typeof(DORLERIAFileAccessorEventsTraceFlag));

        #endregion

        #region Utility Methods

        private string ValidateFileName(string argument)
        {
            argument = argument ?? throw new ArgumentNullException(nameof(argument));

            var result = PathBuilder.Parse(argument).ToPath();

            return result;
        }

        #endregion

        #region StatefulObject Overrides

        protected override void Dispose(bool disposing)
        {
            //
            // Queue an event to avoid locking because this method is executed
            // through the finalizer.
            //
            this.WasDisposed = true;

            // The close takes the normal path. WasDisposed then moves the accessor to Final,
            // either directly in ProcessCloseStart when nothing is open, or from OnEnterState once
            // Closed is reached.
            QueueEvent(new CloseStartEvent());
        }

        protected override void OnEnterState(StateBase snew)
        {
            base.OnEnterState(snew);

            // Ignoring the result of the following operations.
            //
            // (1) Startup open, (2) Restart before closing
            //
            if (snew is Opening opening)
            {
                // The event that started Opening sets the lock mode. Open requests queued while
                // opening share whatever lock it obtains.
                Task.Factory.StartNew(() => OpenWork(opening.E));
            }

            // 
            // (1) Completion of open
            // (2) Completion of copy
            //
            else if (State is Opened)
            {
                // Every pending open request succeeds with the same stream and lock.
                this._openwaiters.Complete();

                // Close requests that arrived while opening are queued again and now start the close.
                this._closewaiters.Requeue(e => QueueEvent(e));
            }
            
            //
            // Startup close.
            //
            else if (State is Closing closing)
            {
                // CloseWork receives the OpenCompleteEvent so it releases exactly the stream and
                // lock that were opened.
                Task.Factory.StartNew(() => CloseWork(closing.E));
            }

            //
            // Completion of close
            //
            else if (State is Closed)
            {
                // Failed derives from Closed, so this branch also runs after a failure; pending
                // close requests are completed in both cases.
                this._closewaiters.Complete();               

                //
                // if we were disposed while closing,
                // send a final dispose event
                //
                if (this.WasDisposed)
                {
                    QueueEvent(new DisposeEvent());

                    // Open requests still waiting after disposal fail instead of reopening the
                    // file.
                    this._openwaiters.Complete(new ObjectDisposedException(nameof(SynchronizedFileAccessor)));
                }
                else
                {
                    //
                    // if we transitioned due to failure, pass the error to the
                    // waiting open request; otherwise, restart open for the next
                    // waiting request.
                    //
                    if (State is Failed failed)
                    {
                        this._openwaiters.Complete(failed.Error);
                    }
                    else
                    {
                        // Opens that arrived during Closing go back through QueueEvent, reach
                        // ProcessOpen in the Closed state and start a fresh open.
                        this._openwaiters.Requeue(e => QueueEvent(e));
                    }
                }
            }

            //
            // Finalize terminal
            //
            else if (State is Final)
            {
                Collections.CollectionChanged -= OnCollectionChanged;
            }
        }

        private void ProcessOpen(OpenStartEvent e)
        {
            bool queued = false;
            Exception? error = null;

            try
            {
                //
                // if we are closed or not initialized, queue the waiter and start open work
                //
                if (State is Closed || State is Initial)
                {
                    //
                    // Queue a task completion request for open and set the open
                    // state. Note that we start opening before the event's
                    // task-to-be-complete is set.
                    //
                    queued = _openwaiters.Enqueue(e);
                    // Because Failed is a Closed state, an open after a failure also starts here
                    // and retries from scratch.
                    SetState(new Opening(e));
                }

                //
                // if we are already opening, just queue the waiter
                //
                else if (State is Opening)
                {
                    queued = _openwaiters.Enqueue(e);
                }

                //
                // if we are closing, wait for the closed state before restarting open
                //
                else if (State is Closing)
                {
                    // The waiter is requeued when Closed is entered, and that starts the open.
                    queued = _openwaiters.Enqueue(e);
                }

                //
                // if we are already open, complete immediately
                //
                else if (State is Opened)
                {
                }

                else
                {
                    // This is reached in Final; the error goes back through the event's task
                    // instead of propagating out of the handler.
                    throw new InvalidOperationException($"E4842-15: can not open in state [{State}].");
                }
            }
            catch (Exception err)
            {
                error = err;
            }

            //
            // if the event wasn't queued, it completes now
            //
            if (!queued)
            {
                // Covers the Opened case and caught errors: the task completes right away,
                // carrying the error if there was one.
                e.Complete(error);
            }
        }

        private void ProcessOpenComplete(OpenCompleteEvent e)
        {
            //
            // if we were trying to open, we can transition to opened
            //
            if (State is Opening)
            {
                // Opened keeps the event so that Content and the later close can reach the stream
                // and lock handle.
                SetState(new Opened(e));
            }
            else
            {
                ReportUnhandledEvent(e);
            }
        }
        private void ProcessModified(ModifiedEvent e)
        {
            EventHandler? temp;

            lock (_syncroot)
            {
                // Copying under the lock and invoking outside it means handlers never run while
                // _syncroot is held.
                temp = _filemodified;
            }

            if (temp != null)
            {
                temp.Invoke(this, EventArgs.Empty);
            }
        }
        private void ProcessCloseStart(CloseStartEvent e)
        {
            bool queued = false;

            if (State is Opened opened)
            {
                queued = _closewaiters.Enqueue(e);

                SetState(new Closing(opened.E));
            }
            else if (State is Closing || State is Opening)
            {
                // A close during Opening waits until Opened is entered, where close waiters are
                // requeued and the close begins.
                queued = _closewaiters.Enqueue(e);
            }
            else if ((State is Initial) || (State is Failed) || (State is Closed))
            {
                // Nothing to close; a disposed accessor goes to its final state, then the event completes.
                if (this.WasDisposed)
                {
                    SetState(new Final());
                }
            }
            else
            {
                ReportUnhandledEvent(e);
            }

            if (!queued)
            {
                //
                // if not queued, complete now, otherwise complete after the actual close has taken place.
                //
                e.Complete();
            }
        }

        private void ProcessCloseComplete(CloseCompleteEvent e)
        {
            if (State is Closing)
            {
                SetState(new Closed());
            }
            else
            {
                ReportUnhandledEvent(e);
            }
        }

        private void ProcessDispose(DisposeEvent e)
        {
            if (State is Closed)
            {
                SetState(new Final());
            }
            else
            {
                ReportUnhandledEvent(e);
            }
        }

        private void ProcessError(ErrorEvent e)
        {
            if (!(State is Failed))
            {
                // Entering Failed runs the Closed branch of OnEnterState, which completes waiting
                // close requests and hands the error to waiting open requests.
                SetState(new Failed(e.Error));
            }
            else if (!(State is Final))
            {
                ReportUnhandledEvent(e);
            }
        }

        #endregion

        #region IFileAccessor Implementation

        public Task Open(bool exclusive)
        {
            //
            // Log a warning and continue if exclusive is specified but the file mode is not write
            //
            if (exclusive && ((Access & FileAccess.Write) == 0))
            {
                // This is only a warning; the lock is still requested as exclusive.
                Warning(true, "W4620-12: acquiring exclusive access on read-only file.");
            }

            return QueueEvent(new OpenStartEvent(exclusive)).Task;
        }

        public Task Close()
        {
            return QueueEvent(new CloseStartEvent()).Task;
        }

        #endregion

        #region Synchronized Work

        /// <summary>
        /// async void: every failure is caught inside and turned into an ErrorEvent, because no
        /// caller holds a task for this work.
        /// </summary>
        private async void OpenWork(OpenStartEvent e)
        {
            Stream? content = null;
            ILockHandle? lhandle = null;

            try
            {
                // The lock is taken before the file is opened, so the stream is never held without
                // the lock.
                lhandle = await Collections.Lock(FileName, e.Exclusive, Domain).GetHandle();
                content = await Collections.OpenFile(FileName, Mode, Access);

                Trace(Verbose, $"M5126-12: open  [{content}] file {FileName.Quote()} ...");

                QueueEvent(new OpenCompleteEvent(lhandle, content));

                // Ownership passes to the OpenCompleteEvent, and clearing the locals keeps the
                // finally block from disposing them.
                content = null;
                lhandle = null;
            }
            catch (System.Exception err)
            {
                Warning(true, $"W4614-07: open error [{err.GetType().Name}]:", err);
                QueueEvent(new ErrorEvent(err));
            }
            finally
            {
                // On failure, whatever was already acquired is released here, such as a lock taken
                // before the file open failed.
                content?.Dispose();
                lhandle?.Dispose();
            }
        }

        private void CloseWork(OpenCompleteEvent e)
        {
            Exception? error = null;

            try
            {
                Trace(Verbose, $"M5126-12: close [{e.Content}] ...");

                e.Content.Dispose();
                e.LockHandle.Dispose();
            }
            catch (Exception err)
            {
                Warning(true, $"W4614-08: closing error: {err.Message}", err);
            }

            // Queued regardless of what the dispose calls did, so Closing always moves on to
            // Closed.
            QueueEvent(new CloseCompleteEvent(error));
        }

        #endregion

        #region Collection Changed Notifications

        private void OnCollectionChanged(object sender, NamespaceEventArgs e)
        {
            ChangeSet? changes;
            Change? change;

            changes = e.ChangeSet;

            // An event is queued only when the change set yields a change for this FileName;
            // changes to other files are ignored.
            if (changes != null && (change = changes.ExtractChange(FileName)) != null)
            {
                Trace(Verbose, $"R5118-01: file {FileName.Quote()} changed ...");

                QueueEvent(new ModifiedEvent(change));
            }
        }

        #endregion

        #region Private Data

        private readonly object _syncroot = new object();

        private readonly WaitableEventQueue<OpenStartEvent> _openwaiters;
        private readonly WaitableEventQueue<CloseStartEvent> _closewaiters;
        private EventHandler? _filemodified;

        #endregion

        #region Nested Types

        #region State Classes

        private class Opening: StateBase
        {
            public Opening(OpenStartEvent e)
            {
                E = e;
            }

            public OpenStartEvent E { get; }
        }

        private class Opened: StateBase
        {
            public Opened(OpenCompleteEvent e)
            {
                E = e;
            }

            public OpenCompleteEvent E { get; }
        }

        private class Closing: StateBase
        {
            public Closing(OpenCompleteEvent e)
            {
                E = e;
            }

            public OpenCompleteEvent E { get; }
        }

        private class Closed: StateBase
        {
            public Closed()
            {
            }
        }

        /// <summary>
        /// Deriving from Closed makes every "State is Closed" check also true in the failed state.
        /// </summary>
        private class Failed: Closed
        {
            public Failed(Exception error)
            {
                Error = error;
            }

            public Exception Error { get; }
        }

        #endregion

        #region Event Classes

        /// <summary>
        /// Callers await this event's task, and it carries the lock mode for the open.
        /// </summary>
        private class OpenStartEvent : WaitableEventTaskBase<int>
        {
            public OpenStartEvent(bool exclusive)
            {
                Exclusive = exclusive;
            }

            public bool Exclusive { get; }
        }

        private class OpenCompleteEvent: EventBase
        {
            public OpenCompleteEvent(ILockHandle lhandle, Stream content)
            {
                LockHandle = lhandle;
                Content = content;
            }

            public ILockHandle LockHandle { get; }
            public Stream Content { get; }
        }

        private class ModifiedEvent: EventBase
        {
            public ModifiedEvent(Change c)
            {
                C = c;
            }

            public Change C { get; }
        }

        /// <summary>
        /// Callers of Close and Dispose await this event's task; it completes immediately or once
        /// the state reaches Closed.
        /// </summary>
        private class CloseStartEvent : WaitableEventTaskBase<int>
        {
            public CloseStartEvent()
            {
            }
        }

        private class CloseCompleteEvent : EventBase
        {
            public CloseCompleteEvent(Exception? error)
            {
                Error = error;
            }

            private Exception? Error { get; }
        }

        private class ErrorEvent : EventBase
        {
            public ErrorEvent(Exception error)
            {
                Error = error;
            }

            public Exception Error { get; }
        }

        private class DisposeEvent : EventBase
        {
            public DisposeEvent()
            {
            }
        }

        #endregion

        #endregion
    }
}
