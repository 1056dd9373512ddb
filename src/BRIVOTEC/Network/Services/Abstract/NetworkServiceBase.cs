using System;
using System.Collections.Generic;
using BRIVOTEC.Diagnostics;
using BRIVOTEC.Network.Exceptions;
using BRIVOTEC.Infrastructure;
using BRIVOTEC.Security;
using BRIVOTEC.Network.Logical;
using BRIVOTEC.Network.Logical.Messages;
using BRIVOTEC.Network.Logical.Data;
using Common;
using Common.Stateful;

namespace BRIVOTEC.Network.Services.Abstract
{
	/// <summary>
	/// A base class for network services that hosting a single local network adapter.
	/// </summary>
	public class NetworkServiceBase : StatefulObject, INetworkNode, IDisposable
	{
		/// <summary>
		/// Keyed by timestamp, so two requests with the same timestamp overwrite each other;
		/// timestamps must be unique.
		/// </summary>
		private readonly Dictionary<DateTime, Message> _pendingrequests;

		protected CubeNetACL ACL
		{
			get;
		}

		/// <summary>
		/// The local network adapter hosting this service.
		/// </summary>
		protected INetworkAdapter Adapter
		{
			get;
		}

		/// <summary>
		/// Gets the network address of the hosting adapter.
		/// </summary>
		public virtual NetworkAddress Address
		{
			get { return Adapter.LocalAddress; }
		}

		/// <summary>
		/// Gets the number of requests that have been issued and are awaiting a response.
		/// </summary>
		public int NumberOfPendingRequests
		{
			get { return _pendingrequests.Count; }
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="NetworkServiceBase" /> class.
		/// </summary>
		/// <param name="adapter">The local network adapter of the service.</param>
		/// <exception cref="System.ArgumentNullException">adapter</exception>
		public NetworkServiceBase(INetworkAdapter adapter)
		{
			Adapter			= adapter ?? throw new ArgumentNullException(nameof(adapter));
			// Built with a null base ACL when the adapter exposes no access control.
			ACL				= new CubeNetACL((Adapter as INetworkAdapterAccessControl)?.ACL);
			_pendingrequests= new Dictionary<DateTime, Message>();

			// add to component registry
			ComponentRegistry.Instance.Register(this);
		}

		protected virtual bool ShowUnprocessed
		{
			get => false;
		}

		protected virtual bool ShowWarnings
		{
			get => true;
		}

		public override string ToString()
		{
			return GetType().Name + "(" + Address.NetworkName + ")";
		}

		protected void Warning(string message, params object[] data)
		{
			Warning(ShowWarnings, message, data);
		}

		/// <summary>
		/// This is a default implementation. Override to make full use of the host adapter.
		/// </summary>
		public virtual IEnumerable<Message> Transact(Message message)
		{
			// The default handler logs the message and returns no responses.
			Warning(ShowUnprocessed, "W4061-20: service [" + this + "] did not process message [" + message + "].");
			yield break;
		}

		protected override void OnEnterState(StatefulObject.StateBase snew)
		{
			base.OnEnterState(snew);

			if (State is StatefulObject.Final) 
			{
				// unregister (if was registered in the first place)
				ComponentRegistry.Instance.UnRegister(this);
			}
		}

		protected virtual void SendRequest(Message message)
		{
			DebugVerifier.Assert(message.IsRequest);
			// A default timestamp would collide in the pending table and could never be matched by
			// a response.
			DebugVerifier.Assert(default(DateTime) != message.Timestamp);

			lock (_pendingrequests)
			{
				// Recorded before dispatch so a fast response can find its pending request.
				_pendingrequests[message.Timestamp] = message;
			}

			Adapter.Dispatch(message, null);
		}

		protected virtual void SendResponse(Message message)
		{
			DebugVerifier.Assert(message.IsResponse);

			Adapter.Dispatch(message, null);
		}

		protected virtual Message GetPendingRequest(DateTime timestamp)
		{
			Message message;

			lock (_pendingrequests)
			{
				_pendingrequests.TryGetValue(timestamp, out message);
			}

			return message;
		}

		/// <summary>
		/// Clears the specified message from the pending request list.
		/// </summary>
		protected virtual void ClearPendingRequest(DateTime timestamp)
		{
			lock (_pendingrequests)
			{
				// Removing an unknown timestamp is a no-op.
				_pendingrequests.Remove(timestamp);
			}
		}

		/// <summary>
		/// Creates the service publish request.
		/// </summary>
		/// <param name="servicename">The service name to be published (or revoked).</param>
		/// <param name="revoke">true to revoke publication of the specified service; false to publish.</param>
		protected virtual NetworkStatusMessage CreateServicePublishRequest(string servicename, bool revoke = false, BindScope scope = BindScope.Default)
		{
			ServiceResolverElement sre = NetworkMessageFactory.CreateServicePublication(Adapter, this, servicename, revoke, scope);

			NetworkStatusMessage publish = new()
			{
				Sender = Address,
				Recipient = Adapter.LocalAddress,
				Timestamp = UniqueTimeSource.GetUniqueTime()
			};
			// The result of WithContent is discarded here, unlike elsewhere where the returned
			// message is used.
			publish.WithContent(sre);

			return publish;
		}
	}
}
