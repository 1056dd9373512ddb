/*
 * Defines the common base of the file store chain: a lazily created reader and writer over a
 * serialized store, overridable switches for protection and record limits, tracing helpers gated
 * by class trace flags, and the event types that derived layers queue on their state machine.
 * Derived classes supply the location, credential handling, and the factory methods that build the
 * reader and writer. `InvalidateIO` rebuilds the lazy holders, so nothing is opened until `Reader`
 * or `Writer` is first read. Waitable events (connect, put, get) carry a completion that callers
 * block on, and handlers fill in the result fields before completing them.
 */
namespace DORLERIA.Implementation.FileStore
    {
    using System;
    using System.Diagnostics;
    using System.IO;

    using QUASADEX;
    using QUASADEX.Serialization;

    using Common;
    using Common.Diagnostics;

    using global::Security;
    using global::Security.Interfaces.Protection;

    using Diagnostics;

    using Interfaces;

    public abstract class FileStore00Abstract
        : IObjectRepository
        {
        /// <summary>
        /// Lazy holders, so `CreateReader` and `CreateWriter` run only on first access to `Reader`
        /// or `Writer`, after derived constructors have set what those factories need.
        /// </summary>
        private Lazy<QUASADEXReader> _reader;
        private Lazy<QUASADEXWriter> _writer;



        public abstract string Location { get; }

        public abstract object Credential { get; }

        /// <summary>
        /// Records a failure without throwing; `FileStore06Errors` seals this and collects the
        /// errors for its `Error` property.
        /// </summary>
        protected abstract void ReportError( Exception error );

        public abstract void Connect( object credential );
        public abstract void WriteObject( object argument );

        protected abstract QUASADEXReader CreateReader();
        protected abstract QUASADEXWriter CreateWriter();

        /// <summary>
        /// Called once per header during loading, while `Reader.Current` points at that header;
        /// derived layers override it to claim the kinds they understand.
        /// </summary>
        protected abstract void ProcessHeader();

        /// <summary>
        /// Each read returns the same instance until `InvalidateIO` replaces the holder; the first
        /// read calls `CreateReader`.
        /// </summary>
        [DebuggerHidden]
        protected QUASADEXReader Reader
            {
            get { return _reader.Value; }
            }
        [DebuggerHidden]
        protected QUASADEXWriter Writer
            {
            get { return _writer.Value; }
            }

        protected virtual bool ShouldProtect
            {
            get { return false; }
            }

        /// <summary>
        /// Checked by `FileStore03Security.AssignCredential`: when true, a null credential is not
        /// stored as a set credential and the store stays in `Initial`.
        /// </summary>
        protected virtual bool ProtectionRequired
            {
            get { return false; }
            }

        public virtual object Protection
            {
            get { return null; }
            }

        /// <summary>
        /// When null, the read and write traces report "not protected"; otherwise they print this
        /// factory's text.
        /// </summary>
        protected virtual IKeyStreamFactory KSF
            {
            get { return null; }
            }

        /// <summary>
        /// After a load, a header count above this value is logged as a hint to consolidate; with
        /// the default `int.MaxValue` that log never fires.
        /// </summary>
        protected virtual int RecordCountHighwaterLimit
            {
            get { return int.MaxValue; }
            }

        /// <summary>
        /// Passing `readeronly: false` creates both holders, so `Reader` and `Writer` are never
        /// null after construction.
        /// </summary>
        [DebuggerHidden]
        protected FileStore00Abstract()
            {
            this.InvalidateIO(readeronly: false);
            }

        [DebuggerNonUserCode]
        public virtual bool ShowState
            {
            get { return ClassTrace.IsTraceEnabled(typeof(FileStoreStateTraceFlag)); }
            }
        [DebuggerNonUserCode]
        public virtual bool ShowEvents
            {
            get { return ClassTrace.IsTraceEnabled(typeof(FileStoreEventsTraceFlag)); }
            }
        [DebuggerHidden]
        public virtual bool Verbose
            {
            get { return ClassTrace.IsTraceEnabled(typeof(FileStoreVerboseTraceFlag)); }
            }
        /// <summary>
        /// True when either the general IO flag or the write flag is on; for example, turning on
        /// only the IO flag shows both reads and writes.
        /// </summary>
        [DebuggerHidden]
        public virtual bool ShowWrites
            {
            get { return this.ShowIO || ClassTrace.IsTraceEnabled(typeof(FileStoreWriteTraceFlag)); }
            }
        [DebuggerHidden]
        public virtual bool ShowReads
            {
            get { return this.ShowIO || ClassTrace.IsTraceEnabled(typeof(FileStoreReadTraceFlag)); }
            }
        /// <summary>
        /// `DisableShowIO` lets a subclass silence IO tracing even when the IO trace flag is set,
        /// which also removes that source from `ShowReads` and `ShowWrites`.
        /// </summary>
        [DebuggerHidden]
        public virtual bool ShowIO
            {
            get { return !this.DisableShowIO && ClassTrace.IsTraceEnabled(typeof(FileStoreIOTraceFlag)); }
            }
        [DebuggerHidden]
        protected virtual bool DisableShowIO
            {
            get { return false; }
            }

        [DebuggerHidden]
        public bool ShowWarnings
            {
            get { return this.Verbose; }
            }

        /// <summary>
        /// The message is formatted only when `Verbose` is on, so the cost of `string.Format` is
        /// skipped otherwise; the store name is left-aligned in 30 columns.
        /// </summary>
        [DebuggerHidden]
        protected void Trace(string format, params object[] args)
            {
            if( this.Verbose )
                {
                Log.Debug("[{0,-30}] {1}", this, string.Format(format, args));
                }
            }

        [DebuggerHidden]
        protected void TraceRead( object content )
            {
            if( this.ShowReads )
                {
                Log.CreateHighlight()
                    .WithHeader("[{0,-30}] readh [{1,-40}] {2}", this, content, KSF == null ? "not protected" : "protection [" + KSF?.ToString() + "]")
                    .Submit();
                }
            }

        [DebuggerHidden]
        protected void TraceWrite( object content )
            {
            if( this.ShowWrites )
                {
                Log.CreateHighlight()
                    .WithHeader("[{0,-30}] write [{1,-40}] {2}", this, content, KSF == null ? "not protected" : "protection [" + KSF?.ToString() + "]")
                    .Submit();
                }
            }

        [DebuggerHidden]
        protected void Warning( string message, object data = null)
            {
            Log.CreateDebug()
                .WithSeverity(LogSeverity.Warning)
                .WithHeader(message)
                .WithData(data)
                .Submit();
            }

        /// <summary>
        /// Replaces the reader holder on every call, so the next `Reader` access creates a fresh
        /// reader. The writer is kept only when `readeronly` is true and a writer holder already
        /// exists; otherwise it is replaced too.
        /// </summary>
        [DebuggerHidden]
        protected void InvalidateIO(bool readeronly = false)
            {
            this._reader = new Lazy<QUASADEXReader>( this.CreateReader );

            if( !readeronly || this._writer == null )
                {
                this._writer = new Lazy<QUASADEXWriter>( this.CreateWriter );
                }
            }

        [DebuggerHidden]
        protected virtual bool ProcessContent() { return false; }

        /// <summary>
        /// Default for stores that cannot write objects: `WriteObject` ends here and throws unless
        /// a subclass overrides it.
        /// </summary>
        [DebuggerHidden]
        protected virtual void OnWriteObject( object argument )
            {
            throw new NotImplementedException( "E2967-10: file store ["+argument?.ToString()+"] does not support writing objects.");
            }

        [DebuggerHidden]
        protected virtual void InitializationCompleted()
            {
            }

        /// <summary>
        /// Base for fire-and-forget events; `ToString` gives the concrete type name for the event
        /// trace lines.
        /// </summary>
        protected abstract class FileStoreEvent
            {
            [DebuggerHidden]
            public override string ToString()
                {
                return this.GetType().Name;
                }
            }
        /// <summary>
        /// Base for events whose sender waits for completion, such as connect, put and get; the
        /// handler must call `Complete` or the waiter is never released.
        /// </summary>
        protected abstract class FileStoreWaitableEvent
            : WaitableEvent
            {
            [DebuggerHidden]
            public override string ToString()
                {
                return this.GetType().Name;
                }
            }

        protected class ConnectEvent
            : FileStoreWaitableEvent
            {
            public readonly ISecurityPrincipal Credential;

            [DebuggerHidden]
            public ConnectEvent( ISecurityPrincipal credential )
                {
                this.Credential = credential;
                }
            [DebuggerHidden]
            public override string ToString()
                {
                return base.ToString()+"("+this.Credential+")";
                }
            }

        protected class ValidateEvent
            : FileStoreEvent
            {
            [DebuggerHidden]
            public ValidateEvent()
                {
                }
            }

        protected class LoadEvent
            : FileStoreEvent
            {
            [DebuggerHidden]
            public LoadEvent()
                {
                }
            }
        protected class LoadCompletedEvent
            : FileStoreEvent
            {
            public readonly bool WasEmpty;

            [DebuggerHidden]
            public LoadCompletedEvent( bool wasempty )
                {
                this.WasEmpty = wasempty;
                }
            }
        protected class ErrorEvent
            : FileStoreEvent
            {
            public readonly Exception Error;

            [DebuggerHidden]
            public ErrorEvent( Exception error )
                {
                this.Error = error;
                }
            }

        protected class PutEvent
            : FileStoreWaitableEvent
            {
            public readonly Stream Source;

            /// <summary>
            /// Output field, set by the put handler to the SHA-256 of the source and read back by
            /// `Put` after the wait.
            /// </summary>
            public byte[] Digest;

            [DebuggerHidden]
            public PutEvent( Stream source )
                {
                this.Source = source;
                }
            }
        protected class GetEvent
            : FileStoreWaitableEvent
            {
            public readonly byte[] Digest;

            /// <summary>
            /// Output field; stays null when no stream with the digest is known.
            /// </summary>
            public Stream Result;

            [DebuggerHidden]
            public GetEvent( byte[] digest )
                {
                this.Digest = digest;
                }
            }


        }
    }
