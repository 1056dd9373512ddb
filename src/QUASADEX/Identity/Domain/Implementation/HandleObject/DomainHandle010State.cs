/*
 * Resolves a domain handle through an event-driven state machine built up in layers of abstract
 * classes. DomainHandle010State wraps a Machine that starts in Initial, routes each event type to
 * a registered handler, tracks a separate manifest sub-state and collects errors without
 * duplicates. DomainHandle011_IMPO picks a starting path in OnInitialize: clone a parent handle,
 * take storage from a manager or configured locator, or search for trust. It then moves through
 * storage connection and manifest states, and each entered state queues its follow-up event.
 * DomainHandle012Conditions parks callers per condition type until the condition is satisfied or
 * the handle fails. DomainHandle013Locators feeds storage locators taken from the current
 * manifest.
 */
using QUASADEX.Exceptions;
using QUASADEX.Identity.Domain.Events;
using QUASADEX.Interfaces.Internal;
using Common;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace QUASADEX.Identity.Domain.Implementation.HandleObject
{
	/// <summary>
	/// This state-machine drives the resolution of a domain handle.
	/// </summary>
	internal abstract class DomainHandle010State : DomainHandle000Abstract
	{
		/// <summary>
		/// The one state machine shared by every layer; each constructor in the hierarchy registers
		/// its handlers on it through AddHandler.
		/// </summary>
		private readonly Machine _machine;

		/// <summary>
		/// Returns the same event so a caller can queue it and keep the reference in one
		/// expression.
		/// </summary>
		protected E QueueEvent< E >( E e ) { _machine.QueueEvent( e ); return e; }

		protected void AddHandler< E >( Action< E > a ) { _machine.AddHandler( a ); }

		protected bool IsProcessing => _machine.IsProcessing;

		protected void SetState( DomainState snew ) { _machine.SetState( snew ); }

		/// <summary>
		/// Combines the machine state with the manifest sub-state, for example
		/// "Ready:ManifestAccepted"; with no manifest state the appended part is null and only the
		/// state text remains.
		/// </summary>
		public    sealed override string          DebugState => State + (_mstate == null ? null : ":" + _mstate);
		public             override IEnumerable<Exception> Errors  => _errors;
		public             override bool           IsReady    => State is IdleState;
		public             override bool           IsFailed   => State is Failed;

		protected override ManifestState MState { get => _mstate; }
		private            ManifestState _mstate;

		/// <summary>
		/// Null unless the machine is in Failed.
		/// </summary>
		public Exception Reason => IsFailed ? GetError() : (Exception) null;

		/// <summary>
		/// Builds one exception from the collected errors: with none it makes a generic resolution
		/// exception, with exactly one it returns that error unchanged, and with two or more it
		/// wraps them all in an AggregateException in the order they were added.
		/// </summary>
		protected Exception GetError()
		{
			return _errors.Count
				switch
				{
					0 => new DomainServiceResolutionException( "E2143-80: domain " + Name.Quote() + " handle has failed." ),
					1 => _errors.First(),
					_ => new AggregateException( "E2143-49: domain " + Name.Quote() + " handle has failed.", _errors )
				};
		}

		//	Implementation:

		protected DomainHandle010State( IExecutionTarget et ) : base( et )
		{
			// Must be assigned before the AddHandler calls below, because AddHandler forwards to
			// this instance; derived constructors run after this body, so their registrations also
			// find it in place.
			_machine = new Machine( this );
			AddHandler< WaitReadyEvent >( ProcessWaitReady );
			AddHandler< WaitTimeoutEvent >( ProcessWaitTimeout );
			AddHandler< ErrorEvent >( ProcessError );
			AddHandler< TriggerStateChangedEvent >( ProcessTriggerStateChanged );
			AddHandler< InitializeTriggerEvent >( ProcessInitializeTrigger );
			AddHandler< InitializeErrorEvent >( ProcessInitializeError );
			AddHandler< ManifestValidateEvent >( ProcessManifestValidate );
			AddHandler< ManifestSearchEvent >( ProcessManifestSearch );
			AddHandler< ManifestWaitEvent >( ProcessManifestWait );
		}

		protected override TimerScheduler Scheduler => _scheduler;
		private readonly  TimerScheduler _scheduler = new TimerScheduler();

		public object State => _machine.State;

		/// <summary>
		/// _errors keeps insertion order for GetError, while _alreadyerrors only filters
		/// duplicates; the same exception reported twice is stored once.
		/// </summary>
		private readonly   List< Exception >    _errors        = new List< Exception >();
		private readonly   HashSet< Exception > _alreadyerrors = new HashSet< Exception >();
		
		/// <summary>
		/// Runs after every transition, called from Machine.OnAfterStateChange; derived overrides
		/// call this first. Each transition queues a TriggerStateChangedEvent, and idle states
		/// other than Final are logged when Verbose is on, as errors for Failed and as warnings
		/// otherwise.
		/// </summary>
		protected virtual void OnStateChanged( DomainState sold, DomainState snew )
		{
			QueueEvent( new TriggerStateChangedEvent() );
			if( snew is IdleState && snew is not Final && Verbose )
			{
				Log.CreateDebug().WithSeverity( snew is Failed ? LogSeverity.Error : LogSeverity.Warning )
					.WithHeader( "M2585-01: domain " + Name.Quote() + " idle state [" + snew + "]." )
					.Submit();
			}
		}

		/// <summary>
		/// Only a change of type counts: setting a new instance of the current manifest state type
		/// is ignored and the old instance is kept, so OnManifestStateChanged fires once per type
		/// change.
		/// </summary>
		protected void SetManifestState( ManifestState snew )
		{
			if( _mstate == null || _mstate.GetType() != snew.GetType() )
			{
				if( ShowState || ShowEvents )
				{
					Log.Debug( "[{0,-30}] mstat [{1,-40}] ----> [{2}]", this, DebugState, snew );
				}
				var sold = _mstate;
				_mstate = snew;
				OnManifestStateChanged( sold, snew );
			}
		}

		/// <summary>
		/// Initialization starts only from Initial or Requery; the trigger is silently ignored in
		/// every other state.
		/// </summary>
		protected override void ProcessInitializeTrigger( InitializeTriggerEvent e )
		{
			if( State is Initial or Requery )
			{
				OnInitialize();
			}
		}

		/// <summary>
		/// The first initialization error moves the handle to Failed; later ones are dropped so the
		/// original failure cause is kept.
		/// </summary>
		protected override void ProcessInitializeError( InitializeErrorEvent e )
		{
			if( State is not Failed )
			{
				SetState( new Failed( e.Error, e ) );
			}
		}

		void ProcessTriggerStateChanged( TriggerStateChangedEvent e ) { TriggerStateChanged(); }
		
		protected override void ProcessError( ErrorEvent e ) { AddError( e.Error ); }

		//	Processing:

		private class Machine : EventStateMachine< object, DomainState >
		{
			private readonly DomainHandle010State _parent;
			/// <summary>
			/// Every handle begins in Initial.
			/// </summary>
			public Machine( DomainHandle010State parent ) : base( new Initial() ) { _parent = parent; }

			protected override void OnBeforeEventProcess( object e )
			{
				base.OnBeforeEventProcess( e );
				if( _parent.ShowEvents )
				{
					Log.Debug( "[{0,-30}] state [{1,-40}] +++++ [{2}] ...", _parent, _parent.DebugState, e );
				}
			}

			protected override void OnAfterStateChange( DomainState sold, DomainState snew )
			{
				base.OnAfterStateChange( sold, snew );
				if( _parent.ShowEvents || _parent.ShowState )
				{
					Log.Pimp( "[{0,-30}] state [{1,-40}] ====> [{2}] ...", _parent, sold, snew );
				}
				// Lets the parent's virtual OnStateChanged chain react after the base bookkeeping
				// and the transition log have run.
				_parent.OnStateChanged( sold, snew );
			}

			protected override void OnAfterEventProcess( object e )
			{
				base.OnAfterEventProcess( e );
				if( _parent.ShowEvents )
				{
					Log.Debug( "[{0,-30}] state [{1,-40}] ----- [{2}] ...", _parent, _parent.DebugState, e );
				}
			}
		}

		/// <summary>
		/// Throws when the caller is on the wrong side of event processing: inside is true for
		/// methods that must run within a handler, and false for those that must not.
		/// </summary>
		protected void ValidateEventProcessing( bool inside )
		{
			if( IsProcessing != inside )
			{
				throw new InvalidOperationException( "E2494-06: [" + this + "] must" + (inside ? "" : " not") + " be in event-processing." );
			}
		}

		/// <summary>
		/// Both catalog-unavailable and other errors are recorded for GetError; only the logging
		/// differs, and other errors are logged only with ShowWarnings. A null error is only warned
		/// about and never recorded.
		/// </summary>
		protected override void ReportError( Exception error )
		{
			if( error is not null )
			{
				if( error is CatalogStorageUnavailableException )
				{
					Warning( "E2116-06: catalog is not available in state [" + State + "]:\n" + error.ToSummaryString() );
				}
				else
				{
					if( ShowWarnings )
					{
						Log.CreateWarning()
							.WithHeader( "E2490-11: domain " + Name.Quote() + " search failed in state [" + State + "]:\n" + error.ToSummaryString() )
							.WithExceptionData( error )
							.Submit();
					}
				}

				AddError( error );
			}
			else
			{
				Warning( "E2564-02: catalog search [" + this + "] failed without specific error in state [" + State + "]." );
			}
		}

		protected void ReportUnhandledEvent( object e )
		{
			Log.Warning( "E2564-01: [{0}] unhandled event [{1}] in state [{2}].", this, e, DebugState );
		}

		/// <summary>
		/// HashSet.Add returns false for an exception already seen, which keeps _errors free of
		/// duplicates.
		/// </summary>
		private void AddError( Exception error )
		{
			if( _alreadyerrors.Add( error ) )
			{
				_errors.Add( error );
			}
		}
	}

	internal abstract class DomainHandle011_IMPO : DomainHandle010State
	{
		/// <summary>
		/// A storage event parked while the state is IQueueStorage; it is replayed once the cloned
		/// manifest is accepted in DomainExtract.
		/// </summary>
		private StorageSetEvent _ssq;

		protected DomainHandle011_IMPO( IExecutionTarget et ) : base( et )
		{
			AddHandler< ManifestSearchFailedEvent >( ProcessSearchFailed );
			AddHandler< ManifestReceiveEvent >( ProcessManifestReceive );
			AddHandler< ManifestAcceptEvent >( ProcessManifestAccept );
			AddHandler< ServicesReviewEvent >( ProcessServicesReview );
			AddHandler< StorageConnectLocatorEvent >( ProcessStorageConnectLocator );
			AddHandler< StorageConnectDirectEvent >( ProcessStorageConnectDirect );
			AddHandler< StorageNotAvailableEvent >( ProcessStorageNotAvailable );
			AddHandler< StorageSetEvent >( ProcessStorageSet );
			AddHandler< ValidateEvent >( _ => ProcessValidate() );
			AddHandler< DomainHandleCloneEvent >( e => ProcessDomainHandleClone( e ) );
			AddHandler< RequeryEvent >( ProcessRequery );
			AddHandler< CleanupEvent >( ProcessCleanup );
		}

		/// <summary>
		/// The order of checks sets the priority: parent handle, then manager storage, then
		/// configured locator, then a trust search. Any exception becomes an InitializeErrorEvent,
		/// which moves the handle to Failed.
		/// </summary>
		protected override void OnInitialize()
		{
			try
			{
				if( TryGetParentDomainHandle( out var parenthandle ) )
				{
					QueueEvent( new DomainHandleCloneEvent( parenthandle ) );
				}
				else
				if( TryGetStorageFromManager( out var manager ) )
				{
					QueueEvent( new StorageLocatorEvent( manager, omitmanifest: true ) );
				}
				else
				if( TryGetStorageLocatorFromConfiguration( out var sloc ) )
				{
					QueueEvent( new StorageLocatorEvent( sloc, omitmanifest: true ) );
				}
				else
				{
					SetState( new SearchTrust() );
				}
			}
			catch( Exception e )
			{
				Warning( "W2489-13: domain " + Name + " failed to initialize:\n" + e.ToSummaryString() );
				QueueEvent( new InitializeErrorEvent( e ) );
			}
		}

		/// <summary>
		/// Entering StorageProbe starts a direct default-storage connect, entering StorageManifest
		/// starts a domain-manifest search in storage, and any IValidating state queues a
		/// ValidateEvent to check readiness.
		/// </summary>
		protected override void OnStateChanged( DomainState sold, DomainState snew )
		{
			base.OnStateChanged( sold, snew );
			if( snew is IReadyState )
			{
				OnEnterReady();
			}
			if( snew is SearchTrust )
			{
			}
			else
			if( snew is StorageProbe )
			{
				QueueEvent( new StorageConnectDirectEvent() );
			}
			else
			if( snew is StorageManifest )
			{
				QueueEvent( new ManifestStorageSearchEvent( Interfaces.Identity.ManifestKind.DomainManifest ) );
			}
			if( snew is IValidating )
			{
				QueueEvent( new ValidateEvent() );
			}
		}

		/// <summary>
		/// The manifest sub-state is updated before the main state, so that ProcessValidate can see
		/// ManifestAccepted when the queued ValidateEvent arrives.
		/// </summary>
		private void ProcessManifestAccept( ManifestAcceptEvent e )
		{
			if( MState is Validating )
			{
				SetManifestState( new ManifestAccepted() );
			}

			if( State is IAcceptManifest )
			{
				UseManifest( e );

				if( State is Search )
				{
					SetState( new SearchCompleted() );
					QueueEvent( new ServicesReviewEvent() );
				}
				else
				if( State is StorageValidate )
				{
					SetState( new StorageReady() );
					QueueEvent( new ValidateEvent() );
				}
				else
				if( State is DomainExtract )
				{
					// In DomainExtract a queued storage event means the parent supplied storage,
					// so it is replayed in DomainStorage; without one, extraction is treated as a
					// failed manifest search.
					if( _ssq is not null )
					{
						SetState( new DomainStorage() );
						QueueEvent( _ssq );
					}
					else
					{
						QueueEvent( new ManifestSearchFailedEvent() );
					}
				}
			}
		}

		/// <summary>
		/// Losing storage during Search falls back to probing the default storage; in any other
		/// state it is final and fails the handle with the event's error.
		/// </summary>
		private void ProcessStorageNotAvailable( StorageNotAvailableEvent e )
		{
			if( State is Search )
			{
				SetState( new StorageProbe() );
			}
			else
			{
				SetState( new Failed( e.Error, e ) );
			}
		}

		//	Processing:

		private void ProcessDomainHandleClone( DomainHandleCloneEvent e )
		{
			if( State is Initial )
			{
				SetState( new DomainExtract() );
				ExtractDomainHandle( e );
			}
		}

		/// <summary>
		/// The storage event is queued before the manifest event, so it reaches the machine first.
		/// The manifest is passed on whether or not the parent handle had a storage service.
		/// </summary>
		private void ExtractDomainHandle( DomainHandleCloneEvent e )
		{
			if( e.Handle.TryGetService( out Interfaces.ICubeStorage parentstorage ) )
			{
				QueueEvent( new StorageSetEvent( parentstorage ) );
			}
			QueueEvent( new ManifestReceiveEvent( Interfaces.Identity.ManifestOrigin.DomainHandle, e.Handle.Manifest, null, parentstorage ) );
		}

		private void ProcessStorageConnectLocator( StorageConnectLocatorEvent e )
		{
			if( State is StorageClosed or Initial )
			{
				SetState( new StorageConnecting() );
				// Opening storage runs on a separate task off the event loop; its outcome comes
				// back only as a queued StorageSetEvent or StorageNotAvailableEvent.
				new Task( () => ConnectStorageLocatorWork( e ) ).Start();
			}
			else
			{
				ReportUnhandledEvent( e );
			}
		}

		private void ProcessStorageConnectDirect( StorageConnectDirectEvent e )
		{
			if( State is StorageProbe )
			{
				ConnectDefaultStorage();
			}
			else
			{
				ReportUnhandledEvent( e );
			}
		}

		private void ProcessServicesReview( ServicesReviewEvent e )
		{
			SelectStorageLocator();
		}

		/// <summary>
		/// Ready needs both conditions. The ValidateEvent may come from the manifest side
		/// (StorageValidate accept) or the storage side (IValidating entry), and whichever
		/// completes last makes the check pass.
		/// </summary>
		private void ProcessValidate()
		{
			if( State is StorageReady && MState is ManifestAccepted )
			{
				SetState( new Ready() );
			}
		}

		/// <summary>
		/// When the manifest is already accepted, storage alone makes the handle StorageReady;
		/// otherwise storage is used to search for the manifest, and OmitManifest is carried along.
		/// </summary>
		private void ProcessStorageSet( StorageSetEvent e )
		{
			if( State is ICanAcceptStorage )
			{
				SetStorage( e.Storage );

				if( MState is ManifestAccepted )
				{
					SetState( new StorageReady() );
				}
				else
				{
					SetState( new StorageManifest() { MayOmitManifest = e.OmitManifest } );
				}
			}
			else
			if( State is IQueueStorage )
			{
				_ssq = e;
			}
			else
			if( State is not (Ready or ClosingState) and not Failed )
			{
				ReportUnhandledEvent( e );
			}
		}

		/// <summary>
		/// Only a failed handle can be requeried: it goes to Requery and reruns OnInitialize
		/// through the trigger event.
		/// </summary>
		private void ProcessRequery( RequeryEvent e )
		{
			if( State is Failed )
			{
				SetState( new Requery() );
				QueueEvent( new InitializeTriggerEvent() );
			}
			else
			{
				Log.Warning( "W2650-01: TODO: domain handle process [{0}] in state [{1}]", e, State );
			}
		}

		private void ProcessCleanup( CleanupEvent e )
		{
			if( State is not Final )
			{
				SetState( new Final() );
			}
			// The cleanup event is completed even when the handle was already Final, so its waiter
			// is always released.
			e.Complete();
		}

		//	Implementation:

		private void SelectStorageLocator()
		{
			// When the locators run out, StorageNotAvailableEvent is queued, which in Search leads
			// to StorageProbe and otherwise to Failed.
			if( SelectNextLocator( out var locator ) )
			{
				QueueEvent( new StorageLocatorEvent( locator ) );
			}
			else
			{
				QueueEvent( new StorageNotAvailableEvent( new StorageException( "E2441-08: domain " + Name.Quote() + " no storage locator available." ) ) );
			}
		}

		private void ConnectDefaultStorage()
		{
			if( TryConnectStorageDefault( out var scs ) )
			{
				QueueEvent( new StorageSetEvent( scs ) );
			}
			else
			{
				QueueEvent( new StorageNotAvailableEvent( new Exception( "E2143-45: default storage was not available." ) ) );
			}
		}

		/// <summary>
		/// A false result from TryOpenStorage is turned into an exception, so both failure kinds
		/// reach the machine the same way as StorageNotAvailableEvent.
		/// </summary>
		private void ConnectStorageLocatorWork( StorageConnectLocatorEvent e )
		{
			try
			{
				if( TryOpenStorage( e.E.Locator, out var scs ) )
				{
					QueueEvent( new StorageSetEvent( scs, e.E.OmitManifest ) );
				}
				else
				{
					throw new Exception( "E2143-46: storage [" + e.E.Locator + "] is not available." );
				}
			}
			catch( Exception e2 )
			{
				QueueEvent( new StorageNotAvailableEvent( e2 ) );
			}
		}
	}

	internal abstract class DomainHandle012Conditions : DomainHandle011_IMPO
	{
		/// <summary>
		/// A per-condition queue of waiters with a one-way flag: once satisfied it stays so, and
		/// later waits are not queued.
		/// </summary>
		private class ConditionWaiters : Queue< ConditionWaitEvent >
		{
			public bool IsSatisfied { get; private set; }

			public bool ShouldWait( ConditionWaitEvent e ) { if( !IsSatisfied ) { Enqueue( e ); return true; } return false; }
			public bool SetSatisfied() { if( !IsSatisfied ) { IsSatisfied = true; return true; } return false; }
		}

		private readonly Dictionary< Type, ConditionWaiters > _conditionwaiters;

		protected DomainHandle012Conditions( IExecutionTarget et ) : base( et )
		{
			_conditionwaiters = new Dictionary< Type, ConditionWaiters >();
			AddHandler< ConditionWaitEvent >( ProcessConditionWait );
			AddHandler< ConditionCompleteEvent >( ProcessConditionComplete );
		}

		/// <summary>
		/// Failure completes every parked waiter with the failure error; any other idle state
		/// satisfies DomainReadyCondition.
		/// </summary>
		protected override void OnStateChanged( DomainState sold, DomainState snew )
		{
			base.OnStateChanged( sold, snew );
			if( snew is Failed f )
			{
				SatisfyAllConditions( f.Error );
			}
			else
			if( snew is IdleState )
			{
				SatisfyCondition( typeof( Commands.Identity.Conditions.DomainReadyCondition ) );
			}
		}

		private void SatisfyAllConditions( Exception error )
		{
			foreach( var waiters in _conditionwaiters.Values )
			{
				foreach( var waitevent in waiters )
				{
					waitevent.Complete( error );
				}
			}
		}

		/// <summary>
		/// Called from inside event processing, the wait event is queued from a new task rather
		/// than directly.
		/// </summary>
		public sealed override void WaitCondition( object condition, Action< Exception > completion )
		{
			var e = new ConditionWaitEvent( condition, completion );
			if( IsProcessing )
			{
				new Task( () => QueueEvent( e ) ).Start();
			}
			else
			{
				QueueEvent( e );
			}
		}

		protected override void OnTrustListAccepted( ManifestReceiveEvent e )
		{
			base.OnTrustListAccepted( e );
			SatisfyCondition( typeof( Commands.Identity.Conditions.DomainTrustAvailableCondition ) );
		}

		protected override void OnManifestAccepted( ManifestAcceptEvent e )
		{
			base.OnManifestAccepted( e );
			SatisfyCondition( typeof( Commands.Identity.Conditions.DomainManifestAvailableCondition ) );
		}

		/// <summary>
		/// Must run inside event processing. The flag is set only once, so the first call drains
		/// the queue into ConditionCompleteEvents and repeat calls release nothing; n counts the
		/// released waiters for the log.
		/// </summary>
		protected sealed override void SatisfyCondition( Type condition )
		{
			ValidateEventProcessing( inside: true );
			int n = 0;
			var waiters = GetWaiters( condition );
			if( waiters.SetSatisfied() )
			{
				while( 0 < waiters.Count )
				{
					QueueEvent( new ConditionCompleteEvent( waiters.Dequeue() ) );
					n++;
				}
			}
			if( 0 < n && ShowConditions )
			{
				Log.Debug( "M2579-14: domain " + Name.Quote() + " condition [" + condition.Name + "] satisfied " + n + " waiters." );
			}
		}

		//	Event processing:

		private void ProcessConditionWait( ConditionWaitEvent e )
		{
			Exception error = null;
			bool iswait = false;

			// A search is started for every wait, before the state is checked.
			InitiateSearch();

			try
			{
				// An idle handle completes the wait at once with no error and without validating
				// the condition; otherwise an invalid condition completes it with the
				// ArgumentException.
				if( State is not IdleState )
				{
					var condition = ValidateCondition( e.Condition );
					iswait = GetWaiters( condition ).ShouldWait( e );
				}
			}
			catch( Exception x )
			{
				error = x;
			}

			// Also reached when the condition was already satisfied: ShouldWait returns false and
			// the waiter completes immediately.
			if( !iswait )
			{
				e.Complete( error );
			}
		}

		private void ProcessConditionComplete( ConditionCompleteEvent e )
		{
			e.Previous.Complete();
		}

		/// <summary>
		/// Waiters are keyed by the condition's runtime type, so two instances of one condition
		/// class share a queue.
		/// </summary>
		private Type ValidateCondition( object condition )
		{
			if( condition is Commands.Identity.DomainCondition )
			{
				return condition.GetType();
			}
			throw new ArgumentException( "E2579-07: domain condition argument [" + condition + "] was not accepted." );
		}

		private ConditionWaiters GetWaiters( Type condition )
		{
			if( !_conditionwaiters.TryGetValue( condition, out var waiters ) )
			{
				waiters = new ConditionWaiters();
				_conditionwaiters.Add( condition, waiters );
			}

			return waiters;
		}

		private class ConditionWaitEvent : DomainWaitableEvent
		{
			public readonly Action< Exception > Action;
			public readonly object              Condition;

			public ConditionWaitEvent( object condition, Action< Exception > action )
			{
				Condition = condition ?? throw new ArgumentNullException(); 
				Action    = action    ?? throw new ArgumentNullException(); 

				// Completing the event passes its Error, null on success, to the caller's
				// callback.
				OnComplete += ( sender, e ) => { Action( Error ); };
			}

			public override string ToString() => GetType().Name + "(" + Condition.GetType().Name + ")";
		}

		private class ConditionCompleteEvent : Events.DomainEvent
		{
			public readonly ConditionWaitEvent Previous;

			public ConditionCompleteEvent( ConditionWaitEvent previous )
			{
				Previous = previous;
			}
		}
	}

	internal abstract class DomainHandle013Locators : DomainHandle012Conditions
	{
		protected DomainHandle013Locators( IExecutionTarget et ) : base( et )
		{
		}

		/// <summary>
		/// Created lazily on first use and never reset, so each call resumes where the previous one
		/// stopped; once the enumerator is exhausted, every later call returns false.
		/// </summary>
		private global::System.Collections.Generic.IEnumerator< Commands.NetworkEndPointDescriptor > _slocenum;
		protected override bool SelectNextLocator( out Commands.Storage.AdapterStorageLocator locator )
		{
			_slocenum = _slocenum ?? EnumerateNetworkEndPoints().GetEnumerator();
			while( true )
			{
				locator = default;
				// A null descriptor marks the end of the sequence and leaves the loop with no
				// locator.
				var epd = _slocenum.MoveNext() ? _slocenum.Current : null;
				if( epd is not null )
				{
					try
					{
						// A failed conversion is logged and the loop moves to the next endpoint.
						// For endpoints [A bad, B good], the first call logs A and returns B, and
						// the second call returns false.
						locator = StorageConverter.ConvertToAdapterStorageLocator( epd );
						locator.OriginalLocator = new Commands.Storage.Locators.DomainStorageLocator( Name );
						break;
					}
					catch( Exception e )
					{
						Log.CreateWarning()
							.WithHeader( "E3171-04: domain " + Name.Quote() + " failed to convert locator [" + epd + "]:" )
							.WithData( e.ToSummaryString() )
							.Submit();
					}
				}
				else
				{
					break;
				}
			}
			return locator is not null;
		}

		/// <summary>
		/// The result is a deferred query; Any() evaluates it once only to test for emptiness. When
		/// it is empty, StorageLocatorUndefinedEvent is queued, yet the empty sequence is still
		/// returned, so SelectNextLocator reports no locator.
		/// </summary>
		private IEnumerable< Commands.NetworkEndPointDescriptor > EnumerateNetworkEndPoints()
		{
			var r = ServiceLocatorConverter
				.SelectService( CurrentManifest.Items.OfType< Commands.ServiceLocator >(), typeof( Commands.Identifiers.StorageServiceSpecifier ) )
				.SelectMany( e => e.EndPoints );

			if( !r.Any() )
			{
				Warning( "W2492-10: domain " + Name.Quote() + " manifest does not contain any storage-service endpoints." );
				QueueEvent( new StorageLocatorUndefinedEvent( new Exception( "E2143-48: no storage service endpoints found in domain-manifest." )));
			}

			return r;
		}
	}
}
