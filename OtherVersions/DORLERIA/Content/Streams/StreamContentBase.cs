/*
 * Shared base for stream contents. It gives each instance an ID from a process-wide counter, a
 * selected-repository slot, and a pin set that records which objects hold the content. Pin and
 * UnPin add and remove requestors under a lock; when the last pinner leaves, OnPinReleased runs
 * after the lock is released so that subclasses can react. GetContent opens the stream through
 * ContentSource, or throws if there is none.
 */
using DORLERIA.Interfaces;
using Common;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace DORLERIA.Content.Streams;

public abstract class StreamContentBase : IStreamContent
{
    /// <summary>
    /// Incremented atomically, so IDs are unique across threads and the first ID is 1.
    /// </summary>
    private static long _seed;
    private object _selectedrepository;
    /// <summary>
    /// A set, so pinning twice with the same requestor counts once and one UnPin removes it; it
    /// also serves as the lock object for pin changes.
    /// </summary>
    private readonly HashSet<object> _pinners;

    public abstract byte[] OriginalDigest { get; }
    public abstract long? FileSize { get; }
    public abstract string Source { get; }

    public long ID { get; }
    public IDynamicContentSource? ContentSource { get; protected set; }
    public byte[]? TransferDigest => null;
    public virtual bool IsAggregated => false;
    public virtual bool IsDynamic => false;
    public virtual Object SelectedRepository => _selectedrepository;
    public int PinCount => _pinners.Count;

    public StreamContentBase() 
    { 
        ID = Interlocked.Increment(ref _seed);
        _pinners = new HashSet<object>();
    }

    protected virtual bool Verbose => false;

    /// <summary>
    /// Calls are dropped unless the calling code is built with DEBUG. Even then it logs only when
    /// Verbose is true, which needs a subclass override.
    /// </summary>
    [Conditional("DEBUG")]
    protected void Trace(string message)
    {
        if (this.Verbose)
        {
            Log.CreateDebug()
               .WithHeader("[{0,-30}] {1}", this, message)
               .WithStackTrace()
               .Submit();
        }
    }

    protected void Warning(bool condition, string message)
    {
        if (condition)
        {
            Log.Create(Common.LogSeverity.Warning)
              .WithHeader("[{0,-30}] {1}", this, message)
              .WithStackTrace()
              .Submit();
        }
    }

    public virtual void SetSelectedRepository(Object argument)
    {
        this._selectedrepository = argument;
    }

    public virtual byte[] CalculateDigest() => this.OriginalDigest;

    /// <summary>
    /// Returns true only when the requestor was not already pinning.
    /// </summary>
    public virtual bool Pin(Object requestor)
    {
        requestor = requestor ?? throw new ArgumentNullException();

        bool result;
        lock (_pinners)
        {
            result = _pinners.Add(requestor);
            if (result)
            {
                this.Trace("pinned by [" + requestor + "]");
            }
        }

        return result;
    }

    /// <summary>
    /// Example: pinned by A and B; UnPin(A) returns true and leaves one pinner; UnPin(B) returns
    /// true and runs OnPinReleased; a second UnPin(B) returns false and runs nothing.
    /// </summary>
    public virtual bool UnPin(Object requestor)
    {
        bool result;
        bool isreleased = false;
        requestor = requestor ?? throw new ArgumentNullException();

        lock (_pinners)
        {
            result = _pinners.Remove(requestor);
            if (result)
            {
                this.Trace("released by [" + requestor + "]");
            }

            if (result && _pinners.Count == 0)
            {
                isreleased = true;
            }
        }

        if (isreleased)
        {
            this.OnPinReleased();
        }

        return result;
    }

    /// <summary>
    /// Without a content source this throws NotSupportedException rather than returning null.
    /// </summary>
    public virtual Stream GetContent()
    {
        if (this.ContentSource is IDynamicContentSource source)
        {
            return source.OpenContent(this);
        }
        else
        {
            throw new NotSupportedException("E4835-10: unable to retrieve content from [" + this +
                "], no content-source available.");
        }
    }

    protected virtual void OnPinReleased()
    {
        this.Trace("pin released.");
    }
}
