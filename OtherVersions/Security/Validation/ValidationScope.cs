/*
 * Keeps a per-thread chain of nested scopes: constructing one makes it the thread's current scope,
 * and disposing it restores the scope that was current before. TriggerUntrustedKeyEvent raises
 * ValidateUntrustedKey on the current scope, then on each earlier scope in turn while no handler
 * has set AllowTrust.
 */
using System;
using System.Threading;
using Common;
using Security.Certificates;

namespace Security.Validation
{
	public class ValidationScope : IDisposable
	{
		public static ValidationScope Current { get { return _current.Value; } }

		public event ValidationEventHandler ValidateUntrustedKey;

		public ValidationScope()
		{
			_previous = _current.Value;
			_current.Value = this;
		}

		public void Dispose()
		{
			this.Dispose(true);
			System.GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (!_disposed)
			{
				_current.Value = _previous;
				_disposed = true;
			}
		}

		internal static void TriggerUntrustedKeyEvent(ValidationEventArgs e)
		{
			if (Current != null)
				Current.DispatchUntrustedKeyEvent(e);
		}

		private void DispatchUntrustedKeyEvent(ValidationEventArgs e)
		{
			if (this.ValidateUntrustedKey != null)
				ValidateUntrustedKey(this, e);
			// The walk stops at the first scope whose handlers set AllowTrust, so outer scopes see
			// the event only when inner handlers leave trust unset.
			if (!e.AllowTrust && _previous != null)
				_previous.DispatchUntrustedKeyEvent(e);
		}

		private static ThreadLocal<ValidationScope> _current = new ThreadLocal<ValidationScope>();
		private bool _disposed;
		private ValidationScope _previous;
	}
}
