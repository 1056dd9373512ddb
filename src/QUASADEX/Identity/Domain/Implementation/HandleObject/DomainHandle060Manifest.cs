/*
 * Holds the accepted domain manifest and answers manifest waits and service-locator requests
 * against it, parking callers until a manifest can be used. Public members queue an event and
 * block on it. A request that finds no usable manifest is enqueued in _manifestwaiters, and the
 * first enqueue queues a ManifestRequestedEvent, which sets the manifest state to Pending and arms
 * a 10-second timeout. When the manifest state turns idle, the waiters are either requeued to
 * retry or failed with ManifestError. Cache-lookup searches consult user presets before the
 * manifest cache, and manifests accepted from origins other than Cache are written back to the
 * cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using QUASADEX.Commands;
using QUASADEX.Commands.Network;
using QUASADEX.Commands.Identifiers;
using QUASADEX.Commands.Trust;
using QUASADEX.Commands.Publication;
using QUASADEX.Commands.Catalog;
using QUASADEX.Commands.Catalog.Cache;
using QUASADEX.Exceptions;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using QUASADEX.Interfaces.Identity;
using QUASADEX.Trust;

namespace QUASADEX.Identity.Domain.Implementation.HandleObject
{
	internal abstract class DomainHandle060Manifest : DomainHandle050Waiters
	{
		public override IReadOnlyPublicationRecord? Manifest
		{
			get {
				ValidateEventProcessing(false);
				// Returns _manifest only after the queued wait event has been completed, either at
				// once by ProcessManifestWait or later, after being parked as a manifest waiter.
				var e = QueueEvent(new ManifestWaitEvent()); e.WaitAndValidate();
				return _manifest;
			}
		}
		public sealed override ServiceLocator? GetServiceLocator(ServiceSpecifier service, object? protocol, bool canwait)
		{
			ValidateEventProcessing(false);
			// Result is filled in by ProcessGetServiceLocator, possibly after the event has been
			// deferred and replayed from the waiter queue.
			var e = QueueEvent(new GetServiceLocatorEvent(service, protocol, canwait)); e.WaitAndValidate();
			return e.Result;
		}
		public sealed override void SetManifest(ManifestKind kind, IReadOnlyPublicationRecord pr)
		{
			// Only records the preset; PresetLookup reads it during a cache-lookup search.
			QueueEvent(new ManifestSetEvent(kind, pr));
		}
		/// <summary>
		/// Assigned only in UseManifest; stays null until a manifest is accepted.
		/// </summary>
		private IReadOnlyPublicationRecord? _manifest;

		/// <summary>
		/// 	Waiters field.
		/// </summary>
		private readonly WaitableEventQueue<DomainWaitableEvent> _manifestwaiters;

		/// <summary>
		/// 	User preset field.
		/// </summary>
		private readonly Dictionary<ManifestKind, IReadOnlyPublicationRecord?> _userpresent;

		/// <summary>
		/// 	Current manifest.
		/// </summary>
		protected sealed override IReadOnlyPublicationRecord CurrentManifest => _manifest;

		/// <summary>
		/// 	Manifest error property.
		/// </summary>
		private Exception ManifestError
		{
			// Null once a manifest is accepted; otherwise the Failed state's error, or a
			// DomainManifestUnavailableException. This is the error used to complete waiters that
			// are being failed.
			get {
				Exception e;
				if (MState is ManifestAccepted) { e = null; }
				else {
					if (State is Failed failedState) { e = failedState.Error; }
					else {
						e = new DomainManifestUnavailableException("E2267-01: domain " + Name.Quote() + " manifest unavailable in state [" + State + "].");
					}
				}
				return e;
			}
		}
		protected DomainHandle060Manifest(IExecutionTarget et) : base(et)
		{
			_manifestwaiters = new WaitableEventQueue<DomainWaitableEvent>();
			_userpresent = new Dictionary<ManifestKind, IReadOnlyPublicationRecord?>();
			AddHandler<GetServiceLocatorEvent>(this.ProcessGetServiceLocator);
			AddHandler<ManifestRequestedEvent>(this.ProcessManifestRequestedEvent);
			AddHandler<ManifestTimeoutEvent>(ProcessManifestTimeout);
			AddHandler<ManifestSetEvent>(this.ProcessManifestSet);
		}/*
		 * State changes
		 */
		protected override void OnStateChanged(DomainState? sold, DomainState? snew)
		{
			base.OnStateChanged(sold, snew);
			// Closing fails all parked manifest waiters, so callers blocked on them return.
			if (snew is ClosingState)
			{
				_manifestwaiters.Complete(ManifestError);
			}
		}
		protected override void OnManifestStateChanged(ManifestState? sold, ManifestState? snew)
		{
			base.OnManifestStateChanged(sold, snew);
			// When the manifest state settles into an idle state, the search timeout is cancelled.
			// ManifestUnavailable fails every waiter, and any other idle state requeues each
			// parked event so it is processed again against the new state.
			if (snew is ManifestIdleState)
			{
				Scheduler.CancelTimeout("manifest-timeout");
				if (snew is ManifestUnavailable)
				{
					_manifestwaiters.Complete(ManifestError);
				}
				else
				{
					_manifestwaiters.Requeue(e => QueueEvent(e));
				}
			}
		}
		/* 
		 * Process wait events
		 */
		protected sealed override void ProcessManifestWait(ManifestWaitEvent e)
		{
			// Closing is checked first, so a closing domain fails the wait even when a manifest
			// has been accepted.
			if (State is ClosingState)
			{
				e.Complete(ManifestError);
			}
			else
			{
				if (MState is ManifestAccepted)
				{
					e.Complete();
				}
				else
				{
					QueueManifestWaiter(e);
				}
			}
		}
		private void ProcessManifestTimeout(ManifestTimeoutEvent e)
		{
			// A timeout counts only while the search is Pending or Validating; it marks the
			// manifest unavailable, and the state-change handler then fails the waiters.
			switch (MState)
			{
				case Pending _:
				case Validating _:
					{
						SetManifestState(new ManifestUnavailable());
						break;
					}
				default:
					{
						ReportUnhandledEvent(e);
						break;
					}
			}
		}
		private void ProcessManifestRequestedEvent(ManifestRequestedEvent e)
		{
			// Only the first request, or one after the manifest became unavailable, starts the
			// search and arms the 10-second manifest timeout.
			// Later requests while a search is active are reported as unhandled.
			if (MState == null || MState is ManifestUnavailable)
			{
				SetManifestState(new Pending());
				Scheduler.SetTimeout("manifest-timeout", 10.0, () => QueueEvent(new ManifestTimeoutEvent()));
			}
			else
			{
				ReportUnhandledEvent(e);
			}
		}
		/// <summary>
		/// 	Process get locator events.
		/// </summary>
		private void ProcessGetServiceLocator(GetServiceLocatorEvent e)
		{
			bool deferred = false;
			ServiceLocator? sl = null;
			ServiceSpecifier service = e.Specifier;
			Exception? failed = null;
			try
			{
				// Up to three stages run in order (storage, then manifest, then waiting), and the
				// loop stops at the first locator or deferral. Example: a non-storage specifier,
				// no manifest, IdleState and CanWait true yields nothing at stage 1, only logs at
				// stage 2, and is deferred at stage 3.
				int stage = 1;
				for (; (sl == null) && (stage <= 3) && (!deferred); stage++)
				{
					switch (stage)
					{
						case 1:
						{	//	Storage
							if (service is StorageServiceSpecifier)
							{
								ICubeStorage? storage = Storage;
								if (storage != null)
								{
									// StorageFromParent selects a locator that points straight at
									// the storage handle; otherwise the storage is converted.
									sl =
										StorageFromParent ?
										CreateStorageHandleDirectLocator(service) :
										StorageConverter.ConvertToServiceLocator(null, Storage);
								}
							}
							break;
						}
						case 2:
						{
							if (_manifest != null)
							{
								// A manifest that lacks the service is an error, not a reason to
								// wait.
								sl = ExtractManifestServiceLocator(service);
								if (sl == null)
								{
									throw new DomainServiceUnspecifiedException("E2564-27: domain " + Name.Quote() + " service [" + service.GetType().Name + "] was not specified.");
								}
							}
							else
							{
								// Without a manifest, Failed rethrows its error, closing throws,
								// and idle throws only when the caller cannot wait; any other
								// state falls through to stage 3.
								if (State is Failed f_)
								{
									throw f_.Error;
								}
								else
								{
									if (State is ClosingState)
									{
										throw new InvalidOperationException("E2489-18: domain " + Name.Quote() + " is closing.");
									}
									else
									{
										if (State is IdleState)
										{
											if (!e.CanWait)
											{
												throw new NotSupportedException("E2489-11: domain " + Name.Quote() + " manifest unavailable in state [" + DebugState + "].");
											}
											else
											{
												Log.Restraint("R2489-16: TODO: domain " + Name.Quote() + " manifest unavailable in terminal state [" + State + "].");
											}
										}
									}
								}
							}
							break;
						}
						case 3:
						{
							if (e.CanWait)
							{
								// QueueManifestWaiter always returns true, so a waiting caller
								// ends the loop as deferred.
								deferred = QueueManifestWaiter(e);
							}
							else
							{
								throw new DomainManifestUnavailableException("E2489-15: domain " + Name.Quote() + " manifest currently unavailable.");
							}
							break;
						}
					}
				}
				if (Verbose)
				{
					(Log.CreateDebug().WithSeverity(sl == null ? LogSeverity.Error : LogSeverity.Information)).WithHeader("M2489-10: domain " + Name + " get service [" + service + "] in state [" + State + "] stage " + stage + " ...").WithStackTrace().Submit();
				}
				e.Result = sl;
			}
			catch (Exception x)
			{
				failed = x;
			}
			// A deferred event stays parked until it is requeued or failed; any other event is
			// completed here, carrying any exception thrown by a stage.
			if (deferred)
			{
				if (ShowWarnings) { Log.Restraint("{0}", "R2564-25: domain " + Name.Quote() + " event [" + e + "] was deferred."); }
			}
			else
			{
				e.Complete(failed);
			}
		}
		private void ProcessManifestSet(ManifestSetEvent e)
		{
			// A later call for the same kind replaces the earlier record, and the stored value may
			// be null.
			_userpresent[e.Kind] = e.PR;
		}
		protected sealed override void ProcessManifestSearch(ManifestSearchEvent e)
		{
			TraceManifest("M2872-03: manifest search " + e.Kind + " at " + e.Source + " ...");
			if (e is ManifestCacheLookupEvent lookup)
			{
				// A user preset takes priority over the cache; if neither finds the manifest, the
				// search moves on to its next source.
				if (!PresetLookup(lookup.Kind) && !CacheLookup(lookup.Kind))
				{
					SearchContinueNext(e, new Exception("E2505-12: manifest " + e.Kind + " not found in cache."));
				}
			}
			else
			{
				base.ProcessManifestSearch(e);
			}
		}
		protected sealed override void UseManifest(ManifestAcceptEvent e)
		{
			ValidateEventProcessing(true);
			_manifest = e.Manifest;
			OnManifestAccepted(e);
		}
		protected override void OnTrustListAccepted(ManifestReceiveEvent e)
		{
			base.OnTrustListAccepted(e);
			if (e.Origin != ManifestOrigin.Cache)
			{
				CacheWrite(ManifestKind.TrustList, e.Manifest, e.Origin);
			}
		}
		protected override void OnManifestAccepted(ManifestAcceptEvent e)
		{
			base.OnManifestAccepted(e);
			// The origin is read from two events back in the chain; manifests that came from the
			// cache are not written back to it.
			ManifestOrigin origin = e.Previous.Previous.Origin;
			if (origin != ManifestOrigin.Cache)
			{
				CacheWrite(ManifestKind.DomainManifest, e.Manifest, origin);
			}
		}
		private bool CacheLookup(ManifestKind kind)
		{
			bool found = false;
			try
			{
				var lookup = new ManifestCacheLookupCommand();
				lookup.Anchor = new KeywordQualifier(ManifestURIConverter.DeriveManifestCacheURI(kind, Name));
				Target.ExecuteExtract(out ManifestCacheResult result, lookup, null);
				// A missing entry or an expired entry only logs a status and returns false. A live
				// entry is loaded and queued with Cache origin. Exceptions are logged as warnings
				// and also return false.
				if (result.Content == null)
				{
					Status("W2490-20: domain " + Name.Quote() + " manifest " + kind + " was not found in cache.");
				}
				else if (result.NotExpired)
				{
					IPublicationRecord pr = Target.LoadPublication(result.Content, null);
					QueueEvent(new ManifestReceiveEvent(ManifestOrigin.Cache, pr, "$cache", null));
					found = true;
				}
				else
				{
					Status("W2706-03: domain " + Name.Quote() + " cache entry expired.");
				}
			}
			catch (Exception x)
			{
				Warning("W2390-18: domain " + Name.Quote() + " manifest cache lookup failed:\n" + x.ToSummaryString());
			}
			return found;
		}
		private bool QueueManifestWaiter(DomainWaitableEvent e)
		{
			// Only the change from empty to non-empty queues a request, so callers arriving during
			// one search produce a single ManifestRequestedEvent.
			bool first = _manifestwaiters.IsEmpty;
			_manifestwaiters.Enqueue(e);
			if (first)
			{
				QueueEvent(new ManifestRequestedEvent());
			}
			return true;
		}
		private bool PresetLookup(ManifestKind kind)
		{
			bool found = false;
			if (_userpresent.TryGetValue(kind, out IReadOnlyPublicationRecord? pr))
			{
				// The preset is queued like a cache hit, with the same "$cache" source tag but
				// with Preset origin.
				QueueEvent(new ManifestReceiveEvent(ManifestOrigin.Preset, pr, "$cache", null));
				found = true;
			}
			return found;
		}
		private void CacheWrite(ManifestKind kind, IReadOnlyPublicationRecord manifest, ManifestOrigin origin)
		{
			try
			{
				var export = new PublicationExportCommand();
				export.Source = manifest;
				// The write reuses the lookup command with Write parameters set; expiration and
				// failover times come from the manifest, and failures only produce a warning.
				var write = new ManifestCacheLookupCommand();
				write.Anchor = new KeywordQualifier(ManifestURIConverter.DeriveManifestCacheURI(kind, Name));
				write.Write = new ManifestCacheWriteParameters
				{
					Content = export,
					ExpirationTime = manifest.GetExpirationTime(null),
					FailoverTime = manifest.GetExpirationTime("failover")
				};
				Target.ExecuteExtract(out ManifestCacheResult result, write, null);
			}
			catch (Exception x)
			{
				Warning("W2390-22: domain " + Name.Quote() + " manifest cache write error:\n" + x.ToSummaryString());
			}
		}
		private ServiceLocator? ExtractManifestServiceLocator(ServiceSpecifier service)
		{
			ServiceLocator? sl;
			IReadOnlyPublicationRecord? manifest = _manifest;
			if (manifest != null)
			{
				IEnumerable<ServiceLocator> locators = ServiceLocatorConverter.ExtractServiceLocators(manifest);
				locators = ServiceLocatorConverter.SelectService(locators, service.GetType());
				// When several locators match the specifier's type, the last one is used.
				sl = locators.LastOrDefault();
			}
			else
			{
				sl = null;
			}
			return sl;
		}
		private ServiceLocator CreateStorageHandleDirectLocator(ServiceSpecifier service)
		{
			var sl = new ServiceLocator();
			sl.AddSpecifier(service);
			// The storage handle itself serves as the endpoint.
			sl.AddEndPoint(new HandleEndPointDescriptor { Handle = Storage });
			return sl;
		}
	}
}
