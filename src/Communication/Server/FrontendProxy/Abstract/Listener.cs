using Common;
using System.Threading;

namespace Communication.Server.FrontendProxy.Abstract
{
    /// <summary>
    /// Defines tools for accepting sessions.
    /// </summary>
    public abstract class Listener
    {
        /// <summary>
        /// The first call to AllocatePort returns 23402, because the value is incremented before it
        /// is returned.
        /// </summary>
        private static int _nextport = 23401;

        private bool _isenabled;

        public Listener(IProxyCallback parent, object receiver)
        {
            IdleTimeout = DefaultIdleTimeout;
            Receiver = receiver;
            Parent = parent;
        }

        public const double MinimumIdleTimeout = 1.0;
        public const double DefaultIdleTimeout = 10.0;

        /// <summary>
        /// Gets listening endpoint descriptor.
        /// </summary>
        public object Receiver { get; }

        /// <summary>
        /// Gets forwarding destination endpoint descriptor.
        /// </summary>
        public object Destination { get; private set; }

        /// <summary>
        /// Gets a value that determines whether the listener is enabled.
        /// </summary>
        public bool Enabled { get { return _isenabled; } set { SetEnabled(value); } }

        /// <summary>
        /// Specify idle timeout when any session will be deleted.
        /// </summary>
        public double IdleTimeout { get; protected set; }

        /// <summary>
        /// Gets a parent for the listener.
        /// </summary>
        public IProxyCallback Parent { get; }

        protected void Trace(string message)
        {
            Log.Highlight("[{0,-30}] {1}", this, message);
        }

        protected void Warning(string message)
        {
            Log.Warning("[{0,-30}] {1}", this, message);
        }

        /// <summary>
        /// Setup the listener to forward requests to the given destination point.
        /// </summary>
        public virtual void SetDestination(object destination)
        {
            Destination = destination;
            OnDestinationChanged();
        }

        public void SetIdleTimeout(double timeout)
        {
            // Zero means no value was given, so the default of 10 seconds is used.
            timeout = 0.0 == timeout ? DefaultIdleTimeout : timeout;
            // Negative or small values are raised to 1 second, for example 0.2 becomes 1.0.
            timeout = timeout < MinimumIdleTimeout ? MinimumIdleTimeout : timeout;
            IdleTimeout = timeout;
        }

        public int AllocatePort()
        {
            // Interlocked keeps the ports unique across threads and all listeners, since the
            // counter is static.
            return Interlocked.Increment(ref _nextport);
        }

        protected virtual void OnDestinationChanged()
        {
        }

        protected virtual void OnEnabled()
        {
        }

        protected virtual void OnDisabled()
        {
        }

        private void SetEnabled(bool value)
        {
            // Setting the same value again does nothing, so OnEnabled runs once for each change.
            if (_isenabled != value)
            {
                _isenabled = value;
                if (_isenabled)
                {
                    OnEnabled();
                }
                else
                {
                    OnDisabled();
                }
            }
        }
    }
}
