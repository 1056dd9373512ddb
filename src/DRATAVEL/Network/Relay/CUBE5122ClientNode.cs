/*
 * Acts as an authenticated relay client that reconnects after network changes and delivers
 * incoming notification advices to listeners registered by anchor key. Adapter connection changes
 * and transmission status messages queue a NetworkChangedEvent. Its handler sets
 * _reconnectscheduled and starts a timer that queues a ReConnectEvent. That event's handler calls
 * Connect, and the flag is cleared only when the connect task ends. An incoming RelayMessage whose
 * body deserializes to a NotificationAdvise queues a TriggerNotificationEvent. Its handler looks
 * up the advised anchor keys in _alimap and calls Trigger on each matching
 * CubeNetNotificationListener.
 */
#region Include NuGet references

#pragma warning disable IDE0059 // Unnecessary assignment of a value
#pragma warning disable IDE0060 // Remove unused parameter
#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member
#pragma warning disable CS1587 // XML comment is not placed on a valid language element
#pragma warning disable CS1573 // Parameter has no matching param tag in the XML comment

  using Common;
  using Serialization.S4450;

#endregion

#region Include Shared files

  using DRATAVEL.Diagnostics;
  using DRATAVEL.Serialization;

#endregion

#region Using directives

  using System;
  using System.Collections.Generic;
  using System.Threading.Tasks;

  using BRIVOTEC.Components;

  using DRATAVEL.Data;
  using BRIVOTEC.Network.Physical;
  using DRATAVEL.Network.Relay;

  using BRIVOTEC.Network;
  using BRIVOTEC.Network.Logical.Messages;

#endregion

namespace DRATAVEL.Network.Relay
{
#region *     class CUBE5122ClientNode

	internal class CUBE5122ClientNode: AuthenticatedClient 
	{

#region  .     Public members

  #region   ..      Construction

		/// <summary>
		/// The three handlers are registered before subscribing to Adapter.ConnectionChange. A
		/// change raised right after subscribing then already has a handler for the event it
		/// queues. The optional address is passed unchanged to the base constructor.
		/// </summary>
		public CUBE5122ClientNode(INetworkAdapter adapter, string servicename, NetworkAddress address = null): base(adapter, address)
		{
			ServiceName = servicename;

			AddHandler<NetworkChangedEvent>(ProcessNetworkChanged);
			AddHandler<TriggerNotificationEvent>(ProcessTriggerNotification);
			AddHandler<ReConnectEvent>(ProcessReConnect);

			Adapter.ConnectionChange += OnNetworkChange;
		}

  #endregion

#endregion


#region  .     Protected members

  #region   ..      Trace control

		public override bool ShowIO => base.ShowIO || ClassTrace.IsTraceEnabled(typeof(DRATAVEL.Diagnostics.CUBE5122ClientIOTraceFlag));

		protected override bool ShowEvents => base.ShowEvents || ClassTrace.IsTraceEnabled(typeof(DRATAVEL.Diagnostics.CUBE5122ClientEventsTraceFlag));

		/// <summary>
		/// Unlike ShowIO and ShowEvents, this ignores the base setting and depends only on the
		/// verbose CUBE5122 client flag.
		/// </summary>
		protected override bool ShowConnect => ClassTrace.IsTraceEnabled(typeof(DRATAVEL.Diagnostics.CUBE5122ClientVerboseTraceFlag));

		protected bool ShowNotifications => ClassTrace.IsTraceEnabled(typeof(DRATAVEL.Diagnostics.CUBE5122ClientNotificationsTraceFlag));

  #endregion

  #region   ..      Event control

		private class NetworkChangedEvent: EventBase
		{
			public NetworkChangedEvent()
			{
				;
			}
		}

		/// <summary>
		/// Carries the advised anchor set from OnRequestReceived to ProcessTriggerNotification.
		/// </summary>
		private class TriggerNotificationEvent: EventBase
		{
			public StreamKeySet AnchorSet { get; }

			public TriggerNotificationEvent(StreamKeySet anchorSet)
			{
				AnchorSet = anchorSet;
			}
		}

