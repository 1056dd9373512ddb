/*
 * Declares the abstract core of a key-store collection handle. The public operations (open a
 * store, acquire an identity, match, service lookup) are abstract, and the work is modelled as
 * nested state and event classes that derived layers drive through a state machine. States come in
 * three groups: Connected, the one active state, which carries a key-store manager; the
 * transitional Initial, Acquiring and Disconnecting; and the terminal Failed and Final. Events are
 * either plain notifications or waitable events that carry a request and a Result field for the
 * waiting caller. Each event kind has a matching abstract Process method for derived classes to
 * implement, and trace-flag properties gate diagnostic logging.
 */
using System;
using Common;
using QUASADEX.Commands.Security;
using QUASADEX.Interfaces;
using Security;

namespace QUASADEX.Security.Implementation.KeyStoreCollection
{
	public abstract class KeyStoreCollection00Abstract : QUASADEX.Handles.ManagerObject, IKeyStoreContainerHandle
	{
		protected abstract DomainTrustMap DomainTrust { get; }
		protected abstract IKeyStoreManager Collection { get; }

		public abstract string URI { get; }

		public sealed override string ToString()
		{
			// Falls back to the base text when Label is null; sealed so every layer logs the same
			// display name.
			return this.Label ?? base.ToString();
		}

		public abstract object GetService(Type stype);

		public abstract IKeyStoreHandle OpenStore(string namerequested);

		public abstract ISecurityPrincipal AcquireIdentity(IExecutionContext ec, string namerequested, ISecurityPrincipal host, object caller);

		public abstract bool Match(object argument, object requestor);

		protected abstract void ValidateHostIdentityTrusted(string domain, ISecurityPrincipal host, string namerequested);

		/// <summary>
		/// Defaults to false; derived classes may override it.
		/// </summary>
		protected virtual Boolean IsHostIdentityRequired { get { return false; } }

		/// <summary>
		/// Defaults to null, meaning no owner principal.
		/// </summary>
		protected virtual ISecurityPrincipal Owner { get { return null; } }

		protected KeyStoreCollection00Abstract(IExecutionTarget et)
			: base(et)
		{
		}

		protected virtual bool ShowState
		{
			// Queried on every access rather than cached, so a change to the trace flag is picked
			// up on the next read.
			get { return ClassTrace.IsTraceEnabled(typeof(Diagnostics.KeyStoreContainerStateTraceFlag)); }
		}

		protected virtual bool ShowEvents
		{
			get { return ClassTrace.IsTraceEnabled(typeof(Diagnostics.KeyStoreContainerEventsTraceFlag)); }
		}

		protected virtual bool Verbose
		{
			get { return ClassTrace.IsTraceEnabled(typeof(Diagnostics.KeyStoreContainerVerboseTraceFlag)); }
		}

		protected void Warning(String message, Object data = null)
		{
			// The message is inserted as a single format argument, so braces inside it are not
			// treated as placeholders.
			Log.CreateWarning().WithHeader("{0}", message).WithData(data).Submit();
		}

		/// <summary>
		/// Empty here; KeyStoreCollection01State overrides it and calls it on entry to
		/// Disconnecting.
		/// </summary>
		protected virtual void OnDisconnect()
		{
		}

		protected abstract void ProcessAcquireManager(KeyStoreCollection00Abstract.AcquireManagerEvent e);

		protected abstract void ProcessConnectManager(KeyStoreCollection00Abstract.ConnectManagerEvent e);

		protected abstract void ProcessConnect(KeyStoreCollection00Abstract.ConnectEvent e);

		protected abstract void ProcessOpen(KeyStoreCollection00Abstract.OpenEvent e);

		protected abstract void ProcessAcquireIdentity(KeyStoreCollection00Abstract.AcquireIdentityEvent e);

		protected abstract void ProcessDisconnect(KeyStoreCollection00Abstract.DisconnectEvent e);

		protected abstract void ProcessDisconnectCompleted(KeyStoreCollection00Abstract.DisconnectCompletedEvent e);

		/// <summary>
		/// Called by the manager layer on a background task outside event processing; any exception
		/// it throws is posted back as an ErrorEvent.
		/// </summary>
		protected abstract IKeyStoreManager AcquireKeyStoreManager();

