/*
 * Storage call context that also reports transfer progress for an execution context. Its
 * constructor pushes it onto the thread's context chain, and Transfer finds the innermost such
 * context. Start moves it out of the initial state, and ReportWork passes byte counts to a
 * progress reporter and adds them up. Dispose moves it to the final state, which terminates the
 * reporter, and then pops it from the chain. The reporter is created lazily on first use from the
 * execution target.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

using QUASADEX;
using QUASADEX.Interfaces;

using DORLERIA.Interfaces;

using Common;

namespace QUASADEX.Storage
{
    using static QUASADEX.Extensions.IExecutionTargetExtensions;

    public class StorageTransferContext : StorageCallContext, ITransferContext
    {
        /// <summary>
        /// The state only moves forward. Once final, ReportWork ignores further work.
        /// </summary>
        enum TransferState { initial, start, working, final }

        /// <summary>
        /// Shared counter that gives each instance a distinct id for ToString and the progress item
        /// URI.
        /// </summary>
        private static          int                                           _idseed;
        private readonly        int                                           _id;
        private readonly        object                                        _syncroot = new object();
        private                 TransferState                                 _state    = TransferState.initial;
        private                 long                                          _completedbytes;
        private readonly        IExecutionContext                             _ec;
        private readonly        Dictionary<object, TransferWork>              _work;
        private readonly        Lazy<IProgressReporter>                       _reporter;

        /// <summary>
        /// Innermost transfer context on the current thread, or null when none is active.
        /// </summary>
        public static           StorageTransferContext                        Transfer     => GetContexts ().OfType<StorageTransferContext>().FirstOrDefault();
        public                  long                                          CompletedBytes => _completedbytes;
        /// <summary>
        /// Combines the target identifier's To7String form with this instance's id, so that
        /// concurrent transfers against the same target get distinct progress items.
        /// </summary>
        protected               string                                        ProgressItemURI => $"quasadex:conceptual:StorageTransferContext:{Target.TargetIdentifier.Data.To7String()}:{_id}";

        private                 IProgressReporter                             Reporter      => _reporter.Value;
        private                 TransferState                                 State         => _state;
        protected               IExecutionTarget                              Target        => _ec.Target;

        public StorageTransferContext ( IExecutionContext ec )
        {
            // The base constructor has already pushed this context onto the thread's chain by the
            // time this line runs.
            _ec      = ec ?? throw new ArgumentNullException();
            _work    = new Dictionary<object, TransferWork>();
            _id      = Interlocked.Increment( ref _idseed );
            _reporter = new Lazy<IProgressReporter>( CreateProgressReporter );
        }

        public override string ToString ()
        {
            return GetType().Name + "(" + _id + ")";
        }

        [Conditional("VERBOSE")]
        void Trace ( string message ) => Common.Log.Debug ( "[{0,-30}] {1}", this, message );

        /// <summary>
        /// Has no effect unless the state is still initial.
        /// </summary>
        public void Start ()
        {
            if ( State == TransferState.initial )
                SetState ( TransferState.start );
        }

        public void ReportWork ( TransferWork work )
        {
            switch ( State )
            {
                // Work reported after Dispose is dropped without touching the reporter.
                case TransferState.final: return;
            }

            // Reading Reporter here creates the progress reporter on the first report.
            Reporter.SetTotalWork     ( work.TotalBytes, work.Accumulate );
            Reporter.WorkCompleted    ( work.CompleteBytes, work.Accumulate );

            // Counts only this call's CompleteBytes; two reports of 100 and 50 give CompletedBytes
            // 150.
            _completedbytes += work.CompleteBytes;
        }

        protected override void Dispose ( bool disposing )
        {
            // The reporter is terminated while this context is still current, and only then is it
            // popped. A second Dispose skips termination because the state is already final.
            SetState ( TransferState.final ); 
            base.Dispose ( disposing );
        }

        private void SetState ( TransferState state )
        {
            // Setting the same state again has no effect, so TaskTerminated runs at most once.
            if ( _state == state ) return;

            _state = state;

            switch ( _state )
            {
                // Reading Reporter here creates a reporter even for a transfer that never reported
                // work.
                case TransferState.final: Reporter.TaskTerminated(); break;
            }
        }

        private IProgressReporter CreateProgressReporter()
        {
            // The reporter is registered under this instance's progress item URI, with this
            // context passed along.
            var reporter = Target.CreateProgressReporter ( ProgressItemURI, "M2506-05: {QUASADEX.R.Task.Storage.Transfer}", this );

            return reporter;
        }
    }
}
