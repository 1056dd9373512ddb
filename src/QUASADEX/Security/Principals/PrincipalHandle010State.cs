/*
 * Layers a principal handle's lifecycle on an event-driven state machine: a nested Machine holds
 * the main PrincipalState, starts in UnknownPrincipal, and reports each transition back to the
 * handle. Freshness, name and domain states are kept in separate fields beside it and changed
 * directly through the Set methods. Events go in through QueueEvent, either straight to the
 * machine or later from a new task, and each one goes to the handler registered for its type in
 * the constructor. Callers that need a ready principal are parked in two queues, which are drained
 * once the machine enters a ReadyPrincipalState.
 */
#pragma warning disable
#pragma warning disable CS8019 // Unnecessary using directive.

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;


using Common;

using QUASADEX.Catalog;
using QUASADEX.Commands;
using QUASADEX.Identity;
using QUASADEX.Interfaces;
using QUASADEX.Security;
using QUASADEX.Serialization;
using QUASADEX.Trust;

using Cube;

using static QUASADEX.Security.Principals.PrincipalHandle000Abstract;

namespace QUASADEX.Security.Principals
{
	public abstract class PrincipalHandle010State : PrincipalHandle000Abstract
	{
		/// <summary>
		/// Nested state machine whose hooks log events and transitions through the owning handle's
		/// debug flags, then forward each state change to the handle.
		/// </summary>
		protected class Machine : EventStateMachine<object, PrincipalState>
		{
			#region -- 0. --

			/// <summary>
			/// The machine's first state is an UnknownPrincipal, which ProcessInitialize moves to
			/// Preparing.
			/// </summary>
			public Machine(PrincipalHandle010State parent) : base(new UnknownPrincipal())
			{
				_parent = parent;
			}

			#endregion

			#region -- M2. EventStateMachine Processing --

			protected override void OnBeforeEventProcess(object e)
			{
				base.OnBeforeEventProcess(e);
			}
			protected override void OnAfterEventProcess(object e)
			{
				base.OnAfterEventProcess(e);
				if (_parent.ShowEvents)
				{
					Log.Debug("[{0,-30}] state [{1,-48}] ----- [{2}]",
						_parent, _parent.DebugState, e);
				}
			}
			/// <summary>
			/// The parent's OnStateChanged runs after the log line, so the logged state is already
			/// the new one.
			/// </summary>
			protected override void OnAfterStateChange(PrincipalState sold, PrincipalState snew)
			{
				base.OnAfterStateChange(sold, snew);
				if (_parent.ShowState || _parent.ShowEvents)
				{
					Log.Information("[{0,-30}] state [{1,-48}] ====> [{2}]",
						_parent, sold, _parent.DebugState);
				}
				_parent.OnStateChanged(sold, snew);
			}

			#endregion

			private readonly PrincipalHandle010State _parent;
		}

		/// <summary>
		/// With defer set, the event is not given to the machine on this call: a new task later
		/// calls this method again with defer false, and the same event object is returned at once
		/// so the caller can keep it.
		/// </summary>
		protected override E QueueEvent<E>(E e, bool defer = false)
		{
			#pragma warning disable IDE0039

			if (!defer)
			{
				_machine.QueueEvent(e);
			}
			else
			{
				new Task(() => QueueEvent(e)).Start();
			}
			return e;

			#pragma warning restore IDE0039
		}

		protected bool SetState(PrincipalState snew)
		{
			return _machine.SetState(snew);
		}

		protected void AddHandler<E>(Action<E> a) => _machine.AddHandler(a);

		/// <summary>
		/// Joins the main, freshness, name and domain states with colons; a null part adds nothing,
		/// so an unset name gives two colons in a row.
		/// </summary>
		public sealed override string DebugState
		{
			get => State?.ToString() + ":" + Freshness?.ToString() + ":" + SName?.ToString() + ":" + DState?.ToString();
		}

		protected override DomainState DState => _dstate;

		protected override FreshnessState Freshness => _fresh;

		protected override NameState SName => _sname;

		protected bool IsProcessing => _machine.IsProcessing;

		public override bool IsTrustedName => _sname is TrustedName;

		protected sealed override PrincipalState State => _machine.State;

		/// <summary>
		/// Only a DecidedFreshness has a status; every other freshness state yields null.
		/// </summary>
		public override object Status => (_fresh as DecidedFreshness)?.Status;

		#region -- 0. --

