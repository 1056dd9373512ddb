/*
 * Wraps an event-driven state machine that starts in Initial. Derived constructors register one
 * handler per event type, and events are queued and processed by the machine. Each state change is
 * logged when trace flags allow and is then forwarded to OnStateChanged, so every derived layer
 * can react in turn. A dispose event moves the server to Final.
 */
using Common;
using Communication.Server.HTTP.Abstract;
using System;

namespace Communication.Server.HTTP.Implementation.Server
{
	using global::System;

	public abstract class HttpServer01State : HttpServer00Abstract
	{
		private readonly Machine _machine;

		public HttpServer01State()
		{
			_machine = new Machine(this);

			// Dispose is handled here so that every layer sees the move to Final through
			// OnStateChanged.
			AddHandler<DisposeEvent>(ProcessDispose);
		}
		protected virtual void OnStateChanged(StateBase sold, StateBase snew) { }

		// --------------------
		protected void AddHandler<E>(Action<E> a) => _machine.AddHandler(a);

		/// <summary>
		/// Returning the event lets a caller keep a reference to what it queued.
		/// </summary>
		protected E QueueEvent<E>(E e) { _machine.QueueEvent(e); return e; }

		protected void SetState(StateBase snew) => _machine.SetState(snew);

		// --------------------
		protected override StateBase State => _machine.State;

		protected bool IsProcessing => _machine.IsProcessing;

		// --------------------
		private void ProcessDispose(DisposeEvent e)
		{
			// This guard keeps a repeated dispose from causing a second Final transition, and with
			// it a second round of OnStateChanged.
			if (!(State is Final))
				SetState(new Final());
		}

		protected void QueueErrorEvent(Exception error)
		{
			Warning("W4085-02: HTTP server error [" + error.GetType().Name + "]: " + error.Message, error);
			QueueEvent(new ErrorEvent(error));
		}

		protected void ReportUnhandledEvent(object e)
		{
			Warning("W2543-04: HTTP server [" + this?.ToString() + "] unhandled event [" + e?.ToString() + "] in state [" + State?.ToString() + "].");
		}

		/// <summary>
		/// Throws when the caller is inside event processing though it must be outside, or the
		/// reverse. Code that touches state only from handlers uses it to check that.
		/// </summary>
		protected void ValidateEventProcessing(bool inside)
		{
			if (_machine.IsProcessing != inside)
				throw new InvalidOperationException("W2643-08: [" + this?.ToString() + "] must" + (inside ? "" : " not") + " be in event-processing.");
		}

		// --------------------
		// transitions triggered internally only
		private class Machine : Common.EventStateMachine<object, StateBase>
		{
			private readonly HttpServer01State _parent;

			public Machine(HttpServer01State parent) : base(new Initial())
			{
				_parent = parent;
			}

			protected override void OnBeforeEventProcess(object e)
			{
				base.OnBeforeEventProcess(e);
			}

			protected override void OnAfterEventProcess(object e)
			{
				base.OnAfterEventProcess(e);

				if (_parent.ShowEvents)
					Log.Debug("[{0,-30}] state [{1,-40}] ----- [{2}]", _parent, State, e);
			}

			protected override void OnAfterStateChange(StateBase sold, StateBase snew)
			{
				base.OnAfterStateChange(sold, snew);
				if (_parent.ShowState || _parent.ShowEvents)
					Log.Debug("[{0,-30}] state [{1,-40}] ====> [{2}]", _parent, sold, snew);
				// Forwards to the parent after logging, which runs the OnStateChanged overrides
				// chained through the derived layers.
				_parent.OnStateChanged(sold, snew);
			}
		}

	}
}
