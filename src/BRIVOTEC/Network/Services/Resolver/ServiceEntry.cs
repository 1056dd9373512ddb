using System;
using System.Linq;
using System.Collections.Generic;

namespace BRIVOTEC.Network.Services.Resolver
{
	/// <summary>
	/// Represents an entry in the resolver table which binds network addresses with services.
	/// </summary>
	internal class ServiceEntry
	{
		private Dictionary<NetworkAddress, ServiceAdapterEntry> _adapters;

		/// <summary>
		/// Gets the address of the service.
		/// </summary>
		public NetworkAddress ServiceAddress
		{
			get;
		}

		/// <summary>
		/// Gets the addresses of the adapters to which the service is reachable.
		/// </summary>
		public IEnumerable<NetworkAddress> AdapterAddresses
		{
			// Returns a snapshot of the keys taken under the lock, so enumeration is safe during a
			// concurrent AddAdapter.
			get { lock (_adapters) { return _adapters.Keys.ToList(); } }
		}

		/// <summary>
		/// Gets the expiration time of the binding.
		/// </summary>
		public DateTime ExpirationTime
		{
			get; private set;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ServiceEntry"/> class.
		/// </summary>
		public ServiceEntry(NetworkAddress address)
		{
			ServiceAddress = address ?? throw new ArgumentNullException(nameof(address));
			_adapters = new Dictionary<NetworkAddress, ServiceAdapterEntry>();
		}

		/// <summary>
		/// Adds the specified binding information.
		/// </summary>
		/// <param name="address">The adapter address hosting the service.</param>
		/// <param name="expires">The expiration time of the binding.</param>
		public bool AddAdapter(NetworkAddress address, DateTime expires)
		{
			// Set when the adapter is new or its expiration changed; the caller can use the result
			// to tell whether the entry was altered.
			bool b = false;

			lock (_adapters)
			{
				if (!_adapters.TryGetValue(address, out ServiceAdapterEntry e))
				{
					e = new ServiceAdapterEntry(address);
					_adapters.Add(address, e);
					b = true;
				}

				b |= e.SetExpirationTime(expires);

				if (b)
				{
					// Only recomputed on change. The entry expires with its longest-lived adapter,
					// e.g. adapters expiring at 10:00 and 10:05 give 10:05.
					ExpirationTime = _adapters.Values.Max(e => e.ExpirationTime); 
				}
			}
			return b;
		}

		/// <summary>
		/// Gets the adapter entries in the service entry.
		/// </summary>
		public IEnumerable<ServiceAdapterEntry> GetAdapterEntries(ServiceAdapterState filter)
		{
			lock (_adapters)
			{
				// Materialized inside the lock so callers never enumerate the dictionary while
				// another thread adds to it.
				return _adapters.Values.Where(e => e.State == filter).ToList();
			}
		}
	}
}
