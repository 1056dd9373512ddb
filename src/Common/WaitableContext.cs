using System;
using System.Threading;

namespace Common
{
    /// <summary>
    /// Marks the current thread as one that may block on waitable events, or, through
    /// GetIsWorker, as a worker that must not. Disposing restores the previous context.
    /// </summary>
    public class WaitableContext : IDisposable
    {
        private static readonly ThreadLocal<WaitableContext> _current = new ThreadLocal<WaitableContext>();

        private readonly WaitableContext _previous;

        public bool IsWaitable { get; }

        public object Owner { get; }

        public WaitableContext(bool iswaitable, object owner)
        {
            IsWaitable = iswaitable;
            Owner = owner;
            _previous = _current.Value;
            _current.Value = this;
        }

        /// <summary>
        /// True when the current thread runs in a worker context.
        /// </summary>
        public static bool IsWorker => _current.Value?.GetIsWorker() ?? false;

        protected virtual bool GetIsWorker() => !IsWaitable;

        public void Dispose()
        {
            if (_current.Value == this)
                _current.Value = _previous;
        }
    }
}
