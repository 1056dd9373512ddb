/*
 * In-memory, content-addressed stream store keyed by digest arrays that ByteArrayComparer compares
 * by value. Put copies the input into memory, wraps it in pinned dynamic content, computes the
 * digest, and SetStream adds the entry under the lock only if that digest is absent. Head, Get,
 * GetStreamLength and GetStreamDigests read the map under the same lock. Purge and Dispose both
 * call DiscardAll, which empties the map under the lock and then disposes the removed entries,
 * unpinning their content. PrivateBytes grows with every Put and never falls; TotalBytes counts
 * stored entries and drops when they are discarded.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Common;
using DORLERIA.Streams;
using DORLERIA.Streams.Abstract;
using DORLERIA.Streams.Caching;
using DORLERIA.Content;

namespace DORLERIA.Repositories
{
    public class VolatileStreamRepository : IStreamRepository, IStreamRepositoryStreamInfo, IStreamRepositoryEnumerable
    {
        #region Fields
        private readonly Dictionary<byte[], StreamEntry> _map;
        private object _lockobj = new object();
        private long _privatebytes;
        private long _totalbytes;
        /// <summary>
        /// Each instance takes the next number from the shared static seed through Interlocked;
        /// that number appears in Location and ToString.
        /// </summary>
        private readonly int _index = Interlocked.Increment(ref _seed);
        private static int _seed;
        #endregion

        #region Construction
        public VolatileStreamRepository()
        {
            _map = new Dictionary<byte[], StreamEntry>(new ByteArrayComparer());
        }

        public virtual string Location => "dorleria:volatile:" + _index.ToString();

        public override string ToString() => GetType().Name + "(" + _index.ToString() + ")";
        #endregion
        #region Trace
        /// <summary>
        /// Calls to this method are compiled in only when the VERBOSE symbol is defined.
        /// </summary>
        [Conditional("VERBOSE")]
        private void Trace(string format, params object[] args)
        {
            Log.Debug($"[{this}] " + format, args);
        }

        [Conditional("VERBOSE")]
        private void TraceUtilization()
        {
            // Byte counts are divided by 1,000,000, so the logged figures are decimal megabytes.
            Log.CreateDebug().WithSeverity(LogSeverity.Verbose).WithHeader("R3155-06: VSR [{0}] status {1:0.000000} {2:0.0000000}", this, (1.0 * _totalbytes / (1000 * 1000)), (1.0 * _privatebytes / (1000 * 1000))).Submit();
        }
        #endregion

        #region Properties
        public int NumberOfEntries => _map.Count;

        public virtual long PrivateBytes => _privatebytes;

        public virtual long TotalBytes => _totalbytes;
        #endregion

        #region IStreamRepository Members

        public virtual bool Head(byte[] digest, object p = null)
        {
            bool result;
            lock (_lockobj)
            {
                result = _map.ContainsKey(digest);
            }
            return result;
        }

        public virtual Stream Get(byte[] digest, object p = null)
        {
            // Any non-null parameter is rejected; only the plain digest lookup is supported.
            if (p != null)
            {
                throw new ArgumentException("E2465-13: volatile stream repository does not support GET parameter [" + p?.ToString() + "].");
            }
            Stream result;
            lock (_lockobj)
            {
                // An unknown digest returns null rather than throwing.
                if (_map.TryGetValue(digest, out StreamEntry entry))
                {
                    result = entry.GetStream();
                }
                else
                {
                    result = null;
                }
            }
            return result;
        }

        public virtual byte[] Put(Stream stream, object p = null)
        {
            var source = new MemoryStream();

            // The copy starts at the input's current position; the memory copy is then rewound so
            // the digest covers all copied bytes.
            stream.CopyTo(source);
            source.Position = 0;
            // Counted for every Put, even when the digest is already stored and SetStream ignores
            // the new entry.
            _privatebytes += source.Length;
            byte[] digest;
            StreamEntry entry;

            IDynamicStreamContent ncontent = new AdHocStreamContent(source);

            // Constructing the entry pins the content, and disposing the entry unpins it.
            entry = new DynamicStreamContentEntry(ncontent);
            digest = ncontent.CalculateDigest();

            SetStream(digest, entry);
            return digest;
        }

        public virtual long GetStreamLength(byte[] digest)
        {
            // Returns -1 for a digest that is not stored.
            long result = -1L;
            lock (_lockobj)
            {
                if (_map.TryGetValue(digest, out StreamEntry entry))
                {
                    result = entry.ContentLength;
                }
            }
            return result;
        }
        #endregion

        #region IStreamRepositoryEnumerable

        /// <summary>
        /// Deletes all repository content.
        /// </summary>
        public void Purge()
        {
            DiscardAll();
        }

        public IEnumerable<byte[]> GetStreamDigests()
        {
            lock (_lockobj)
            {
                // The keys are copied under the lock, so callers enumerate a snapshot that later
                // changes do not affect.
                return _map.Keys.ToList();
            }
        }
        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            DiscardAll();
        }
        #endregion
        #region Protected and internal members

        protected void SetStream(byte[] digest, StreamEntry entry)
        {
            lock (_lockobj)
            {
                // The first entry stored for a digest wins, and TotalBytes grows only when an
                // entry is actually added.
                if (!_map.ContainsKey(digest))
                {
                    _map.Add(digest, entry);
                    _totalbytes += entry.ContentLength;
                }
            }
        }

        private void DiscardAll()
        {
            IEnumerable<StreamEntry> values;

            lock (_lockobj)
            {
                // Entries are copied and removed under the lock, and their disposal runs after the
                // lock is released.
                values = _map.Values.ToList();
                _totalbytes -= values.Sum(e => e.ContentLength);
                _map.Clear();
            }
            foreach (var entry in values)
            {
                entry.Dispose();
            }
        }
        #endregion

        #region class StreamEntry

        protected abstract class StreamEntry : IDisposable
        {
            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            protected virtual void Dispose(bool disposing) { }

            public abstract long ContentLength { get; }

            public abstract Stream GetStream();
        }

        protected class MultiplexSourceEntry : StreamEntry
        {
            public MultiplexSourceEntry(long contentlength, IMultiplexStreamSource source)
            {
                this.Source = source;
                this.ContentLength = contentlength;
            }

            protected IMultiplexStreamSource Source { get; }

            public override long ContentLength { get; }

            /// <summary>
            /// Each call creates a new MultiplexReadStream over the same shared source.
            /// </summary>
            public override Stream GetStream() => new MultiplexReadStream(Source);
        }

        protected class DynamicStreamContentEntry : StreamEntry
        {
            public DynamicStreamContentEntry(IDynamicStreamContent mux)
            {
                Source = mux;
                Source.Pin(this);
            }

            protected IDynamicStreamContent Source { get; }

            /// <summary>
            /// A missing FileSize counts as zero bytes.
            /// </summary>
            public override long ContentLength => Source.FileSize.GetValueOrDefault();

            public override Stream GetStream() => Source.GetContent();

            protected override void Dispose(bool disposing)
            {
                Source.UnPin(this);
                base.Dispose(disposing);
            }
        }

        protected sealed class DefaultStreamEntry : DynamicStreamContentEntry
        {
            public DefaultStreamEntry(Stream source)
                : base(new AdHocStreamContent(source))
            {
                // This entry reports the source stream's length at construction instead of the
                // content's FileSize.
                this.ContentLength = source.Length;
            }

            public override long ContentLength { get; }

            public override string ToString()
            {
                return GetType().Name + "(" + Source?.ToString() + ")";
            }
        }
        #endregion
    }
}
