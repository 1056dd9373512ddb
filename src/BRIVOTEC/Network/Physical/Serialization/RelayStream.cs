/*
 * In-memory byte relay run as a state machine on StatefulStream. Every Stream call, handler
 * registration and disposal is queued as an event and handled by the processors registered in the
 * constructor. Writes append to a MemoryStream and reads consume from a read position; once the
 * reader catches up, the buffer is emptied and reused. User writes are throttled to BufferSize
 * unread bytes, user reads with nothing to return are deferred, and network calls skip both waits.
 * State goes from Initial to Writing on the first write, to Reading or Terminated on flush, to
 * Terminated when drained, and to Final on dispose.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

using Common;
using Common.Stateful;
using BRIVOTEC.Diagnostics;

namespace BRIVOTEC.Network.Physical.Serialization
{
  public class RelayStream : StatefulStream
  {
    /// <summary>
    /// Values index _notifyhandlers and _notifytriggered, so they must stay 0 to 2 to match the
    /// three-slot arrays.
    /// </summary>
    protected enum NotificationKind
    {
      DataAvailable,
      BufferAvailable,
      WritingCompleted
    }

    /// <summary>
    /// State after all data was delivered or a flush found nothing to read; reads are still allowed
    /// but report end of stream.
    /// </summary>
    protected sealed class Terminated : StateBase
    {

    }

    /// <summary>
    /// Carries a handler to attach or, with Remove set, to detach for one notification kind.
    /// </summary>
    protected abstract class EventHandlerEvent : EventBase
    {
      public NotificationKind Kind;
      public EventHandler Handler;
      public bool Remove;

      public override string ToString() => base.ToString() + "(" + Kind.ToString() + ")";
    }

    protected class RegisterHandlerEvent : EventHandlerEvent
    {
      public RegisterHandlerEvent(NotificationKind kind, EventHandler value, bool remove)
      {
        Kind = kind;
        Handler = value;
        Remove = remove;
      }
    }

    /// <summary>
    /// Queued so that a kind's handlers are fired from the event processor rather than inline.
    /// </summary>
    private class TriggerEvent : EventBase
    {
      public readonly NotificationKind Kind;

      public TriggerEvent(NotificationKind kind)
      {
        Kind = kind;
      }
    }

    /// <summary>
    /// Marker event with no data; its processor switches the stream into spooling mode.
    /// </summary>
    protected class EnableSpoolingEvent : EventBase { }

    /// <summary>
    /// Created lazily on first access; OnEnterFinal checks IsValueCreated so a stream is never
    /// created only to be disposed.
    /// </summary>
    protected System.IO.MemoryStream Buffer { get { return _buffer.Value; } }
    private Lazy<System.IO.MemoryStream> _buffer;
    /// <summary>
    /// Limit on unread bytes before a user write is deferred; UpdateBufferCounters reads it each
    /// time, and the constructor copies its initial value into _bufferavailable.
    /// </summary>
    public int BufferSize = 8192;
    /// <summary>
    /// With spooling enabled, the full BufferSize is reported, so writers never see a full buffer.
    /// </summary>
    public int BufferAvailable { get { return ((this.IsSpoolingEnabled) ? this.BufferSize : _bufferavailable); } }
    /// <summary>
    /// Reading is allowed in Initial, Writing, Reading and Terminated, so a reader can start while
    /// data is still being written.
    /// </summary>
    public override bool CanRead { get { return (((this.State is Initial) || (this.State is Writing) || (this.State is Reading)) || (this.State is Terminated)); } }
    public override bool CanSeek { get { return false; } }
    /// <summary>
    /// Writing is allowed only before flush; after that InitiateWriting throws.
    /// </summary>
    public override bool CanWrite { get { return ((this.State is Initial) || (this.State is Writing)); } }
    /// <summary>
    /// One combined delegate per NotificationKind, built by ProcessRegisterHandler.
    /// </summary>
    private EventHandler[]                _notifyhandlers;
    /// <summary>
    /// A set flag for a kind makes TriggerNotification skip it; ClearNotification resets it.
    /// </summary>
    private bool[]                        _notifytriggered;
    /// <summary>
    /// Cached by UpdateBufferCounters, together with _dataavailable, and stale until it runs again.
    /// </summary>
    private int                           _bufferavailable;
    private int                           _dataavailable;
    /// <summary>
    /// Offset in Buffer of the next unread byte; Buffer.Length minus this is the unread count.
    /// </summary>
    private long                          _readposition;
    /// <summary>
    /// The deferred user write, re-queued when a reader frees space; only one may be pending, and
    /// _userread likewise holds the one deferred read.
    /// </summary>
    private WriteEvent                    _userwrite;
    private ReadEvent                     _userread;
    /// <summary>
    /// Per-instance sequence number shown in ToString; the static seed counts the instances
    /// created.
    /// </summary>
    private int                           _id = ++_idseed;
    private static int                    _idseed;

    /// <remarks>This is intended for debug purpose only.</remarks>
    public object DbgState { get { return base.State; } }

    public int DataAvailable { get { return _dataavailable; } }
    public bool ForSerializer { get; set; }
    public override long Length { get { throw new NotSupportedException(); } }
    public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
    /// <summary>
    /// True only after flush, once the reader has consumed everything; ProcessRead then moves to
    /// Terminated.
    /// </summary>
    protected bool  IsAllDataReceived { get { return (this.State is Reading) && (_readposition == this.Buffer.Length); } }
    public bool     IsSpoolingEnabled { get; private set; }
    /// <summary>
    /// Readers treat Terminated or Final as end of stream.
    /// </summary>
    public bool     IsTransmissionCompleted { get { return ((this.State is Terminated) || (this.State is Final)); } }

    /// <summary>
    /// Subscriptions are queued, so a handler is attached only when the processor handles the
    /// event, not when += returns.
    /// </summary>
    public event EventHandler OnWritingCompleted
    {
      add    { QueueEvent(new RegisterHandlerEvent(NotificationKind.WritingCompleted, value, false)); }
      remove { QueueEvent(new RegisterHandlerEvent(NotificationKind.WritingCompleted, value, true)); }
    }

    public event EventHandler OnDataAvailable
    {
      add    { QueueEvent(new RegisterHandlerEvent(NotificationKind.DataAvailable, value, false)); }
      remove { QueueEvent(new RegisterHandlerEvent(NotificationKind.DataAvailable, value, true)); }
    }

    public event EventHandler OnBufferAvailable
    {
      add    { QueueEvent(new RegisterHandlerEvent(NotificationKind.BufferAvailable, value, false)); }
      remove { QueueEvent(new RegisterHandlerEvent(NotificationKind.BufferAvailable, value, true)); }
    }

    /// <summary>
    /// Uses the cached count, so it reflects the last processed operation.
    /// </summary>
    public bool IsDataPending { get { return (0 < this.DataAvailable); } }
    /// <summary>
    /// User writes add to TotalBytesSent; network writes add to TotalBytesReceived.
    /// </summary>
    public long TotalBytesSent { get; private set; }
    public long TotalBytesReceived { get; private set; }

    public RelayStream()
    {
      _buffer = new Lazy<System.IO.MemoryStream>(() => new System.IO.MemoryStream());
      _notifyhandlers = new EventHandler[3];
      _notifytriggered = new bool[3];
      // Starts with the whole buffer free, so the first user write may take up to BufferSize
      // bytes.
      _bufferavailable = BufferSize;

      // Binds each queued event type to the processor that handles it.
      AddHandler<WriteEvent>(ProcessWrite);
      AddHandler<FlushEvent>(ProcessFlush);
      AddHandler<ReadEvent>(ProcessRead);
      AddHandler<RegisterHandlerEvent>(ProcessRegisterHandler);
      AddHandler<EnableSpoolingEvent>(ProcessEnableSpooling);
      AddHandler<TriggerEvent>(ProcessTrigger);
      AddHandler<DisposeEvent>(ProcessDispose);
    }

    /// <summary>
    /// Compact trace tag built from these parts, in order. The id and the read position come first.
    /// Next are the state's first letter and the unread bytes. Then comes the free space, shown
    /// only when below BufferSize. A '+' marks more than BufferSize bytes past the read position.
    /// Last, r and w mark a deferred read and a deferred write. Reading Buffer here creates the
    /// MemoryStream if needed.
    /// </summary>
    public override string ToString()
      =>
      ("RS("                       +
       _id.ToString("D3")          + "," +
       _readposition.ToString("X4")+ "," +
       this.State.ToString().Substring(0, 1)    + "," +
       ((0 < this.DataAvailable   ) ? DataAvailable.ToString("X4") : "----")  + "," +
       ((this.BufferAvailable < this.BufferSize) ? this.BufferAvailable.ToString("X4") : "----") + "," +
       ((_readposition+this.BufferSize < this.Buffer.Length) ? "+" : " ")   + "," +
       ((_userread  == null) ? " " : "r") + "," +
       ((_userwrite == null) ? " " : "w") + ")");

    protected override bool ShowState  { get { return ClassTrace.IsTraceEnabled(typeof(RelayStreamStateTraceFlag)); } }
    protected override bool ShowEvents { get { return ClassTrace.IsTraceEnabled(typeof(RelayStreamEventsTraceFlag)); } }
    protected        bool ShowIO       { get { return ClassTrace.IsTraceEnabled(typeof(RelayStreamIOTraceFlag)); } }
    protected        bool ShowNotify   { get { return ClassTrace.IsTraceEnabled(typeof(RelayStreamNotifyTraceFlag)); } }

    /// <summary>
    /// Conditional on DEBUG: in other builds the calls are removed, and their arguments, including
    /// string concatenations, are not evaluated.
    /// </summary>
    [Conditional("DEBUG")]
    protected void Trace(bool condition, string message)
    {
      if (condition)
      {
        Log.Create(Common.LogSeverity.Debug).WithHeader("[{0,-30}] {1}", this, message).Submit();
      }
    }

    [Conditional("DEBUG")]
    protected void Trace(bool condition, LogSeverity severity, string message)
    {
      if (condition)
      {
        Log.Create(severity).WithHeader("[{0,-30}] {1}", this, message).Submit();
      }
    }

    /// <summary>
    /// Leaving Writing, by flush or by dispose, signals WritingCompleted.
    /// </summary>
    protected override void OnStateChanged(StateBase sold, StateBase snew)
    {
      if (sold is Writing)
      {
        TriggerNotification(NotificationKind.WritingCompleted);
      }
    }

    /// <summary>
    /// The first write moves Initial to Writing; a write after flush or dispose fails here, and the
    /// exception completes the write event.
    /// </summary>
    private void InitiateWriting()
    {
      if      (this.State is Initial) { this.SetState(new Writing()); }
      else if (!(this.State is Writing))
      {
        throw new InvalidOperationException("E3967-04: write not allowed in state [" + this.State + "].");
      }
    }

    protected override void OnEnterFinal()
    {
      base.OnEnterFinal();
      if (_buffer.IsValueCreated)
        _buffer.Value.Dispose();    // Dispose of the memory stream.
    }

    /// <summary>
    /// Handles both user and network writes; a deferred user write comes back here when re-queued
    /// and carries on with its remaining bytes.
    /// </summary>
    private void ProcessWrite(WriteEvent e)
    {
      var pendingrequest = false;
      var exception      = default(Exception);

      try
      {
        // Public Write drops zero counts before queueing, which keeps this true on that path.
        DebugVerifier.Assert(0 < e.Count);

        this.InitiateWriting();

        if (e.IsUserRequest)
        {
          // A deferred write re-entering is the same event; only a different user write is
          // rejected.
          if ((_userwrite != null) && (_userwrite != e)) { throw new InvalidOperationException("E4045-01: another write operation is already pending."); }

          // WriteSatisfyUser returns true once every byte is consumed; otherwise the rest waits in
          // _userwrite and the event stays incomplete.
          if (this.WriteSatisfyUser(e)) { _userwrite = null; }
          else                          { _userwrite = e; pendingrequest = true; }
        }
        else
        {
          // Network writes append in full regardless of BufferSize, so unread bytes can exceed
          // BufferSize.
          this.Buffer.Position = this.Buffer.Length;
          this.Buffer.Write(e.Buffer, e.Offset, e.Count);
          this.TotalBytesReceived += e.Count;
        }

        UpdateBufferCounters();

        // A deferred read is re-queued now that there are bytes to return.
        if ((_userread != null) && (0 < DataAvailable))
        {
          QueueEvent(_userread);
        }

        Trace(ShowIO, "write 0x" + e.InitialCount.ToString("X4") + " " + ((e.IsUserRequest) ? "U" : " ") + ((pendingrequest) ? " was deferred" : ""));
      }
      catch (Exception xe) { exception = xe; }

      // A deferred request stays incomplete so its caller keeps waiting; any other outcome,
      // including an exception, completes the event.
      if (!pendingrequest)
        CompleteWaitableEvent(e, exception);
    }

    private void ProcessRead(ReadEvent e)
    {
      bool pendingrequest = false;
      var  exception      = default(Exception);

      try
      {
        ReadCheckUserRequest(e);
        // Reads even after Terminated; returns true only if bytes were copied.
        bool readdata = ReadToBuffer(e);    // Try to read requested bytes even it completed.
        UpdateBufferCounters();

        // After flush, once the reader has consumed everything, the stream ends.
        if (IsAllDataReceived)
        {
          this.SetState(new Terminated());    // At end of stream.
        }

        // Assert event flags.
        e.IsAtEndOfStream = this.IsTransmissionCompleted;

        // A user read that got nothing and is not at end of stream is parked and re-queued by a
        // later write or flush. Network reads always complete.
        if (e.IsUserRequest)
        {
          if (!readdata && !e.IsAtEndOfStream)
          {
            // Try to satisfy a deferred user request.
            _userread = e;
            pendingrequest = true;
          }
          else
          {
            _userread = null;
          }
        }

        if (readdata)
        {
          // The read-buffer was consumed, so reset it.
          // Also note that the transmission buffer is no longer blocked.

          if (DataAvailable == 0)   // Are we done with packet yet?
          {
            ClearNotification(NotificationKind.DataAvailable);
            // Truncating keeps the MemoryStream from growing with every packet; _readposition must
            // be reset together with it.
            this.Buffer.SetLength(0);   // Restart read buffer.
            _readposition = 0;
            // Example: with BufferSize 8192, a user write of 10000 appends 8192 and defers 1808;
            // once the reader takes all 8192, the buffer resets and the write is re-queued to
            // append the rest.
            if (_userwrite != null)
              QueueEvent(_userwrite);
          }
        }

        Trace(ShowIO, "read  0x" + e.Result.ToString("X4") + " " + ((e.IsUserRequest) ? "U" : " ") + ((pendingrequest) ? " was deferred" : ""));
      }
      catch (Exception xe)
      {
        Log.Restraint("R5060-03: @ProcessRead:\n{0}", xe.ToSummaryString());
        exception = xe;
      }

      if (!pendingrequest)
        CompleteWaitableEvent(e, exception);
    }

    /// <summary>
    /// Flush ends the writing phase and is valid only in Initial or Writing; other states complete
    /// the event with an exception.
    /// </summary>
    private void ProcessFlush(FlushEvent e)
    {
      var exception = default(Exception);

      try
      {
        Trace(ShowIO, "flush *****");

        if ((this.State is Initial) || (this.State is Writing))
        {
          // Unread data moves the stream to Reading so the reader can drain it; with none, the
          // stream ends at once.
          if (0 < DataAvailable)
          {
            this.SetState(new Reading());
          }
          else
          {
            this.SetState(new Terminated());
          }
          // Fired in both cases so listeners learn of the data or of end of stream.
          TriggerNotification(NotificationKind.DataAvailable, "ProcessFlush");
          if (_userread != null) { QueueEvent(_userread); }     // Try to satisfy a deferred user request.
        }
        else { throw new InvalidOperationException("E3967-05: unexpected flush in state [" + this.State + "]."); }
      }
      catch (Exception xe) { exception = xe; }

      // Unlike reads and writes, a flush is never deferred.
      e.Complete(exception);
    }

    private void ProcessRegisterHandler(RegisterHandlerEvent e)
    {
      if (!e.Remove)
      {
        _notifyhandlers[(int)e.Kind] += e.Handler;
        Trace(ShowNotify, "M4111-14: notification [" + e.Kind.ToString().PadRight(20) + "] attached [" + e.Handler.GetHashCode() + "] ...");

        // A new subscriber is notified at once when its condition already holds, so it doesn't
        // miss state that arose before it subscribed.
        switch (e.Kind)
        {
          case    NotificationKind.DataAvailable:
            if (0 < this.DataAvailable || this.IsTransmissionCompleted)     // If there's data pending, run notification, or at least note EOS.
            {
              TriggerNotification(NotificationKind.DataAvailable);
            }
            break;

          case    NotificationKind.BufferAvailable:
            if (0 < this.BufferAvailable || this.IsSpoolingEnabled)     // If there's space in the buffer, or whenever spooling is enabled, run notification.
            {
              TriggerNotification(NotificationKind.BufferAvailable, "ProcessRegisterHandler");
            }
            break;

          case    NotificationKind.WritingCompleted:
            if (this.IsTransmissionCompleted)     // If transmission is already completed, notify.
            {
              TriggerNotification(NotificationKind.WritingCompleted);
            }
            break;
        }
      }
      else
      {
        // Removing a handler that was never attached leaves the delegate unchanged, as C# delegate
        // removal does.
        _notifyhandlers[(int)e.Kind] -= e.Handler;
        Trace(ShowNotify, "notification [" + e.Kind + "] removed [" + e.Handler?.GetHashCode() + "].");
      }
    }

    private void ProcessEnableSpooling(EnableSpoolingEvent e)
    {
      // From here on BufferAvailable always reports BufferSize; the trigger lets waiting writers
      // go on.
      this.IsSpoolingEnabled = true;
      this.TriggerNotification(NotificationKind.BufferAvailable, "ProcessEnableSpooling");
    }

    /// <summary>
    /// Takes the delegate as it is now and runs it on DeferredCompletionWorker, outside event
    /// processing, with null event args.
    /// </summary>
    private void ProcessTrigger(TriggerEvent e)
    {
      var handler = _notifyhandlers[(int)e.Kind];
      if (handler != null)
      {
        DeferredCompletionWorker.Instance.QueueWork(() => handler(this, null));
      }
    }

    /// <summary>
    /// Disposing from Terminated is the normal end. Any other non-Final state logs a warning but
    /// still moves to Final, and a repeat dispose does nothing.
    /// </summary>
    private void ProcessDispose(DisposeEvent e)
    {
      Trace(ShowIO, "dispose");

      if      (this.State is Terminated) { this.SetState(new Final()); }
      else if (!(this.State is Final))
      {
        Log.Warning("W4053-12: relay stream disposing in state [" + this.State + "].");
        this.SetState(new Final());
      }
    }

    /// <summary>
    /// Copies as much of a user write as fits: all of it for a serializer, else up to
    /// BufferAvailable. E.g. Count 5000 with 3000 free copies 3000 and leaves 2000. Returns true
    /// when nothing is left.
    /// </summary>
    private bool WriteSatisfyUser(WriteEvent e)
    {
      var actual = default(int);

      if (this.ForSerializer) { actual = e.Count; }
      else                    { actual = Math.Min(e.Count, this.BufferAvailable); }

      this.Buffer.Position = this.Buffer.Length;
      this.Buffer.Write(e.Buffer, e.Offset, actual);  // Append to buffer.

      // Count shrinks by actual here, which the check below and a later re-queue rely on.
      e.Consume(actual);          // Advance request pointers.
      this.TotalBytesSent += actual;

      var pendingrequest = (e.Count == 0);

      return pendingrequest;
    }

    private void ReadCheckUserRequest(ReadEvent e)
    {
      // A re-queued deferred read passes because it is the same event.
      if (e.IsUserRequest && (_userread != null) && (_userread != e)) { throw new InvalidOperationException("E4044-11: another read operation is already pending."); }
    }

    /// <summary>
    /// Copies the smaller of the request and the cached unread count from _readposition, then
    /// advances it. With nothing unread, Result is left as it was and false is returned.
    /// </summary>
    private bool ReadToBuffer(ReadEvent e)
    {
      bool   readdata            = false;
      int    datapendingbuffered = this.DataAvailable;
      var    actual              = Math.Min(e.Count, datapendingbuffered);

      if (0 < actual)
      {
        this.Buffer.Position = _readposition;
        e.Result             = this.Buffer.Read(e.Buffer, e.Offset, actual);
        _readposition        = this.Buffer.Position;

        readdata = true;
      }

      return readdata;
    }

  /// <summary>Not supported.</summary>
  public override long Seek(long offset, SeekOrigin origin)
    { throw new NotSupportedException(); }

  public override void SetLength(long value)
    { throw new NotSupportedException(); }

  /// <summary>
  /// Queues the flush and returns without waiting, so a failed flush is not reported here;
  /// FlushAsync exposes it through the task.
  /// </summary>
  public override void Flush()
    { this.QueueEvent<FlushEvent>(new FlushEvent()); }

  public override Task FlushAsync(CancellationToken cancellationToken)
    { return this.QueueEvent<FlushEvent>(new FlushEvent()).Task; }

  /// <summary>
  /// Blocks until the queued read completes, which for a deferred read means until data or end of
  /// stream arrives.
  /// </summary>
  public override int Read(byte[] buffer, int offset, int count)
  {
    DebugVerifier.Assert(!this.IsProcessing);

    return
      this.QueueEvent<ReadEvent>(new ReadEvent(buffer, offset, count, true))
        .WaitAndValidate().Result;
  }

  /// <summary>
  /// The ReadEvent itself is the IAsyncResult; the callback gets it on completion, and EndRead
  /// waits on it.
  /// </summary>
  public override IAsyncResult BeginRead(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
  {
    DebugVerifier.Assert(!this.IsProcessing);

    ReadEvent e = new ReadEvent(buffer, offset, count, true)
            { AsyncState = state, IsAsynchronous = true };

    e.OnComplete += (sender, args) => callback?.Invoke(e);
    this.QueueEvent<ReadEvent>(e);
    return e;
  }

  public override int EndRead(IAsyncResult argument)
  {
    DebugVerifier.Assert(!this.IsProcessing);

    if (argument is ReadEvent e)
    {
      return e.WaitAndValidate().Result;
    }
    else { throw new ArgumentException("E4054-13: async-result argument was not accepted."); }
  }

  public override void Write(byte[] buffer, int offset, int count)
  {
    DebugVerifier.Assert(!this.IsProcessing);
    if (count == 0) return;   // e.g. BinaryWriter.Write("") writes no characters

    // Waits until every byte is taken, which may span several reader drains.
    this.QueueEvent<WriteEvent>(new WriteEvent(buffer, offset, count, true))
        .WaitAndValidate();
  }

  public override IAsyncResult BeginWrite(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
  {
    DebugVerifier.Assert(!this.IsProcessing);

    WriteEvent e = new WriteEvent(buffer, offset, count, true)
                { AsyncState = state, IsAsynchronous = true };

    e.OnComplete += (sender, args) => callback?.Invoke(e);

    this.QueueEvent<WriteEvent>(e);
    return e;
  }

  public override void EndWrite(IAsyncResult argument)
  {
    if (argument is WriteEvent e)
      e.WaitAndValidate();
    else
      throw new ArgumentException("E4054-14: async-result argument was not accepted.");
  }

    /// <summary>Relay stream read bytes. Intended for use by mux- and rudp-transport where the network is relaying through this object.</summary>
    /// <remarks>This is an internal method. The caller is assumed to be on the engine-thread.</remarks>
    /// <param name="buffer">Target buffer.</param>
    /// <param name="offset">Offset into target buffer.</param>
    /// <param name="count">Number of byte to read.</param>
    /// <returns>The actual number of bytes read.</returns>
    internal int NetworkRead(byte[] buffer, int offset, int count)
    {
      // The false marks a network request: it is never deferred and can complete with no bytes
      // copied.
      ReadEvent e = new ReadEvent(buffer, offset, count, false);

      e = this.QueueEvent<ReadEvent>(e)
        .WaitAndValidate();

      return e.Result;
    }

    /// <summary>Relay stream writes bytes. Intended for use by mux- and rudp-transport where the network is relaying through this object.</summary>
    /// <remarks>This is an internal method. The caller is assumed to be on the engine-thread.</remarks>
    /// <param name="buffer">Source buffer.</param>
    /// <param name="offset">Offset into source buffer.</param>
    /// <param name="count">Number of byte to read.</param>
    internal void NetworkWrite(byte[] buffer, int offset, int count)
    {
      // Network writes append in full and complete at once, counting towards TotalBytesReceived.
      this.QueueEvent<WriteEvent>(new WriteEvent(buffer, offset, count, false))
        .WaitAndValidate();
    }

    public void EnableSpooling()
    {
      // The flag is set only when the queued event is processed, so earlier repeat calls each
      // queue an event that re-sets it and re-triggers.
      if (!this.IsSpoolingEnabled)
      {
        QueueEvent(new EnableSpoolingEvent());
      }
    }

    private void ClearNotification(NotificationKind kind)
    {
      var id = (int)kind;
      // Resetting the flag lets the next TriggerNotification for this kind go through.
      if (_notifytriggered[id])
      {
        _notifytriggered[id] = false;
      }
    }

    /// <summary>
    /// Queues a TriggerEvent only when the kind's flag is clear and a handler is registered;
    /// handlers attached later are covered by ProcessRegisterHandler.
    /// </summary>
    private void TriggerNotification(NotificationKind kind, string origin = null)
    {
      int id = (int) kind;
      if (_notifytriggered[id])
      {
        Trace(ShowNotify, "M3972-07: notfy [" + kind + "] already.");
      }
      else if (_notifyhandlers[id] != null)
      {
        Trace(ShowNotify, "M3972-05: notfy [" + kind + "] queue work (" + origin + ") ...");
        QueueEvent(new TriggerEvent(kind));
      }
    }

    /// <summary>
    /// Recomputes unread bytes and free space from Buffer.Length and _readposition, then fires
    /// notifications on transitions. E.g. BufferSize 8192 with 10000 unread gives 0 free. After
    /// 5000 are read, it gives 3192 free, which fires BufferAvailable because it was 0 before.
    /// </summary>
    private void UpdateBufferCounters()
    {
      // True when no space was free before this update.
      var    bufferwasavailable  = (_bufferavailable == 0);  // Remember current buffer status before updating it.
      int    datapendingbuffered = _dataavailable;           // Remember current data-pending before updating it.

      _dataavailable      = (int)(this.Buffer.Length - _readposition);    // Calc new data-pending.
      _bufferavailable    = (_dataavailable < this.BufferSize) ? this.BufferSize - _dataavailable : 0;

      var buffernowavailable = (bufferwasavailable && (0 < _bufferavailable)); // Check buffer availability status.
      // DataAvailable fires only when unread bytes grew, not on every update.
      var dataavailpending   = (datapendingbuffered < _dataavailable);         // Check data availability status.

      if (buffernowavailable) TriggerNotification(NotificationKind.BufferAvailable);
      if (dataavailpending  ) TriggerNotification(NotificationKind.DataAvailable);

      // With nothing unread, the flag is reset so the next arrival can notify again.
      if (_dataavailable == 0)
      {
        ClearNotification(NotificationKind.DataAvailable);
      }
    }
  }
}
