using System;
using Common;

namespace BRIVOTEC.Network.Services.Resolver.Abstract
{
	/// <summary>
	/// A base class for asynchronously processed service resolver requests and their child requests.
	/// </summary>
	internal abstract class ResolverContext
	{
		/// <summary>
		/// Occurs when the context has been completed for the first time.
		/// </summary>
		public event EventHandler Completed;

		/// <summary>
		/// Gets the error if this context has failed.
		/// </summary>
		public Exception Error
		{
			get; protected set;
		}

		/// <summary>
		/// Gets the unique identifier of this context.
		/// </summary>
		public int ID
		{
			get;
		}

		/// <summary>
		/// Gets a value indicating whether this context and all its prerequisites are completed.
		/// </summary>
		public bool IsCompleted
		{
			get; private set;
		}

		/// <summary>
		/// Gets a value indicating whether this context was completed for a first time.
		/// </summary>
		protected bool IsContextCompleted
		{
			get; set;
		}

		/// <summary>
		/// Gets the parent context of this context.
		/// </summary>
		public ResolverContext Parent
		{
			get;
			internal set;
		}

		public ResolverContext(ResolverContext parent)
		{
			// Gives each context a distinct number for log output and ToString.
			ID		= ObjectNumberFactory.GetNextID();
			Parent	= parent;
		}

		/// <summary>
		/// Gets or sets a value indicating whether messages are issued to the log for debugging purposes
		/// </summary>
		public bool Verbose
		{
			get; set;
		}

		public override string ToString() => GetType().Name + "(" + ID + ")";

		protected void Trace(bool condition, LogSeverity severity, string message, params object[] data)
		{
			if (condition)
			{
				Log.Create(severity).WithHeader("[{0,-30}] {1}", this, message).WithData(data).Submit();
			}
		}

		/// <summary>
		/// Sets the parent context of this context.
		/// </summary>
		/// <param name="parent"></param>
		/// <returns></returns>
		public ResolverContext WithParent(ResolverContext parent)
		{
			Parent = parent;
			return this;
		}

		/// <summary>
		/// Sets the context completion status.
		/// </summary>
		/// <param name="error"></param>
		public void SetComplete(Exception error = null)
		{
			// Only the first error is kept; later calls cannot replace it.
			if (!IsContextCompleted)
			{
				Error				= Error ?? error;
				IsContextCompleted	= true;
			}
			if (!IsCompleted)
			{
				// A context marked done still stays incomplete while CheckCompleted says
				// prerequisites are open.
				IsCompleted = CheckCompleted();
				if (IsCompleted)
				{
					// The completion hook runs before Completed subscribers, so they see the final
					// Error.
					OnContextCompleted();
					Completed?.Invoke(this, null);
				}
				if (Parent != null)
				{
					// The parent is notified on every call while this context is incomplete, so it
					// can re-check its children.
					Parent.TryComplete();
				}
			}
		}

		/// <summary>
		/// Sets the completion status if all pre-requisits for completion are met.
		/// </summary>
		protected virtual void TryComplete()
		{
			if (CheckCompleted())
			{
				SetComplete();
			}
		}

		/// <summary>
		/// Checks if this context can be marked as completed.
		/// </summary>
		protected virtual bool CheckCompleted()
		{
			return IsContextCompleted;
		}

		/// <summary>
		/// Called after the context object has been completed for the first time and before events are dispatched.
		/// </summary>
		protected virtual void OnContextCompleted()
		{
		}
	}
}
