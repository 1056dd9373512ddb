/*
 * Adds the loading phase. Validation from `Initial` or from a connecting state that holds a
 * credential enters `Loading`, which queues a load. The load reads every header through `Reader`
 * and offers each to `ProcessHeader`. It then reports whether the store was empty, moving to
 * `FirstTime` or `Loaded`, and queues a new validation that moves either one on to `Connected`. A
 * failure during the load is turned into an `ErrorEvent`, which puts the store in `Failed`.
 */
namespace DORLERIA.Implementation.FileStore
    {
    using System;
    using System.Diagnostics;

    using QUASADEX.Serialization;

    using Common;
    using Common.Diagnostics;

    public abstract class FileStore02Load
        : FileStore01State
        {
        [DebuggerHidden]
        protected FileStore02Load()
            {
            this.AddHandler<LoadEvent>( this.ProcessLoad );
            this.AddHandler<LoadCompletedEvent>( this.ProcessLoadCompleted );
            }

        /// <summary>
        /// Entering `Loading` always queues the load, so the reading runs as its own event after
        /// the transition is complete.
        /// </summary>
        protected override void OnStateChanged( StateBase sold, StateBase snew )
            {
            base.OnStateChanged( sold, snew );

            if( snew is Loading )
                {
                this.QueueEvent( new LoadEvent() );
                }
            }

        /// <summary>
        /// Validation arriving while loading is only logged as unhandled; it is not replayed. The
        /// validation queued by `ProcessLoadCompleted` is what advances the store.
        /// </summary>
        protected override void ProcessValidate( ValidateEvent e )
            {
            if( this.State is Loading )                     // loading, delay validation
                {
                this.ReportUnhandledEvent( e );
                }
            else if( this.State is Loaded )               // loaded (validation event arrived after loaded event)
                {
                base.ProcessValidate(e);
                }
            else if( this.State is Connecting && this.State is ICredentialAvailable || this.State is Initial)
                {
                // `&&` binds tighter than `||`, so this branch is taken for a connecting state
                // that has a credential, or for `Initial` regardless of credential.
                this.SetState( new Loading() );
                }
            else                                            // something's wrong, proceed to validation
                {
                base.ProcessValidate( e );
                }
            }

        private void ProcessLoad( LoadEvent e )
            {
            if( this.State is Loading )
                {
                try
                    {
                    this.LoadWork();
                    }
                catch( Exception error )
                    {
                    // Errors are not rethrown; queuing `ErrorEvent` moves the store to `Failed`,
                    // which also fails any waiting connects.
                    this.QueueEvent( new ErrorEvent( error ) );
                    }
                }
            else
                {
                this.ReportUnhandledEvent( e );
                }
            }

        private void ProcessLoadCompleted( LoadCompletedEvent e )
            {
            if( this.State is Loading )
                {
                if( e.WasEmpty )
                    {
                    // `FirstTime` derives from `Loaded`, so the validation queued next still takes
                    // the base path to `Connected`; the marker interface lets other code tell that
                    // the store had no headers.
                    this.SetState( new FirstTime() );
                    }
                else
                    {
                    this.SetState( new Loaded() );
                    }

                this.QueueEvent( new ValidateEvent() );
                }
            else
                {
                this.ReportUnhandledEvent( e );
                }
            }

        /// <summary>
        /// Base handling for headers that no layer claimed: the content is offered to
        /// `ProcessContent`, and a false result only logs a warning, so loading continues past
        /// unknown elements.
        /// </summary>
        protected override void ProcessHeader()
            {
            // offer each header to ProcessContent method, if the returned value is true then the content has been read completely.
            if( !this.ProcessContent() )
                {
                this.Warning( "E2213-01: file store [" + this+ "] element [" + this.Reader.Current.Kind + "] was not processed." );
                }
            }

        /// <summary>
        /// Reads headers until `ReadHeader` returns null, handling each in turn, and reports
        /// completion through a queued event rather than a direct state change.
        /// </summary>
        private void LoadWork()
            {
            bool wasempty = true;
            int counter = 0;

            QUASADEXHeader header;
            while( (header = this.Reader.ReadHeader()) != null )
                {
                this.TraceRead( this.Reader.Current.Kind );

                this.ProcessHeader();
                // A single header of any kind is enough to mark the store as not empty.
                wasempty = false;
                ++counter;
                }
            this.Trace( "loaded {0} headers.", counter );
            // For example, with a limit of 1000 and 1001 headers read, a verbose consolidation
            // hint is logged; loading still succeeds.
            if( this.RecordCountHighwaterLimit < counter )
                {
                Log.CreateDebug()
                    .WithSeverity(LogSeverity.Verbose)
                    .WithHeader( "R3074-06: file store [{0}] encountered {1} records while the limit was {2}, consolidate.", this.GetType().Name, counter, this.RecordCountHighwaterLimit )
                    .WithData(this + "")
                    .Submit();
                }

            this.QueueEvent( new LoadCompletedEvent( wasempty ) );
            } 


        private class Loading
            : Connecting
            {
            }


        private class FirstTime
            : Loaded, IFirstTime
            {
            public FirstTime() : base()
                {}
            }

        }
    }