		/// <summary>
		/// The three side states are set before the machine exists, and each of the twelve handlers
		/// is registered with the machine by event type.
		/// </summary>
		public PrincipalHandle010State(IExecutionTarget target) : base(target)
		{
			_fresh = new NotRequested();
			_sname = new UnvalidatedName();
			_dstate = new UnvalidatedDomain();
			_machine = new Machine(this);
			AddHandler<RefreshEvent>(ProcessRefresh);
			AddHandler<WaitReadyEvent>(ProcessWaitReady);
			AddHandler<InitializeEvent>(ProcessInitialize);
			AddHandler<RequestFreshnessEvent>(ProcessRequestFreshness);
			AddHandler<FreshnessResolutionEvent>(ProcessFreshnessResolution);
			AddHandler<ReportNameTrustEvent>(ProcessReportNameTrust);
			AddHandler<ValidateTrustEvent>(ProcessValidateTrust);
			AddHandler<OpenErrorEvent>(ProcessOpenError);
			AddHandler<SetDisplayNameEvent>(ProcessSetDisplayName);
			AddHandler<DisplayNameChangedEvent>(ProcessDisplayNameChanged);
			AddHandler<BindDomainEvent>(ProcessBindDomain);
			AddHandler<ShutdownEvent>(ProcessShutdown);
		}

		#endregion

		#region -- IM2. Implementation --

		/// <summary>
		/// Must be called from outside event processing: it queues a WaitReadyEvent and then calls
		/// WaitAndValidate on the returned event, which ProcessWaitReady or CompleteWaiters
		/// complete.
		/// </summary>
		public override void WaitReady()
		{
			ValidateEventProcessing(false);
			QueueEvent(new WaitReadyEvent()).WaitAndValidate();
		}

		/// <summary>
		/// Runs on every transition into a ready state. An Accepted state runs the acceptance hook
		/// and reports success, any other ready state gives warning W2128-10, and then both waiter
		/// queues are drained.
		/// </summary>
		protected virtual void OnStateChanged(PrincipalState sold, PrincipalState snew)
		{
			if (snew is ReadyPrincipalState)
			{
				if (snew is Accepted)
				{
					OnPrincipalAccepted();
					Success("accepted.");
				}
				else
				{
					Warning("W2128-10: principal [" + this + "] untrusted [" + snew + "].");
				}

				CompleteWaiters();
			}
		}

		/// <summary>
		/// A name that becomes a TrustedName makes the handle register itself.
		/// </summary>
		protected virtual void OnNameStateChanged(NameState sold, NameState snew)
		{
			if (snew is TrustedName)
			{
				RegisterSelf();
			}
		}

		protected virtual void OnDomainStateChanged(DomainState sold, DomainState snew)
		{
		}

		protected override void SetFreshnessState(FreshnessState snew)
		{
			#region Preconditions

			// A null state is ignored and the current one is kept.
			if (snew == null)
			{
				return;
			}

			#endregion

			// Compares by type only, so a new instance of the type already held, such as another
			// DecidedFreshness, is dropped and the old one stays.
			if (_fresh.GetType() != snew.GetType())
			{
				FreshnessState sold = _fresh;
				_fresh = snew;
				if (ShowState || ShowEvents || ShowFreshnessState)
				{
					Log.Debug("[{0,-30}] fresh [{1,-48}] ----> [{2}]", this, sold, DebugState);
				}
				OnFreshnessChanged(sold, snew);
			}
		}

		protected override void SetNameState(NameState snew)
		{
			// Compares references, so any new instance counts as a change. The log line is written
			// before the swap, so DebugState there still shows the old name.
			if (_sname != snew)
			{
				if (ShowEvents || ShowState)
				{
					Log.Debug("[{0,-30}] sname [{1,-48}] ----> [{2}]", this, _sname, DebugState);
				}
				NameState sold = _sname;
				_sname = snew;
				// Catalog identifiers are updated before OnNameStateChanged, so RegisterSelf runs
				// after the update.
				UpdateCatalogIdentifiers();
				OnNameStateChanged(sold, snew);
			}
		}

		protected void SetDomainState(DomainState snew)
		{
			// As with names, any new instance counts as a change, and the log shows the old and
			// new states directly.
			if (_dstate != snew)
			{
				DomainState sold = _dstate;
				_dstate = snew;
				if (ShowState)
				{
					Log.Pimp("[{0,-30}] DSTAT [{1,-48}] ----> [{2}]", this, sold, snew);
				}
				OnDomainStateChanged(sold, snew);
			}
		}

		#endregion

		#region -- M2. State Processing --

