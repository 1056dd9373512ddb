/*
 * Drives one HTTP connection's life as an event-driven state machine. Events queued through
 * QueueEvent are dispatched by type to the Process* handlers, which move the connection through
 * states such as Initial, Starting, ReadHeader, Executing, WriteHeader, Completed, Closing and
 * Final. Every state change goes through Machine, which calls OnStateChanged; exit hooks for the
 * old state run before entry hooks for the new one, and derived classes override those hooks and
 * call the base first. Execution of a request starts either on a high-water signal or when the
 * request is complete, and _executeinitiated limits it to one start per request.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Communication.Exceptions;
using Communication.Interfaces.HTTP;
using Communication.Interfaces;
using Common;

namespace Communication.Server.HTTP.Implementation.Context {
////////////////////////////////////////////////////////////////////////////////////////
/// HTTP context implementation state class
////////////////////////////////////////////////////////////////////////////////////////
//
public abstract class HttpContext010State : HttpContext000Abstract {
/// <summary>
/// Starts in Initial, logs events and state changes on request, and forwards each state change to
/// the owning context, which is the only route to its enter and exit hooks.
/// </summary>
private class Machine : EventStateMachine<object,IoState> {
private readonly HttpContext010State _parent;

  public Machine(HttpContext010State parent) : base(new Initial()) { _parent = parent; }

  protected override void OnBeforeEventProcess(object e) { base.OnBeforeEventProcess(e); 
  }

  protected override void OnAfterEventProcess(object e) { base.OnAfterEventProcess(e);
    if (_parent.ShowEvents) {
      Log.Debug("[{0,-30}] state [{1,-40}] ----- [{2}]",_parent,State,e); }}

  protected override void OnAfterStateChange(IoState sold,IoState snew) { base.OnAfterStateChange(sold,snew);
    if (_parent.ShowState || _parent.ShowEvents) {
      Log.Debug("[{0,-30}] state [{1,-40}] ====> [{2}]",_parent,sold,snew); }
    _parent.OnStateChanged(sold,snew);
  }}//Machine

private readonly Machine _machine;
/// <summary>
/// _tstart is set on entering ReadHeader and _tend on entering Completed; Duration is their
/// difference in seconds.
/// </summary>
private DateTime _tstart, _tend;
/// <summary>
/// Set by RequestHiWater, cleared by RequestLowWater and by request completion.
/// </summary>
private bool _hiwater;
/// <summary>
/// Set only by SetCloseAfterEvent and reported through ShouldCloseConnection; nothing here clears
/// it.
/// </summary>
private bool _closeafter;

protected void AddHandler<E>(Action<E> a) { _machine.AddHandler(a); }
protected override E QueueEvent<E>(E e) { _machine.QueueEvent(e); return e; }
protected void SetState(IoState snew) { _machine.SetState(snew); }
protected IoState State { get { return _machine.State; }}

public override double Duration { get { return (_tend-_tstart).TotalSeconds; }}
public override DateTime StartTime { get { return _tstart; }}
internal bool IsClosing { get; private set; }
protected override bool IsHiWater { get { return _hiwater; }}
protected override bool ShouldCloseConnection { get { return _closeafter; }}
protected bool IsProcessing { get { return _machine.IsProcessing; }}
internal int ReadState { get; set; }
internal int WriteState { get; set; }
internal bool LineFeedPending { get; set; }
/// <summary>
/// True only in ReadHeader, ReadContent and KeepAlive.
/// </summary>
internal bool IsReadPending {
get { return (  (State is ReadHeader) || (State is ReadContent) || (State is KeepAlive) ); }}

internal X509Certificate2 ClientCertificate { get; set; }
internal X509Chain CertificateChain { get; set; }


/// <summary>
/// Per-request execution progress. AsyncFlag is 0 for a synchronous run, 1 once an async handler
/// was started, and 2 once the starting code has returned. An async handler that finishes while the
/// flag is still 1 cannot complete the request until AsyncWait moves the flag to 2.
/// </summary>
protected struct ExecState {
  public bool Completed;
  public int  AsyncFlag;
  public bool HasFailed;
  public bool CanComplete { get { return (0 == AsyncFlag || 2 == AsyncFlag) && Completed; }}
  public void AsyncStart() { Debug.Assert(0 == AsyncFlag); AsyncFlag = 1; }
  public void AsyncWait()  { Debug.Assert(1 == AsyncFlag); AsyncFlag = 2; }
}//ExecState

protected StringBuilder _headerLines = new StringBuilder();
protected int           _headerPosition = 0;
/// <summary>
/// Set by OnExecuteInitiate and reset per request, so high water and request completion together
/// start execution once.
/// </summary>
protected bool          _executeinitiated = false;
/// <summary>
/// Set when a handler left request data unread; it is not reset per request, so the next ReadHeader
/// entry closes the connection instead of receiving.
/// </summary>
protected bool          _mustcloseafter = false;

public HttpContext010State() {
  _machine = new Machine(this);
  AddHandler<Event>(ProcessEvent);
  AddHandler<StartEvent>(ProcessStart);
  AddHandler<ExecuteContinueEvent>(ProcessExecuteContinue);
  AddHandler<RequestCompleteEvent>(ProcessRequestComplete);
  AddHandler<ResponseDeliveredEvent>(ProcessResponseDelivered);
  AddHandler<TransactionCompletedEvent>(ProcessTransactionCompleted);
  AddHandler<EndTransactionEvent>(ProcessEndTransaction);
  AddHandler<ExecuteCompletedEvent>(ProcessExecuteCompleted);
  AddHandler<ExecuteErrorEvent>(ProcessExecuteError);
  AddHandler<TerminalErrorEvent>(ProcessTerminalError);
  AddHandler<ErrorEvent>(ProcessError);
  AddHandler<SetCloseAfterEvent>(ProcessSetCloseAfter);
  AddHandler<CloseEvent>(ProcessClose);
  AddHandler<CleanupCompletedEvent>(ProcessCleanupCompleted);
}//HttpContext010State

	public override bool DisableTrace { get { return S.DisableTrace; }}

[Conditional("DEBUG")] 
	protected void TraceError(String format,params Object[] args) { Log.Debug("["+this.ToString()+"] "+format,args); }

public override String ToString() { return GetType().Name+"("+ID+")"; }

protected override void OnEnterCompleted() { base.OnEnterCompleted();
  _tend = DateTime.UtcNow;
}//OnEnterCompleted

/// <summary>
/// The Completed state is reached through EndTransactionEvent and ProcessEndTransaction, not set
/// here.
/// </summary>
protected override void OnTransactionCompleted() { 
  QueueEvent(new EndTransactionEvent());
}//OnTransactionCompleted

/// <summary>
/// Runs on entering Closing: it unregisters the context from the server first, then lets
/// ProcessCleanupCompleted decide whether Final can be reached.
/// </summary>
protected override void Cleanup() {

  S.UnRegister(this);

  QueueEvent(new CleanupCompletedEvent());
}//Cleanup

protected virtual void EnterWriteHeader() {}
 
protected virtual void ResetPerRequestVariables() { 
  _executeinitiated = false; }//ResetPerRequestVariables

/// <summary>
/// Begins each request cycle, including those after keep-alive: it clears read parsing state and
/// per-request fields, arms the idle timer and stamps the start time.
/// </summary>
private void OnEnterReadHeader() {

  ReadState = 0;
  LineFeedPending = false;

  ResetPerRequestVariables();

  StartRequest();
  EnableIdleTimer(true);

  _tstart = DateTime.UtcNow;

  if (_mustcloseafter) {
    QueueEvent(new CloseEvent("must-close-after")); }
  else {
    QueueEvent(new ReceiveStartEvent()); }

}//OnEnterReadHeader

protected void PostEvent(Event e) { QueueEvent(e); }

protected virtual void OnEnterRawMode() { }
protected virtual void OnExitRawMode()  { }

/// <summary>
/// Callers outside the state machine signal the buffer level only through posted events, so
/// _hiwater changes inside event processing.
/// </summary>
internal void ContinueReading() { PostEvent(Event.RequestLowWater); }  //Caller: connector
internal void TriggerHiWater()  { PostEvent(Event.RequestHiWater); }   //Caller: connector

/// <summary>
/// The old state's exit hook runs first; for example, Executing to WriteHeader calls OnLeaveExecute
/// and then EnterWriteHeader.
/// </summary>
protected virtual void OnStateChanged(IoState sold,IoState snew) {

  if (sold is Executing) { OnLeaveExecute(); } 
  else if (sold is WriteContent) { LeaveWriteContent(); } 
  else if (sold is RawMode)      { OnExitRawMode(); }

  if (snew is ReadHeader)    { OnEnterReadHeader();  } 
  else if (snew is Completed){ OnEnterCompleted();   }
  else if (snew is KeepAlive){ EnterKeepAlive();     } 
  else if (snew is WriteHeader) { EnterWriteHeader(); } 
  else if (snew is RawMode)  { OnEnterRawMode(); }
  else if (snew is Closing)  { Cleanup();  }

}//OnStateChanged

/// <summary>
/// With a server certificate, the context waits after queuing SecurityStartEvent, and a later
/// StartEvent in SecurityEstablished moves it to ReadHeader. Without a certificate, ReadHeader
/// follows at once.
/// </summary>
private void ProcessStart(StartEvent e) {

  if (State is Initial) {
    SetState(new Starting());
    AcquireIOStream();
    if (S.ServerCertificate != null) {
      QueueEvent(new SecurityStartEvent()); }
    else {
      SetState(new ReadHeader());
    }
  }
  else if (State is SecurityEstablished) {
    SetState(new ReadHeader());
  }
  else {
    ReportUnhandledEvent(e);
  }
}//ProcessStart

/// <summary>
/// Once a shutdown state is reached, every simple signal is dropped.
/// </summary>
private void ProcessEvent(Event e) { if (State is IShutdown) { return; }
switch (e) {

  case Event.RequestLowWater:  { 
    _hiwater = false;
    if (IsReadyToReceive()) {
      QueueEvent(new ReceiveStartEvent()); }
    break; }

  // Starts execution before the request is fully read, unless execution already started.
  case Event.RequestHiWater:   { 
    _hiwater = true;
    if (!_executeinitiated) {
      PostEvent(Event.ExecuteInitiate); }
    break; }

  case Event.ExecuteInitiate:  { 
    OnExecuteInitiate();
    break; }

  case Event.ExecuteAsyncStart:  {
    OnExecuteAsyncStarted();
    break; }

  case Event.ExecuteAsyncWait:  {
    OnExecuteAsyncWait();
    break; }

  // ServerBusy leads to no action here.
  case Event.ServerBusy:  {
    break; }

  case Event.IdleTimeout: { 
    QueueEvent(new CloseEvent("idle-timeout"));
    break; }
}//switch
}//ProcessEvent

/// <summary>
/// Marks the reader complete, leaves high water and enters Executing; execution starts here unless
/// high water already started it.
/// </summary>
private void ProcessRequestComplete(RequestCompleteEvent e) {
  if (Q != null) { Q.SetRequestReaderCompleted(); }
  _hiwater = false;
  SetState(new Executing());
  if (!_executeinitiated) {
    PostEvent(Event.ExecuteInitiate); }
}//ProcessRequestComplete

/// <summary>
/// Among shutdown states, only Closing drops the event silently.
/// </summary>
private void ProcessExecuteContinue(ExecuteContinueEvent e) {  
  if (!(State is IShutdown)) {
    OnExecuteContinue();
  }
  else if (State is Closing) {
    return; }
  else {
    ReportUnhandledEvent(e);
  }
}//ProcessExecuteContinue

private void ProcessExecuteCompleted(ExecuteCompletedEvent e) {
  OnExecuteCompleted();
}//ProcessExecuteCompleted

private void ProcessResponseDelivered(ResponseDeliveredEvent e) {
  OnSendComplete(); }//ProcessResponseDelivered

private void ProcessTransactionCompleted(TransactionCompletedEvent e) {
  if (State is IShutdown) { //Intercept bug.
    ReportUnhandledEvent(e); }
  else {
    OnTransactionCompleted(); }
}//ProcessTransactionCompleted

private void ProcessEndTransaction(EndTransactionEvent e) {
  SetState(new Completed());
}//ProcessEndTransaction

/// <summary>
/// Final is reached only when CanClose holds; otherwise the context stays in Closing. The machine
/// is disposed after SetState, so the Final entry hooks still run.
/// </summary>
private void ProcessCleanupCompleted(CleanupCompletedEvent e) {
  if (State is Closing) {
    if (CanClose) {
      SetState(new Final());
      _machine.Dispose();
    }
  }
  else {
    ReportUnhandledEvent(e);
  }
}//ProcessCleanupCompleted

private void ProcessError(ErrorEvent e) { 
  if (ShowWarnings) {
    Log.Create(LogSeverity.Warning)
    .WithHeader("E2075-12: HTTP context ["+ID+"] error in state ["+State+"] event ["+e+"]:")
    .WithExceptionData(e.Error)
    .Submit();}
}//ProcessError

private void ProcessExecuteError(ExecuteErrorEvent e) {
  var error = e.Error;
  OnTranslateError(ref error);
  OnExecuteError(error);
}//ProcessExecuteError

/// <summary>
/// Every terminal error closes the connection, whether or not a warning is logged.
/// </summary>
private void ProcessTerminalError(TerminalErrorEvent e) {
  if (ShowWarnings) {
		Log.CreateWarning()
    .WithSeverity(ShowWarnings ? LogSeverity.Error : LogSeverity.Warning)
    .WithHeader("E2395-11: HTTP context ["+ID+"] terminal error ["+e.Error?.GetType().Name+"] in state ["+State+"]:")
    .WithExceptionData(e.Error)
    .Submit(); }

QueueEvent(new CloseEvent(e));
}//ProcessTerminalError

private void ProcessSetCloseAfter(SetCloseAfterEvent e) { _closeafter = true; }

/// <summary>
/// Closing again in Closing or Final changes nothing, so timeouts, errors and must-close-after can
/// arrive in any order without re-running Cleanup.
/// </summary>
private void ProcessClose(CloseEvent e) {
  if (State is Final) { return; }
  if (!(State is Closing)) { 
    TraceDebug(Verbose,"M4554-14: close in state ["+State+"] reason "+e.Reason+" ...");
    SetState(new Closing()); }
}//ProcessClose

protected void ReportUnhandledEvent(Object e) {
  Warning(true,"W3154-01: event ["+e+"] unhandled in state ["+State+"].");
}//ReportUnhandledEvent

/// <summary>
/// Throws when the caller's expectation about being inside event processing does not match the
/// machine.
/// </summary>
protected void ValidateEventProcessing(bool inside) {
  if (_machine.IsProcessing != inside) {
    throw new InvalidOperationException("["+this+"] must"+(inside ? "" : " not")+" be in event-processing."); }
}//ValidateEventProcessing

}//class HttpContext010State
////////////////////////////////////////////////////////////////////////////////////////
}//namespace Communication.Server.HTTP.Implementation.Context
