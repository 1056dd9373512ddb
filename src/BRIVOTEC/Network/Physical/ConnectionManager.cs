/*
 * Tracks connectors per remote address: Register files each connector with a ConnectionMonitor for
 * its RemoteAddress, created on first use by GetEntry, and Select returns that monitor's chosen
 * connector. Each new monitor's StateChanged is forwarded to AvailabilityChanged subscribers. The
 * _entries dictionary, the event delegate and the _pending set each have their own lock.
 */
using System.Collections.Generic;
using System.Linq;
using BRIVOTEC.Network.Abstract;
using BRIVOTEC.Network.Physical.Connections;
using BRIVOTEC.Network.Physical.Elements;

namespace BRIVOTEC.Network.Physical
{
	internal class ConnectionManager : IConnectionManager
	{
		public bool IsConnectionPending
		{
			get { return 0 < _pending.Count; }
		}

		public event ConnectionAvailabilityEventHandler AvailabilityChanged
		{
			add
			{
				lock (_syncroot)
				{
					_avchanged += value;
				}
			}
			remove
			{
				lock (_syncroot)
				{
					_avchanged -= value;
				}
			}
		}

		public IEnumerable<IConnector> Connectors
		{
			get => GetConnectors();
		}

		private readonly object _syncroot = new object();
		private readonly Dictionary<NetworkAddress, ConnectionMonitor> _entries;
		private ConnectionAvailabilityEventHandler _avchanged;
		private readonly HashSet<IConnector> _pending;

		public ConnectionManager()
		{
			_entries = new Dictionary<NetworkAddress, ConnectionMonitor>();
			_pending = new HashSet<IConnector>();
		}

		public void Register(IConnector connector)
		{
			// Connectors without a remote address are not tracked.
			if (connector.RemoteAddress != null)
			{
				GetEntry(connector.RemoteAddress, true).ReportConnector(connector);
			}
		}

		public IConnector Select(NetworkAddress address)
		{
			IConnector connector = null;
			ConnectionMonitor entry = GetEntry(address, false);

			if (entry != null)
			{
				connector = entry.SelectedConnector;
			}
			// Null when no monitor exists for the address, since lookup here never creates one.
			return connector;
		}

		public IEnumerable<AdapterData> QueryPublicationEndpoints()
		{
			IEnumerable<AdapterData> publication;

			lock (_entries)
			{
				// ToList runs inside the lock, so callers get a snapshot.
				publication = _entries.Values.Where(c => c.IsAvailable).SelectMany(e => e.QueryPublicationEndpoints()).ToList();
			}
			return publication;
		}

		private ConnectionMonitor GetEntry(NetworkAddress address, bool createif)
		{
			ConnectionMonitor monitor;

			lock (_entries)
			{
				// The non-short-circuit & always runs TryGetValue; with createif false a miss
				// leaves monitor null.
				if (!_entries.TryGetValue(address, out monitor) & createif)
				{
					monitor = new ConnectionMonitor(address);
					monitor.StateChanged += OnMonitorStateChanged;
					_entries.Add(address, monitor);
				}
			}
			return monitor;
		}

		private void OnMonitorStateChanged(object sender, ConnectionAvailabilityEventArgs args)
		{
			ConnectionAvailabilityEventHandler handler;

			lock (_syncroot)
			{
				// The delegate is copied under the lock and invoked outside it, so handlers do not
				// run while _syncroot is held.
				handler = _avchanged;
			}
			handler?.Invoke(sender, args);
		}

		private IEnumerable<IConnector> GetConnectors()
		{
			// The set drops a connector that is both pending and held by a monitor.
			HashSet<IConnector> response = new HashSet<IConnector>();

			lock (_pending)
			{
				foreach (var connector in _pending)
				{
					response.Add(connector);
				}
			}
			lock (_entries)
			{
				foreach (IConnector connector in _entries.Values.SelectMany(e => e.Connectors))
				{
					response.Add(connector);
				}
			}
			return response;
		}
	}
}
