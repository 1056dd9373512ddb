/*
 * Hands out the object behind one named repository property, either by calling its async getter on
 * every request or, for shared properties, by caching one lazily started getter task per user and
 * repository location. GetInstance builds the cache key, creates a CacheEntry under the dictionary
 * lock when none exists, and then reads that entry's lazy task. Clear empties the cache and passes
 * the removed entries to a disposal context, and each entry then disposes only a result that
 * finished without fault. All callers with the same key share one task, so a faulted getter stays
 * cached and returns the same fault until Clear runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Common;

namespace DORLERIA.Repositories
{
    using global::Security.Context;

    /// <summary>
    /// Defines a repository property entry with lazy instantiation and caching.
    /// </summary>
    internal class PropertyEntry
    {
        #region Constructors

        /// <summary>
        /// The isshared flag is fixed here, and a non-shared entry never touches the cache.
        /// </summary>
        public PropertyEntry(Type type, String name , Func<IRepositoryLocator, ISecurityContext, Task<Object>> getter, Boolean isshared = false)
        {
            Type = type;
            Name = name;
            Getter = getter;
            IsShared = isshared;
            _cache = new Dictionary<String, CacheEntry>();
        }
        #endregion

        #region Properties

        /// <summary>
        /// Follows the manager's verbose flag so all property entries trace together.
        /// </summary>
        protected Boolean Verbose => RepositoryManager.Verbose;

        public Type Type { get; }
        public String Name { get; }
        protected Func<IRepositoryLocator, ISecurityContext, Task<Object>> Getter { get; }

        public Boolean IsShared { get; }
        #endregion

        #region Methods

        public override String ToString() => "RPE(" + (Name ?? this.Type.Name) + ")";

        private void Trace(Boolean condition, String message)
        {
            if (condition)
            {
                Log.CreateDebug().WithHeader("[{0,-30}] {1}", this, message).Submit();
            }
        }

        /// <summary>
        /// Returns the task without awaiting it, so callers await it and see any getter fault
        /// themselves.
        /// </summary>
        public Task<Object> GetInstance(IRepositoryLocator r, ISecurityContext s)
        {
            Task<Object> task;

            // Shared properties are cached per user and location; others call the getter every
            // time.
            if (IsShared)
            {
                CacheEntry entry;

                lock (_cache)
                {
                    var key = DeriveCacheKey(r, s);

                    if (!_cache.TryGetValue(key, out entry))
                    {
                        entry = new CacheEntry(this, r, s);
                        _cache.Add(key, entry);
                        Trace(Verbose, $"M4554-12: entry {key} created.");
                    }
                }

                // The lazy instance is read outside the lock, so a slow getter does not block
                // other keys.
                task = entry.Instance;
            }
            else
            {
                task = Getter(r, s);
            }

            return task;
        }

        /// <summary>
        /// After Clear, the next GetInstance call for any key creates a fresh entry and runs the
        /// getter again.
        /// </summary>
        public void Clear()
        {
            // Disposal happens when the using block ends, after the lock is released.
            using (var disposer = new DisposalContext(true))
            {
                lock (_cache)
                {
                    if (0 < _cache.Count)
                    {
                        disposer.AddDisposal(_cache.Values);
                        _cache.Clear();
                    }
                }
            }
        }

        /// <summary>
        /// Example: user "u1" at location "loc1" gives the key "u1@loc1". A null security context
        /// throws here, inside the lock.
        /// </summary>
        private String DeriveCacheKey(IRepositoryLocator r, ISecurityContext s) => s.UserName + "@" + r.Location;
        #endregion

        private class CacheEntry : IDisposable
        {
            #region Constructors

            public CacheEntry(PropertyEntry p, IRepositoryLocator r, ISecurityContext s)
            {
                Property = p;
                Repository = r;
                Security = s;
                // Lazy built from a delegate is thread-safe by default, so concurrent first reads
                // of Instance run the getter only once.
                _factory = new Lazy<Task<Object>>(CreateInstance);
            }
            #endregion

            #region Properties

            public IRepositoryLocator Repository { get; }

            public ISecurityContext Security { get; }

            public PropertyEntry Property { get; }

            public Task<Object> Instance => _factory.Value;
            #endregion

            #region Methods

            /// <summary>
            /// Runs with the user and locator captured when the entry was created, not those of
            /// later callers with the same key.
            /// </summary>
            private Task<Object> CreateInstance() => Property.Getter(Repository, Security);

            public void Dispose()
            {
                // Disposes only results that completed successfully; pending or faulted tasks are
                // left alone.
                if (_factory.IsValueCreated && _factory.Value.IsCompleted && !_factory.Value.IsFaulted 
                  && _factory.Value.Result is IDisposable disposable)
                {
                    disposable.Dispose();
                }
            }
            #endregion

            private readonly Lazy<Task<Object>> _factory;
        }

        /// <summary>
        /// Guarded by locking on the dictionary itself in both GetInstance and Clear.
        /// </summary>
        private readonly Dictionary<String, CacheEntry> _cache;
    }
}
