/*
 * Lays the groundwork for a remote principal manager: limits, trace switches, logging helpers, the
 * callback glue, and the nested status and event types that its event-driven subclasses use.
 * CallerStatus and HostedStatus are small state machines. While they are loading, they park
 * AcquireHostedIdentityEvent requests in their Waiters queue. Once they reach a final state, they
 * hand those requests back through IRemotePrincipalManagerCallback.QueueEvent, so the requests are
 * processed again. Access checks go the other way: HostedStatus calls the parent's CheckAccess
 * with the caller's principal, which ends in the OnCheckAccess hook and is denied unless a
 * subclass overrides it.
 */
using System;
using System.Diagnostics;
using QUASADEX.Diagnostics;
using QUASADEX.Exceptions;
using QUASADEX.Handles;
using QUASADEX.Interfaces;
using QUASADEX.Security.Implementation.SecurityHandle;
using Security;
using Security.Interfaces;
using Common;
using Common.Diagnostics;
using Security.Exceptions;
using QUASADEX.Security.Abstract;

namespace QUASADEX.Security.Implementation.RPM
{
	internal abstract class RemotePrincipalManager00Abstract : Handles.Handle, IRemotePrincipalManagerCallback
	{
		//=====================================================  DATA

		protected const int MaximumValidationTasks = 1;
		protected const int MaximumHostTasks = 1;

		protected abstract IKeyStoreContainerHandle Collection { get; }

		public abstract ISecurityPrincipal HostIdentity { get; }

		/// <summary>
		/// The state layer implements this by handing e to its event machine and returning the same
		/// object, so a caller can queue an event and keep a reference to it in one expression.
		/// </summary>
		protected abstract T QueueEvent<T>(T e);

		protected bool ShowEvents = false;		//  to see all the events that we consume
		protected bool ShowState = false;		//  to see only the state transitions

		#region Constructors
		protected RemotePrincipalManager00Abstract(IHandle other) : base(other)
		{ 
		}
		#endregion

		/// <summary>
		/// Hosted key name built from a fixed prefix, the caller's name and the requested name. For
		/// caller "alice" and name "svc" the result is "quasadex:2577:alice:svc".
		/// </summary>
		protected string BuildHostedKey(CallerStatus caller, string name) => "quasadex:2577:" + caller.Principal.Name + ":" + name;

		/// <summary>
		/// A property body runs on every read, so a change to the trace flag takes effect at the
		/// next check without rebuilding the manager.
		/// </summary>
		protected bool ShowWarnings => ClassTrace.IsTraceEnabled(typeof(RemotePrinipalManagerWarningsTraceFlag));

		protected bool Verbose => ClassTrace.IsTraceEnabled(typeof(RemotePrinipalManagerVerboseTraceFlag));

		public override string ToString()
		{
			return GetType().Name + "(" + Target.TargetIdentifier + ")";
		}

		#region Diagnostics

		/// <summary>
		/// Because of the Conditional attribute, calls to Status, including the evaluation of their
		/// arguments, are removed unless the VERBOSE symbol is defined where they are compiled.
		/// </summary>
		[Conditional("VERBOSE")]
		protected void Status(string format, params object[] args)
		{
			Common.Log.Debug("[" + this + "] " + format, args);
		}

		protected void Warning(string message)
		{
			Common.Log.Warning("{0}", message);
		}

		#endregion

		#region IRemotePrincipalManagerCallback
		/// <summary>
		/// Forwards to the generic QueueEvent with T inferred as object, and drops the returned
		/// event.
		/// </summary>
		void IRemotePrincipalManagerCallback.QueueEvent(object e) => QueueEvent(e);

		bool IRemotePrincipalManagerCallback.CheckAccess(ISecurityPrincipal principal, bool fordelegation, string namerequested)
		{
			return OnCheckAccess(principal, fordelegation, namerequested);
		}
		#endregion

		#region Hooks
		protected virtual void OnFirstTimeCaller(CallerStatus caller)
		{
		}

