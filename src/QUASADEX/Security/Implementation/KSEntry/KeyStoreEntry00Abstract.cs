/*
 * Defines the shared vocabulary of a key-store entry's open lifecycle. It holds the states
 * Initial, Opening, Opened and Failed, the waitable OpenEvent a caller queues to get a handle, and
 * the OpenResultEvent that carries the outcome of the background open back into the event stream.
 * Each entry draws a numeric ID at construction, and that ID appears in its ToString so log lines
 * can tell entries apart. Derived layers supply the handle, the locator, the parent supervisor and
 * the open handler, and ShowEvents gates event logging.
 */
using System;
using System.Diagnostics.CodeAnalysis;

using Common;

using QUASADEX.Commands.Security;
using QUASADEX.Diagnostics;
using QUASADEX.Interfaces;

using Security;

namespace                   QUASADEX.Security.Implementation.KSEntry
{
    [SuppressMessage("Design", "CA1063:Implement IDisposable Correctly", Justification = "Reviewed")]
    internal abstract class     KeyStoreEntry00Abstract
    {
        protected abstract class StateBase
        {
            public override string ToString()
            {
                return GetType().Name;
            }
        }
        protected class Initial      : StateBase
        {
            public Initial()
            {
                // Nothing.
            }
        }
        protected class Opening      : StateBase
        {
            public Opening()
            {
            }
        }
        protected class Opened       : StateBase
        {
            /// <summary>
            /// The handle obtained by a successful open; the constructor rejects null, so an Opened
            /// state always carries a handle.
            /// </summary>
            public readonly IKeyStoreHandle    Handle;

            public      Opened(IKeyStoreHandle handle)
            {
                Handle = handle ?? throw new ArgumentNullException();
            }
        }
        protected class Failed       : StateBase
        {
            /// <summary>
            /// Error that ended the last open attempt, kept so that parked waiters can be completed
            /// with it.
            /// </summary>
            public readonly Exception   Error;

            public      Failed(Exception error)
            {
                Error = error;
            }
        }

        protected abstract class    KeyStoreEntryEvent
        {
            public override string      ToString()
            {
                return GetType().Name;
            }
        }

        protected abstract class    KeyStoreWaitableEntryEvent: WaitableEvent
        {
            public override string ToString()
            {
                return GetType().Name;
            }
        }
        /// <summary>
        /// Queued by callers who want the handle; the handler either fills Result before completing
        /// the event or completes it with an error.
        /// </summary>
        protected class             OpenEvent: KeyStoreWaitableEntryEvent
        {
            public IKeyStoreHandle  Result;
        }
        /// <summary>
        /// Not waitable: it is queued internally by the open worker, with Error null when handle
        /// creation did not throw and Handle null when it did.
        /// </summary>
        protected class             OpenResultEvent: KeyStoreEntryEvent
        {
            public readonly IKeyStoreHandle Handle;
            public readonly Exception       Error;

            public                      OpenResultEvent(IKeyStoreHandle handle, Exception error)
            {
                Handle  = handle;
                Error = error;
            }
        }

        public KeyStoreEntry00Abstract()
        {
            // Drawn once per instance; in this class it is used only to label the entry in
            // ToString.
            ID = Handles.HandleNumberGenerator.AllocateID();
        }

        protected long
                    ID { get; }

        public sealed override string ToString()
        {
            return GetType().Name + "(" + ID + ")";
        }

        public abstract     IKeyStoreHandle
                    Handle { get; }
        protected abstract  KeyStoreLocator
                    Locator { get; }
        protected abstract  KeyStoreSupervisor
                    Parent { get; }
        protected abstract  void
                    ProcessOpen(OpenEvent e);
#pragma warning disable IDE1006
        protected bool            ShowEvents
#pragma warning restore IDE1006
        {
            get
            {
                // Evaluated on every access rather than cached, so the current trace setting
                // decides each time.
                return ClassTrace.IsTraceEnabled(typeof(KeyStoreEntryEventsTraceFlag));
            }
        }
    }
}
