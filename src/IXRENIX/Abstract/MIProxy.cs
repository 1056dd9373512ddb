/*
 * Runs queries one at a time over a connection, on top of the base class's event-driven state
 * machine. Incoming query events are buffered in a waitable queue. QueryTrigger dispatches the
 * head of the queue only while no query is current, and the subclass's QueryStart decides whether
 * to accept it. Each dispatched query, once completed, posts a QueryCompletedEvent back, which
 * clears the current slot and dispatches the next. Entering Failed errors out the current and
 * queued queries and records a failed attempt, and ticks queue a StartEvent once the timer's
 * timeout has passed since the failure.
 */
using System;
using System.IO;
using Common;
using Common.Stateful;
using LogSeverity = Common.LogSeverity;
using StatefulObject = Common.Stateful.StatefulObject;
using MIF.Serialization;
using MIF.Diagnostics;
using MIF.Converters;
using MIF.Abstract;

namespace IXRENIX.Abstract
{

	public abstract class MIProxy : MISourceBase
	{ 
		private readonly WaitableEventQueue<QueryEvent> _queryqueue;
		/// <summary>
		/// Given success or failure on each Connected or Failed entry; its Timeout sets how long
		/// ProcessTick waits in Failed before restarting.
		/// </summary>
		private readonly SigmoidTimer _attemptcounter;

		/// <summary>
		/// The query accepted by QueryStart and not yet completed; null lets the next queued query
		/// be dispatched.
		/// </summary>
		private QueryEvent _current;

		/// <summary>
		/// Both Failed and ConnectedState derive from IdleState, so this is true when connected and
		/// also when failed.
		/// </summary>
		public bool IsReady => State is IdleState;

		public bool IsConnected => State is ConnectedState;

		public MIProxy()
		{
			this._attemptcounter = new SigmoidTimer();
			this._queryqueue = new WaitableEventQueue<QueryEvent>();

			AddHandler<StartEvent>(ProcessStart);
			AddHandler<QueryEvent>(ProcessQuery);
			AddHandler<QueryCompletedEvent>(ProcessQueryCompleted);
			AddHandler<TickEvent>(ProcessTick);
		}

		public void OnTick()
		{
			QueueEvent(new TickEvent());
		}

		protected override void OnStateChanged(StatefulObject.StateBase sold, StatefulObject.StateBase snew)
		{
			base.OnStateChanged(sold, snew);

			if (snew is Failed f)
			{
				this._attemptcounter.Report(false);

				// notifies Current Query of failure
				QueryComplete(f.Error);

				// iterate all query objects to error out
				_queryqueue.Complete(f.Error);
			}
			else if (snew is ConnectedState c)
			{
				this._attemptcounter.Report(true);
			}
		}

		protected virtual void ProcessStart(StartEvent e)
		{
		}

		private void ProcessQuery(QueryEvent e)
		{
			_queryqueue.Enqueue(e);

			QueryTrigger();
		}

		private void ProcessQueryCompleted(QueryCompletedEvent e)
		{
			// A completion for any query other than the current one is reported and does not
			// advance the queue.
			if (e.Trigger == _current)
			{
				_current = null;

				QueryTrigger();
			}
			else
			{
				this.ReportUnhandledEvent(e);
			}
		}

		protected virtual void ProcessTick(TickEvent e)
		{
			if (State is Failed f)
			{
				double failedtime = this._attemptcounter.Timeout;

				// Example: with a Timeout of 5, a failure entered at time t restarts on the first
				// tick after t plus 5 seconds.
				if(f.TimeEntered.AddSeconds(failedtime) < DateTime.UtcNow)
				{
					QueueEvent(new StartEvent());
				}
			}
		}

		protected virtual void QueryTrigger()
		{
			try
			{
				if (null == _current && 0 < _queryqueue.Count)
				{
					QueueDispatch(_queryqueue.Dequeue());
				}
			}
			catch (Exception ex)
			{
				QueueEvent(new ErrorEvent(ex));
			}
		}

		protected virtual void QueueDispatch(QueryEvent e)
		{
			// Completion comes back as a queued event, so ProcessQueryCompleted clears _current
			// and starts the next query.
			e.OnComplete += (sender, args) => 
					QueueEvent(new QueryCompletedEvent(e));

			MIQueryAnalyzer analyzer = new MIQueryAnalyzer(e.Parameters);

			Trace(ShowIO, "M4107-06: MI <==== query " + analyzer.Path.Quote(), ObjectDebugFormatter.ToDebugString(e.Parameters));

			if (QueryStart(e))
			{
				_current = e;
			}
			else
			{
				// A rejected query is completed with an error at once, so its waiter is not left
				// pending, and _current stays null.
				e.Complete(new ApplicationException("E4098-08: MI proxy [" + this + "] query event was not accepted."));
			}
		}

		protected virtual void QueryComplete(Exception error = null)
		{
			_current?.Complete(error);
		}

		protected abstract bool QueryStart(QueryEvent e);

		protected abstract class IdleState : StatefulObject.StateBase
		{
			protected IdleState()
			{
			}
		}

		protected abstract class ConnectedState : IdleState
		{

			protected ConnectedState()
			{
			}
		}

		protected class Failed : IdleState
		{
			public Exception Error { get; }

			public DateTime TimeEntered { get; }

			public Failed(Exception ex)
			{
				this.Error = ex;
				this.TimeEntered = DateTime.UtcNow;
			}

			public override string ToString()
			{
				return base.ToString() + "(" + Error?.GetType()?.Name + ")";
			}
		}

		protected class StartEvent : EventBase
		{
			public StartEvent()
			{
			}
		}

		private class QueryCompletedEvent : EventBase
		{
			public QueryEvent Trigger { get; }

			public QueryCompletedEvent(QueryEvent trigger)
			{
				this.Trigger = trigger;
			}
		}

		protected class TickEvent : EventBase
		{
			public TickEvent()
			{
			}
		}

	}
}