		/// <summary>
		/// By default every request is denied, so no hosted name is granted unless a subclass
		/// overrides this.
		/// </summary>
		protected virtual bool OnCheckAccess(ISecurityPrincipal principal, bool fordelegation, string namerequested) => false;
		#endregion


		/// <summary>
		/// Tracks validation of one calling principal: created, then loading after Start, then
		/// running through SetAccepted or failed through SetFailed.
		/// </summary>
		protected class CallerStatus
		{
			public Exception Error { get; private set; }
			public ISecurityPrincipal Principal { get; }
			protected IRemotePrincipalManagerCallback Parent { get; }
			public ObjectState State { get; private set; }
			public string PrimaryName { get; }
			public WaitableEventQueue<RPMWaitableEvent> Waiters { get; }

			public CallerStatus(IRemotePrincipalManagerCallback parent, ISecurityPrincipal caller)
			{
				Parent = parent;
				Waiters = new WaitableEventQueue<RPMWaitableEvent>();
				State = ObjectState.created;

				Principal = caller;
				// Computed once here; HostedStatus compares each requested name with it to decide
				// whether delegation is needed.
				PrimaryName = caller.GetPrimaryName();
			}

			/// <summary>
			/// Returns true only for the call that finds the status in created and moves it to
			/// loading; every later call returns false, so only one call starts validation.
			/// </summary>
			public bool Start()
			{
				switch(State)
				{
					case ObjectState.created:							
						SetState(ObjectState.loading);
						return true;
					default:
						return false;
				}
			}

			/// <summary>
			/// While loading, the request is parked and true is returned. Once failed, it throws
			/// E2577-10 with the stored Error as the inner exception. In created or running, it
			/// returns false and nothing is parked.
			/// </summary>
			public bool ShouldWaitFor(AcquireHostedIdentityEvent e)
			{
				switch(State)
				{
					case ObjectState.loading:
						Waiters.Enqueue(e);
						return true;
					case ObjectState.failed:
						throw new RemotePrincipalException("E2577-10: RPM caller [" + Principal + "] was not accepted.", Error);
					default:
						return false;
				}
			}

			public void SetAccepted()
			{
				SetState(ObjectState.running);
			}

			public void SetFailed(Exception error)
			{
				Error = error;
				SetState(ObjectState.failed);
			}

			/// <summary>
			/// Only a real change does anything, so a repeated SetAccepted or SetFailed does not
			/// requeue a second time. Entering running or failed hands the parked Waiters to
			/// Parent.QueueEvent.
			/// </summary>
			private void SetState(ObjectState snew)
			{
				if(State != snew)
				{
					State = snew;

					switch(State)
					{
						case ObjectState.running:
						case ObjectState.failed:
							Waiters.Requeue(e => Parent.QueueEvent(e));
							break;
					}
				}
			}
		}

		/// <summary>
		/// Tracks one hosted identity that a caller requests under a name: created, then loading,
		/// then either available with a principal or failed with an error.
		/// </summary>
		protected class HostedStatus
		{
			private Lazy<bool> _checkaccess;

			public CallerStatus Caller { get; }
			public Exception Error { get; private set; }
			public string Name { get; }
			public ObjectState State { get; private set; }
			protected IRemotePrincipalManagerCallback Parent { get; }
			public ISecurityPrincipal Principal { get; private set; }
			public WaitableEventQueue<RPMWaitableEvent> Waiters { get; }

			public bool IsDelegationPermissionRequired { get; }

			public bool IsAccessGranted => _checkaccess.Value;