		private void ProcessInitialize(InitializeEvent e)
		{
			#region Preconditions

			// UnknownPrincipal and Initial both go to Preparing; an event that arrives while
			// Connecting is dropped without a report, and any other state is logged as unhandled.
			if (State is UnknownPrincipal)
			{
				SetState(new Preparing());
				return;
			}

			if (State is Initial)
			{
				SetState(new Preparing());
				return;
			}

			if (State is Connecting)
			{
				return;
			}

			#endregion

			ReportUnhandledEvent(e);
		}
		/// <summary>
		/// Does nothing here, so a ReportNameTrustEvent has no effect unless a subclass overrides
		/// this.
		/// </summary>
		protected virtual void ProcessValidateTrust(ValidateTrustEvent e)
		{
		}
		protected virtual void ProcessReportNameTrust(ReportNameTrustEvent e)
		{
			QueueEvent(new ValidateTrustEvent());
		}
		/// <summary>
		/// A waiter is completed at once if the principal is already ready; otherwise it stays
		/// queued until OnStateChanged reaches a ready state.
		/// </summary>
		private void ProcessWaitReady(WaitReadyEvent e)
		{
			if (State is ReadyPrincipalState)
			{
				CompleteWaiter(e);
				return;
			}

			_readywaiters.Enqueue(e);
		}

		protected override void ProcessPopulateRequest(PopulateRequestEvent e)
		{
			throw new System.InvalidOperationException("TODO: remove this event!.");
		}

		private void ProcessOpenError(OpenErrorEvent e)
		{
			#region Diagnostics

			if (ShowWarnings)
			{
				Log.CreateWarning()
					.WithHeader("E2128-18: principal handle open error:\n{0}", e.Error.ToSummaryString())
					.WithExceptionData(e.Error)
					.Submit();
			}

			#endregion

			// Any open error puts the machine into Failed, carrying the error, whether or not the
			// warning was logged.
			SetState(new Failed(e.Error));
		}
		private void ProcessShutdown(ShutdownEvent e)
		{
			// Shutdown is only reported when OnShutdownRequested returns true.
			if (OnShutdownRequested())
			{
				ShutdownComplete();
			}
		}
		/// <summary>
		/// Nothing is reported if the target does not implement IExecutionTargetHandles.
		/// </summary>
		protected override void ShutdownComplete()
		{
			(Target as IExecutionTargetHandles)?.ReportHandleWasShutdown(this);
		}

		/// <summary>
		/// Only valid inside event processing: the query is held back and queued again once the
		/// principal is ready.
		/// </summary>
		protected void ReQueueWhenReady(QueryInformationEvent e)
		{
			ValidateEventProcessing(true);
			_populationwaiters.Enqueue(e);
			return;
		}
		protected virtual void OnPrincipalAccepted()
		{
		}
		protected void ReportUnhandledEvent(object e)
		{
			Log.Warning("[{0,-30}] state [{1,-48}] event [{2}] unhandled.",
				this, DebugState, e);
		}
		protected void ValidateEventProcessing(bool inside)
		{
			if (_machine.IsProcessing != inside)
			{
				// The message names which side was expected and adds the first 30 stack frames.
				throw new InvalidOperationException("W2579-19: principal [" + this + "] must" + (inside ? "" : " not") + " be in event-processing: " + new StackTrace().GetFrames().Take(30).ToSeparatorList());
			}
		}

		/// <summary>
		/// Ready waiters are completed first, then held queries are queued again, each queue in
		/// arrival order.
		/// </summary>
		private void CompleteWaiters()
		{
			while (_readywaiters.Count > 0)
			{
				CompleteWaiter(_readywaiters.Dequeue());
			}
			while (_populationwaiters.Count > 0)
			{
				QueueEvent(_populationwaiters.Dequeue());
			}
		}
		private void CompleteWaiter(PrincipalWaitableEvent e)
		{
			// Waiters are completed with null, so they get no result value.
			e.Complete(null);
		}

		#endregion

		private readonly Machine _machine;
		private FreshnessState _fresh;
		private NameState _sname;
		private DomainState _dstate;
		/// <summary>
		/// WaitReady events waiting for a ready state.
		/// </summary>
		private readonly Queue<PrincipalWaitableEvent> _readywaiters = new Queue<PrincipalWaitableEvent>();
		/// <summary>
		/// Queries from ReQueueWhenReady waiting to be queued again.
		/// </summary>
		private readonly Queue<object> _populationwaiters = new Queue<object>();
	}
}
