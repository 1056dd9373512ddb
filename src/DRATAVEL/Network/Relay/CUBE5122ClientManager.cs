/*
 * Process-wide registry that hands out one relay client node per service name, all sharing one
 * lazily created Internet network adapter. GetClientNode parses a location, gets or creates the
 * service's entry and, if its node is not connected, queues a ConnectEvent. The event handler
 * binds the adapter to each relay endpoint and waits for connections, and afterwards the node
 * itself is connected.
 */
using BRIVOTEC.Components;
using BRIVOTEC.Network;
using BRIVOTEC.Network.Logical.Data;
using BRIVOTEC.Network.Sockets;
using Common;
using Common.Stateful;
using DRATAVEL.Diagnostics;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;

namespace DRATAVEL.Network.Relay
{
	public class CUBE5122ClientManager : StatefulObject
	{
		public static CUBE5122ClientManager Instance { get; } = new CUBE5122ClientManager();

		public INetworkAdapterAsync Adapter => _adapter.Value;

		private readonly Lazy<INetworkAdapterAsync> _adapter;

		private readonly Dictionary<string, ServiceEntry> _entries;

		private CUBE5122ClientManager()
		{
			// Service names are compared case-insensitively, so "Svc" and "svc" share one node.
			_entries = new Dictionary<string, ServiceEntry>(StringComparer.InvariantCultureIgnoreCase);
			_adapter = new Lazy<INetworkAdapterAsync>(ValidateAdapter);
			AddHandler<ConnectEvent>(ProcessConnect);
			return;
		}

		protected override bool ShowEvents => base.ShowEvents || ClassTrace.IsTraceEnabled(typeof(CUBE5122ClientEventsTraceFlag));

		private INetworkAdapterAsync ValidateAdapter()
		{
			return new InternetNetworkAdapter();
		}

		private CUBE5122ClientNode ValidateNode(string servicename)
		{
			CUBE5122ClientNode result = new CUBE5122ClientNode(this.Adapter, servicename, null);
			return result;
		}

		class ConnectEvent : WaitableEventTaskBase<string[], int>
		{
			public ConnectEvent(string[] parameters) : base(parameters)
			{
				return;
			}
		}

		/// <summary>
		/// Because the handler is async void, every exception is caught and passed to Complete;
		/// otherwise the code awaiting the queued event would never see it.
		/// </summary>
		private async void ProcessConnect(ConnectEvent e)
		{
			Exception error = null;
			try
			{
				// Null or empty endpoint lists fail here, which is what happens when the location
				// carried no "r" query values.
				IEnumerable<string> endpoints = e.Parameters ?? Enumerable.Empty<string>();
				if (!endpoints.Any())
				{
					throw new ApplicationException("E5163-04: endpoints required.");
				}
				await Task.WhenAll(endpoints.Select(a => Adapter.BindAsync(a, BindAction.Connect)));
				await Adapter.WaitForConnections(10);
			}
			catch (Exception ex)
			{
				Warning(true, "W5170-10: @ProcessConnect: error: " + ex.Message, ex);
				error = ex;
			}
			e.Complete(error);
		}

		public static async Task<INetworkClientNode> GetClientNode(string location)
		{
			CUBE5122URI uri = ParseLocation(location);
			CUBE5122ClientManager.ServiceEntry entry = CUBE5122ClientManager.Instance.GetEntry(uri.ServiceName);
			CUBE5122ClientNode result = entry.Node;
			if (!result.IsConnected)
			{
				await CUBE5122ClientManager.Instance.QueueEvent(new ConnectEvent(uri.RelayEndpoints)).Task;
				await result.Connect(false);
			}
			else
			{

			}
			return result;
		}

		private ServiceEntry GetEntry(string servicename)
		{
			ServiceEntry result;
			// Lookup and insertion happen under one lock, so concurrent callers for the same name
			// get the same entry. The node itself is created later by the entry's Lazy, outside
			// the lock.
			lock (_entries)
			{
				if (!_entries.TryGetValue(servicename, out result))
				{
					result = new ServiceEntry(this, servicename);
					_entries.Add(servicename, result);
					return result;
				}
			}
			return result;
		}

		class ServiceEntry
		{
			public ServiceEntry(CUBE5122ClientManager parent, string servicename)
			{
				Parent = parent;
				ServiceName = servicename;
				_node = new Lazy<CUBE5122ClientNode>(() => Parent.ValidateNode(ServiceName));
				return;
			}

			public string ServiceName { get; }

			public CUBE5122ClientNode Node => _node.Value;

			public CUBE5122ClientManager Parent { get; }

			private readonly Lazy<CUBE5122ClientNode> _node;
		}

		/// <summary>
		/// E.g. "x:svc1?r=…" gives ServiceName "svc1" and the "r" query values as RelayEndpoints.
		/// "a:b:c" gives "b:c" because the split stops at the first ':'. Without '?',
		/// RelayEndpoints stays unset.
		/// </summary>
		public static CUBE5122URI ParseLocation(string argument)
		{
			CUBE5122URI result = new CUBE5122URI();
			string[] a = argument.Split(new char[] { '?' }, 2);
			string[] c = a[0].Split(new char[] { ':' }, 2);
			if (c.Length < 2)
			{
				throw new ArgumentException("E5122-08: CUBE network-locator URI malformed.");
			}
			result.ServiceName = c[1];
			if (1 < a.Length)
			{
				NameValueCollection p = UriConverter.DecodeQueryString(a[1]);
				result.RelayEndpoints = p.GetValues("r");
			}
			return result;
		}
	}
}
