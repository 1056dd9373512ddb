/*
 * Resolves through the system's active DNS server entry and moves between entries when one fails.
 * The entry is fetched lazily and kept, and a timer forces a fresh fetch later. A failed transfer
 * reports the error to that entry and drops the kept choice. It then requeues the query against
 * whichever entry is active next, up to the retry limit.
 */
using System;
using System.Net;
using Common;
using Communication.Client.DNS.Exceptions;
using Communication.Client.DNS.Implementation.Resolver;
using Communication.Interfaces;
using Communication.Interfaces.DNS;

namespace Communication.Client.DNS
{
	/// ---------------------------------------------------------------------------
	/// <summary>
	///   Implements a resolver that is aware of the system's configuration of
	///   primary and secondary DNS servers.</summary>
	/// ---------------------------------------------------------------------------
	public class RedundantDnsResolver : DnsResolver0Z, IDnsResolver, IDnsResolverSettings, IDnsResolverIO
	{
		private Lazy<IDnsServerEntry> _current;

		public IPAddress ServerAddress
		{
			// Read-only view of the current entry: the setters throw, and the port reads as -1
			// when no entry is available.
			get => ServerEndPoint?.Address;
			set => throw new NotSupportedException();
		}
		public int ServerPort
		{
			get => ServerEndPoint?.Port ?? -1;
			set => throw new NotSupportedException();
		}
		protected IDnsServerEntry Current => _current.Value;

		public int RetryLimit => 3;

		protected override IPEndPoint ServerEndPoint => Current?.EndPoint;
		public RedundantDnsResolver()
		{
			ResetCurrent();
			AddHandler<ExpireEvent>(e => ResetCurrent());
		}
		public override string ToString() => GetType().Name;
		public override DnsResponse Transact(DnsRequest request)
		{
			var entry = Current;
			if (entry != null)
			{
				return QueueEvent(new TransactEvent(request, entry)).WaitAndValidate().Response;
			}
			throw new DnsConfigurationUnavailableException("E3176-05: DNS configuration unavailable.");
		}
		private void ResetCurrent()
		{
			_current = new Lazy<IDnsServerEntry>(AcquireCurrent);
		}
		private IDnsServerEntry AcquireCurrent()
		{
			// Each fetch arms a timer of 10, in the same unit as ResponseReceiveTimeout. Its
			// ExpireEvent resets the lazy value, so the active entry is read again on the next
			// access.
			Timers.SetTimeout("expire-current", 10, () => QueueEvent(new ExpireEvent()));

			return DnsManager.ActiveEntry;
		}
		protected override void OnTransferSuccess(TransactEvent trigger)
		{
			base.OnTransferSuccess(trigger);

			Current?.Report(null);
		}
		protected override bool OnTransferError(TransactEvent trigger, Exception error)
		{
			trigger.Entry.Report(error);

			
			ResetCurrent();

			bool retry;

			// Retry is tested before it is incremented, so counts 0, 1 and 2 requeue the query,
			// and the fourth failure completes the transaction with the error.
			if (trigger.Retry++ < RetryLimit && Current is IDnsServerEntry entry)
			{
				trigger.Entry = entry;
				QueueEvent(trigger);
				retry = true;
			}
			else
			{
				retry = base.OnTransferError(trigger, error);
			}

			return retry;
                }
	}
}
