/*
 * Forms the base of the layered HTTP server. It declares the host settings, logging helpers gated
 * by trace flags, the abstract members the derived layers supply (state, endpoint, timers, start
 * and stop), and the state and event classes the derived state machine passes around. States are
 * told apart only by their type, and Failed alone carries data. Location turns the certificate,
 * host and port settings into a URL.
 */
using Common;
using Communication.Server.HTTP.Abstract;
using Communication.Server.HTTP.Data;
using Communication.Server.HTTP.Implementation.Context;
using System;
using Communication.Interfaces.HTTP;
using Communication.Diagnostics;
using Communication.Interfaces;
using System.Security.Authentication;
using System.Net;

namespace Communication.Server.HTTP.Implementation.Server
{
	using global::System;
	using global::System.Collections.Generic;
	using global::System.Text;

	using global::System.Web;

	public abstract class HttpServer00Abstract : HttpServerUtilityBase, IServerServiceControl
	{
		// host interface
		public IPAddress Address { get; set; }
		public int Port { get; set; }
		public bool EnableLogging { get; set; }
		public bool EnableListenerPortRetry { get; set; }
		public IHttpResponseFormatter ResponseFormatter { get; protected set; }
		/// <summary>
		/// This is true only while the current state object is a Running instance, so Starting and
		/// PortWait both read as not running.
		/// </summary>
		public bool IsRunning { get { return State is Running; } }
		public string HostName { get; set; }
		public string Location { get { return GetLocation(); } }
		public string LogDirectory { get; set; }
		public bool RequireClientCertificate { get; set; }
		public bool UseIP4EndPoint { get; set; }
		public bool UseCertificateReload { get; set; }

		/// <summary>
		/// This string prefixes the trace lines. Before an endpoint exists it is just the type
		/// name; after that, the endpoint follows in parentheses.
		/// </summary>
		public override string ToString() => this.GetType().Name + (EndPoint == null ? "" : "(" + EndPoint?.ToString() + ")");

		/// <summary>
		/// Without an explicit condition, a trace line is written only when the verbose trace flag
		/// is enabled.
		/// </summary>
		protected void Trace(string message) => Trace(Verbose, message);

		/// <summary>
		/// The header pads the server's string to 30 characters so that log columns line up.
		/// </summary>
		protected void Trace(bool condition, string message, params object[] data)
		{ if (condition) { Log.CreateDebug().WithHeader("[{0,-30}] {1}", this, message).WithData(data).Submit(); } }

		protected void Status(string message)
		{ if (Verbose) { Log.Create(Common.LogSeverity.Information).WithHeader("{0}", message).Submit(); } }

		/// <summary>
		/// Warnings appear when ShowWarnings is set, which includes every case where Verbose is
		/// set.
		/// </summary>
		protected void Warning(string message, params object[] data) => Warning(ShowWarnings, message, data);

		protected void Warning(bool condition, string message, params object[] data)
		{ if (condition) { Log.CreateWarning().WithHeader(message).WithData(data).Submit(); } }

		/// <summary>
		/// When no message is given, the exception carries a default message.
		/// </summary>
		protected static void Check(bool expression, string message = null)
		{ if (!expression) throw new ApplicationException(message ?? "E4992-10: HTTP server check."); }

		protected virtual void OnBeforeStart() { }
		protected virtual void OnAfterStart() { }
		protected virtual void OnContextCreated(HttpContextLocal context) { }

		/// <summary>
		/// default behavior: no site wide client certificate handling.
		/// </summary>
		protected virtual CertificateValidationResult OnValidateClientCertificate(CertificateValidationParameters p) => null;

		// --------------------
		// abstract members
		public abstract int CallCount { get; }
		public abstract int ConnectionCount { get; }
		public abstract System.Net.EndPoint EndPoint { get; }
		public abstract IHttpHandlerWrapperFactory WrapperFactory { get; }

		public abstract System.Security.Authentication.SslProtocols Protocols { get; }
		public abstract object ServerCertificate { get; set; }

		public abstract HttpServer Server { get; }

		protected abstract StateBase State { get; }

