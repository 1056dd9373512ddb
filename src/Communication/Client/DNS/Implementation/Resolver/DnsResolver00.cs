/*
 * Lays down the base of the resolver hierarchy: timing constants, the server endpoint that
 * subclasses supply, a timer scheduler and a serializer per instance, trace helpers, and
 * overridable hooks for connect, send and transfer outcome. It also declares the state and event
 * classes that higher layers pass through their event machine. A query travels as a TransactEvent,
 * and sending wraps it in a SendRequestEvent. The reply is wrapped in a ReceiveResponseEvent that
 * reaches the TransactEvent through the send event, so error handling can recover the original
 * transaction.
 */
namespace Communication.Client.DNS.Implementation.Resolver
{
	using System;
	using System.Net;
	using System.Net.Sockets;
	using Common;
	using Communication.Client.DNS.Cache;
	using Communication.Client.DNS.Exceptions;
	using Communication.Diagnostics;
	using Communication.Interfaces;
	using Communication.Interfaces.DNS;
	using Communication.Interfaces.DNS.Query;
	using Communication.Interfaces.DNS.Serialization;

	// ---------------------------------------------------------------------------
	public abstract class DnsResolver00
	{
		/// <summary>
		/// Given in seconds: the standalone resolver turns it into a 7000 ms socket timeout, and
		/// the network layer passes it to the timer scheduler.
		/// </summary>
		public const double ResponseReceiveTimeout = 7d;
		public const int TransferRetryLimit = 3;

		protected abstract IPEndPoint ServerEndPoint { get; }

		/// -----------------------------------------------------------------------
		/// <summary>
		///   Implements a cache that is shared among all instances.</summary>
		public static readonly DnsCache Cache = new DnsCache();

		protected TimerScheduler Timers { get; }

		protected DnsSerializer Serializer { get; }



		/// <summary>
		/// Called to initialize instances of the <see cref="DnsResolver00"/> class.
		/// </summary>
		public DnsResolver00()
		{
			Timers = new TimerScheduler();
			Serializer = new DnsSerializer();
		}
		protected bool Verbose => ClassTrace.IsTraceEnabled(typeof(DnsResolverTraceFlag));
		protected bool ShowEvents => false;
		protected bool ShowState => false;
		protected virtual bool ShowIO => ClassTrace.IsTraceEnabled(typeof(DnsResolverIOTraceFlag));
		/// <summary>
		/// The Conditional attribute drops every call to Trace from builds without the DEBUG
		/// symbol; in DEBUG builds it logs only when resolver tracing is enabled.
		/// </summary>
		[System.Diagnostics.Conditional("DEBUG")]
		protected void Trace(String message)
		{
			if (Verbose)
			{
				Common.Log.CreateDebug()
					.WithHeader("[{0,-30}] {1}", this, message)
					.Submit()
					;
			}
		}
		/// <summary>
		/// Logs the peer, a short form of the message, a hex dump with 16 bytes per row, and the
		/// decoded message, but only when IO tracing is enabled.
		/// </summary>
		protected void TraceIO(string prefix, IPEndPoint ep, DnsMessage message, byte[] encoded)
		{
			if (ShowIO)
			{
				Common.Log.CreateDebug()
					.WithHeader("[{0,-30}] {1,5} {2,-20} {3}", this, prefix, ep, DnsMessageFormatter.ToShortString(message))
					.WithData(HexDump.Convert(encoded, 16))
					.WithData(DnsMessageFormatter.ToDebugString(message))
					.Submit()
					;
			}
		}
		protected void Warning(string message)
		{
			if (Verbose)
			{
				Log.CreateWarning()
					.WithHeader("{0}", message)
					.Submit()
					;
			}
		}
		protected virtual bool OnConnect()
		{
			return true;
		}
		/// <summary>
		/// A subclass must override this to put the encoded request on the wire; the network layer
		/// does this with UDP.
		/// </summary>
		protected virtual void OnSend(SendRequestEvent e)
		{
			throw new NotImplementedException("E3170-08: [OnSend] was not implemented.");
		}
		/// -------------------------------------------------------------------
		/// <summary>
		///   Called when the DNS transfer succeed.</summary>
		protected virtual void OnTransferSuccess(TransactEvent trigger)
		{

		}

		/// -------------------------------------------------------------------
		/// <summary>
		///   Called when the DNS transfer failed.</summary>
		protected virtual bool OnTransferError(TransactEvent trigger, Exception error)
		{

			// Returning false tells the error handler to complete the transaction with the error.
			// An override returns true when it has taken over, for example by queueing a retry.
			return false;
		}

		// States ..................................................................

		protected abstract class StateBase
		{
			public override string ToString() => GetType().Name;

			protected StateBase()
			{
			}
		}

		protected class Initial : StateBase
		{
		}

		protected class Connect : StateBase
		{
		}

		protected class Available : StateBase
		{
		}

		// Events ..................................................................

		protected abstract class DnsResolverEvent
		{
			public override string ToString() => GetType().Name;

			protected DnsResolverEvent()
			{
			}
		}

		protected abstract class DnsResolverWaitableEvent : WaitableEvent
		{
			public override string ToString() => GetType().Name;

			protected DnsResolverWaitableEvent()
			{
			}
		}

		protected class ConnectEvent : DnsResolverEvent
		{
		}

		protected class ExpireEvent : DnsResolverEvent
		{
		}

		/// <summary>
		/// Carries one query through the machine, and the caller waits on it until Complete is
		/// called. Retrying resolvers change Entry and Retry, Response is set from the cache or the
		/// wire, and WasCacheLookupPerformed marks that the cache step has run.
		/// </summary>
		protected class TransactEvent : DnsResolverWaitableEvent
		{
			public readonly bool NoCache;
			public readonly DnsRequest Request;
			public IDnsServerEntry Entry;
			public DnsResponse Response;
			public int Retry;
			public bool WasCacheLookupPerformed;

			public TransactEvent(DnsRequest request, IDnsServerEntry entry = null)
			{
				Request = request;
				Entry = entry;
			}
		}

		protected class ErrorEvent : DnsResolverEvent
		{
			public readonly Exception Error;
			public readonly DnsResolverEvent Source;

			public ErrorEvent(Exception error, DnsResolverEvent source)
			{
				Source = source;
				Error = error;
			}
		}

		protected class SendRequestEvent : DnsResolverEvent, IWithTransactEvent
		{
			/// <summary>
			/// Set by the send step: the serialized request and the socket that owns this exchange,
			/// which is disposed when the request is cleaned up.
			/// </summary>
			public byte[] EncodedRequest;
			public bool UseTCP;
			public IDisposable Client;

			public TransactEvent Trigger { get; }

			public SendRequestEvent(TransactEvent trigger)
			{
				Trigger = trigger;
			}
		}

		protected class ReceiveResponseEvent : DnsResolverEvent, IWithTransactEvent
		{
			public readonly SendRequestEvent Previous;
			public byte[] EncodedResponse;
			public IPEndPoint RemoteAddress;

			/// <summary>
			/// Reaches the original transaction through the send event, so a reply and its request
			/// share one TransactEvent.
			/// </summary>
			public TransactEvent Trigger => Previous.Trigger;

			public ReceiveResponseEvent(SendRequestEvent send)
			{
				Previous = send;
			}
		}

		/// <summary>
		/// Lets the error handler find the transaction behind a failed send or receive event
		/// without knowing its concrete type.
		/// </summary>
		protected interface IWithTransactEvent
		{
			TransactEvent Trigger { get; }
		}

	}
}
