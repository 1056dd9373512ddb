namespace QUASADEX.Handles
{
	using System;

	using Common;

	using QUASADEX.Exceptions;
	using QUASADEX.Interfaces;

	/// <summary>
	/// Provides tracking a reference count in shared handle implementations.
	/// </summary>
	public class HandleReferences
	{
		private object _lockobj = new object();
		private volatile int _refcount;
		private volatile bool _closed;

		/// <summary>
		/// The number of accesses to the referenced resource.
		/// </summary>
		public int Count => _refcount;

		/// <summary>
		/// The target associated with the handle.
		/// </summary>
		protected IHandle Parent { get; }

		/// <summary>
		/// Indicates that all references to the referenced resource have been released.
		/// </summary>
		public bool IsClosed => _closed;

		/// <summary>
		/// Initializes a new instance.
		/// </summary>
		/// <param name="handle">The handle that contains the HandleReferences helper instance.</param>
		public HandleReferences(IHandle handle)
		{
			// The owning handle is required because Close reads Parent.Target when it logs an
			// over-release.
			Parent = handle ?? throw new ArgumentNullException();

			// The creator holds the first reference, so a single Close without any AddRef releases
			// the resource.
			_refcount = 1;
		}

		/// <summary>
		/// Increments the reference account for the referenced resource.
		/// </summary>
		public void AddRef()
		{
			// The closed check and the increment share the lock with Close, so no reference can be
			// added after Close has reported that the resource should be disposed.
			lock (_lockobj)
			{
				if (_closed)
				{
					throw new HandleClosedException($"E2136-02: attempt to reference a closed handle [{Parent?.ToString()}].");
				}

				_refcount++;
			}
		}

		/// <summary>
		/// Decrements the reference account for the referenced resource.
		/// </summary>
		/// <returns>Indicates that the referenced resource should be disposed.</returns>
		public bool Close()
		{
			var result = false;

			lock (_lockobj)
			{
				// Extra releases are logged instead of thrown and never push the count below zero.
				if (_refcount > 0)
				{
					_refcount--;
				}
				else
				{
					Log.CreateWarning()
						.WithSeverity(Parent.Target.IsTerminated ? LogSeverity.Notice : LogSeverity.Debug)
						.WithHeader($"R2929-05: handle [{Parent?.ToString()}]" + ((Parent as IObjectWithURI) is IObjectWithURI o ? " " + o.URI.Quote() : "") + " was released too often:")
						.WithData(Log.GetStackTrace())
						.Submit();
				}

				// Only the call that brings the count to zero returns true, so the resource is
				// disposed once even if Close keeps being called.
				if (_refcount == 0 && !_closed)
				{
					_closed = true;
					result = true;
				}
			}

			return result;
		}
	}
}