		private class ReConnectEvent: EventBase
		{
			public ReConnectEvent()
			{
				;
			}
		}

  #endregion

#endregion


#region  .     Private members   -   control

  #region  ..     Network events

		/// <summary>
		/// Only queues an event, so the reconnect decision is made in ProcessNetworkChanged and not
		/// in the adapter's callback.
		/// </summary>
		private void OnNetworkChange(object sender, EventArgs e)
		{
			QueueEvent(new NetworkChangedEvent());
		}

  #endregion

  #region  ..     Re-Connection

		/// <summary>
		/// True from the moment ProcessNetworkChanged starts a timer until ConnectCompleted runs.
		/// While it is true, further network changes schedule nothing, so a burst of changes leads
		/// to a single connect attempt.
		/// </summary>
		private bool _reconnectscheduled = false;

		/// <summary>
		/// Runs as the continuation of Connect whatever its outcome. Clearing the flag on failure
		/// as well as success lets the next network change schedule another attempt.
		/// </summary>
		private void ConnectCompleted(Task task)
		{
			_reconnectscheduled = false;

			Exception exception = task.Exception;
			if (null != exception)
			{
				Warning(true, "R5166-13: connect was unsuccessful:", exception);
			}
			else
			{
				Trace(ShowConnect, "R5166-13: connect successful.");
			}
		}

  #endregion

#endregion
#region  .     Protected members   -   special behaviour

  #region   ..      General behaviour

		/// <summary>
		/// A transmission status is treated like a network change: a reconnect check is queued,
		/// then the base class still handles the message.
		/// </summary>
		protected override bool OnTransmissionStatus(TransmissionStatusMessage transmissionstatus)
		{
			QueueEvent(new NetworkChangedEvent());

			return base.OnTransmissionStatus(transmissionstatus);
		}

  #endregion

  #region   ..      Notifications

		/// <summary>
		/// Maps each anchor key to its listeners; passing ByteArrayComparer.Instance replaces the
		/// default reference comparison of byte arrays. A HashSet holds each listener at most once
		/// per key, and the dictionary itself serves as the lock.
		/// </summary>
		private readonly Dictionary<byte[], HashSet<CubeNetNotificationListener>> _alimap = new Dictionary<byte[], HashSet<CubeNetNotificationListener>>(ByteArrayComparer.Instance);

		/// <summary>
		/// Registering the same listener for the same key again leaves the set unchanged.
		/// </summary>
		internal void RegisterNotificationListener(CubeNetNotificationListener listener, StreamKeySet anchors)
		{
			lock (_alimap)
			{
				HashSet<CubeNetNotificationListener> list;
				foreach (var item in anchors.StreamKeys)
				{
					if (!_alimap.TryGetValue(item, out list))
					{
						list = new HashSet<CubeNetNotificationListener>();
						_alimap.Add(item, list);
					}
					list.Add(listener);
					Trace(ShowNotifications, "@RegisterNotificationListener");
				}
			}
		}

		/// <summary>
		/// Turns the key-to-listener map into listener-to-keys so each listener is triggered once
		/// per advice. Example: L registered for A and B, and an advice of A, B, C gives one
		/// Trigger(L, [A, B]); C has no listeners and is skipped.
		/// </summary>
		private void DispatchNotifications(StreamKeySet anchorSet)
		{
			Dictionary<CubeNetNotificationListener, List<byte[]>> map = new Dictionary<CubeNetNotificationListener, List<byte[]>>();
			lock (_alimap)
			{
				HashSet<CubeNetNotificationListener> list;
				foreach (var item in anchorSet.StreamKeys)
				{
					if (_alimap.TryGetValue(item, out list))
					{
						foreach (var listener in list)
						{
							if (!map.TryGetValue(listener, out List<byte[]> keys))
							{
								keys = new List<byte[]>();
								map.Add(listener, keys);
							}
							keys.Add(item);
						}
					}
				}
			}

			// Foreach listener in the map, trigger the notification!
			if (0 < map.Count)
			{
				// Listeners are triggered after the lock is released, so their handlers run
				// without holding _alimap.
				Trace(ShowNotifications, $"M5182-13: dispatch {map.Count} notification(s) ...");
				foreach (var item in map)
				{
					item.Key.Trigger(item.Value);
				}
			}
		}

