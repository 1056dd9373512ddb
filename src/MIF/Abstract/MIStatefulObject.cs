/*
 * Stateful base that adds logging helpers to StatefulObject. The constructor registers
 * ProcessError for ErrorEvent, so queued errors turn into warnings that name the current state.
 * Dispose queues a DisposeEvent rather than releasing anything inline.
 */
using Common;
using Common.Stateful;
using MIF.Diagnostics;
using System;
using static Common.Stateful.StatefulObject;

namespace MIF.Abstract
{
	public abstract class MIStatefulObject : StatefulObject
	{
		protected virtual bool Verbose => ClassTrace.IsTraceEnabled(typeof(MIComponentVerboseTraceFlag));

		public MIStatefulObject() : base()
		{
			this.AddHandler<ErrorEvent>(this.ProcessError);
		}
	
		protected void Trace(string message, params Object[] data) => base.Trace(this.Verbose, message, data);
		protected void Warning(string message, params object[] data)
		{
			Log.CreateWarning()
				.WithHeader("[{0,-30}] {1}",
					this, message
				)
				.WithData(data)
				.Submit();
		}
		/// <summary>
		/// A failed assertion is logged as an error with a stack trace and does not throw, so
		/// execution goes on past it.
		/// </summary>
		protected void Assert(bool condition,string message=null)
		{
			if(!condition)
			{
				Log.CreateError().WithHeader("E4094-03: ##### ASSERTION FAILED #####"+(message == null ? null : "\n"+message))
					.WithStackTrace()
					.Submit();
			}
		}

		/// <summary>
		/// The disposing flag is not consulted. Disposal becomes an event in the queue.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			this.QueueEvent(new DisposeEvent());
		}
		protected virtual void ProcessError(ErrorEvent e)
		{
			var ex = e.Error;
			// An error event with a null exception produces no warning.
			if(ex != null)
            {
				this.Warning($"W4094-02: MI error [{ex.GetType().Name}] in state [{this.State}]: {ex.Message}", ex);
			}
		}



		protected class ErrorEvent : EventBase
		{
			public Exception Error { get; }
			public ErrorEvent(Exception ex)
			{
				this.Error = ex;
			}
		}


		protected class DisposeEvent : EventBase
		{
			public DisposeEvent()
			{
			}
		}
	}
}
