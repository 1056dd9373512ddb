/*
 * Drives the listener's life cycle through events. A start request enters Starting, where DoStart
 * binds the listener and queues StartupCompleted; that moves to Running, which starts the accept
 * loop. Each accept callback queues AcceptComplete, which ends the accept, queues a dispatch for
 * the client and, while Running, begins the next accept. If a bind fails with a socket error while
 * retry is enabled, the server goes to PortWait and a timer retries. Start callers are held in a
 * waiter queue until the state reaches Running, PortWait, Failed or Final.
 */
using Common;
using Communication.Interfaces;
using Communication.Server.HTTP.Abstract;
using Communication.Server.HTTP.Implementation.Context;
using Communication.Server.HTTP.X5262;
using System;
using System.Net;
using System.Net.Sockets;

namespace Communication.Server.HTTP.Implementation.Server
{
	using global::System;

	public abstract class HttpServer02Network : HttpServer01State, INetworkServer
	{
		private IPEndPoint _ep;
		private TcpListener _listener;
		/// <summary>
		/// Start callers wait here until the server reaches Running, PortWait, Failed or Final.
		/// </summary>
		private readonly Common.WaitableEventQueue<StartEvent> _startupwaiters;
		/// <summary>
		/// Set on the first occupied-port failure so the warning is logged once. It is cleared,
		/// with a recovery notice, when the server reaches Running.
		/// </summary>
		private bool _wasportoccupied;
		
		// --------------------
		public override EndPoint EndPoint => _ep;

		// --------------------
		public HttpServer02Network()
		{
			_startupwaiters = new WaitableEventQueue<StartEvent>();

			AddHandler<StartEvent>(ProcessStart);
			AddHandler<StartupCompletedEvent>(ProcessStartupCompleted);
			AddHandler<AcceptBeginEvent>(ProcessAcceptBegin);
			AddHandler<AcceptCompleteEvent>(ProcessAcceptComplete);
			AddHandler<ClientDispatchEvent>(ProcessClientDispatch);
			AddHandler<ListenerPortOccupiedEvent>(ProcessListenerPortOccupied);
			AddHandler<ListenerRetryEvent>(ProcessListenerRetry);
			AddHandler<StopEvent>(ProcessStop);
			AddHandler<ErrorEvent>(ProcessError);
		}

		protected override void OnStateChanged(StateBase sold, StateBase snew)
		{
			base.OnStateChanged(sold, snew);

			// Leaving Running closes the listener whatever the new state is, and so does a dispose
			// while Starting, whose listener DoStart has started.
			if (sold is Running || sold is Starting && snew is Final) DoStop();

			// DoStart runs inside the state change. On entering PortWait, the start callers are
			// released without an error even though nothing is listening yet, and a timer queues
			// the retry event.
			if (snew is Starting)
				DoStart();
			else if (snew is PortWait)
			{
				// bail-out failed startup attempts
				_startupwaiters.Complete(null);

				// retry socket bind
				Timers.SetTimeout("port-wait", 10, () => QueueEvent(new ListenerRetryEvent()));
			}
			else if (snew is Running)
			{
				// remember recovery from port-occupation:
				if (_wasportoccupied)
				{
					Log.Create(Common.LogSeverity.Notice).WithHeader("M5041-03: HTTP server [" + this + "] endpoint recovered.").Submit();
					_wasportoccupied = false;
				}

				// complete startup attempts
				_startupwaiters.Complete(null);

				// Entering Running starts the accept loop.
				QueueEvent(new AcceptBeginEvent());
			}
			else if (snew is Failed failed)
				_startupwaiters.Complete(failed.Error);
			else if (snew is Final)
				_startupwaiters.Complete(new ObjectDisposedException(ToString()));
		}

		/// <summary>
		/// Running, PortWait and Failed all go to Stopped, and a repeated stop is ignored. A stop
		/// in Initial or Starting is only reported as unhandled.
		/// </summary>
		private void ProcessStop(StopEvent e)
		{
			if (State is Running) SetState(new Stopped());
			else if (State is PortWait) SetState(new Stopped());
			else if (State is Failed) SetState(new Stopped());
			else if (State is Stopped) return;
			else ReportUnhandledEvent(e);
		}

		private void ProcessStart(StartEvent e)
		{
			bool wait = false;
			Exception error = null;
			try {
				// The state change to Starting runs DoStart before the caller is added to the
				// waiters. A start while already Starting just joins the waiters.
				if (State is Initial || State is Stopped || State is Failed)
				{
					SetState(new Starting());
					wait = _startupwaiters.Enqueue(e);
				}
				else if (State is Starting)
				{
					wait = _startupwaiters.Enqueue(e);
				}
				else throw new InvalidOperationException(
					"E2373-16: HTTP server could not be started in state [" + State?.ToString() + "].");
			}
			catch (Exception ex) { error = ex; }

			// A caller that was not added to the waiters, or that hit an invalid-state error, is
			// completed here. A null error means success.
			if (!wait) e.Complete(error); // complete the wait, with the error if any
		}

		private void ProcessStartupCompleted(StartupCompletedEvent e)
		{
			if (State is Starting) SetState(new Running());
			else ReportUnhandledEvent(e);
		}

		private void ProcessListenerPortOccupied(ListenerPortOccupiedEvent e)
		{
			// An occupied port matters only during Starting.
			if (State is Starting) SetState(new PortWait());
			else ReportUnhandledEvent(e);
		}