  #endregion

#endregion
#region  .     Protected members   -   behaviour

  #region   ..      Messages

		/// <summary>
		/// A RelayMessage that is not a NotificationAdvise is warned about and then still offered
		/// to the base class, as are all non-relay messages.
		/// </summary>
		protected override bool OnRequestReceived(Message message)
		{
			bool handled = false;

			if (message is RelayMessage relaymessage)
			{
				object inmessage = Serialization.CUBE4450Serializer.Instance.DeserializeFromStream<object>(relaymessage.Body);

				Trace(ShowNotifications, $"M5171-06: process incoming request [{inmessage}]:", ObjectDebugFormatter.ToDebugString(inmessage));

				if (inmessage is NotificationAdvise advice)
				{
					// Dispatch notification by calling the CubeNet client handle ...
					QueueEvent(new TriggerNotificationEvent(advice.AnchorSet));
					handled = true;
				}
				else
				{
					Warning(true, $"W5182-12: incoming request [{relaymessage}] was ignored.");
				}
			}

			if (!handled)
			{
				handled = base.OnRequestReceived(message);
			}

			return handled;
		}

  #endregion

  #region   ..      Network change operations

		private void ProcessNetworkChanged(NetworkChangedEvent e)
		{
			// If a reconnect has not already been scheduled ...
			if (!_reconnectscheduled)
			{
				_reconnectscheduled = true;
				// The timer only queues the ReConnectEvent, so the connect itself also starts from
				// event processing.
				Timers.SetTimeout(this, 1, () => { QueueEvent(new ReConnectEvent()); });
			}
		}

		/// <summary>
		/// The flag is checked again because it may have changed between scheduling and this event;
		/// if it is already false the event is reported as unhandled.
		/// </summary>
		private void ProcessReConnect(ReConnectEvent e)
		{
			// If the re-connection request is STILL scheduled ...
			if (_reconnectscheduled)
			{
				Trace(ShowConnect, $"R5166-13: connect in state [{State}] ...");
				Connect(true).ContinueWith(ConnectCompleted);
			}
			else
			{
				ReportUnhandledEvent(e);
			}
		}

		private void ProcessTriggerNotification(TriggerNotificationEvent e)
		{
			DispatchNotifications(e.AnchorSet);
		}

  #endregion

#endregion

	}

#endregion

#region *     class CUBE5122URI

	public class CUBE5122URI
	{
		public string ServiceName;
		public string[] RelayEndpoints;
	}

#endregion

#region  *     class CubeNetNotificationListener

	/// <summary>
	/// Raises AnchorAttachment once per anchor key passed to Trigger, and raises Closed when
	/// disposed.
	/// </summary>
	internal class CubeNetNotificationListener: INotificationListener, IDisposable
	{

#region  .     Public members

  #region   ..      Construction

		public CubeNetNotificationListener(CUBE5122ClientNode node, CubeNetClient client)
		{
			_node = node;
			_client = client;
		}

  #endregion

  #region   ..      Public I/F

		/// <summary>
		/// With no subscribers this returns without doing anything. Otherwise each key becomes its
		/// own NotificationIndication with AnchorKey set.
		/// </summary>
		public void Trigger(List<byte[]> anchors)
		{
			if (null != AnchorAttachment)
			{
				foreach (var item in anchors)
				{
					AnchorAttachment(this, new CubeNotificationEventArgs(new DRATAVEL.Data.NotificationIndication() { AnchorKey = item }));
				}
			}
		}

		/// <summary>
		/// Only raises Closed, passing null as the EventArgs.
		/// </summary>
		public void Dispose()
		{
			Closed?.Invoke(this, null);
		}

  #endregion
  #region .     Events

		public event CubeNotificationEventHandler AnchorAttachment;

		public event EventHandler Closed;

  #endregion

#endregion
#region .     Private members

  #region   ..    Fields

		private CUBE5122ClientNode _node;
		private CubeNetClient _client;

  #endregion

#endregion

	}

#endregion
}
