/*
 * Reads request bytes from the connection, feeds them to the request reader and turns the results
 * into request events. A receive start begins one asynchronous read into a 32 KB buffer. Its
 * completion records how many bytes arrived and queues processing, which hands the buffered bytes
 * to the reader piece by piece until the header is parsed or the content is complete. A parsed
 * header selects a chunked or length-based content reader, or completes a request that has no
 * body. The class also owns the transport stream: IO exposes it, and a subclass can replace it
 * with a secured stream.
 */
using System;
using System.Net.Sockets;
using System.IO;
using Common;
using Communication.Server.HTTP.Abstract;
using Communication.Server.HTTP.Readers;

namespace Communication.Server.HTTP.Implementation.Context
{
  public abstract class HttpContext062Receiving : HttpContext061Sending
  {
    private long _bytesreceived;

    #region Constructor

    protected HttpContext062Receiving()
    {
      _httpreader = new HttpRequestReader();
      AddHandler<ReceiveStartEvent>(ProcessReceiveStart);
      AddHandler<ReceiveCompleteEvent>(ProcessReceiveComplete);
      AddHandler<ReceiveProcessEvent>(ProcessReceiveProcess);
    }

    #endregion


    #region Virtual properties

    /// <summary>
    /// Closing is also held back while a read is outstanding.
    /// </summary>
    protected override bool CanClose => base.CanClose && (_pendingread == null);

    #endregion


    #region Public properties

    public override long BytesReceived => _bytesreceived;

    #endregion


    #region Internal properties

    protected HttpContentReader _contentreader;

    #endregion


    #region Internal methods

    /// <summary>
    /// Bytes from the last read that the reader has not yet consumed lie between _bufferoffset and
    /// _bufferbytes. Both return to zero once everything has been consumed.
    /// </summary>
    private byte[] _receivebuffer = new byte[32768];
    private int _bufferbytes = 0;
    private int _bufferoffset = 0;

    protected override bool IsReadyToReceive()
    {
      // No new read is started while unconsumed bytes remain. This keeps the receive buffer from
      // being overwritten before the reader has taken all of it, and it means _bufferoffset is
      // zero whenever ReadEnd stores a new count.
      var notready = ((IO is null) || (_pendingread != null) || !(State is IShouldReceive) || IsHiWater || !Reader.IsReadPending) || 0 < _bufferbytes;
      return !notready;
    }

    #region Events

    private void ProcessReceiveStart(ReceiveStartEvent e)
    {
      if (ShouldCloseConnection)
        QueueEvent(new CloseEvent("should-close"));
      else
        ReadBegin();
    }

    private void ProcessReceiveComplete(ReceiveCompleteEvent e)
    {
      // After shutdown the finished read is discarded and cleanup is allowed to continue. A
      // completion for any read other than the pending one is reported.
      if (State is IShutdown)
      {
        _pendingread = null;
        QueueEvent(new CleanupCompletedEvent());
      }
      else if (e.AR == _pendingread)
        ReadEnd();
      else
        ReportUnhandledEvent(e);
    }

    private void ProcessReceiveProcess(ReceiveProcessEvent e)
    {
      try
      {
        if (!(State is IShutdown))
        {
          int bytestody;
          // The loop runs while the reader consumes bytes. ReadBytes returns zero once the buffer
          // is empty or the reader takes nothing.
          while ((bytestody = ReadBytes()) > 0)
          {
            _inputbytes += bytestody;
            if (Reader.IsHeaderComplete)
              ReadProcessHeader();
            else if (true == Reader.IsContentReady)
            {
              Reader.EndContent();
              QueueEvent(new RequestCompleteEvent());
              // Breaking here can leave bytes buffered, and IsReadyToReceive refuses new reads
              // until those bytes are consumed.
              break;
            }
          }
          // More data is requested only if the reader still expects it and the context is below
          // its high-water mark.
          if (Reader.IsReadPending && !IsHiWater)
            QueueEvent(new ReceiveStartEvent());
        }
      }
      catch (Exception ex)
      {
        QueueEvent(new TerminalErrorEvent(ex));
      }
    }

    #endregion


    #region Stream I/O

    #region TRANSPORT STREAM INTERCEPTION
    public sealed override Stream IO => _activestream;
    #endregion

    public sealed override long InputBytes => _inputbytes;
    public bool AreBufferBytesPending => (_bufferbytes > 0);

    public override HttpRequestReader Reader => _httpreader;
    protected override bool IsContentReaderCompleted => ((_contentreader is null) || _contentreader.IsCompleted);