			public HostedStatus(IRemotePrincipalManagerCallback parent, CallerStatus caller, string name)
			{
				Caller = caller ?? throw new ArgumentNullException();
				Parent = parent ?? throw new ArgumentNullException();
				Waiters = new WaitableEventQueue<RPMWaitableEvent>();

				// Uses ordinal, case-sensitive string inequality: for the primary name "alice", a
				// request for "alice" needs no delegation, while a request for "svc" or "Alice"
				// does.
				IsDelegationPermissionRequired = caller.PrimaryName != name;
				State = ObjectState.created;
				Name = name;

				// Lazy defers the parent's access check until IsAccessGranted is first read and
				// then caches the result, so the check runs at most once per status; under the
				// default Lazy mode, an exception thrown by the check is cached as well.
				_checkaccess = new Lazy<bool>(CheckAccess);
			}

			private void SetState(ObjectState snew)
			{
				if(State != snew)
				{
					State = snew;

					switch(State)
					{
						case ObjectState.available:
						case ObjectState.failed:
							Waiters.Requeue(Parent.QueueEvent);
							break;
					}
				}
			}

			/// <summary>
			/// The first request on a fresh status moves it to loading and queues a
			/// HostedStartEvent. It then falls into the loading branch, so that first request is
			/// itself parked and true is returned. In available or failed, the method returns false
			/// without throwing, unlike CallerStatus.
			/// </summary>
			public bool ShouldWaitFor(AcquireHostedIdentityEvent e)
			{
				if(State == ObjectState.created)
				{					
					//
					//  NOTE: we split the start into a separate event
					//

					SetState(ObjectState.loading);
					// The state is set to loading before the start event is queued, so any request
					// that arrives before the start is handled sees loading and gets parked.
					Parent.QueueEvent(new HostedStartEvent(this));
				}

				if(State == ObjectState.loading)
				{					
					Waiters.Enqueue(e);
					return true;
				}
				else
					return false;
			}

			public void SetAvailable(ISecurityPrincipal principal)
			{
				// Principal is assigned before the state change, so waiters requeued by SetState
				// find it already set when they are processed.
				Principal = principal;
				SetState(ObjectState.available);
			}

			public void SetFailed(Exception error)
			{
				Error = error;
				SetState(ObjectState.failed);
			}

			/// <summary>
			/// Triggering a permissions check for the caller
			/// </summary>
			private bool CheckAccess()
			{
				return Parent.CheckAccess(Caller.Principal, IsDelegationPermissionRequired, Name);
			}
		}

		protected abstract class StateBase
		{
			public override string ToString() => GetType().Name;
		}

		protected class Initial : StateBase
		{
		}

		protected abstract class RPMEvent
		{
			public override string ToString() => GetType().Name;
		}

		/// <summary>
		/// Base for events that can be parked in a WaitableEventQueue while a status is loading.
		/// </summary>
		protected abstract class RPMWaitableEvent : WaitableEvent
		{
			public override string ToString() => GetType().Name;
		}

		protected class AcquireHostedIdentityEvent : RPMWaitableEvent
		{
			public readonly string NameRequested;
			public readonly ISecurityPrincipal Caller;			//  [if specified]
			/// <summary>
			/// Unlike the readonly request fields, this can be assigned after construction, so the
			/// resolved principal can be stored on the event itself.
			/// </summary>
			public ISecurityPrincipal Result;

			public AcquireHostedIdentityEvent(string nameRequested, ISecurityPrincipal caller)
			{
				NameRequested = nameRequested;
				Caller = caller;
			}
		}

		protected class CallerValidateEvent : RPMEvent
		{
			public readonly CallerStatus Caller;

			public CallerValidateEvent(CallerStatus caller)
			{
				Caller = caller;
			}
		}

		protected class CallerStatusEvent : RPMEvent
		{
			public readonly CallerStatus Caller;

			public CallerStatusEvent(CallerStatus caller)
			{
				Caller = caller;
			}
		}

		/// <summary>
		/// Queued by HostedStatus.ShouldWaitFor at the moment a hosted status leaves created.
		/// </summary>
		protected class HostedStartEvent : RPMEvent
		{
			public readonly HostedStatus Hosted;

			public HostedStartEvent(HostedStatus hosted)
			{
				Hosted = hosted;
			}
		}
	}
}
