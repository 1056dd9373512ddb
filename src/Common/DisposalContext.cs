/*
 * Collects disposable objects for a scope tied to the current thread. Creating a context makes it
 * the thread's current one and remembers the previous one. Disposing it restores that previous
 * context and disposes everything collected, newest first. A non-isolated context passes each
 * object to the context it replaced instead of keeping it. Nesting holds only when contexts are
 * disposed in reverse order of creation on the creating thread, because Dispose writes the
 * previous context into the calling thread's slot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Common
{
    public class DisposalContext : IDisposable
    {
        private readonly int _id;

        private readonly Collections.OrderedSet<IDisposable> _disposelist;

        private readonly DisposalContext _previous;

        private readonly bool _isolated;

        private int _disposed;

        private static int _seed;

        private static readonly ThreadLocal<DisposalContext> _current = new ThreadLocal<DisposalContext>();

        public static bool HasCurrent => _current.Value != null;

        public int NumberOfObjects => _disposelist.Count;

        /// <summary>
        /// A copy taken at call time, so later additions or disposal do not change it.
        /// </summary>
        public IEnumerable<object> Items => _disposelist.ToList<object>();

        public static DisposalContext Current => _current.Value ?? throw new InvalidOperationException("E2157-06: disposal context is unavailable.");

        public DisposalContext(bool isolated = true)
        {
            _id = Interlocked.Increment(ref _seed);
            _disposelist = new Collections.OrderedSet<IDisposable>();
            _previous = _current.Value;
            _current.Value = this;
            _isolated = isolated;
            _disposed = 0;
        }

        public override string ToString() => GetType().Name + "(" + _id + ")";

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Objects that are not IDisposable are ignored.
        /// </summary>
        public void AddDisposal(object argument)
        {
            if (argument is IDisposable o)
            {
                AddToDispose(o);
            }
        }

        public void AddDisposal(IEnumerable<IDisposable> list)
        {
            foreach (var e in list) AddToDispose(e);
        }

        /// <summary>
        /// Hands the collected objects to the caller and empties the list, so this context will no
        /// longer dispose them.
        /// </summary>
        public IDisposable[] Detach()
        {
            var items = _disposelist.ToArray();
            _disposelist.Clear();
            return items;
        }

        /// <summary>
        /// The Interlocked counter lets only the first call do the work. Each failing Dispose is
        /// logged and the remaining items are still disposed. The final Clear drops anything added
        /// to the list while the items were being disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (1 == Interlocked.Increment(ref _disposed))
            {
                _current.Value = _previous;
                var l = _disposelist.ToList<IDisposable>();
                _disposelist.Clear();
                l.Reverse();
                foreach (var e in l)
                {
                    try
                    {
                        e.Dispose();
                    }
                    catch (Exception x)
                    {
                        Log.CreateWarning()
                            .WithHeader("E3184-13: [{0}] disposal of [{1}] failed:\n{2}", this, e, x.ToSummaryString())
                            .WithExceptionData(x)
                            .WithStackTrace()
                            .Submit();
                    }
                }
                _disposelist.Clear();
            }
        }

        /// <summary>
        /// Forwarding repeats up the chain until it reaches an isolated context or one with no
        /// predecessor, and that context keeps the object.
        /// </summary>
        private void AddToDispose(IDisposable o)
        {
            if (!_isolated && _previous != null)
            {
                _previous.AddToDispose(o);
            }
            else
            {
                _disposelist.Add(o);
            }
        }
    }
}
