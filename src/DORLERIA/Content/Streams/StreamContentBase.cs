/*
 * Supplies the common identity, pinning and content retrieval for stream content. Each instance
 * gets a process-wide ID from an atomic static seed, so the first instance gets ID 1. Pins are a
 * set of requestor objects guarded by a lock on that set; when the last pin goes, OnPinReleased
 * lets subclasses release resources. By default the digest is OriginalDigest, and content comes
 * from the attached ContentSource.
 */
using DORLERIA.Interfaces;
using Common;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace DORLERIA.Content.Streams
{
    public abstract class StreamContentBase : IStreamContent
    {
        public abstract byte[] OriginalDigest { get; }
        public abstract long? FileSize { get; }
        public abstract string Source { get; }

        object _selectedrepository; readonly HashSet<object> _pinners;
        static long _seed;

        public long ID { get; }
        public byte[] TransferDigest => null;
        public virtual bool IsAggregated => false;
        public virtual bool IsDynamic => false;
        public virtual object SelectedRepository => _selectedrepository;
        public IDynamicContentSource ContentSource { get; protected set; }
        public int PinCount => _pinners.Count;
        public StreamContentBase() { ID = Interlocked.Increment(ref _seed); this._pinners = new HashSet<object>(); }
        //
        protected virtual bool Verbose => false;
        /// <summary>
        /// Trace calls take effect only in builds that define DEBUG, and even then only when
        /// Verbose is true.
        /// </summary>
        [Conditional("DEBUG")] protected void Trace(string message) { if (Verbose) Log.CreateDebug().WithHeader("[{0,-30}] {1}", this, message).WithStackTrace().Submit(); }
        protected void Warning(bool condition, string message) { if (condition) Log.Create(LogSeverity.Warning).WithHeader("[{0,-30}] {1}", this, message).WithStackTrace().Submit(); }

        /// <summary>
        /// Denote selected repository.
        /// </summary>
        /// <param name="argument">
        /// For cube repositories.
        /// <see cref="T:Cube.Repositories" />; 
        /// For rRepositories, <see cref="T: IReplicationRepository" />
        /// </param>
        public virtual void SetSelectedRepository(object argument) { this._selectedrepository = argument; }

        public virtual byte[] CalculateDigest() { return OriginalDigest; }

        public virtual bool Pin(object requestor)
        {
            requestor = requestor ?? throw new ArgumentNullException();
            // Pinning twice with the same requestor returns false and leaves the count unchanged.
            bool b; lock (this._pinners) { b = this._pinners.Add(requestor); if (b) Trace("pinned by [" + requestor + "]"); }
            return b;
        }

        public virtual bool UnPin(object requestor)
        {
            bool bf; bool roae = false; requestor = requestor ?? throw new ArgumentNullException();
            // OnPinReleased fires only when this call removed the final pin, and it runs after the
            // lock is released; unpinning an unknown requestor returns false.
            lock (this._pinners) { bf = this._pinners.Remove(requestor); if (bf) Trace("released by [" + requestor + "]"); if (bf && this._pinners.Count == 0) roae = true; }
            if (roae) OnPinReleased();
            return bf;
        }

        public virtual Stream GetContent()
        {
            Stream s;
            // Without a ContentSource, this throws NotSupportedException E4835-10.
            if (ContentSource is IDynamicContentSource source)
            {
                s = source.OpenContent(this);
            }
            else throw new NotSupportedException($"E4835-10: unable to retrieve content from [{this}], no content-source available.");
            return s;
        }
        protected virtual void OnPinReleased() => Trace("pin released.");
    }
}
