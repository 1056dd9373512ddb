/*
 * Declares the shared vocabulary of the manifest cache: the state and event types its state
 * machine works on, default timings and file name, trace switches, logging helpers, and the
 * abstract operations the layered subclasses fill in. In the derived layers the state moves from
 * Initial to Loading and then to Ready, or to Unavailable when the store fails. Waitable events
 * let a caller block until the machine completes them. GetObjectState maps these states to the
 * object states reported outside.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Common;
using QUASADEX.Catalog.Abstract;
using QUASADEX.Commands.Catalog;
using QUASADEX.Commands.Catalog.Cache;
using QUASADEX.Diagnostics;
using QUASADEX.Handles;
using QUASADEX.Interfaces.Converter;
using QUASADEX.StereoTypes;


namespace QUASADEX.Catalog.Implementation.ManifestCache
{
	internal abstract partial class ManifestCache00: ManagerObject, IManifestCache
	{
		/// <summary>
		/// ToString gives the concrete class name, which the trace and warning messages print for
		/// states and events.
		/// </summary>
		protected abstract class ManifestCacheState { public override string ToString() { return GetType().Name; } }
		protected abstract class ManifestCacheEvent { public override string ToString() { return GetType().Name; } }
		protected abstract class ManifestCacheWaitableEvent: WaitableEvent { public override string ToString() { return GetType().Name; } }

		protected class Initial: ManifestCacheState { }
		protected class Loading: ManifestCacheState { }
		/// <summary>
		/// Only Ready carries ICanWrite, which the write path tests to choose between writing now
		/// and parking the request.
		/// </summary>
		protected class Ready: ManifestCacheState, ICanWrite { }
		/// <summary>
		/// Keeps the exception that made the store unavailable, so waiting callers can be completed
		/// with it.
		/// </summary>
		protected class Unavailable: ManifestCacheState { public readonly Exception Error; public Unavailable(Exception error) { Error = error; }  }

		protected class InitializeEvent: ManifestCacheEvent { }
		/// <summary>
		/// The two times are settable fields, filled in by the code that queues the write after
		/// construction.
		/// </summary>
		protected class WriteCacheEvent: ManifestCacheWaitableEvent { public readonly IManifestCacheEntry Entry; public readonly Stream Content; public DateTime ExpirationTime; public DateTime FailoverTime; public WriteCacheEvent(IManifestCacheEntry entry, Stream content) { Entry = entry; Content = content; } }
		protected class StoreOpenedEvent: ManifestCacheEvent { }
		protected class StoreUnavailableEvent: ManifestCacheEvent { public readonly Exception Error; public StoreUnavailableEvent(Exception ex) { Error = ex; } }
		/// <summary>
		/// The handler fills Result, even when an argument fails, before it completes the event.
		/// </summary>
		protected class GetStatusEvent: ManifestCacheWaitableEvent { public readonly string[] Arguments; public List<object> Result; public GetStatusEvent(string[] arguments) { Arguments = arguments; } }
		protected class WaitReadyEvent: ManifestCacheWaitableEvent { }

		/// <summary>
		/// Values are seconds, used with AddSeconds when a write leaves its times unset: one hour
		/// to expiry, one day to failover.
		/// </summary>
		protected const double DefaultExpirationInterval = 3600.0;
		protected const double DefaultFailoverInterval = 86400.0;
		protected const string DefaultFileName = "manifest-cache.cfsm";

		protected abstract ManifestCacheState State { get; }
		protected abstract string StoreURI { get; }

		public abstract ManifestCacheResult Lookup(IExecutionContext ec, ManifestCacheLookupCommand node);
		public abstract ManifestCacheResult Inject(IExecutionContext ec, ManifestCacheInjectCommand node);
		public abstract IEnumerable<object> GetStatus(IEnumerable<string> arguments);
		protected abstract void ProcessWriteCache(WriteCacheEvent e);
		protected abstract string GetLocalFilePath();
		protected abstract IManifestCacheEntry GetEntry(byte[] key);

		/// <summary>
		/// Each read asks the object factory for an instance; nothing is cached here.
		/// </summary>
		protected IQualifierConverter QualifierConverter { get { return ObjectFactory.CreateInstance<IQualifierConverter>(); } }
		protected IContentConverter   ContentConverter   { get { return ObjectFactory.CreateInstance<IContentConverter>(); } }
		public bool DisableCache { get; set; }

		/// <summary>
		/// These switches are read once when the instance is constructed, so later trace changes do
		/// not affect it.
		/// </summary>
		protected bool Verbose = ClassTrace.IsTraceEnabled(typeof(ManifestCacheVerboseTraceFlag));
		protected bool ShowState = ClassTrace.IsTraceEnabled(typeof(ManifestCacheStateTraceFlag));
		protected bool ShowEvents = ClassTrace.IsTraceEnabled(typeof(ManifestCacheEventsTraceFlag));

		public ManifestCache00(IExecutionTarget et): base(et) { }

		protected void Warning(string message) { Log.Warning("{0}", message); }
		protected void Trace(string message) { if (Verbose) Log.Debug("[{0,-30}] {1}", this, message); }
		protected void Status(string message) { if (Verbose) Log.Status("{0}", message); }
		protected void Information(string message) { Log.Information("{0}", message); }

		public override StereoType GetKind() { return new ManifestCacheStereoType(); }
		/// <summary>
		/// Loading maps to pending; Initial and Unavailable both map to unspecified.
		/// </summary>
		public override ObjectState GetObjectState()
		{
			if (State is Ready) return ObjectState.ready;
			else if (State is Loading) return ObjectState.pending;
			else return ObjectState.unspecified;
		}
		protected virtual void OnResetManifestCache() { }
	}
}
