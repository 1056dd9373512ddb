/*
 * Acts as a local key-store container for a key store held under a named container on a remote
 * execution target. The base collection asks it for a manager, which it creates against the remote
 * target and keeps for later disposal. Shutdown only queues a disconnect event. OnDisconnect moves
 * teardown onto a background task, which disposes the manager, then the remote target, and finally
 * queues a completion event.
 */
using System;
using System.Threading.Tasks;
using QUASADEX.Exceptions;
using QUASADEX.Interfaces;
using QUASADEX.Interfaces.Factory;
using QUASADEX.Security.Implementation.KeyStoreCollection;
using QUASADEX.StereoTypes.Managers;
using Common;
using Security;
using Security.Interfaces;

namespace QUASADEX.Security.Remoting
{
	/// <summary>
	/// Implements a client-side proxy to a RKS container. 
	/// </summary>
	internal class RemoteKeyStoreContainer : KeyStoreCollection0Z, IKeyStoreTargetContainer, IHandleShutdown
	{
		private readonly string _container;
		private readonly ISecurityPrincipal _owner;
		private readonly IExecutionTarget _remote;
		private RemoteKeyStoreManager _remoteksm;
		private readonly string _uri;

		protected override ISecurityPrincipal Owner
		{
			get { return _owner; }
		}

		protected override bool IsHostIdentityRequired
		{
			get { return true; }
		}

		public HandleShutdownPriority ShutdownPriority
		{
			get { return HandleShutdownPriority.Deferred; }
		}

		public override string URI
		{
			get { return _uri; }
		}

		public RemoteKeyStoreContainer(IExecutionTarget et, IExecutionTarget remote,
			ISecurityPrincipal owner, string container) : base(et)
		{
			_owner = owner ??
			         throw new ArgumentException("E2175-18: remote key-store container requires an owner identity.");

			_remote = remote ?? throw new ArgumentNullException();

			_container = container;

			// A remote URI of hostA and a container of keys give a URI ending in :hostA:keys. A
			// null container leaves a trailing colon.
			_uri = "quasadex:security:2394-02:" + remote.URI + ":" + _container;
		}

		public bool Shutdown()
		{
			QueueEvent(new DisconnectEvent());
			return false;
		}

		public override StereoType GetKind()
		{
			return new RemoteKeyStoreManagerStereoType();
		}

		protected override object BuildDisplayName()
		{
			return _remote is IObjectWithURI ? ((IObjectWithURI) _remote).URI : base.BuildDisplayName();
		}

		protected override IKeyStoreManager AcquireKeyStoreManager()
		{
			IKeyStoreManager result;
			// The manager is kept in _remoteksm so DisconnectWork can dispose it. A repeated call
			// overwrites the earlier reference.
			result = _remoteksm = new RemoteKeyStoreManager(_remote, _container);
			return result;
		}

		protected override void OnDisconnect()
		{
			var task = new Task(DisconnectWork);
			task.Start();
		}

		private void DisconnectWork()
		{
			try
			{
				_remoteksm?.Dispose();
				_remote?.Dispose();
			}
			catch (Exception error)
			{
				Warning("W2350-05: RKS disconnect error [" + error.GetType().Name + "].", error);
			}

			// Disposal errors become a warning instead of propagating, so this completion event is
			// queued whether or not teardown failed.
			QueueEvent(new DisconnectCompletedEvent());
		}

		protected override void ValidateHostIdentityTrusted(string domain, ISecurityPrincipal host, string namerequested)
		{
			base.ValidateHostIdentityTrusted(domain, host, namerequested);
		}
	}
}
