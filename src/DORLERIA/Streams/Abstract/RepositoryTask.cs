using System;
using System.Threading.Tasks;
using System.Diagnostics;
using Common;

namespace DORLERIA.Streams.Abstract
{
	using DORLERIA.Diagnostics;
	using IO;
	using Repositories;

	#region RepositoryTask<R>

	/// <summary>
	/// This class defines an I/O task that will act upon a local
	/// or remote repository. This class is the base class for all
	/// repository tasks.
	/// This class is not thread safe.
	/// </summary>
	public abstract class RepositoryTask<R> : IIoDispatcherTask, IDisposable where R : new()
	{
		#region Constructors

		public RepositoryTask()
		{
			/// Tasks are all given a unique identifier to assist tracking in the logging stream.
			ID = ObjectIDFactory.Allocate();
			// Passing this as the state lets a continuation recover the originating task from
			// Task.AsyncState.
			CompletionSource = new TaskCompletionSource<R>(this);
			Result = new R();
		}
		#endregion

		#region Properties

		/// <summary>
		/// Resolved on each call, so changing the trace flag takes effect for tasks already
		/// created.
		/// </summary>
		protected virtual Boolean Verbose => ClassTrace.IsTraceEnabled(typeof(DORLERIARepositoryTaskVerboseTraceFlag));

		/// <summary>
		/// Holds the public I/O context - if any - reflects information that is made available to
		/// the outside.
		/// </summary>
		public IoContext CIO { get;set; }

		/// <summary>
		/// Error terminator for the task. This will be non-null if the task failed to
		/// complete successfully or was cancelled.
		/// </summary>
		public Exception Error { get; protected set; }

		public R Result { get; protected set; }

		public Int32 ID { get; }

		/// <summary>
		/// Returns true if this task was initiated but did not complete synchronously.
		/// </summary>
		public Boolean WasDispatched { get; set; }

		public virtual Boolean IsIO => false;
		protected virtual Boolean ShowIO { get { return ClassTrace.IsTraceEnabled(typeof(DORLERIARepositoryIOTraceFlag)); } }
		protected virtual Boolean ShowWarnings { get { return Verbose || ClassTrace.IsTraceEnabled(typeof(DORLERIAWarningsTraceFlag)); } }

		/// <summary>
		/// Returns the completion source for streaming I/O tasks. The completion source is associated
		/// with the dispatcher to complete the task.
		/// </summary>
		protected TaskCompletionSource<R> CompletionSource { get; }

		protected RepositoryManager Manager => RepositoryManager.Instance;
		#endregion

		#region Methods

		/// <summary>
		/// Example: a class named ReadBlockTask with ID 42 prints as "ReadBlock(42)".
		/// </summary>
		public override String ToString() => GetType().Name.TrimSuffix("Task") + "(" + ID + ")";

		/// <summary>
		/// Provides access to diagnostics.
		/// </summary>
		public virtual String ToDebugString(Int32 depth = 0) => new String(' ', depth) + ToString();

		/// <summary>
		/// Outputs a diagnostic message if the supplied condition is satisfied.
		/// </summary>
		[Conditional("DEBUG")]
		protected void Trace(Boolean condition, String message, params Object[] data)
		{
			if (condition)
			{
				Trace(condition, LogSeverity.Debug, message, data);
			}
		}

		/// <summary>
		/// Outputs a diagnostic message if the supplied condition is satisfied.
		/// </summary>
		[Conditional("DEBUG")]
		protected void Trace(Boolean condition, LogSeverity severity, String message, params Object[] data)
		{
			if (condition)
			{
				Log.Create(severity).WithHeader("[{0,-30}] {1}", this, message).WithData(data).Submit();
			}
		}

		protected void Warning(Boolean condition, String message, params Object[] data)
		{
			if (condition)
			{
				Log.CreateWarning().WithHeader("[{0,-30}] {1}", this, message).WithData(data).Submit();
			}
		}

		/// <summary>
		/// Throws an exception if the supplied condition is not satisfied.
		/// </summary>
		protected void Check(Boolean condition, String message = null)
		{
			if (!condition)
			{
				throw new ApplicationException(message ?? "M4293-05: repository task check error.");
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(Boolean disposing)
		{
		}

		/// <summary>
		/// The task is taken before OnStart so the caller gets it even if the dispatcher finishes
		/// the work during OnStart.
		/// </summary>
		public Task<R> Start()
		{
			var source = CompletionSource.Task;
			OnStart();
			return source;
		}

		public virtual void Begin()
		{
		}

		/// <summary>
		/// Must be called once: a second call makes SetResult or SetException throw
		/// InvalidOperationException.
		/// </summary>
		public virtual void SetComplete(Exception error = null)
		{
			Error = error;

			// Only dispatched tasks are returned to the dispatcher; tasks that finished
			// synchronously skip this.
			if (WasDispatched)
			{
				Manager.IoDispatcher.Complete(this);
			}

			if (CIO != null)
			{
				CIO.ReportTask(this , error);
			}

			// A null error completes the task with Result; any other value faults it with that
			// exception.
			if (error == null)
			{
				CompletionSource.SetResult(Result);
			}
			else
			{
				Warning(Verbose , "W4302-25: DORLERIA repository task [" + this + "] failed: " + error.PruneToSignificant().Message, error);
				CompletionSource.SetException(error);
			}
		}

		protected virtual void OnStart() => Manager.IoDispatcher.Start(this);
		#endregion
	}
	#endregion
}
