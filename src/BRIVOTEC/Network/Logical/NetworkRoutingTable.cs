using System;
using System.Linq;
using System.Collections.Generic;
using Common;
using BRIVOTEC.Network.Physical;

namespace BRIVOTEC.Network.Logical
{
	// ---------------------------------------------------------------------------------
	/// <summary>
	/// M4049-01: network routing table.
	/// </summary>
	internal class NetworkRoutingTable
	{
		private readonly Dictionary<NetworkAddress, LogicalEntry> _entries;
		private readonly HashSet<NetworkAddress> _adaptersavailable;

		public NetworkAddress LocalAddress { get; }


		// -----------------------------------------------------------------------------
		/// <summary>
		/// M4049-01: notify interested parties.
		/// </summary>
		public event EventHandler Reported;

		// -----------------------------------------------------------------------------
		// name: NetworkRoutingTable ctor
		/// <summary>
		/// M3992-11: default constructor.
		/// </summary>
		public NetworkRoutingTable(NetworkAddress localaddress)
		{
			// The local address is required; ToString and entries depend on it.
			this.LocalAddress = localaddress ?? throw new ArgumentNullException(nameof(localaddress));
			_entries = new Dictionary<NetworkAddress, LogicalEntry>();
			_adaptersavailable = new HashSet<NetworkAddress>();
		}

		public override string ToString() => "NRT(" + LocalAddress?.ToString() + ")";

		// -------------------------------------------------------------------------
		// name: Entries
		/// <summary>
		/// M4049-01: all logical routing entries.
		/// </summary>
		public IEnumerable<LogicalEntry> Entries => GetEntries();

		protected void Trace(bool condition, LogSeverity severity, string message, params object[] data)
		{
			if (condition)
			{
				Log.Create(severity).WithHeader("[{0,-30}] {1}", this, message).WithData(data).Submit();
			}
		}

		// -------------------------------------------------------------------------
		// name: GetEntry
		/// <summary>
		/// M4049-01: retrieve entry object by name.
		/// </summary>
		public LogicalEntry GetEntry(NetworkAddress address, bool createif = false)
		{
			LogicalEntry result;

			lock (_entries)
			{
				// The non-short-circuit & still evaluates createif after the lookup; with createif
				// false, a miss returns null.
				if (!_entries.TryGetValue(address, out result) & createif)
				{
					// The entry keeps a back-reference to this table.
					result = new LogicalEntry(this, address);
					_entries.Add(address, result);
				}
			}
			return result;
		}

		// -------------------------------------------------------------------------
		// name: ReadEntries
		/// <summary>
		/// M4100-07: select recently updated entries.
		/// </summary>
		public IEnumerable<LogicalEntry> ReadEntries(DateTime notbefore, int recordcountlimit = int.MaxValue, Func<LogicalEntry, bool> filter = null)
		{
			filter = filter ?? (_ => true);
			IEnumerable<LogicalEntry> result;

			lock (_entries)
			{
				// Materialized inside the lock so callers enumerate a snapshot, not the live
				// dictionary; entries come oldest change first and a limit keeps the oldest ones.
				result = _entries.Values
					.Where(filter)
					.Where(e => notbefore < e.LastModified)
					.OrderBy(e => e.LastModified)
					.Take(recordcountlimit)
					.ToList();
			}
			return result;
		}


		// -------------------------------------------------------------------------
		// name: IsAdapterAvailable
		/// <summary>
		/// M4049-02: is adapter available?
		/// </summary>
		public bool IsAdapterAvailable(NetworkAddress address)
		{
			lock (_adaptersavailable)
			{
				return _adaptersavailable.Contains(address);
			}
		}


		// -------------------------------------------------------------------------
		// name: SetAdapterStatus
		/// <summary>
		/// M3992-08: set adapter online/offline and update network routing table.
		/// </summary>
		public bool SetAdapterStatus(NetworkAddress address, bool available)
		{
			bool result;

			// Lock order is _entries then _adaptersavailable; any other path taking both must keep
			// this order to avoid deadlock.
			lock (_entries)
			{
				lock (_adaptersavailable)
				{
					// Add and Remove return false on no change, so entries are only updated and
					// true returned when the status actually flips.
					if (available && _adaptersavailable.Add(address))
					{
						result = true;
					}
					else if (!available && _adaptersavailable.Remove(address))
					{
						result = true;
					}
					else
					{
						result = false;
					}
				}

				// propage status to entries in the routing table.
				if (result)
				{
					foreach (LogicalEntry entry in _entries.Values)
					{
						entry.SetAdapterStatus(address, available);
					}
				}
			}
			return result;
		}

		// -------------------------------------------------------------------------
		// name: Report
		/// <summary>
		/// M4049-01: report the existence of a route.
		/// </summary>
		public void Report(object subject)
		{
			// The subject is the event sender and args are null; handlers must not read the args.
			Reported?.Invoke(subject, null);
		}

		// -------------------------------------------------------------------------
		// name: ExpireRoutes
		/// <summary>
		/// M3992-08: remove expired rows.
		/// </summary>
		public void ExpireRoutes()
		{
			lock (_entries)
			{
				// Addresses are collected into a list first because removing while enumerating the
				// dictionary would throw.
				List<NetworkAddress> removelist = _entries.Values.Where(p => p.IsExpired).Select(p => p.DestinationAddress).ToList();

				foreach (NetworkAddress endpoint in removelist)
				{
					_entries.Remove(endpoint);
				}
			}
		}

		// -------------------------------------------------------------------------
		// name: GetEntries
		/// <summary>
		/// M4049-01: enumerate logical entries.
		/// </summary>
		private IEnumerable<LogicalEntry> GetEntries()
		{
			IEnumerable<LogicalEntry> result;

			lock (_entries)
			{
				result = _entries.Values.ToList();
			}

			return result;
		}
	}
}
