/*
 * Base for proxied sessions. Each session gets a process-wide id, keeps its listener and client
 * endpoint, and records the time of its last I/O so the proxy's periodic sweep can expire it.
 * Subclasses move the data in Read and Write and release resources in OnClosing, which Close
 * calls. Terminate does not close anything itself; it asks the proxy to remove the session and
 * close it.
 */
using Common;
using System;
using System.Diagnostics;
using System.Net;
using System.Threading;

namespace Communication.Server.FrontendProxy.Abstract
{
    /// <summary>
    /// Defines a generic session.
    /// </summary>
    public abstract class Session
    {
        /// <summary>
        /// Shared by all sessions. Interlocked.Increment keeps ids unique even when sessions are
        /// created on different accept threads; the first id is 1.
        /// </summary>
        private static int _seed;
        private int _id;

        protected Session(Listener parent, System.Net.EndPoint client)
        {
            _id = Interlocked.Increment(ref _seed);
            Parent = parent;
            OriginalRequestor = (IPEndPoint)client;
            Trace($"created [{OriginalRequestor}], timeout {Parent.IdleTimeout:0.000}s.");
        }

        /// <summary>
        /// Gets a value indicating whether to write to trace file.
        /// </summary>
        protected virtual bool Verbose { get { return false; } }
        protected virtual bool ShowIO { get { return false; } }
        protected virtual bool ShowWarnings { get { return true; } }

        public abstract void Forward(ForwardBuffer fbuffer);

        public abstract void Write(BufferDirection which);

        public abstract void Read(BufferDirection which);

        /// <summary>
        /// Get endpoint reference fo original requestor.
        /// </summary>
        public IPEndPoint OriginalRequestor { get; }

        public Listener Parent { get; }

        public DateTime LastIO { get; private set; }

        /// <summary>
        /// LastIO stays at DateTime.MinValue until the first UpdateLastIO, so the session counts as
        /// expired until then. Otherwise, with a 10 s timeout and last I/O at 12:00:00, it expires
        /// once UtcNow passes 12:00:10.
        /// </summary>
        public bool IsExpired { get { return LastIO.AddSeconds(Parent.IdleTimeout) < DateTime.UtcNow; } }

        public override string ToString()
        {
            return $"{GetType().Name}({_id})";
        }

        /// <summary>
        /// Because of Conditional, non-DEBUG builds drop every call to Trace and TraceIO, and their
        /// argument strings are never built.
        /// </summary>
        [Conditional("DEBUG")]
        protected void Trace(string message)
        {
            if (Verbose) Log.Debug("[{0,-30}] {1}", this, message);
        }

        [Conditional("DEBUG")]
        protected void TraceIO(string message)
        {
            if (ShowIO) Log.Debug("[{0,-30}] {1}", this, message);
        }

        protected void Warning(string message)
        {
            if (ShowWarnings) Log.Warning("[{0,-30}] {1}", this, message);
        }

        public void Close()
        {
            OnClosing();
        }

        protected void UpdateLastIO()
        {
            LastIO = DateTime.UtcNow;
        }

        protected void Terminate(string reason, Exception error = null)
        {
            Trace($"terminate, reason: {reason}");
            Parent.Parent.TerminateSession(this, reason, error);
        }

        protected virtual void OnClosing()
        {
        }
    }
}
