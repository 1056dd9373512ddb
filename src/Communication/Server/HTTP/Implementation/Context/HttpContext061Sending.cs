/*
 * Relays a response from the response object to the connection stream as a chain of queued events.
 * A send start reads the encoded header into an 8 KB buffer, a write then sends exactly the bytes
 * that were read, and each completed write either reads the next 32 KB content block or ends the
 * transaction. Sending holds the current step. SetSending switches it and at once starts that
 * step's read or write, whose callback only queues the next event. Written byte counts gather in
 * OutputBytes and are folded into BytesSent when the context enters the completed state.
 */
using System;

using Common;
using Communication.Server.HTTP.Abstract;

namespace Communication.Server.HTTP.Implementation.Context
{
  public abstract class HttpContext061Sending : HttpContext050Execution
  {
    #region Constructor

    /// <summary>
    /// Handlers run when their event is dequeued. The callbacks started by OnSendingStateChanged
    /// and WriteBegin only queue events, so the step changes made here happen inside handlers, not
    /// inside I/O callbacks.
    /// </summary>
    public HttpContext061Sending()
    {
      AddHandler<SendStartEvent>(ProcessSendStart);

      AddHandler<ResponseHeaderReceivedEvent>(ProcessResponseHeaderReceived);
      AddHandler<ResponseContentReceivedEvent>(ProcessResponseContentReceived);
      AddHandler<WriteCompleteEvent>(ProcessWriteComplete);
    }

    #endregion


    #region Public properties

    public override long BytesSent => _bytessent;

    #region SendingState classes

    protected abstract class SendingState
    {
      public override string ToString() => GetType().Name;
    }

    /// <summary>
    /// Owns the buffer that a read step fills. The WriteResponse created next writes from this same
    /// array, so its contents must stay untouched until that write completes.
    /// </summary>
    protected abstract class ReadResponseState : SendingState
    {
      #region Public data

      public readonly byte[] Buffer;

      #endregion


      #region Constructor

      public ReadResponseState(int buffersize)
      {
        Buffer = new byte[buffersize];
      }

      #endregion
    };

    protected class NotSending : SendingState
    {
      #region Constructor

      public NotSending()
      {
      }

      #endregion
    }

    /// <summary>
    /// The encoded response header is read into an 8192-byte buffer.
    /// </summary>
    protected class ReadResponseHeader : ReadResponseState
    {
      #region Constructor

      public ReadResponseHeader()
        : base(8192)
      {
      }

      #endregion
    }

    /// <summary>
    /// Content is read in blocks of up to 32768 bytes, with a fresh buffer for each block because
    /// every transition creates a new state.
    /// </summary>
    protected class ReadResponseContent : ReadResponseState
    {
      #region Constructor

      public ReadResponseContent()
        : base(32768)
      {
      }

      #endregion
    }

    protected interface IWritingState
    {
      #region Public properties

      IAsyncResult AR { get; set; }
      byte[] Buffer { get; }
      int BytesToSend { get; }

      #endregion
    }

    /// <summary>
    /// Writes the first BytesToSend bytes of the read step's buffer; a header read that reports 512
    /// bytes becomes a write of bytes 0 to 511 of the 8192-byte array.
    /// </summary>
    protected class WriteResponse
      : SendingState,
      IWritingState
    {
      #region IWritingState implementation

      public IAsyncResult AR { get; set; }

      #endregion


      #region Public properties

      public byte[] Buffer => Source.Buffer;
      public int BytesToSend { get; }
      protected ReadResponseState Source { get; }

      #endregion


      #region Constructor

      public WriteResponse(ReadResponseState source, int bytesreceived)
      {
        Source = source;
        BytesToSend = bytesreceived;
      }

      #endregion
    };

    #endregion

    #endregion


    #region Internal properties

    /// <summary>
    /// Null when no send is running. ProcessSendStart starts a send only from null, and the last
    /// completed write sets it back to null.
    /// </summary>
    protected SendingState Sending { get; private set; }

    #endregion


    #region Internal methods

    #region State changes

    /// <summary>
    /// The new state is stored before OnSendingStateChanged starts its I/O, so the completion event
    /// for that I/O finds it as the current step.
    /// </summary>
    protected void SetSending(SendingState snew)
    {
      var sold = Sending;
      Sending = snew;
      OnSendingStateChanged(sold, snew);
    }

    private void OnSendingStateChanged(SendingState sold, SendingState snew)
    {
      // Read results come back only as queued events, either the matching received event or an
      // ErrorEvent. A NotSending state or null starts no I/O.
      if (snew is ReadResponseHeader response_header)
        ((IHttpResponseToContext)R).ReadEncodedHeader(response_header.Buffer, (length, ex) =>
          {
            if (ex == null)
              QueueEvent(new ResponseHeaderReceivedEvent(length));
            else
              QueueEvent(new ErrorEvent(ex));
          });
      else if (snew is ReadResponseContent response_content)
        ((IHttpResponseToContext)R).ReadContent(response_content.Buffer, (length, ex) =>
          {
            if (ex == null)
              QueueEvent(new ResponseContentReceivedEvent(length));
            else
              QueueEvent(new ErrorEvent(ex));
          });
      else if (snew is IWritingState writing)
        WriteBegin(writing);
    }

    #endregion


    #region Event processing

