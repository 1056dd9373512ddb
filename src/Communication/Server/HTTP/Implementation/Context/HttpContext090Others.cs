using System;
using Common;
using Communication.Server.HTTP.Abstract;

namespace Communication.Server.HTTP.Implementation.Context
{
  /// <summary>
  /// Request and response objects of each transaction, the server's log record of a completed
  /// transaction, and the connection's way on afterwards: kept alive for the next request or
  /// closed.
  /// </summary>
  public abstract class HttpContext090Others : HttpContext070Security
  {
    private HttpLocalRequest _q;
    private HttpLocalResponse _r;

    #region Constructor

    protected HttpContext090Others()
    {
      AddHandler<KeepAliveEvent>(ProcessKeepAlive);
    }

    #endregion


    #region Properties

    protected override HttpLocalRequest Q => _q;

    protected override HttpLocalResponse R => _r;

    /// <summary>
    /// The server starts no switch to raw mode on these contexts.
    /// </summary>
    protected override bool IsProtocolSwitching => false;

    /// <summary>
    /// HTTP/1.1 keeps the connection unless a side asks to close it; HTTP/1.0 only when the
    /// client asks for keep-alive.
    /// </summary>
    private bool IsKeepAliveRequested
    {
      get
      {
        var connection = _q?.Headers["Connection"];
        if (connection != null && connection.IndexOf("close", StringComparison.OrdinalIgnoreCase) >= 0) return false;
        if (_r?.Headers["Connection"]?.IndexOf("close", StringComparison.OrdinalIgnoreCase) >= 0) return false;
        if (_q?.Version == "HTTP/1.0") return connection != null && connection.IndexOf("keep-alive", StringComparison.OrdinalIgnoreCase) >= 0;
        return true;
      }
    }

    #endregion


    #region Events

    private class KeepAliveEvent : HttpContextEventBase { }

    private void ProcessKeepAlive(KeepAliveEvent e)
    {
      if (State is Completed)
      {
        if (ShouldCloseConnection || _mustcloseafter || !IsKeepAliveRequested)
          QueueEvent(new CloseEvent("connection-close"));
        else
          SetState(new KeepAlive());
      }
      else if (!(State is IShutdown))
        ReportUnhandledEvent(e);
    }

    #endregion


    #region State management

    protected override void StartRequest()
    {
      _q = new HttpLocalRequest(this, GetNextRequestID());
    }

    /// <summary>
    /// An error reply replaces a response that was already started.
    /// </summary>
    protected override void StartResponse()
    {
      _r?.Cleanup();
      _r = new HttpLocalResponse(this, _q);
    }

    /// <summary>
    /// The log record is written before the layers below fold this transaction's byte counts into
    /// the connection's totals.
    /// </summary>
    protected override void OnEnterCompleted()
    {
      S.WriteLogRecord(this);
      base.OnEnterCompleted();
      QueueEvent(new KeepAliveEvent());
    }

    /// <summary>
    /// Bytes of a pipelined request already in the buffer are parsed at once; else the connection
    /// waits, under the idle timeout, for the next request.
    /// </summary>
    protected override void EnterKeepAlive()
    {
      base.EnterKeepAlive();
      EnableIdleTimer(true);
      if (AreBufferBytesPending)
      {
        SetState(new ReadHeader());
        QueueEvent(new ReceiveProcessEvent());
      }
      else
        QueueEvent(new ReceiveStartEvent());
    }

    protected override void Cleanup()
    {
      _r?.Cleanup();
      Info.ReportContext(this, HttpServerClientEvent.Closed);
      base.Cleanup();
      Client.Close();
    }

    #endregion
  }
}
