/*
 * A file stream that, once modified, reports itself to its parent file system on Flush or Dispose
 * through a small state machine. A ReportEvent moves the stream into Reporting and starts
 * Parent.ReportStream. The task's result comes back as a ReportCompletedEvent, which updates the
 * locator, releases every waiting request and then returns the stream to Reading or finishes
 * disposal. Reads search the repositories of the parent's replication publications, resolved once
 * on first use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DORLERIA.Changes;
using DORLERIA.Collections;
using DORLERIA.Repositories;
using DORLERIA.Streams;
using DORLERIA.Streams.IO.Contexts;
using Common;
using Common.Stateful;
using static Common.Log;
using Task = System.Threading.Tasks.Task;

namespace DORLERIA.FileSystems
{
	internal class DORLERIA4260Stream : DORLERIAStream
	{
		public Change OriginalStats { get; }
        public DORLERIA4260FileSystem Parent { get; }
        public string[] PathSegments { get; }
        /// <summary>
        /// Both handlers are registered in the constructor, so report events queued later always
        /// have a handler.
        /// </summary>
        public DORLERIA4260Stream(DORLERIA4260FileSystem parent, string[] path, IStreamLocator locator = null, bool forreadonly = false, IRepositoryBindingSource bs = null, Change stats = null) : base(locator, forreadonly, bs)
        {
            Parent = parent;
            PathSegments = path;
            OriginalStats = stats;
            _repositories = new Lazy<List<IRepositoryLocator>>(ValidateRepositories);
            _reportwaiters = new WaitableEventQueue<ReportEvent>();
            AddHandler<ReportEvent>(ProcessReport);
            AddHandler<ReportCompletedEvent>(ProcessReportCompleted);
        }

        #region --- Locators:

        readonly Lazy<List<IRepositoryLocator>> _repositories;

		List<IRepositoryLocator> Repositories { get => _repositories.Value; }

		/// <summary>
		/// Runs once, on the first access to Repositories, and queries the parent's replication
		/// status from the database. Two publications give two locators, in publication order. Null
		/// publications give an empty list.
		/// </summary>
		List<IRepositoryLocator> ValidateRepositories()
		{
			List<IRepositoryLocator> result;
			var ps = Parent.GetReplicationStatus();
			var plist = ps.Publications;

			if (plist != null)
			{
				result = plist
					.Select(p => p.RepositoryURI)
					.Select(r => DORLERIAStream.Manager.GetRepositoryLocator(r))
					.ToList();
			}
			else
			{
				result = new List<IRepositoryLocator>();
			}
			return result;
		}

		#endregion

		#region --- Tracing:

		/// <summary>
		/// The stream's own type acts as an extra trace flag for both IO and modification tracing.
		/// </summary>
		protected override bool ShowIO { get => base.ShowIO || ClassTrace.IsTraceEnabled(typeof(DORLERIA4260Stream)); }
		protected override bool ShowModified { get => base.ShowModified || ClassTrace.IsTraceEnabled(typeof(DORLERIA4260Stream)); }

		#endregion

		#region --- Dispose and Flush:

		/// <summary>
		/// _wasdisposed is set before reporting so that ProcessReportCompleted knows to finish
		/// disposal once the report ends. A modified stream therefore defers base.Dispose until
		/// then. When called during event processing, it logs a warning with the stack trace and
		/// does not wait.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (!WasDisposed)
			{
				_wasdisposed = true;
				if (WasModified)
				{
					var e = QueueEvent(new ReportEvent(true));

					if (!IsProcessing)
					{
						e.Wait();
					}
					else
					{
						Warning(true, "W4925-06: dispose called during event processing.", GetStackTrace());
					}
				}
				else
				{
					base.Dispose(disposing);
				}
			}
		}
		/// <summary>
		/// Queues a non-disposing report and blocks until it completes, unless it is called during
		/// event processing. An unmodified stream only logs, and only when ShowModified is on.
		/// </summary>
		public override void Flush()
		{
			if (WasModified)
			{
				var e = QueueEvent(new ReportEvent(false));

				if (!IsProcessing)
				{
					e.Wait();
				}
			}
			else
			{
				Warning(ShowModified, "M4971-13: not modified, flush had no effect.");
			}
		}
		/// <summary>
		/// Returns the queued report's task without waiting. An unmodified stream gets an already
		/// completed task.
		/// </summary>
		public override Task FlushAsync(CancellationToken cancellationToken)
		{
			Task result;

			if (WasModified)
			{
				result = QueueEvent(new ReportEvent(false)).Task;
			}
			else
			{
				result = Task.FromResult(0);
			}
			return result;
		}

		#endregion

		#region --- Locator update:

		protected override RepositoryReadContext CreateRepositoryContext()
		{
			// The first call here triggers ValidateRepositories and its database query.
			var result = base.CreateRepositoryContext().WithRepositories(Repositories);

			return result;
		}

		#endregion

		#region --- Report state processing:

		/// <summary>
		/// Writing always starts a report, while Reading or Initial start one only if the stream
		/// was modified. The report task is started before the state becomes Reporting. While
		/// already Reporting, a new request just joins the waiters. Any request that was not
		/// queued, because of another state, an exception or a refused enqueue, is completed at
		/// once with the captured error or with null.
		/// </summary>
		void ProcessReport(ReportEvent e)
		{
			bool queued = false;
			Exception localerror = null;

			try
			{
				if (State is Writing || ((State is Reading || State is Initial) && WasModified))
				{
					Parent.ReportStream(this).ContinueWith(ReportComplete);
					queued = _reportwaiters.Enqueue(e);
					SetState(new Reporting());
				}
				else if (State is Reporting)
				{
					queued = _reportwaiters.Enqueue(e);
				}
				else
				{
					Warning(true, "W4920-05: report was not used in state [{0}].", State);
				}
			}
			catch (Exception x)
			{
				localerror = x;
			}
			if (!queued)
			{
				e.Complete(localerror);
			}
		}
		/// <summary>
		/// Runs as the task continuation. task.Exception is an AggregateException. The result goes
		/// back through QueueEvent on the deferred worker, so the state change happens in the
		/// stream's own event processing.
		/// </summary>
		void ReportComplete(Task<IStreamLocator> task)
		{
			ReportCompletedEvent e;
			var error = task.Exception;

			if (error != null)
			{
				e = new ReportCompletedEvent(error);
			}
			else
			{
				e = new ReportCompletedEvent(task.Result);
			}
			DeferredCompletionWorker.Instance.QueueWork(() => QueueEvent(e));
		}
		/// <summary>
		/// Acts only in Reporting. It applies the new locator or logs the failure. It then detaches
		/// all waiters and completes them together with the same error on the deferred worker.
		/// Finally it finishes a pending disposal or returns to Reading. In any other state the
		/// event is reported as unhandled.
		/// </summary>
		void ProcessReportCompleted(ReportCompletedEvent e)
		{
			if (State is Reporting)
			{
				if (e.Error == null)
				{
					ReportStreamLocator(e.Locator);
				}
				else
				{
					Warning(true, "W4929-05: DORLERIA stream report failed: " + e.Error.Message, e.Error);
				}
				var waiters = _reportwaiters.Detach();
				DeferredCompletionWorker.Instance.QueueWork(() => waiters.Complete(e.Error));

				if (_wasdisposed)
				{
					base.Dispose(true);
				}
				else
				{
					SetState(new Reading());
				}
			}
			else
			{
				this.ReportUnhandledEvent(e);
			}
		}

		/// <summary>
		/// Set by Dispose and read when a report finishes, to choose between final disposal and
		/// going back to Reading.
		/// </summary>
		bool _wasdisposed;
        /// <summary>
        /// Holds Flush and Dispose requests that are waiting for the report currently running.
        /// </summary>
        readonly WaitableEventQueue<ReportEvent> _reportwaiters;

        class Reporting : StatefulStream.StateBase
        {
            public Reporting()
            {
            }
        }

        /// <summary>
        /// ID numbers the request for tracing. Disposing is true when the request comes from
        /// Dispose and false when it comes from either Flush method.
        /// </summary>
        class ReportEvent : WaitableEventTask<int>
        {
            public int ID { get; }
            public bool Disposing { get; }
            public ReportEvent(bool disposing)
            {
                ID = ObjectNumberFactory.GetNextID();
                Disposing = disposing;
            }
            public override string ToString() => $"{GetType().Name}({ID}, {Disposing})";
        }

        /// <summary>
        /// Each constructor sets only one of the two values: Error or Locator.
        /// </summary>
        class ReportCompletedEvent : StatefulStream.EventBase
        {
            public Exception Error { get; }
            public IStreamLocator Locator { get; }
            public ReportCompletedEvent(Exception error)
            {
                Error = error;
            }
            public ReportCompletedEvent(IStreamLocator locator)
            {
                Locator = locator;
            }
        }

		#endregion
	}
}
