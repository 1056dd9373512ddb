/*
 * Drives the write stage of a catalog import as an event-driven state machine: publications are
 * turned into write events, run one at a time on background tasks, and each finished event is
 * queued back to the handler thread. That handler frees the task slot, schedules dependants and
 * refills from the queue. When queue and running set are both empty, a continue event advances the
 * state (Scanning, Processing, Encoding, Writing, Indexing, Attaching, Completed). Conclude
 * requests wait until Completed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;
using System.Security.Cryptography;

using QUASADEX.Catalog;
using QUASADEX.Catalog.Import.Data;
using QUASADEX.Commands;
using QUASADEX.Commands.Catalog;
using QUASADEX.Commands.Storage.Locators.Streams;
using static QUASADEX.Converter.CommonConverters;
using QUASADEX.Interfaces;
using QUASADEX.StereoTypes;

using Common;

namespace QUASADEX.Catalog.Import.Implementation
{
	using E = CatalogImportAgent000Abstract;

	abstract class CatalogImportAgent040Write: CatalogImportAgent031PostProcessing
	{
		/// <summary>
		/// Pending writes, locked because background tasks also enqueue attachment triggers into
		/// it.
		/// </summary>
		readonly Queue<E.WriteEvent> _writequeue;
		readonly HashSet<E.WriteEvent> _writetasks;
		/// <summary>
		/// Conclude events held back from ProcessConclude and completed together once the state
		/// becomes Completed.
		/// </summary>
		readonly WaitableEventQueue<E.ConcludeEvent> _conclusionwaiters;
		readonly HashSet<byte[]> _importedcontent;
		readonly Queue<E.ImportPublicationEvent> _encodingqueue;
		readonly Dictionary<ICatalogImportPublication, HashSet<ICatalogImportPublication>> _dependencies;
		readonly Lazy<IProgressReporter> _attachprogress;
		/// <summary>
		/// Guarded by its own lock; only WasScheduledForWrite touches it.
		/// </summary>
		readonly HashSet<ICatalogImportPublication> _scheduledforwrite;
		CatalogImportAction _action;

		IProgressReporter AttachmentProgress
		{
			get { return _attachprogress.Value; }
		}

		public override CatalogImportAction ImportAction
		{
			get { return _action; }
		}

		readonly HashSet<string> _resourcesincluded = new HashSet<string>();

		public CatalogImportAgent040Write()
		{
			_writequeue = new Queue<E.WriteEvent>();
			_conclusionwaiters = new WaitableEventQueue<E.ConcludeEvent>();
			_importedcontent = new HashSet<byte[]>(new ByteArrayComparer());
			_encodingqueue = new Queue<E.ImportPublicationEvent>();
			_attachprogress = new Lazy<IProgressReporter>(CreateAttachProgressReporter);
			_writetasks = new HashSet<E.WriteEvent>();
			_dependencies = new Dictionary<ICatalogImportPublication, HashSet<ICatalogImportPublication>>();
			_scheduledforwrite = new HashSet<ICatalogImportPublication>();

			// Each handler runs when the matching event is queued, including events that worker
			// tasks queue back after finishing.
			AddHandler<E.WriteEvent>(ProcessWrite);
			AddHandler<E.AttachmentTaskCompleteEvent>(ProcessAttachmentTaskComplete);
			AddHandler<E.ContinueEvent>(ProcessContinue);
			AddHandler<E.PublicationWriteErrorEvent>(ProcessPublicationWriteError);
			AddHandler<E.WriteQueueNotEmptyEvent>(ProcessWriteQueueNotEmpty);
		}

		/// <summary>
		/// Runs on first access through the Lazy field; the reporter id ends with this instance's
		/// hash code in hexadecimal.
		/// </summary>
		IProgressReporter CreateAttachProgressReporter()
		{
			var queue = ObjectFactory.CreateInstance<IProgressReporterFactory>()
				.CreateProgressReporter(Target, this, "quasadex:catalog-import:2406-09:" + GetHashCode().ToString("X"), "M2406-09: catalog attachment update");

			return queue;
		}

		protected override void OnStateChanged(E.StateBase sold, E.StateBase snew)
		{
			base.OnStateChanged(sold, snew);

			// Entering Writing or Attaching starts draining; with nothing pending, the flush
			// immediately queues a continue to the next state.
			if (snew is E.Writing || snew is E.Attaching)
				WriteQueueFlush();

			// Releases every conclude event parked while scanning.
			if (snew is E.Completed)
			{
				_conclusionwaiters.Complete(null, null);
			}
		}

		protected override void ProcessSelectAction(E.SelectActionEvent e)
		{
			Exception ex = null;

			try
			{
				// Zero means no action was chosen; the error is passed to e.Complete rather than
				// thrown out.
				if (e.Action == 0)
					throw new ArgumentException("E3388-10: import action was not specified.");

				if (State is E.Initial)
				{
					_action = e.Action;
				}
				else
				{
					throw new InvalidOperationException("E2265-11: import cannot select action in state [" + State + "].");
				}
			}
			catch (Exception x)
			{
				ex = x;
			}

			e.Complete(ex);
		}

		/// <summary>
		/// Iterator: nothing runs, and no exception is thrown, until the caller enumerates.
		/// </summary>
		IEnumerable<E.WriteEvent> GetWriteEvents(ICatalogImportPublication p)
		{
			if ((p.Kind is EncodedPublicationKind) || (p.Kind is OriginalDocumentPublicationKind) || (p.Kind is KeywordIndexKind))
			{
				yield return new E.WritePublicationEvent(p);
			}
			else
			if (p.Kind is ResourceInclusionKind)
			{
				// Empty identifiers are skipped, and a repeated identifier yields nothing, so each
				// resource is written once.
				if ((p.Identifier != null) && _resourcesincluded.Add(p.Identifier))
					yield return new E.WritePublicationEvent(p);
			}
			else
			if (p.Kind is KeywordPublicationKind && (p is CatalogRePublication dependant))
			{
				var locator = dependant.Original.ContentLocator;

				// The original has no stored content yet; this publication is parked until
				// ProcessWrite sees the original finish without error.
				if (locator == null)
				{
					AddWriteDependency(p, dependant.Original);
				}
				else
				if (locator is DigestStreamLocator digest)
				{
					// One trigger per digest in the anchor, tagged 1L, whereas primary attachments
					// use 0L.
					foreach (var attach in QualifierConverter.ConvertToDigestCollection(EC, p.Anchor).Digests)
						yield return new E.AttachmentUpdateTriggerEvent(p, attach, digest.Digest, p.Anchor, 1L);
				}
				else				
					throw new InvalidOperationException("E3397-03: content locator [" + p.ContentLocator + "] was not supported.");
			}
			else
				throw new ArgumentException("E2227-02: cannot schedule writing of [" + p + "].");
		}

		void AddWriteDependency(ICatalogImportPublication p, ICatalogImportPublication original)
		{
			if (!_dependencies.TryGetValue(original, out var hs))
			{
				hs = new HashSet<ICatalogImportPublication>();
				_dependencies.Add(original, hs);
			}

			hs.Add(p);
		}

		/// <summary>
		/// Inspects the Original of a derived publication, not p itself; a non-derived p gives
		/// false.
		/// </summary>
		bool TryGetMicroDataPublication(ICatalogImportPublication p, out CatalogMicroDataPublication microdata)
		{
			p = (p as ICatalogImportDerivedPublication)?.Original;

			microdata = p as CatalogMicroDataPublication;

			return microdata != null;
		}

		/// <summary>
		/// The slot is released only for events this class started; anything else is reported as
		/// unhandled.
		/// </summary>
		void ProcessWrite(E.WriteEvent e)
		{
			if (_writetasks.Remove(e))
			{
				WriteProgress.WorkCompleted(1.0, true, null);

				// A failed write leaves its dependants in _dependencies, so they are never
				// scheduled.
				if (e.Error == null && _dependencies.TryGetValue(e.P, out var hs))
				{
					foreach (var scheduled in hs)
						ScheduleWrite(scheduled);

					_dependencies.Remove(e.P);
				}

				WriteQueueFlush();
			}
			else
				ReportUnhandledEvent(e);
		}

		/// <summary>
		/// Flushes only while Writing or Indexing; items queued in other states wait for the next
		/// state change.
		/// </summary>
		void ProcessWriteQueueNotEmpty(E.WriteQueueNotEmptyEvent e)
		{
			if (State is E.Writing || State is E.Indexing)
				WriteQueueFlush();
		}

		void ProcessPublicationWriteError(E.PublicationWriteErrorEvent e)
		{
			Warning("W2402-20: catalog import write [" + e.P + "] error:\n" + e.Error.ToSummaryString());
		}

		protected override void ProcessAttachmentTaskComplete(E.AttachmentTaskCompleteEvent e)
		{
		}

		/// <summary>
		/// Valid only while Scanning; the event is then left incomplete here and finished later by
		/// OnStateChanged.
		/// </summary>
		protected sealed override void ProcessConclude(E.ConcludeEvent e)
		{
			Exception ex = null;
			bool suspend = false;

			try
			{
				if (State is E.Scanning)
				{
					_conclusionwaiters.Enqueue(e);
					suspend = true;
				}
				else
					throw new InvalidOperationException("E2225-10: cannot conclude in state [" + State + "].");
			}
			catch (Exception x)
			{
				ex = x; 
			}

			if (!suspend)
				e.Complete(ex);
		}

		/// <summary>
		/// Each continue moves exactly one step forward; Completed or unknown states report the
		/// event as unhandled.
		/// </summary>
		protected sealed override void ProcessContinue(E.ContinueEvent e)
		{
			if (State is E.Scanning)
				SetState(new E.Processing());
			else
			if (State is E.Processing)
			{
				SetState(new E.Encoding());
			}
			else
			if (State is E.Encoding)
			{
				SetState(new E.Writing());
			}
			else
			if (State is E.Writing)
			{
				SetState(new E.Indexing());
			}
			else
			if (State is E.Indexing)
			{
				SetState(new E.Attaching());
			}
			else
			if (State is E.Attaching)
			{
				SetState(new E.Completed());
			}
			else
				ReportUnhandledEvent(e);
		}

		protected sealed override void ScheduleWrite(ICatalogImportPublication p)
		{
			foreach (var e in GetWriteEvents(p))
				EnqueueWrite(e);
		}

		/// <summary>
		/// The not-empty event is queued only when the queue goes from empty to non-empty, so a
		/// burst of enqueues raises one notification.
		/// </summary>
		void EnqueueWrite(E.WriteEvent e)
		{
			lock (_writequeue)
			{
				var scheduled = _writequeue.Count == 0;

				_writequeue.Enqueue(e);

				WriteProgress.SetTotalWork(1.0, true, null);

				if (scheduled)
					QueueEvent(new E.WriteQueueNotEmptyEvent());
			}
		}

		/// <summary>
		/// Returns false on the first call for p (and records it), true afterwards.
		/// </summary>
		bool WasScheduledForWrite(ICatalogImportPublication p)
		{
			lock (_scheduledforwrite)
				return !_scheduledforwrite.Add(p);
		}

		void WriteQueueFlush()
		{
			lock (_writequeue)
			{
				// At most one write runs at once: with A and B queued, A starts; B starts only
				// after ProcessWrite removes A.
				while (_writequeue.Any() && _writetasks.Count < 1)
					ScheduleWrite(_writequeue.Dequeue());

				// Queue and running set both empty means the stage is finished, so progress ends
				// and the state advances.
				if (!_writequeue.Any() && !_writetasks.Any())
				{					
					WriteProgress.TaskTerminated(null, null);

					QueueEvent(new E.ContinueEvent());
				}
			}
		}

		/// <summary>
		/// A duplicate event already in the running set starts no second task.
		/// </summary>
		void ScheduleWrite(E.WriteEvent e)
		{
			if (_writetasks.Add(e))
			{
				new Task(() => WriteWork(e)).Start();
			}
		}

		void WriteWork(E.WriteEvent e)
		{		
			try
			{
				if (e is E.WritePublicationEvent ep)
				{
					WritePublicationWork(ep);
				}
				else
				if (e is E.AttachmentUpdateTriggerEvent at)
				{
					AttachmentUpdateWork(at);
				}
				else
					throw new NotSupportedException("E3396-10: catalog import argument [" + e + "] was not supported.");
			}
			catch (Exception x)
			{
				Warning("W3388-12: catalog import stream writing error [" + x.GetType().Name + "]:\n" + x.ToSummaryString());

				// The error is kept on the event so ProcessWrite can skip dependants.
				e.Error = x;
				QueueEvent(new E.PublicationWriteErrorEvent(e.P, x));
			}

			// Queued whether or not the work failed, so the slot is always released.
			QueueEvent(e);
		}

		void WritePublicationWork(E.WritePublicationEvent e)
		{
			var p = e.P;

			WriteStream(e);

			if (TryGetMicroDataPublication(p, out var microdata))
				CollectKeywords(microdata);

			if (p.HasAttachments)
				EnqueuePrimaryAttachments(e, p);

			ReportCounterIncrement(E.ImportCounter.PublicationWriteCompleted);
		}

		/// <summary>
		/// Stores content addressed by its SHA-256 digest and points the publication's locator at
		/// it, which lets parked dependants proceed.
		/// </summary>
		void WriteStream(E.WritePublicationEvent e)
		{
			var s = e.Content;
			s.Position = 0L;

			// ComputeHash reads to the end, hence the rewind afterwards.
			var digest = SHA256.Create().ComputeHash(s);
			s.Position = 0L;

			// Content already in the provider under this digest is not uploaded again.
			if (!Provider.Head(digest, null).HasData)
			{
				TraceUpload("writing " + DigestFormatter.To7String(digest) + " content " + s.Length.ToString() + " bytes [" + e.P + "] ...");

				s.Position = 0L;
				// The key comes from the provider's Put result, replacing the locally computed
				// digest.
				digest = Provider.Put(s, null);

				ReportCounterIncrement(E.ImportCounter.CatalogInsert);
			}
			else
			{
				TraceUpload("M3385-07: content " + DigestFormatter.To7String(digest) + " [" + e.P + "] was already present.");
				ReportCounterIncrement(E.ImportCounter.CatalogAlready);
			}

			e.ContentKey = digest;
 			e.P.ContentLocator = new QUASADEX.Commands.Storage.Locators.Streams.DigestStreamLocator(e.ContentKey);
		}

		/// <summary>
		/// Runs on a worker task; the lock in EnqueueWrite protects the shared queue.
		/// </summary>
		DigestCollection EnqueuePrimaryAttachments(E.WritePublicationEvent e, ICatalogImportPublication p)
		{
			var attachments = QualifierConverter.ConvertToDigestCollection(EC, p.Anchor);

			foreach (var attach in attachments.Digests)
				EnqueueWrite(new E.AttachmentUpdateTriggerEvent(p, attach, e.ContentKey, p.Anchor, 0L));

			return attachments;
		}

		/// <summary>
		/// Catches its own failures, so WriteWork never sees them; outcome goes out as report or
		/// error events followed by a task-complete event.
		/// </summary>
		void AttachmentUpdateWork(E.AttachmentUpdateTriggerEvent e)
		{
			Exception ex = null;
			bool updated = false;

			try
			{
				var updater = new AttachmentUpdater(ImportContext, e);

				if (updater.Execute())
				{
					QueueEvent(new E.AttachmentUpdateReportEvent(e));
					updated = true;
				}
			}
			catch (Exception x)
			{
				ex = x;
				QueueEvent(new E.AttachmentErrorEvent(e, x));
			}

			// Its handler in this class does nothing.
			QueueEvent(new E.AttachmentTaskCompleteEvent(e, ex, updated));
		}
	}
}