    private class ResponseHeaderReceivedEvent : HttpContextEventBase
    {
      #region Public data

      public int BytesReceived;

      #endregion

      public ResponseHeaderReceivedEvent(int bytes) => BytesReceived = bytes;
    }

    private class ResponseContentReceivedEvent : HttpContextEventBase
    {
      #region Public data

      public readonly int BytesReceived;

      #endregion

      public ResponseContentReceivedEvent(int bytes) => BytesReceived = bytes;
    }

    private class WriteCompleteEvent : HttpContextEventBase
    {
      #region Public data

      public readonly IAsyncResult AR;
      public readonly int BytesToSend;

      #endregion

      public WriteCompleteEvent(IAsyncResult ar, int bytes)
      {
        AR = ar;
        BytesToSend = bytes;
      }
    }

    private void ProcessSendStart(SendStartEvent e)
    {
      // A repeated SendStartEvent while a send is already running is ignored, because Sending is
      // not null.
      if (State is ICanSend)
      {
        if (Sending == null)
          SetSending(new ReadResponseHeader());
      }
      else ReportUnhandledEvent(e);
    }

    private void ProcessResponseHeaderReceived(ResponseHeaderReceivedEvent e)
    {
      if (Sending is ReadResponseHeader response_header)
        SetSending(new WriteResponse(response_header, e.BytesReceived));
      else ReportUnhandledEvent(e);
    }

    private void ProcessResponseContentReceived(ResponseContentReceivedEvent e)
    {
      try
      {
        // Exceptions raised while switching to the write step for a content block are turned into
        // a terminal error instead of propagating.
        if (Sending is ReadResponseContent response_content)
          SetSending(new WriteResponse(response_content, e.BytesReceived));
        else ReportUnhandledEvent(e);
      }
      catch (Exception ex)
      {
        QueueEvent(new TerminalErrorEvent(ex));
      }
    }

    private void ProcessWriteComplete(WriteCompleteEvent e)
    {
      // The write is finished through the AR stored on the current writing state. Events arriving
      // while the context is closing are dropped silently, and any other mismatch is reported.
      if (State is ICanSend && Sending is IWritingState writing)
      {
        // A failed write has already queued a terminal error inside WriteEnd, so nothing further
        // happens here.
        if (WriteEnd(writing))
        {
          // More content switches the context to WriteContent and reads the next block, which
          // restarts the read-and-write cycle. Otherwise the send ends and the transaction
          // completes.
          if (R.HasPendingContent())
          {
            SetState(new WriteContent());
            SetSending(new ReadResponseContent());
          }
          else
          {
            SetSending(null);
            QueueEvent(new TransactionCompletedEvent());
          }
        }
      }
      else if (!(State is Closing))
        ReportUnhandledEvent(e);
    }

    #endregion

    #endregion


    #region Implementation

    #region Tracing and logging

    private long _outputbytes;
    private long _bytessent;
    public sealed override long OutputBytes => _outputbytes;

    #endregion


    #region State management

    protected override void OnEnterCompleted()
    {
      base.OnEnterCompleted();

      // The per-response count is added to the running total and then reset; 300 bytes and then
      // 700 bytes over two responses give a BytesSent of 1000.
      _bytessent += _outputbytes;
      _outputbytes = 0;
    }

    protected sealed override void OnSendComplete()
    {
      // The queued SendStartEvent starts reading content only if Sending is null when it is
      // processed.
      if (R.HasPendingContent())
      {
        SetState(new WriteContent());
        QueueEvent(new SendStartEvent());
      }
      else
        QueueEvent(new TransactionCompletedEvent());
    }

    #endregion


    #region Stream I/O

    private void WriteBegin(IWritingState writing)
    {
      var buffer = writing.Buffer;
      var bytestosend = writing.BytesToSend;
      // At most the first 1024 bytes of the write are dumped.
      if (ShowData)
        Log.CreateDebug().WithHeader("[{0,-30}] <---- {1} bytes", this, bytestosend)
          .WithData(HexDump.Convert(buffer, 0, Math.Min(bytestosend, 1024), 16))
          .Submit();
      try
      {
        // The timer is armed before the write begins and cleared in WriteEnd.
        if (S.EnableSendTimeout)
          SetContextTimer(HttpContextLocal.ResponseSendTimeout);
        // The callback only queues the completion with the byte count. The returned AR is kept on
        // the writing state, where WriteEnd uses it.
        writing.AR = IO.BeginWrite(buffer, 0, bytestosend, ar => QueueEvent(new WriteCompleteEvent(ar, bytestosend)), bytestosend);
      }
      catch (Exception ex)
      {
        QueueEvent(new TerminalErrorEvent(ex));
      }
    }

    private bool WriteEnd(IWritingState writing)
    {
      var success = true;
      try
      {
        // The timer is cleared before EndWrite, so a write that throws does not leave it armed.
        ClearContextTimer();
        IO.EndWrite(writing.AR);
        // Bytes are counted only after EndWrite succeeds, and they are added atomically.
        System.Threading.Interlocked.Add(ref _outputbytes, writing.BytesToSend);
      }
      catch (Exception ex)
      {
        Warning($"W2496-07: HTTP write error [{ex.GetType().Name}] in state [{State}]:", ex);
        QueueEvent(new TerminalErrorEvent(ex));
        success = false;
      }
      return success;
    }

    #endregion

    #endregion
  }
}