		private void ProcessListenerRetry(ListenerRetryEvent e)
		{
			if (State is PortWait) SetState(new Starting());
			else ReportUnhandledEvent(e);
		}
		private void ProcessAcceptBegin(AcceptBeginEvent e)
		{
			if (State is Running) AcceptBegin();
			else ReportUnhandledEvent(e);
		}

		private void ProcessAcceptComplete(AcceptCompleteEvent e)
		{
			// The pending accept is ended in every state. Once the server is no longer Running,
			// the client is closed and no new accept begins, which ends the loop.
			var client = AcceptEnd(e);

			if (State is Running)
			{
				// A null client (the listener is unbound or disposed) skips dispatch, but the loop
				// goes on.
				if (client != null) QueueEvent(new ClientDispatchEvent(client));
				QueueEvent(new AcceptBeginEvent());
			}
			else client?.Close();
		}

		private void ProcessError(ErrorEvent e)
		{
			// An error in any state other than Failed moves the server to Failed, and through
			// OnStateChanged the start callers receive that error.
			if (!(State is Failed))
				SetState(new Failed(e.Error));
			else ReportUnhandledEvent(e);
		}

		// --------------------
		private void AcceptBegin()
		{
			try {
				// on event
				AsyncCallback callback = (rar) => QueueEvent(new AcceptCompleteEvent(rar));

				// The callback only queues an event, so the accept result is handled inside event
				// processing and not on the completion thread.
				_listener.BeginAcceptTcpClient(callback, null);
			}
			catch (Exception error) { QueueErrorEvent(error); }
		}

		private TcpClient AcceptEnd(AcceptCompleteEvent e)
		{
			TcpClient client = null;
			try {
				var listener = _listener; // copy since each virtual call may re enter!
				if (listener?.Server?.IsBound == true) // check for real socket status.
					client = listener.EndAcceptTcpClient(e.AR);
			}
			catch (ObjectDisposedException) { /* normal, just fall out */ }
			catch (Exception ex)
			{ Warning("W2373-17: HTTP server accept failed [" + ex.GetType().Name + "]:", ex); }

			return client;
		}

		private void DoStart()
		{
			try {
				// callback:
				OnBeforeStart();

				// use appropriate wildcard interface
				Address = Address ?? (UseIP4EndPoint ? IPAddress.Any : IPAddress.IPv6Any);
				// The wildcard address is stored back into Address, so later starts reuse it even
				// if UseIP4EndPoint changes.
				_ep = new IPEndPoint(Address, Port);
				_listener = new TcpListener(_ep);
				_listener.Start();

				// bubble and log
				Status("M2373-26: HTTP server " + EndPoint?.ToString() + " started"
					+ (ServerCertificate != null ? " with certificate [" + ServerCertificate?.GetType().Name + "]" : " unprotected"));

				// mark startup complete
				QueueEvent(new StartupCompletedEvent());
			}
			catch (Exception ex) {

				// Every SocketException counts as an occupied port. Without retry enabled, the
				// error leads to Failed.
				if (EnableListenerPortRetry && IsPortOccupiedError(ex))
				{
					if (!_wasportoccupied)
					{
						_wasportoccupied = true;

						Log.CreateWarning().WithHeader("R4996-03: HTTP server [" + this + "] local endpoint unavailable, wait ...").Submit();
					}

					QueueEvent(new ListenerPortOccupiedEvent());
				}
				else
					QueueErrorEvent(ex);
			}
		}

		private bool IsPortOccupiedError(Exception ex)
		{
			var result = false;
			if (ex is SocketException)
				result = true; // any socket error treated as port-occupied
			return result;
		}

		private void DoStop()
		{
			try {
				Trace("M2373-27: HTTP server " + EndPoint?.ToString() + " stopping ...");
				// A failure during stop queues an error event, which moves the server to Failed.
				_listener.Stop();
				Status("M2958-02: HTTP server " + EndPoint?.ToString() + " stopped.");
			}
			catch (Exception ex)
			{
				Warning("W2373-18: HTTP server stop failed:\n" + ex.ToSummaryString());
				QueueErrorEvent(ex);
			}
		}
		//
		// generic Network handling: dispatch connections to Server.Context
		//

		private void ProcessClientDispatch(ClientDispatchEvent e)
		{
			var client = e.Client;
			try {
				var args = new NetworkClientValidationEventArgs(client);
				AcceptClient?.Invoke(this, args);

				// A handler cancels by setting CancelConnection. Throwing it lands in the catch,
				// which closes the client.
				if (args.CancelConnection != null) throw args.CancelConnection;

				var info = HttpServerConnectionManager.GetInfo(client);

				// Disables Nagle's algorithm on the accepted socket.
				client.NoDelay = true;

				HttpContextLocal context;
				if (!UseContext5262)
					context = new HttpContext0Z0(this.Server, info, client);
				else
					context = new HttpContext5262(this.Server, info, client);
				
				// The context is registered before it starts. If registration throws, the catch
				// closes the client.
				OnContextCreated(context);
				context.Start();
			}
			catch (Exception ex)
			{
				Warning("W2373-19: HTTP server dispatch failed:\n" + ex.ToSummaryString(), ex);
				client?.Close(); // close when not yet dispatched to HttpContext
			}
		}

		// request Server.Context handling

		public bool UseContext5262 { get; set; }

		public event NetworkClientValidationEventHandler AcceptClient;
		event NetworkClientValidationEventHandler INetworkServer.AcceptClient { add { } remove { } }
	}
}
