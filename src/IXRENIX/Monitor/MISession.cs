/*
 * Obtains a client on demand and forwards queries to it, buffering those that arrive before the
 * client exists. The first query moves Initial to Connecting, which asks CreateClient for a
 * client. The client task's outcome arrives as a ConnectedEvent or an ErrorEvent, which moves the
 * session to Connected or Failed. Entering Connected hands the buffered queries back to QueueEvent
 * so ProcessQuery sends them to the client, and entering Failed completes them with the error.
 * Each client outcome returns as a QueryCompletedEvent, which stores the result on the query, and
 * the query is then completed on a thread-pool task.
 */
using Common;
using Common.Stateful;
using IXRENIX.Abstract;
using MIF.Monitor;
using MIF;
using MIF.Abstract;
using System;
using System.Threading.Tasks;

namespace IXRENIX.Monitor
{
	public class MISession : MISourceBase
	{
		private const LogSeverity QueryTraceSeverity = (LogSeverity)180;

		private readonly WaitableEventQueue<QueryEvent> _waitingqueries;

		public String Identifier { get; }

		/// <summary>
		/// Null unless the session is Connected.
		/// </summary>
		public IMIClient Client => (State as Connected)?.Client;

		public MISession(String sessionid)
		{
			Identifier = sessionid ?? throw new ArgumentNullException(nameof(sessionid));
			_waitingqueries = new WaitableEventQueue<QueryEvent>();

			AddHandler<ConnectedEvent>(ProcessConnected);
			AddHandler<QueryEvent>(ProcessQuery);
			AddHandler<QueryCompletedEvent>(ProcessQueryCompleted);
		}

		/// <summary>
		/// Overridable source of the client; whether the task faults or succeeds decides between
		/// Failed and Connected.
		/// </summary>
		protected virtual Task<IMIClient> CreateClient()
		{
			return Task.FromResult<IMIClient>(new MIClient(null));
		}

		protected override void OnStateChanged(StatefulObject.StateBase sold, StatefulObject.StateBase snew)
		{
			base.OnStateChanged(sold, snew);

			if (snew is Connecting)
			{
				OnEnterConnecting();
			}
			else if (State is Connected)
			{
				_waitingqueries.Requeue(e => QueueEvent(e));
			}
			else if (State is Failed f)
			{
				_waitingqueries.Complete(f.Error);
			}
		}

		private void OnEnterConnecting()
		{
			CreateClient().ContinueWith(t =>
			{
				Exception error;

				// A faulted client task becomes an ErrorEvent, which moves the session to Failed.
				if (null != (error = t.Exception))
				{
					QueueEvent(new ErrorEvent(error));
				}
				else
				{
					QueueEvent(new ConnectedEvent(t.Result));
				}
			});;
		}

		private void ProcessConnected(ConnectedEvent e)
		{
			if (State is Connecting)
			{
				SetState(new Connected(e.Client));
			}
			else
			{
				this.ReportUnhandledEvent(e);
			}
		}

		private void ProcessQuery(QueryEvent e)
		{
			bool queryqueued = false;
			Exception error = null;

			try
			{
				// The first query starts connecting and then falls into the Connecting branch
				// below to wait.
				if (State is Initial)
				{
					SetState(new Connecting());
				}

				if (State is Connecting)
				{
					_waitingqueries.Enqueue(e);

					queryqueued = true;
				}
				else if (State is Connected)
				{
					queryqueued = TriggerQuery(e);
				}
				else
				{
					throw new InvalidOperationException("E4106-27: MI query not possible in state [" + State + "].");
				}
			}
			catch (Exception ex)
			{
				error = ex;
			}

			// A query that was neither buffered nor sent is completed at once with the exception
			// that stopped it.
			if(!queryqueued)
			{
				e.Complete(error);
			}
		}

		private void ProcessQueryCompleted(QueryCompletedEvent e)
		{
			// schedule the query task to be Completed 
			// in case it was scheduled to continue on this very thread - which is is
			// Funny, but true. Task.ContinueWith APIs are so misleading it's not funny.
			_ = Task.Run(() => e.Previous.Complete(e.Error));
		}

		protected override void ProcessError(ErrorEvent e)
		{
			base.ProcessError(e);

			// Later errors leave the first Failed state and its error in place.
			if(!(State is Failed))
			{
				SetState(new Failed(e.Error));
			}
		}

		private bool TriggerQuery(QueryEvent e)
		{
			Trace(ShowIO, QueryTraceSeverity, "M4861-07: ----> MI/Session query ...");

			// The continuation queues the outcome. A faulted or cancelled query completes with a
			// null result and the task's exception, which is null for a cancelled task.
			Client.Query(e.Parameters).ContinueWith(t =>
			{
				Trace(ShowIO, "M4861-07: <---- MI/Session result ...");

				switch (t.Status)
				{
					case TaskStatus.RanToCompletion:
						// t.Exception is null here, so the query completes with its result and no
						// error.
						QueueEvent(new QueryCompletedEvent(e, t.Result, t.Exception));
						break;
					default:
						QueueEvent(new QueryCompletedEvent(e, null, t.Exception));
						break;
				}
			});

			// The query is always handed to the client, so ProcessQuery does not complete it early
			// from this path.
			return true;
		}

		private class Connecting : StatefulObject.StateBase { }

		private class Connected : StatefulObject.StateBase
		{
			public IMIClient Client { get; }

			public Connected(IMIClient client)
			{
				Client = client;
			}
		}

		private class Failed : StatefulObject.StateBase
		{
			public Exception Error { get; }

			public Failed(Exception error)
			{
				this.Error = error;
			}
		}

		private class ConnectedEvent : EventBase
		{
			public IMIClient Client { get; }

			public ConnectedEvent(IMIClient client)
			{
				this.Client = client;
			}
		}

		private class QueryCompletedEvent : EventBase
		{
			public Exception Error { get; }

			public QueryEvent Previous { get; }

			public QueryCompletedEvent(QueryEvent previous, MIResult result, Exception error)
			{
				this.Error = error;
				this.Previous = previous;
				// The result is written onto the query when this event is built, before
				// ProcessQueryCompleted completes it.
				this.Previous.Result = result;
			}
		}
	}
}
