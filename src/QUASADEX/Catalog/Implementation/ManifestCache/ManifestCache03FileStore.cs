/*
 * Backs the cache with a local manifest file store. Entering Loading schedules work that opens the
 * store off the event thread, and the outcome comes back as an event: either every stored binding
 * is attached to its entry and the state becomes Ready, or the cache becomes Unavailable. Writes
 * arriving before a writable state are parked and requeued on Ready. A reset disposes the store
 * and deletes the local file.
 */
using System;
using System.IO;

using Common;
using Scheduling;

using QUASADEX.Catalog.Abstract;
using QUASADEX.Catalog.Cache;
using QUASADEX.Commands.Catalog.Cache;


namespace QUASADEX.Catalog.Implementation.ManifestCache
{
	internal abstract class ManifestCache03FileStore: ManifestCache02Entries
	{
		private ManifestCacheFileStore                    _filestore;
		private readonly WaitableEventQueue<WriteCacheEvent>  _writingwaiters;

		protected override string StoreURI { get { return _filestore?.Location; } }

		public ManifestCache03FileStore(IExecutionTarget et): base(et)
		{
			_writingwaiters = new WaitableEventQueue<WriteCacheEvent>();
			AddHandler<StoreOpenedEvent>(ProcessStoreOpened);
		}
		protected override void OnStateChanged(ManifestCacheState sold, ManifestCacheState snew)
		{
			base.OnStateChanged(sold, snew);
			// Opening runs as scheduled work rather than inside event handling; parked writes go
			// back onto the machine once Ready is reached.
			if (snew is Loading) Scheduler.QueueWork(OpenFileStoreWork, Priority.StorageRequest);
			else if (snew is Ready) _writingwaiters.Requeue(e => QueueEvent(e));
		}
		protected override void ProcessWriteCache(WriteCacheEvent e)
		{
			Exception error = null;
			bool queued = false;

			// Writes happen only in a state with ICanWrite; otherwise the event is parked and
			// stays incomplete until requeued.
			try { InitializeStore(); if (State is ICanWrite) WriteEntry(e); else { _writingwaiters.Enqueue(e); queued = true; } }
			catch (Exception ex) { error = ex; }

			// A parked event is completed when it is processed again; every other case, including
			// a failed write, completes now with the error or null.
			if (!queued) e.Complete(error);
		}
		private void ProcessStoreOpened(StoreOpenedEvent e)
		{
			// The open result matters only while Loading; in any other state it is logged as
			// unhandled.
			if (State is Loading) AnalyzeStore();
			else ReportUnhandledEvent(e);
		}
		protected override void OnResetManifestCache()
		{
			base.OnResetManifestCache();
			_filestore?.Dispose();
			_filestore = null;
			var filepath = GetLocalFilePath();
			try
				{
					File.Delete(filepath);
				}
			catch (Exception ex)
				{
					Warning("W2492-11: manifest cache failed to delete local file " + filepath.Quote() + ":\n" + ex.ToSummaryString());
				}
		}

		private void AnalyzeStore()
		{
			IManifestCacheEntry entry;
			int                             count  = 0;
	
			foreach (var binding in _filestore.Bindings)
				{
					entry = GetEntry(binding.Anchor);
					AddBinding(entry, binding);
					count++;
				}

			Status("M2490-27: manifest cache " + StoreURI.Quote() + " loaded " + count + " binding(s).");
			// Ready is set only after every binding is attached, so released waiters and requeued
			// writes see the loaded index.
			SetState(new Ready());
		}
		private void AddBinding(IManifestCacheEntry entry, ManifestCacheBinding binding)
		{
			entry.AddBinding(binding);
			// The content is read from the store on each call, by this binding's content key.
			entry.Content = ()=> _filestore.Get(binding.ContentKey);
		}
		private void WriteEntry(WriteCacheEvent e)
		{
			var entry        = e.Entry;
			ManifestCacheBinding    binding;
			var content      = e.Content;
			// Content is stored first, and the binding written next points at the key it returns.
			var contentkey   = _filestore.Put(content, null);

			binding = new ManifestCacheBinding
				{ 
					Anchor         = entry.Key,
					ContentKey     = contentkey,

					CaptureTime    = DateTime.UtcNow,
					ExpirationTime = e.ExpirationTime,
					FailoverTime   = e.FailoverTime,
				};
			_filestore.WriteManifestBinding(binding);
			AddBinding(entry, binding);
			if (Verbose) Log.Highlight("M2491-02: manifest cache " + DigestFormatter.To20String(entry.Key) + " content " + DigestFormatter.To20String(contentkey) + " was written.");
		}
		private void OpenFileStoreWork()
		{
			try
				{
					// Must run outside event processing, since it reaches the machine only through
					// queued events.
					ValidateEventProcessing(false);
					_filestore = new ManifestCacheFileStore(GetLocalFilePath());
					_filestore.Connect(null);
					QueueEvent(new StoreOpenedEvent());
				}
			catch (Exception ex)
				{
					QueueEvent(new StoreUnavailableEvent(ex));
				}
		}
	}
}
