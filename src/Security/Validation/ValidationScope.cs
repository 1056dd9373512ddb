/*
 * Keeps a per-thread chain of nested validation scopes. Constructing a scope makes it current and
 * links the previous one, and disposing restores that previous scope. TriggerUntrustedKeyEvent
 * raises ValidateUntrustedKey on the current scope, then on each enclosing scope in turn until a
 * handler sets AllowTrust.
 */
using System;
using System.Threading;
namespace Security.Validation
{
    public class ValidationScope: IDisposable
    {
        public static ValidationScope Current {  get { return _current.Value; } }

        private ValidationScope _previous;

        public event ValidationEventHandler ValidateUntrustedKey;

        public ValidationScope()
        {
            _previous = _current.Value;
            _current.Value = this;
        }

        public void Dispose()
        {
            Dispose( true );
            GC.SuppressFinalize( this );
        }

        private bool _disposed;

        protected virtual void Dispose( bool disposing )
        {
            if( !_disposed )
            {
                _disposed = true;
                // Restores the scope saved at construction. Scopes must be disposed in reverse
                // order of creation, or an outer dispose can reinstate an inner scope that is
                // already disposed.
                _current.Value = _previous;
            }
        }

        internal static void TriggerUntrustedKeyEvent( ValidationEventArgs e )
        {
            if( Current != null )
            {
                Current.DispatchUntrustedKeyEvent( e );
            }
        }

        private void DispatchUntrustedKeyEvent( ValidationEventArgs e )
        {
            if( ValidateUntrustedKey != null )
            {
                ValidateUntrustedKey( this, e );
            }
            // Moves outward only while trust is still refused. A handler that sets AllowTrust
            // stops propagation to the enclosing scopes.
            if( !e.AllowTrust && _previous != null )
            {
                _previous.DispatchUntrustedKeyEvent( e );
            }
        }

        /// <summary>
        /// ThreadLocal keeps each thread's chain separate, so a scope opened on one thread never
        /// receives events from another.
        /// </summary>
        private static ThreadLocal<ValidationScope> _current = new ThreadLocal<ValidationScope>();
    }
}
