 using Common;
using Common.Diagnostics;
using Common.Stateful;
using DORLERIA.Streams.Data;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace DORLERIA.Streams.Caching
{
  /*
   * Local Stream Entry
   * -------------------
   * 
   * Maganages a singe stream as an event-processor. Implements functions required to track the
   * lifetime of a local stream, including installation of a content file into a local container
   * and transtion to the open state, and how to open & close content for reading.
   * 
   * This class is a state machine handling the following state transitions:
   * 
   * 
   * 0)                    <\init>------error-event----->[\error(error)]
   *                          |
   *                          |
   * 1)                      v      <---+----reader-close-event----------+
   *        +-> [\closed(was-installed)]                                 |
   *        +---->|  |  |<=================install-completed                  
   *              |  |  |                 ^   |
   *              |  |  |=reader-open-v [\installing(file)]   |
   *              |  |  |         |                            
   * 2 .. else  --+  |   v       [\notfound]              .. gets  
   *                 |                                       closed
   * 3           [\opened(reader)]
   */
  class LocalStreamEntry : StatefulObject, IMultiplexStreamSourceAsync, IMultiplexStreamSource
  {
    //============================================================================================================================
    #region // Construction and properties //
    //
    // construction
    //
    public LocalStreamEntry(LocalStreamRepository parent, StreamKey key)
    {
      // The key is captured directly by the lazy file-name factory, so the path depends only on
      // the digest and the parent, and is derived on first use.
      Key = key;
      Parent = parent;
      _readers = new HashSet<MultiplexReadStream>();
      _localfilename = new Lazy<string>(() => Parent.DeriveCacheFileName(key.Digest));
      _installwaiters = new WaitableEventQueue<InstallFileEvent>();
      //
      AddHandler<ReaderOpenEvent>(ProcessReaderOpen);
      AddHandler<ReaderCloseEvent>(ProcessReaderClose);
      AddHandler<ReadStreamEvent>(ProcessReadStream);
      AddHandler<InstallFileEvent>(ProcessInstallFile);
      AddHandler<InstallCompletedEvent>(ProcessInstallComplete);
      AddHandler<UnloadEvent>(ProcessUnload);
      AddHandler<ErrorEvent>(ProcessError);
      //
    } private readonly HashSet<MultiplexReadStream> _readers;
    //
    // The key for the stream entry
    //
    public StreamKey Key { get; }
    public byte[] StreamKey { get { return Key.Digest; } }

    //
    // Trace utilities
    //
    public override string ToString() => $"{base.ToString()}({Parent.ID}: {StreamKey.To7String()})";

    //
    // We need to debug at all times
    //
    protected bool ShowVerbose { get { return ClassTrace.IsTraceEnabled(typeof(DORLERIA.Diagnostics.DORLERIALocalStreamEntryTraceFlag)); } }
    protected bool ShowInsert { get { return ShowVerbose || ClassTrace.IsTraceEnabled(typeof(DORLERIA.Diagnostics.DORLERIALocalStreamInsertTraceFlag)); } }
    protected override bool ShowEvents { get { return base.ShowEvents || ClassTrace.IsTraceEnabled(typeof(DORLERIA.Diagnostics.DORLERIALocalStreamEntryEventsTraceFlag)); } }
    protected bool TraceFlag => ShowVerbose;
    protected void Check(bool condition, string message = null) { if (!condition) throw new ApplicationException(message ?? @"M4375-08: local stream check."); }
    //
    // The parent for the local stream entry
    //
    public LocalStreamRepository Parent { get; }
    //
    // Lazy Initialization for the local file-name
    //
    public string LocalFileName => _localfilename.Value; private readonly Lazy<string> _localfilename;
    //
    // Enter state overrides
    //
    protected override void OnEnterState(StateBase snew)
    {
      base.OnEnterState(snew);
      //
      switch (snew)
      {
        case Installing state: OnEnterInstalling(state); break;
        case Closed state: OnEnterClosed(state.WasInstalled); break;
        // A failed install completes all queued install waiters with the error, so none of them
        // waits forever.
        case Failed state: _installwaiters.Complete(state.Error); break;
        default: break;
      }
    }
    //
    // Exit stream overrides
    //
    protected override void OnExitState(StateBase sold)
    {
      base.OnExitState(sold);
      //
      switch (sold)
      {
        // Leaving Opened always closes the shared file handle; a new reader reopens the file from
        // Closed.
        case Opened state: state.FS.Close(); break;
        default: break;
      }
    }
    //
    #endregion /////////////////////////////////////////////////////////////////////////////////////////////////////////////
    #region // Opening, Closing & Installing//
    //
    // Open attempt
    //
    protected class ErrorStateBase : StatefulObject.StateBase { public Exception Error { get; } public ErrorStateBase(Exception error) { Error = error; } }
    //
    private class Closed : StateBase { public bool WasInstalled; public Closed(bool wasinstalled = false) { WasInstalled = wasinstalled; } }
    private class Opening : StateBase { public Opening() { } }
    private class Opened : StateBase { public FileStream FS { get; } public Opened(FileStream stream) { FS = stream; } }
    private class NotFound : ErrorStateBase { public NotFound(string message = null) : base(new FileNotFoundException(message ?? $"E4313-03: repository stream was not found in local cache.")) { } }
    private class Installing : StateBase { public InstallFileEvent Trigger; public Installing(InstallFileEvent e) { Trigger = e; } }
    private class Failed : ErrorStateBase { public Failed(Exception error) : base(error) { } }
    //
    // Open and close event-handling functions
    //
    private class ReaderOpenEvent : WaitableEventBase
    {
      public long ContentLength;
      public readonly MultiplexReadStream Reader;
      public ReaderOpenEvent(MultiplexReadStream reader) { Reader = reader; }
    }
    private class ReaderCloseEvent : EventBase
    {
      public readonly MultiplexReadStream Reader;
      //
      public ReaderCloseEvent(MultiplexReadStream reader) { Reader = reader; }
    }
    private class InstallFileEvent : WaitableEventTask<CacheInstallResult>
    {
      public string TemporaryFileName { get; }
      public InstallFileEvent(string filename) { TemporaryFileName = filename; }
    }
    private class InstallCompletedEvent : EventBase
    {
      //
      public InstallCompletedEvent() { }
    }
    #endregion ////////////////////////////////////////////////////////////////////////////////////////////////////////////
    #region // IStreamSourceAsync implementation //
    //
    // Ensure that the stream exists in the repository and return it directly
    //
    private void OnEnterInstalling(Installing installing)
    {
      // Hashing and moving run off the event thread; the outcome comes back as a queued event, so
      // state changes still happen only inside handlers.
      Task.Run(() => InstallFileWork(installing.Trigger.TemporaryFileName)).ContinueWith(
        (t) => {   // nb: continuation is not done under a lock.
          // A faulted task becomes an ErrorEvent, which moves Installing to Failed and fails every
          // queued install waiter.
          if (t.Exception is Exception error) 
            QueueEvent(new ErrorEvent(error)); 
          else
            QueueEvent(new InstallCompletedEvent()); 
        });
      //
    }
    /*
     * OnEnterClosed starts a transition to Closed, invoked when originating or completing file installation. This method's action
     * is to take the list of queued file-installer events gathered during installing and send them into a deferred worker queue,
     * where they will be complete after that state transition has completed. In fact, the work cannot invoked thru QueueWork until
     * after the tranistion is complete, but since the state is not captured when OnEnterClosed is invoked, the completion list 
     * must be isolated by detaching it from the object during supplying the updated status to the deferred worker
     */
    private void OnEnterClosed(bool wasinstalled)
    {
      // The waiters are detached now, before the transition finishes; the deferred completion then
      // works on its own list and cannot see waiters queued afterwards.
      var tocomplete = _installwaiters.Detach();
      var result = GetInstallResult(wasinstalled);
      if (result.WasInstalled)
        Trace(ShowInsert, $"M5014-13: LSR stream {result.StreamKey.To20String()} installed into {result.ContainerURI.Quote()}.");
      // Completion is deferred so waiter continuations do not run inside the state transition and
      // re-enter this entry.
      DeferredCompletionWorker.Instance.QueueWork(() => tocomplete.Complete(null, (e) => e.Result = result));
    }
    //
    // Determine existence and open the stream content
    //
    public bool Exists()
    {
      return File.Exists(LocalFileName);
    }
    public Stream GetStream()
    {
      // GetStream is only logged here, not refused; a reader built from inside a handler would
      // wait on an event queued behind the running one.
      if (IsProcessing)
        Log.CreateRestraint().WithHeader($"E4375-09: LSR must not be event-processing:").WithStackTrace().Submit();
      var stream = new MultiplexReadStream(this);
      return stream;
    }
    //
    #endregion /////////////////////////////////////////////////////////////////////////////////////////////////////////////
    #region // File and Stream-Entry Installation //
    //
    // Synchronous and Asynchronous Installation of a File in the Local Stream Entry
    //
    public CacheInstallResult InstallFile(string filename)
    {
      // This blocks until the install event completes, which can be after a whole install by
      // another caller.
      return QueueEvent(new InstallFileEvent(filename)).WaitAndValidate().Result;
    }
    public Task<CacheInstallResult> InstallFileAsync(string filename)
    {
      return QueueEvent(new InstallFileEvent(filename)).Task;
    }
    //
    // Delete the local cache for a stream-entry asynchronously
    //
    private class UnloadEvent : WaitableEventTaskBase<bool> { }
    public Task<bool> Unload()
    {
      return QueueEvent(new UnloadEvent()).Task;
    }
    //
    // Attempt to open a local stream (for a ReaderOpen operation, query, etc.)
    // 
    private void TryOpenLocalFile()
    {
      if (File.Exists(LocalFileName))
      {
        try
        {
          var input = new FileStream(LocalFileName, FileMode.Open, FileAccess.Read);
          SetState(new Opened(input));
        } catch (Exception ex)
        {
          Warning(TraceFlag, $"W4292-03: local file {LocalFileName.Quote()} failed to open [{ex.GetType().Name}]:", ex);
          SetState(new Failed(ex));
        }
      } else SetState(new NotFound($"W4739-03: stream {Path.GetFileName(LocalFileName).Quote()} was not not found\n" 
                                                 + $" in {Path.GetDirectoryName(LocalFileName).Quote()}."));
    }
    //
    #endregion /////////////////////////////////////////////////////////////////////////////////////////////////////////////
    #region // Filesystem utilities //
    //
    // Install new stream-entry (temporaryfilename) via move operation (still within the deferred thread). Check the file content
    // key against the existing key to be sure that the filename is correct. Then ensure that the directories exist and move the
    // stream. Should this move operation be succeeded by another happenstance, an exception will dismiss the new file.
    //
    private void InstallFileWork(string temporaryfilename)
    {
      // 1a. Install the stream key into the local cache and check.
      using (var filestream = File.OpenRead(temporaryfilename))
      {
        // The temporary file must hash to this entry's digest; a mismatch throws before anything
        // moves into the cache.
        var digest = filestream.ToSHA256();
        if (ByteArrayComparer.CompareS(StreamKey, digest) != 0)
          throw new ApplicationException($"E4291-11: stream-key mismatch.");
      }
      // 2. Ensure the local directory is in place and move the temporary file to the final destination
      EnsureDirectory(LocalFileName);
      // If the target already exists, the new copy is dropped and the existing file is kept, so an
      // install with duplicate content ends as a no-op.
      if (File.Exists(LocalFileName))
      {
        Trace(ShowVerbose, $"M4279-11: DORLERIA stream {StreamKey.To20String()} already in [{Parent?.ToString()}].", Log.GetStackTrace());
        File.Delete(temporaryfilename);
      } else
      {
        // Move happens only after the digest check, so a file at the final path always matches its
        // name.
        File.Move(temporaryfilename, LocalFileName);
        Trace(ShowVerbose, $"M4279-11: DORLERIA stream {StreamKey.To20String()} imported into [{Parent?.ToString()}].");
      }
    }
    private void EnsureDirectory(string filename)
    {
      var directory = Path.GetDirectoryName(filename);
      if (!Directory.Exists(directory))
        Directory.CreateDirectory(directory);
    }
    //
    #endregion ////////////////////////////////////////////////////////////////////////////////////////////////////////////
    #region // IMultiplexStreamSource implementation //
    //
    // Register new readers, providing content length
    // 
    private class ReadStreamEvent : WaitableEventBase
    {
      public long Position;
      public byte[] Buffer;
      public int Offset;
      public int Length;
      public int Result;
      public ReadStreamEvent(long position, byte[] buffer, int offset, int length)
      {
        Position = position;
        Buffer = buffer;
        Offset = offset;
        Length = length;
      }
    }
    //
    // Read-Stream interface
    //
    public long RegisterReader(MultiplexReadStream reader)
    {
      return QueueEvent(new ReaderOpenEvent(reader)).WaitAndValidate().ContentLength;
    }
    public void UnRegisterReader(MultiplexReadStream reader)
    {
      QueueEvent(new ReaderCloseEvent(reader));
    }
    public int ReadAcquiredStream(long position, byte[] buffer, int offset, int count)
    {
      var request = new ReadStreamEvent(position, buffer, offset, count);
      var e = QueueEvent(request);
      return e.WaitAndValidate().Result;
    }
    public Task<int> ReadAcquiredStreamAsync(long position, byte[] buffer, int offset, int count)
    {
      var e = new ReadStreamEvent(position, buffer, offset, count);
      var completionsource = new TaskCompletionSource<int>();
      // The task completes from the event's OnComplete callback, so errors reach the awaiting
      // caller as a faulted task.
      e.OnComplete += (sender, args) => { if (e.Error is Exception error) completionsource.SetException(e.Error); else completionsource.SetResult(e.Result); };
      QueueEvent(e);
      return completionsource.Task;
    }
    //
    #endregion ////////////////////////////////////////////////////////////////////////////////////////////////////////////
    #region // Handler implementations //
    //
    private void ProcessInstallFile(InstallFileEvent e)
    {
      var pending = false;
      Exception error = null;
      try
      {
        // An entry in Initial is first treated as Closed, so the first install follows the normal
        // Closed path.
        if (State is Initial) SetState(new Closed());
        switch (State)
        {
          case Closed _:
          case NotFound _:
          case Failed _:
            // When the file is already present, no install starts and the caller gets a result
            // with WasInstalled false.
            if (!File.Exists(LocalFileName))
            {
              SetState(new Installing(e));
              // Only queued waiters are completed later by OnEnterClosed or Failed; all other
              // callers are completed at the end of this handler.
              pending = _installwaiters.Enqueue(e);
            }
            break;
          case Installing state:
            pending = _installwaiters.Enqueue(e);
            break;
          default: break;
        }
        if (!pending)
          e.Result = GetInstallResult(false);
      }
      catch(Exception ex)
      {
        error = ex;
      }
      if (!pending)
        DeferredCompletionWorker.Instance.QueueWork(() => e.Complete(error));
    }
    private void ProcessInstallComplete(InstallCompletedEvent e)
    {
      switch (State)
      {
        case Installing _: SetState(new Closed(true)); break;
        default: ReportUnhandledEvent(e); break;
      }
    }
    private void ProcessReadStream(ReadStreamEvent e)
    {
      Exception error = null;
      try
      {
        if (State is Opened state && state.FS is Stream filestream)
        {
          // Position is set before every read because all readers share one FileStream; each
          // request carries its own offset.
          filestream.Position = e.Position;
          e.Result = filestream.Read(e.Buffer, e.Offset, e.Length);
        } else 
          throw new InvalidOperationException($"E4292-05: cannot read in state [{State?.ToString()}].");
      }
      catch (Exception ex)
      {
        Warning(TraceFlag, $"M4302-17: LSR ReadStream failed: {ex.Message}", ex);
        error = ex;
      }
      e.Complete(error);
    }
    private void ProcessReaderOpen(ReaderOpenEvent e)
    {
      Exception error = null;
      try
      {
        // NotFound is retried as Closed, so a file installed later can still be opened by a new
        // reader.
        if (State is Initial || State is NotFound)
          SetState(new Closed(false));
        if (State is Closed closed)
          TryOpenLocalFile();
        if (State is Opened opened)
        {
          _readers.Add(e.Reader);
          // Content length is taken from the open handle and returned to the registering reader.
          e.ContentLength = opened.FS.Length;
        } else
          switch (State)
          {
            case NotFound state:
              error = new FileNotFoundException($"E5015-17: stream {StreamKey.To20String()} content unavailable.", state.Error);
              break;
            case ErrorStateBase state:
              error = state.Error;
              break;
            default: throw new InvalidOperationException($"E4313-04: can not open stream in state [{State?.ToString()}]");
          }
      }
      catch(Exception ex)
      {
        error = ex;
      }
      e.Complete(error);
    }
    private void ProcessReaderClose(ReaderCloseEvent e)
    {
      // The last reader to close moves Opened to Closed, which releases the file handle.
      _readers.Remove(e.Reader);
      switch (State)
      {
        case Opened opened:
          if (_readers.Count == 0)
            SetState(new Closed());
          break;
        case Closed closed:
          break;
        default: ReportUnhandledEvent(e); break;
      }
    }
    //
    private void ProcessUnload(UnloadEvent e)
    {
      Exception error = null;
      try
      {
        if (State is Installing)
          throw new InvalidOperationException($"cannot unload stream while in state [{State?.ToString()}].");
        // The path is derived again from the digest rather than read from the cached
        // LocalFileName; both give the same path.
        var filename = Parent.DeriveCacheFileName(StreamKey);
        if (File.Exists(filename))
        {
          Trace(ShowVerbose, $"M4375-02: DORLERIA stream {StreamKey.To20String()} delete ...", filename);
          File.Delete(filename);
          e.Result = true;
        }
        // Empty parent folders are pruned even when no file was deleted; Result stays false in
        // that case.
        Parent.TryCleanupCacheDirectory(StreamKey);
        // After unloading, the entry is NotFound; a later open or install starts over from the
        // file system.
        SetState(new NotFound());
      }
      catch (Exception ex)
      {
        Warning(TraceFlag, $"W4312-03: LSR unload cache error:", ex);
        error = ex;
      }
      e.Complete(error);
    }
    private class ErrorEvent : EventBase { public Exception Error { get; } public ErrorEvent(Exception error) { Error = error; } }
    private void ProcessError(ErrorEvent e)
    {
      var error = e.Error.PruneToSignificant();
      Warning(TraceFlag, $"E4539-10: local stream error: {error.Message}", error);
      // Errors are expected only while installing; in any other state they are reported as
      // unhandled.
      if (State is Installing)
        SetState(new Failed(error));
      else
        ReportUnhandledEvent(e);
    }
    #endregion ////////////////////////////////////////////////////////////////////////////////////////////////////////////

    //------------------------------------------------------------------------------------------------------------------------
    #region // Defer resolving waiters until out of the state transition //

    private CacheInstallResult GetInstallResult(bool wasinstalled) 
    {
      var result = new CacheInstallResult();
      result.StreamKey = StreamKey;
      result.ContainerURI = Parent.PhysicalLocation;
      result.WasInstalled = wasinstalled;
      return result;
    }
    private readonly WaitableEventQueue<InstallFileEvent> _installwaiters;

    #endregion
    //------------------------------------------------------------------------------------------------------------------------
  }
}
