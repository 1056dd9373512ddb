using System;
using Common;
using System.Diagnostics;

namespace DORLERIA.Streams.Abstract
{
	using Configuration;
	using Diagnostics;
	using Repositories;
    using Exceptions;

    /// <summary>
    /// Defines an abstract base for repository I/O with common diagnostics and
    /// access to the repository manager.
    /// </summary>
    public abstract class RepositoryIoBase
	{
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="RepositoryIoBase"/> class.
		/// </summary>
		public RepositoryIoBase()
		{
		}
		#endregion

		#region Properties

		protected virtual Boolean Verbose => false; 
		/// <summary>
		/// Unlike Verbose, this reads the global repository I/O trace flag, so subclasses get I/O
		/// tracing without overriding.
		/// </summary>
		protected virtual Boolean ShowIO => ClassTrace.IsTraceEnabled(typeof(DORLERIA.Diagnostics.DORLERIARepositoryIOTraceFlag));
		protected virtual Boolean ShowRemoteIO => true;

		protected IRepositoryManager Manager => RepositoryManager.Instance;
		#endregion

		#region Methods

		public override String ToString() => GetType().Name;

		/// <summary>
		/// Outputs a diagnostic message if the supplied condition is satisfied.
		/// </summary>
		[Conditional("DEBUG")]
		protected void Trace(Boolean condition , LogSeverity severity , String message , params Object[] data)
		{
			if (condition)
			{
				Log.Create(severity).WithHeader("[{0,-30}] {1}" , this , message).WithData(data).Submit();
			}
		}

		/// <summary>
		/// Outputs a diagnostic message if the supplied condition is satisfied.
		/// </summary>
		[Conditional("DEBUG")]
		protected void Trace(Boolean condition , String message , params Object[] data)
		{
			if (condition)
			{
				Trace(condition , LogSeverity.Verbose , message , data);
			}
		}

		/// <summary>
		/// Produce a nonfatal diagnostic message if the condition is satisfied.
		/// </summary>
		protected void Warning(Boolean condition, String message, params Object[] data)
		{
			if (condition)
			{
				Log.Create(LogSeverity.Warning).WithHeader("[{0,-30}] {1}", this, message).WithData(data).Submit();
			}
		}

		/// <summary>
		/// Throws an exception if the condition is not met.
		/// </summary>
		protected void Check(Boolean condition, String message = null)
		{
			if (!condition)
			{
				throw new ApplicationException(message ?? "M4257-01: repository stream check error.");
			}
		}
		#endregion
	}
}
