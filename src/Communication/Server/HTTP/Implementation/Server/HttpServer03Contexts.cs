/*
 * Keeps a table of live contexts keyed by ID. A context is added when it is created, which must
 * happen inside event processing, and removed by UnRegisterContextEvent. All contexts are closed
 * when the server leaves Running. The table is locked because GetSessions can be called from
 * outside event processing.
 */
using Common;
using Communication.Server.HTTP.Abstract;
using Communication.Server.HTTP.Implementation.Context;
using Communication.Server.HTTP.X5262;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace Communication.Server.HTTP.Implementation.Server
{
	using global::System;
	using global::System.Collections.Generic;

	public abstract class HttpServer03Contexts : HttpServer02Network, Interfaces.IServerSessionControl
	{
		private readonly Dictionary<int, HttpContextLocal> _contexts;

		public override int ConnectionCount => _contexts.Count;

		public HttpServer03Contexts()
		{
			_contexts = new Dictionary<int, HttpContextLocal>();

			AddHandler<UnRegisterContextEvent>(ProcessUnRegisterContext);
		}

		public IEnumerable<object> GetSessions()
		{
			lock (_contexts)
			{
				// Callers get a snapshot list, not the live table.
				return _contexts.Values.ToList();
			}
		}

		protected override void OnStateChanged(StateBase sold, StateBase snew)
		{
			base.OnStateChanged(sold, snew);

			if (sold is Running) CloseContexts();
		}
		protected override void OnContextCreated(HttpContextLocal context)
		{
			ValidateEventProcessing(true);
			base.OnContextCreated(context);

			// A duplicate ID makes Add throw. The throw reaches the dispatch catch, which closes
			// the client.
			lock (_contexts) { _contexts.Add(context.ID, context); }
		}

		private void ProcessUnRegisterContext(UnRegisterContextEvent e)
		{
			lock (_contexts)
			{
				if (_contexts.Remove(e.Context.ID))
				{
					// Idle is logged only when this removal actually emptied the table.
					if (_contexts.Count == 0)
						Trace("M2075-21: HTTP server " + EndPoint?.ToString() + " is idle.");
				}
			}
		}

		private void CloseContexts()
		{
			ValidateEventProcessing(true);

			IEnumerable<HttpContextLocal> contexts;
			lock (_contexts) {
				// The table is emptied under the lock, and Close then runs on the copy without
				// holding it. A later unregister event for these contexts finds nothing to remove.
				contexts = _contexts.Values.ToList();
				_contexts.Clear();
			}
			foreach (var context in contexts) context.Close();
		}

	}
}