    private void ReadBegin()
    {
      ValidateEventProcessing(true);
      try
      {
        if (IsReadyToReceive())
        {
          // _pendingread marks the read as outstanding until ReadEnd clears it, and the callback
          // only queues the completion.
          _pendingread = IO.BeginRead(_receivebuffer, 0, _receivebuffer.Length, ar => QueueEvent(new ReceiveCompleteEvent(ar)), null);
          // The receive timeout applies only while a header or content is being read, not while a
          // keep-alive connection sits idle.
          if (S.EnableReceiveTimeout)
            if ((State is ReadHeader) || (State is ReadContent))
              SetContextTimer(HttpContextLocal.RequestReceiveTimeout);
        }
      }
      catch (Exception ex)
      {
        QueueEvent(new TerminalErrorEvent(ex));
        return;
      }
    }

    private void ReadEnd()
    {
      ValidateEventProcessing(true);
      try
      {
        try
        {
          var bytescount = IO.EndRead(_pendingread);
          if (bytescount == 0) // This indicates the socket was gracefully closed
            QueueEvent(new CloseEvent("graceful"));
          else
          {
            _bufferbytes = bytescount;
            if (ShowData)
              Log.CreateDebug().WithHeader("[{0,-30}] ----> {1} bytes [{2}]", this, _bufferbytes, Reader.DebugState)
                .WithData(HexDump.Convert(_receivebuffer, 0, Math.Min(_bufferbytes, 1024), 16))
                .Submit();
            // The first bytes on an idle keep-alive connection begin a new request.
            if (State is KeepAlive)
              SetState(new ReadHeader());
            if (Reader.IsReadPending)
              QueueEvent(new ReceiveProcessEvent());
          }
        }
        catch (Exception ex)
        {
          // A read failure on an idle keep-alive connection just closes it, while a failure during
          // a request is a terminal error.
          if (State is KeepAlive)
            QueueEvent(new CloseEvent("keepalive-receive-error"));
          else
            QueueEvent(new TerminalErrorEvent(ex));
        }
      }
      finally
      {
        // The pending read is cleared in every case, including on exceptions.
        _pendingread = null;
      }
    }

    private int ReadBytes()
    {
      var bytescount = 0;
      if (_bufferoffset < _bufferbytes)
      {
        // Suppose the buffer holds 1000 bytes and the reader takes 600: the offset becomes 600 and
        // the next call offers 400. When those are consumed too, both values reset to 0.
        bytescount = Reader.ReadBytes(_receivebuffer, _bufferoffset, _bufferbytes - _bufferoffset);
        _bufferoffset += bytescount;
      }
      if (_bufferoffset == _bufferbytes)
      {
        _bufferoffset = _bufferbytes = 0;
      }
      return bytescount;
    }

    private void ReadProcessHeader()
    {
      Q.ProcessQuery(Reader.Query);

      var lines = Reader.HeaderLines;
      foreach (var headerline in lines)
        Q.ProcessHeaderLine(headerline);

      TraceReadHeaders();

      // Chunked encoding takes precedence over Content-Length. A length of zero or less means
      // there is no body, and the request completes at once.
      if (Q.IsChunked)
      {
        _contentreader = new ChunkedReader(Q);
        Reader.StartContent(_contentreader);
        SetState(new ReadContent());
      }
      else if (Q.ContentLength > 0)
      {
        _contentreader = new BasicReader(Q);
        Reader.StartContent(_contentreader);
        SetState(new ReadContent());
      }
      else
      {
        Reader.EndContent();
        QueueEvent(new RequestCompleteEvent());
      }
    }

    #endregion

    #endregion


    #region Implementation

    #region TCP Streams

    protected override void AcquireIOStream()
    {
      // A second acquisition throws instead of replacing the stream.
      if (_basicstream != null)
        throw new InvalidOperationException("E4084-09: basic stream was already acquired.");
      _basicstream = Client.GetStream();
      _activestream = _basicstream;
    }

    /// <summary>
    /// Later reads and writes through IO use the new stream. The basic stream is kept so that
    /// Cleanup can close it.
    /// </summary>
    protected override void SwitchToIOStream(Stream securestream) => _activestream = securestream;

    private Stream _activestream;
    private NetworkStream _basicstream;

    #endregion


    #region State management

    protected override void EnterWriteHeader()
    {
      base.EnterWriteHeader();
      // Entering the header-writing state starts the send pipeline of the base class.
      QueueEvent(new SendStartEvent());
    }

    protected override void OnEnterCompleted()
    {
      base.OnEnterCompleted();
      _httpreader.Finish();
      // Bytes consumed for this request are folded into BytesReceived, and the per-request count
      // is reset.
      _bytesreceived += _inputbytes;
      _inputbytes = 0;
    }

    protected override void ResetPerRequestVariables()
    {
      base.ResetPerRequestVariables();
      _contentreader = null;
    }

    protected override void Cleanup()
    {
      _httpreader?.Dispose();
      // The network stream is closed here. The subclass disposes its secure wrapper before calling
      // down to this method.
      _basicstream?.Close();
      _basicstream = null;
      _activestream = null;
      base.Cleanup();
    }

    #endregion


    #region Stream I/O

    private readonly HttpRequestReader _httpreader;
    private System.IAsyncResult _pendingread;
    private long _inputbytes;

    #endregion

    #endregion
  }
}
