/*
 * Adds an event-driven state machine to the resolver base. Events are queued and dispatched to
 * handlers registered by event type, and the resolver moves from Initial through Connect to
 * Available. Entering Connect queues a ConnectEvent. Its handler asks OnConnect and switches to
 * Available when OnConnect returns true. Each state change is reported back through
 * OnStateChanged.
 */
namespace Communication.Client.DNS.Implementation.Resolver
{
	using System;
	using Common;

	/// ---------------------------------------------------------------------------
	/// <summary>
	///   Implements methods required for async events and state transitions
	///   within <see cref="DnsResolver00"/>.</summary>
	/// ---------------------------------------------------------------------------
	public abstract class DnsResolver01State : DnsResolver00
	{
		/// <summary>
		/// Returns the queued event so the caller can chain on it, for example by waiting on a
		/// TransactEvent right after queueing it.
		/// </summary>
		protected T QueueEvent<T>(T e)
		{
			_machine.QueueEvent(e);
			return e;
		}
		protected void AddHandler<T>(Action<T> a) 
		{
			_machine.AddHandler(a);
		}

		// States ..................................................................

		protected StateBase State => _machine.State;

		protected void SetState(StateBase snew)
		{
			_machine.SetState(snew);
		}
		/// -------------------------------------------------------------------
		/// <summary>
		///   Initializes instances of the <see cref="DnsResolver01State"/>
		///   class.</summary>
		public DnsResolver01State()
		{
			_machine = new Machine(this);
			AddHandler<ConnectEvent>(ProcessConnect);
		}

		protected virtual void OnStateChanged(StateBase sold, StateBase snew)
		{
			// Only a transition into Connect causes further work here.
			if (State is Connect)
			{
				QueueEvent(new ConnectEvent());
			}
		}

		private void ProcessConnect(ConnectEvent e)
		{
			if (State is Connect)
			{
				if (OnConnect())
				{
					SetState(new Available());
				}
			}
		}

		private readonly Machine _machine;

		/// <summary>
		/// Adapts the generic machine to this resolver: optional debug logging after each event and
		/// each state change, and forwarding of state changes to the parent.
		/// </summary>
		private class Machine : EventStateMachine<Object, StateBase>
		{
			private readonly DnsResolver01State _parent;

			public Machine(DnsResolver01State parent)
				: base(new Initial())
			{
				_parent = parent;
			}

			protected override void OnAfterEventProcess(object e)
			{
				base.OnAfterEventProcess(e);
				if (_parent.ShowEvents)
				{
					Common.Log.Debug("[{0,-30}] state [{1,-40}] ----- [{2}]", _parent, State, e);
				}
			}
			protected override void OnAfterStateChange(StateBase sold, StateBase snew)
			{
				base.OnAfterStateChange(sold, snew);
				if (_parent.ShowEvents || _parent.ShowState)
				{
					Common.Log.Information("[{0,-30}] state [{1,-40}] ====> [{2}]", _parent, sold, snew);
				}
				_parent.OnStateChanged(sold, snew);
			}
		}
	}
}