		public virtual bool Verbose => ClassTrace.IsTraceEnabled(typeof(HttpServerVerboseTraceFlag));
		/// <summary>
		/// Enabling the verbose flag alone is enough to show warnings.
		/// </summary>
		public virtual bool ShowWarnings => Verbose || ClassTrace.IsTraceEnabled(typeof(HttpServerWarningsTraceFlag));
		protected virtual bool ShowState => ClassTrace.IsTraceEnabled(typeof(HttpServerStateTraceFlag));
		protected virtual bool ShowEvents => ClassTrace.IsTraceEnabled(typeof(HttpServerEventsTraceFlag));
		public bool DisableTrace { get; set; }

		public abstract TimerScheduler Timers { get; }

		public abstract void Start();
		public abstract void Stop();

		private string GetLocation()
		{
			var url = new StringBuilder();
			url.Append(ServerCertificate == null ? "http" : "https");
			url.Append("://");
			url.Append(HostName ?? Address?.ToString());
			if (0 < Port) url.Append(":" + Port.ToString());
			url.Append("/");
			return url.ToString();
		}

		// --------------------
		protected abstract class StateBase
		{
			/// <summary>
			/// The class name is what the state-change log lines print.
			/// </summary>
			public override string ToString() { return GetType().Name; }
		}
		// --------------------
		protected class Initial : StateBase { }

		protected class Starting : StateBase { }

		protected class PortWait : StateBase { }

		protected class Running : StateBase { }

		protected class Stopped : StateBase { }

		/// <summary>
		/// The derived layer passes this exception to the callers waiting on start.
		/// </summary>
		protected class Failed : StateBase
		{
			public Exception Error { get; }
			public Failed(Exception error) => Error = error;
		}

		protected class Disposing : StateBase { }

		protected class Final : StateBase { }

		// --------------------
		protected abstract class HttpServerEvent { public override string ToString() { return GetType().Name; } }

		/// <summary>
		/// These events derive from WaitableEvent so that a handler can complete them. StartEvent,
		/// for example, is completed with null or with an error.
		/// </summary>
		protected abstract class HttpServerWaitableEvent : WaitableEvent { public override string ToString() { return this.GetType().Name; } }

		// --------------------
		protected class StartEvent : HttpServerWaitableEvent { }

		protected class StartupCompletedEvent : HttpServerEvent { }

		protected class StopEvent : HttpServerEvent { }

		protected class AddHandlerMappingEvent : HttpServerWaitableEvent
		{
			public readonly string Path;
			public readonly object Handler;
			public AddHandlerMappingEvent(string path, object routehandler) { Path = path; Handler = routehandler; }
		}
		protected class GetHandlerMappingsEvent : HttpServerWaitableEvent
		{
			public HttpHandlerMapping[] Results;
		}

		// listener availability

		protected class ListenerPortOccupiedEvent : HttpServerEvent { }

		protected class ListenerRetryEvent : HttpServerEvent { }

		// network acceptance

		protected class AcceptBeginEvent : HttpServerEvent { }

		/// <summary>
		/// The event carries the IAsyncResult that EndAcceptTcpClient needs to finish the accept.
		/// </summary>
		protected class AcceptCompleteEvent : HttpServerEvent
		{
			public readonly IAsyncResult AR;
			public AcceptCompleteEvent(IAsyncResult ar) { AR = ar; }
		}

		/// <summary>
		/// Moves an accepted client into the dispatch step.
		/// </summary>
		protected class ClientDispatchEvent : HttpServerEvent
		{
			public System.Net.Sockets.TcpClient Client { get; }

			public ClientDispatchEvent(System.Net.Sockets.TcpClient client) { Client = client; }
		}

		/// <summary>
		/// When processed, this event removes the context from the live-context table.
		/// </summary>
		protected class UnRegisterContextEvent : HttpServerEvent
		{
			public readonly HttpContextLocal Context;
			public UnRegisterContextEvent(HttpContextLocal context) { Context = context; }
		}

		protected class ErrorEvent : HttpServerEvent
		{
			public Exception Error { get; }
			public ErrorEvent(Exception error) { Error = error; }
		}

		protected class DisposeEvent : HttpServerEvent { }

		// --------------------
		protected class RoutingEntry
		{
			public string Prefix { get; }
			public object RouteHandler { get; }

			public RoutingEntry(string prefix, object routeHandler)
			{
				Prefix = prefix;
				RouteHandler = routeHandler;
			}
		}

	}
}