		/// <summary>
		/// State objects carry no identity beyond their type, so ToString returns the type name for
		/// the state-change logs.
		/// </summary>
		protected abstract class StateBase
		{
			public override String ToString()
			{
				return this.GetType().Name;
			}
		}

		/// <summary>
		/// Only states that hold a manager derive from this, so code can reach KSM through one type
		/// test.
		/// </summary>
		protected abstract class ActiveState : StateBase
		{
			public abstract IKeyStoreManager KSM { get; }
		}

		protected abstract class TerminalState : StateBase { }

		protected class Initial : StateBase { }

		protected class Acquiring : StateBase { }

		protected class Connected : ActiveState
		{
			private readonly IKeyStoreManager _ksm;

			public override IKeyStoreManager KSM
			{
				get { return _ksm; }
			}

			public Connected(IKeyStoreManager ksm)
			{
				// Rejecting null here guarantees that every Connected state has a usable manager.
				_ksm = ksm ?? throw new ArgumentNullException();
			}
		}

		protected class Disconnecting : StateBase { }

		protected class Failed : TerminalState
		{
			/// <summary>
			/// Kept so the manager layer can complete parked waiters with E.Error on entry to this
			/// state.
			/// </summary>
			public readonly ErrorEvent E;

			public Failed(ErrorEvent e)
			{
				this.E = e;
			}
		}

		protected class Final : TerminalState { }

		protected abstract class KeyStoreContainerEvent
		{
			public override String ToString()
			{
				return this.GetType().Name;
			}
		}

		/// <summary>
		/// The handlers call Complete on these, and a blocking caller waits for that through
		/// WaitAndValidate.
		/// </summary>
		protected abstract class KeyStoreContainerWaitableEvent : WaitableEvent
		{
			public override String ToString()
			{
				return this.GetType().Name;
			}
		}

		protected class AcquireManagerEvent : KeyStoreContainerEvent { }

		protected class ConnectManagerEvent : KeyStoreContainerEvent
		{
			public readonly IKeyStoreManager KSM;

			public ConnectManagerEvent(IKeyStoreManager manager)
			{
				this.KSM = manager;
			}
		}

		protected class ErrorEvent : KeyStoreContainerEvent
		{
			public readonly Exception Error;

			public ErrorEvent(Exception error)
			{
				this.Error = error;
			}
		}

		protected class ConnectEvent : KeyStoreContainerWaitableEvent
		{
			/// <summary>
			/// Set by the handler to the connected manager before the event is completed.
			/// </summary>
			public IKeyStoreManager Result;
		}

		protected class OpenEvent : KeyStoreContainerWaitableEvent
		{
			public readonly String NameRequested;
			/// <summary>
			/// Filled in by the handler with the opened or cached store handle before completion.
			/// </summary>
			public IKeyStoreHandle Result;

			public OpenEvent(String name)
			{
				this.NameRequested = name;
			}
		}

		protected class AcquireIdentityEvent : KeyStoreContainerWaitableEvent
		{
			public readonly IExecutionContext EC;
			public readonly String NameRequested;
			public readonly ISecurityPrincipal Host;
			public readonly Object Caller;
			public ISecurityPrincipal Result;

			public AcquireIdentityEvent(IExecutionContext ec, String name, ISecurityPrincipal host, Object caller)
			{
				// EC and the name are required; Host and Caller may be null.
				this.EC = ec ?? throw new ArgumentNullException();
				this.NameRequested = name ?? throw new ArgumentNullException();
				this.Host = host;
				this.Caller = caller;
			}
		}

		protected class DisconnectEvent : KeyStoreContainerEvent { }

		protected class DisconnectCompletedEvent : KeyStoreContainerEvent { }

		protected class ReportValidationResultEvent : KeyStoreContainerEvent
		{
			public readonly Object Subject;
			public readonly Object Intent;
			public object Result { get; }
			public Exception Error { get; }
			/// <summary>
			/// True exactly when Error is set; for example, a null Error with a non-null Result
			/// counts as success.
			/// </summary>
			public Boolean HasFailed { get { return this.Error != null; } }

			/// <summary>
			/// The ResolutionStatement is stored in the object-typed Result property.
			/// </summary>
			public ReportValidationResultEvent(Object subject, Object intent, QUASADEX.Trust.ResolutionStatement result, Exception error)
			{
				this.Subject = subject;
				this.Intent = intent;
				this.Result = result;
				this.Error = error;
			}
		}
	}
}
