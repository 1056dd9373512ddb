/*
 * Layers timeouts, error responses, diagnostics and handler execution onto the connection state
 * machine. Timers are kept in the server's timer set keyed by the context, and their expiry
 * becomes a TimeoutEvent that closes the connection. The handler found for the raw URL is started
 * directly when asynchronous or on a scheduler work item when synchronous, and every outcome
 * returns as a queued event. Failures produce an error response marked to close the connection,
 * after which the ExecState flags decide when the response is finished and WriteHeader is entered.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Communication.Exceptions;
using Communication.Interfaces.HTTP;
using Communication.Interfaces;
using Common;
using Common.Statistics;
using Communication.Server.HTTP.Abstract;
using Scheduling;

namespace Communication.Server.HTTP.Implementation.Context {
////////////////////////////////////////////////////////////////////////////////////////
// TIMEOUTS
////////////////////////////////////////////////////////////////////////////////////////
//
public abstract class HttpContext020Timeouts : HttpContext010State {

public HttpContext020Timeouts() {
  AddHandler<TimeoutEvent>(ProcessIdleTimeout);
}//constructor

/// <summary>
/// Any timeout, idle or execution, closes the connection.
/// </summary>
private void ProcessIdleTimeout(TimeoutEvent e) { QueueEvent(new CloseEvent(e)); }

/// <summary>
/// Reaching Final cancels any timer still pending for this context.
/// </summary>
protected override void OnStateChanged(IoState sold,IoState snew) { base.OnStateChanged(sold,snew);
  if (snew is Final) {
    ClearContextTimer();
  }
}//OnStateChanged

/// <summary>
/// Calling with false clears a running timer and arms no new one.
/// </summary>
protected override void EnableIdleTimer(bool enable) {
  // When the idle timeout is disabled, a call with true neither arms nor clears a timer.
  if (enable && !HttpContextLocal.DisabledConnectionIdleTimeout) {
    SetContextTimer(HttpContextLocal.ConnectionIdleTimeoutLong);
  }
  else if (!enable) { ClearContextTimer(); }}//EnableIdleTimer

////////////////////////////////////////////////////////////////////////////////////////
// OBJECT TIMERS
////////////////////////////////////////////////////////////////////////////////////////
//
protected void SetContextTimer(double timeout) {
  TraceDebug(ShowTimers,"M4554-16: timeout "+timeout.ToString("0.000")+"s set.");
  // Keyed by this context, the same key ClearContextTimer cancels; the execution limit in
  // OnExecuteAsyncStarted uses this same timer.
  S.Timers.SetTimeout(this,timeout,OnTimerElapsed);
}//SetContextTimer

protected void ClearContextTimer() {
  if (S.Timers.CancelTimeout(this)) { TraceDebug(ShowTimers,"M4554-16: timeout cleared."); }
}//ClearContextTimer

/// <summary>
/// The callback only queues an event, so the close itself runs in the state machine.
/// </summary>
private void OnTimerElapsed() { QueueEvent(new TimeoutEvent()); }

}//class HttpContext020Timeouts
////////////////////////////////////////////////////////////////////////////////////////
}//namespace Communication.Server.HTTP.Implementation.Context

namespace Communication.Server.HTTP.Implementation.Context {
////////////////////////////////////////////////////////////////////////////////////////
// ERROR
////////////////////////////////////////////////////////////////////////////////////////
//
public abstract class HttpContext030Errors : HttpContext020Timeouts {

/// <summary>
/// A null error is replaced by a generic server error. If formatting fails, including when the
/// output stream is missing, a plain-text body holding the status line is written instead. Both
/// paths queue ExecuteContinueEvent so that OnExecuteContinue can finish the response.
/// </summary>
private void GenerateErrorResponse(Int32 status,Exception error) {
  error = error ?? new HttpServerErrorException("E2075-04: HTTP unspecified server error.");
  try {
    Response.ContentType = "text/html";
    Response.StatusCode = status;
    Response.Headers.Add("Connection","close");
    var os = Response.OutputStream;
    if (os == null) {
      throw new InvalidOperationException("E2331-02: HTTP context ["+ID+"] response stream is no longer available."); }

    (S.ResponseFormatter ?? Common.ObjectFactory.GetService<IHttpResponseFormatter>())
    .ResultToHttpResponse(os,Response.Status,error);
    QueueEvent(new ExecuteContinueEvent());
  }
  catch(Exception ex) {
    Warning(true,"W2075-05: HTTP in state ["+State+"] error ["+ex.GetType().Name+"], generating default response:",ex);
    Response.ContentType = "text/plain";
    Response.StatusCode = status;
    Response.Write(Response.Status);
    QueueEvent(new ExecuteContinueEvent());
  }

  Warning("W2632-03: HTTP status "+status+" error ["+error.GetType().Name+"] response generated:",ObjectDebugFormatter.ToDebugString(GetContextInformation()),error);
}//GenerateErrorResponse

/// <summary>
/// Queues SetCloseAfterEvent so that ShouldCloseConnection reports true for this response.
/// </summary>
private void EmitErrorResponse(Int32 status,Exception error=null) { 
	StartResponse();
	QueueEvent(new SetCloseAfterEvent());
	GenerateErrorResponse(status,error);
}//EmitErrorResponse

protected void EmitErrorResponse(Exception error) { 
	// The status is taken from the outer error; the converter walks its inner exceptions itself,
	// so a status an outer one carries wins.
	var status = HttpStatusConverter.GetExceptionHttpStatus(error); 
	EmitErrorResponse(status,error);
}//EmitErrorResponse

}//class HttpContext030Errors
////////////////////////////////////////////////////////////////////////////////////////
}//namespace Communication.Server.HTTP.Implementation.Context

namespace Communication.Server.HTTP.Implementation.Context {
////////////////////////////////////////////////////////////////////////////////////////
// DIAGNOSTIC
////////////////////////////////////////////////////////////////////////////////////////
//
public abstract class HttpContext040Diagnostics : HttpContext030Errors, IServerSessionObject {

#region IServerSessionObject
/// <summary>
/// Null when there is no client or no socket.
/// </summary>
EndPoint IServerSessionObject.ClientEndPoint  { get { 
  if (Client == null) { return null; } 
  if (Client.Client == null) { return null; }
  return Client.Client.RemoteEndPoint;
}}//ClientEndPoint

String IServerSessionObject.ID { get { return ID.ToString()??""; }}

/// <summary>
/// Exposes the type of the current state object.
/// </summary>
Object IServerSessionObject.State { get { return State.GetType(); }}
#endregion

private PerformanceEvent _reqperfe;

protected void TraceReadHeaders() { 
  if ( (ShowHeaders || ShowIO) && !DisableTrace) {
    var lm = Common.Log.CreateDebug().WithHeader("M4645-10: [{0,5}] {1} {2}",ID,Request.HttpMethod,Request.RawUrl);
    if (ShowHeaders && Reader != null) { lm.AddData(Reader.HeaderText); }
    lm.Submit(); }
}//TraceReadHeaders

/// <summary>
/// Adds a key such as "Response.404" to the per-request performance event.
/// </summary>
protected void ReportResponseStatus(Int32 status) { PerformanceEventAddKey(_reqperfe, "Response."+status); }

/// <summary>
/// The performance event covers one request: it is created on entering ReadHeader and released on
/// entering Completed.
/// </summary>
protected override void OnStateChanged(IoState sold,IoState snew) { base.OnStateChanged(sold,snew);
  if (snew is ReadHeader) {               _reqperfe = CreatePerformanceEvent("Request"); } 
  else if (snew is Completed) { _reqperfe = ClearPerformanceEvent(_reqperfe);     }
}//OnStateChanged

/// <summary>
/// Errors of these three types pass silently, and any other is logged. The exception is never
/// replaced and the result is always false, so ProcessExecuteError passes the original error on.
/// </summary>
protected override bool OnTranslateError(ref Exception ex) {
  if (ex is IOException) { }
  else if (ex is System.Threading.ThreadAbortException) { }
  else if (ex is HttpContextTerminatedException) { }
  else { 
    Warning(ShowWarnings,"W2075-11: HTTP error ["+ex.GetType().Name+"] in state ["+State+"]",ex);
  }
  return false;
}//OnTranslateError

}//class HttpContext040Diagnostics
////////////////////////////////////////////////////////////////////////////////////////
}//namespace Communication.Server.HTTP.Implementation.Context

namespace Communication.Server.HTTP.Implementation.Context {
////////////////////////////////////////////////////////////////////////////////////////
// EXECUTION
////////////////////////////////////////////////////////////////////////////////////////
//
public abstract class HttpContext050Execution : HttpContext040Diagnostics {

private ExecState                      _estate = new ExecState();
private Double                         _durationlimit;
private IHttpHandlerWrapper            _handler;

protected HttpContext050Execution() {
  AddHandler<ExecuteRunEvent>(ProcessExecuteRun);
}//constructor

/// <summary>
/// When Info refuses to queue the execution, ServerBusy is posted.
/// </summary>
protected sealed override void OnExecuteInitiate() { if (!_executeinitiated) {
  _executeinitiated = true;
  StartResponse();
  if (!Info.QueueExecute(this)) {
    TraceError("serverbusy");
    PostEvent(Event.ServerBusy);
  }}}//OnExecuteInitiate

private void OnExecuteRun() { 
  try {

    Info.ReportContext(this,HttpServerClientEvent.ExecuteRun);
    _handler = S.GetHandler(this,Request.RawUrl);
    ClearExecutionDurationLimit();
    // An asynchronous handler is begun on the current thread; a synchronous one moves to a
    // scheduler work item.
    if (_handler is IHttpAsyncHandler) { ExecuteAsynchronousHandler(); }
    else {
      Scheduler.QueueWork(ExecuteHandlerWorkItem,Scheduling.Priority.Default); }

  }
  catch(Exception ex) { QueueEvent(new ExecuteErrorEvent(ex)); }
}//OnExecuteRun

/// <summary>
/// A zero limit becomes 1 second; for example, a handler whose DurationLimit is 0 gets a 1.0 s
/// timer when EnableExecuteTimeout is on.
/// </summary>
protected override void OnExecuteAsyncStarted() { 
  SetState(new Executing());
  if (0.0 == _durationlimit) { _durationlimit = 1.0; }
  if (S.EnableExecuteTimeout) {
    SetContextTimer(_durationlimit); }
  _estate.AsyncStart();
}//OnExecuteAsyncStarted

/// <summary>
/// If the handler finished while the flag was 1, its earlier ExecuteContinue had no effect, so a
/// new one is queued here.
/// </summary>
protected override void OnExecuteAsyncWait() { 
  _estate.AsyncWait();
  if (_estate.Completed) {
    QueueEvent(new ExecuteContinueEvent()); }
}//OnExecuteAsyncWait

/// <summary>
/// Finishes the response only when CanComplete holds; the move to WriteHeader happens only from
/// Executing.
/// </summary>
protected override void OnExecuteContinue() { 
  if (_estate.CanComplete) {
    if (R == null) {
      QueueEvent(new ErrorEvent(new InvalidOperationException("E2332-02: HTTP response unavailable."))); }
    else {
      R.FinishWrite();
      Info.ReportContext(this,HttpServerClientEvent.ExecuteCompleted);
      if (State is Executing) { SetState(new WriteHeader()); }
    }
  }//if
}//OnExecuteContinue

/// <summary>
/// Marks the run as finished and failed, then emits the error response, whose queued
/// ExecuteContinueEvent lets OnExecuteContinue proceed.
/// </summary>
protected override void OnExecuteError(Exception error) { 

  _estate.Completed = true;
  _estate.HasFailed = true;
  EmitErrorResponse(error);
}//OnExecuteError

/// <summary>
/// If request data was not fully read, the connection is marked to close at the next ReadHeader.
/// Completions that arrive in Closing or Final are dropped.
/// </summary>
protected override void OnExecuteCompleted() { 
  if ( (State is Executing) || (State is ReadContent) || (State is WriteHeader)
  || (State is WriteContent) ) {
    if (!IsContentReaderCompleted || (State is ReadContent)) {
      Warning("W2075-07: HTTP handler ["+_handler+"] did not process request data, cancel connection after.");
      _mustcloseafter = true; }
    _estate.Completed = true;
    QueueEvent(new ExecuteContinueEvent()); }
  else if ((State is Closing) || (State is Final)) { return; }
  else { 
    Warning("W2075-78: HTTP unexpected [OnExecuteCompleted] in state ["+State+"].");
  }
}//OnExecuteCompleted

protected override void OnEnterCompleted() { base.OnEnterCompleted();
  _handler = null; }//OnEnterCompleted

/// <summary>
/// A fresh ExecState per request means Completed is false and AsyncFlag is 0.
/// </summary>
protected override void ResetPerRequestVariables() { base.ResetPerRequestVariables();
  _estate = new ExecState(); }//ResetPerRequestVariables

/// <summary>
/// Runs the handler only in states marked ICanExecute; in Final the event is dropped.
/// </summary>
private void ProcessExecuteRun(ExecuteRunEvent e) {
  if (State is ICanExecute) {
    OnExecuteRun();
  }
  else if (State is Final) {
    return; }
  else { 
    ReportUnhandledEvent(e);
  }
}//ProcessExecuteRun

private void ClearExecutionDurationLimit() { _durationlimit = 0; }
private void SetDurationLimit(Double limit) { _durationlimit = limit; }

/// <summary>
/// Refuses to run once the server has stopped; that exception, like a handler failure, is reported
/// as ExecuteErrorEvent.
/// </summary>
private void ExecuteHandlerWorkItem() {
  try {
    if (S.IsRunning) {
      if (_handler is IHttpAsyncHandler) { ExecuteAsynchronousHandler(); }
      else { ExecuteSynchronousHandler(); }}
    else {
      throw new InvalidOperationException("E2754-18: HTTP context ["+ID+"] server is not running."); }}//else
  catch(Exception ex) { QueueEvent(new ExecuteErrorEvent(ex)); }
}//ExecuteHandlerWorkItem

private void ExecuteSynchronousHandler() {
  // The handler's Process call runs synchronously on the worker, outside event processing.
  ValidateEventProcessing(false);
  _handler.Process(this,null,null);
  QueueEvent(new ExecuteCompletedEvent());
}//ExecuteSynchronousHandler

/// <summary>
/// The limit comes from the handler when it implements IHttpAsyncHandlerTimeout, otherwise from the
/// default. ExecuteAsyncWait is queued in finally, so the flag reaches 2 even when
/// BeginProcessRequest throws.
/// </summary>
private void ExecuteAsynchronousHandler() {
  var ah = (IHttpAsyncHandler)_handler;
  var to = ah as IHttpAsyncHandlerTimeout;
  if (to != null) { SetDurationLimit(to.DurationLimit); }
  else { SetDurationLimit(HttpContextLocal.DurationLimitDefault); }
  try {
    try {
      QueueEvent(HttpContext000Abstract.Event.ExecuteAsyncStart);
      ah.BeginProcessRequest(this,ExecuteHandlerCompleted,null);
    }
    catch(Exception ex) {
      Warning("W4507-12: HTTP handler ["+ah+"] failed: "+ex.PruneToSignificant().Message,ex);
      QueueEvent(new ExecuteErrorEvent(ex));
    }
  }
	finally { QueueEvent(HttpContext000Abstract.Event.ExecuteAsyncWait); }
}//ExecuteAsynchronousHandler

/// <summary>
/// Errors from EndProcessRequest, or a handler that is not asynchronous, become an
/// ExecuteErrorEvent.
/// </summary>
private void ExecuteHandlerCompleted(IAsyncResult ar) {
  try {
    var ah = _handler as IHttpAsyncHandler;
    if (ah != null) {
      ah.EndProcessRequest(ar);
      QueueEvent(new ExecuteCompletedEvent());
    }
    else {
      throw new InvalidOperationException("E2952-01: HTTP handler not supported.");
    }
  }
  catch(Exception ex) {
    Warning("W2076-01: HTTP complete [ExecuteHandlerCompleted] error ["+ex.GetType().Name+"]:",ex);
    QueueEvent(new ExecuteErrorEvent(ex));
  }
}//ExecuteHandlerCompleted
}//class HttpContext050Execution
////////////////////////////////////////////////////////////////////////////////////////
}//namespace Communication.Server.HTTP.Implementation.Context
