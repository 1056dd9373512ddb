/*
 * Tracks one repository's session as an event-driven state machine. Public calls queue events, the
 * handlers registered in the constructor change state, and OnEnterState starts the status or
 * manifest inquiry tasks whose continuations queue completion or error events back. A status is
 * cached in Ready for StatusTTL seconds and an error in Failed for FailStateTTLInitial seconds,
 * and timers request a fresh status after entering Ready or Failed. Callers that arrive during an
 * inquiry wait in two queues, which are requeued or completed when the machine reaches a settled
 * state.
 */
using DORLERIA.Diagnostics;
using DORLERIA.Extensions;
using DORLERIA.Manifest;
using DORLERIA.Repositories.Data;
using DORLERIA.Security;
using Common;
using Common.Stateful;
using Security.Context;
using System;
using System.Threading.Tasks;

#pragma warning disable S2931 // SC0030

namespace DORLERIA.Repositories
{
  internal class RepositorySessionMonitor : StatefulObject
  {
    #region Types
    /// <summary>
    /// Common base of the two in-progress states, so ProcessEnable can test for any pending inquiry
    /// with a single type check.
    /// </summary>
    private abstract class Inquiry : StatefulObject.StateBase
    {
      #region Constructor
      protected Inquiry() :
        base()
      {
      }
      #endregion
    }
    private class StatusInquiry : Inquiry
    {
    }
    private class ManifestInquiry : Inquiry
    {
      #region Fields/properties
      /// <summary>
      /// The Ready state that was current when the manifest inquiry began. Both
      /// ProcessManifestCompleted and ProcessError return to this same object, so the session
      /// status and its expiry survive the manifest inquiry.
      /// </summary>
      public Ready Previous { get; }
      #endregion

      #region Constructor
      public ManifestInquiry(Ready previous)
      {
        Previous = previous;
      }
      #endregion
    }
    /// <summary>
    /// SessionStatus is fixed per object, while Manifest and ManifestError are settable because the
    /// same object is re-entered after each manifest inquiry.
    /// </summary>
    private class Ready : StatefulObject.StateBase
    {
      #region Fields/properties
      public RepositorySessionStatus SessionStatus { get; }
      public IManifestEntry Manifest { get; set; }
      public Exception ManifestError { get; set; }
      public DateTime Expires { get; set; }
      public bool IsExpired { get => Expires <= DateTime.UtcNow; }
      #endregion

      #region Constructor
      public Ready(RepositorySessionStatus status)
      {
        SessionStatus = status;
        // Example: a status received at time T is served from cache until T plus 60 seconds; after
        // that, IsExpired makes the next GetStatus start a new inquiry.
        Expires = DateTime.UtcNow.AddSeconds(StatusTTL);
      }
      #endregion
    }
    private class Disabled : StatefulObject.StateBase
    {
    }
    private class Failed : StatefulObject.StateBase
    {
      #region Fields/properties
      public Exception Error { get; }
      /// <summary>
      /// ProcessGetStatus compares this time against FailStateTTLInitial to decide whether to
      /// return the stored error or retry.
      /// </summary>
      public DateTime TimeEntered { get; }
      #endregion

      #region Constructor
      public Failed(Exception error)
        : base()
      {
        Error = error;
        TimeEntered = DateTime.UtcNow;
      }
      #endregion
    }
    private class GetStatusEvent : StatefulObject.WaitableEventTaskBase<RepositorySessionStatus>
    {
      #region Fields/properties
      /// <summary>
      /// When true, a Ready or Failed state starts a new inquiry instead of answering from cache.
      /// It is cleared once the event is queued, so the event is not re-inquired when it is
      /// requeued.
      /// </summary>
      public bool NoCache { get; set; }
      #endregion

      #region Constructor
      public GetStatusEvent(bool nocache) :
        base()
      {
        NoCache = nocache;
      }
      #endregion
    }
    private class GetManifestEvent : StatefulObject.WaitableEventTaskBase<IManifestEntry>
    {
    }
    private class InquiryCompletedEvent : StatefulObject.EventBase
    {
      #region Fields/properties
      public RepositorySessionStatus Status { get; }
      #endregion

      #region Constructor
      public InquiryCompletedEvent(RepositorySessionStatus status)
        : base()
      {
        Status = status;
      }
      #endregion
    }
    private class ManifestCompletedEvent : StatefulObject.EventBase
    {
      #region Fields/properties
      public IManifestEntry Result { get; }
      #endregion

      #region Constructor
      public ManifestCompletedEvent(IManifestEntry result)
        : base()
      {
        Result = result;
      }
      #endregion
    }
    private class EnableEvent : StatefulObject.EventBase
    {
      #region Fields/properties
      public bool IsEnabled { get; }
      #endregion

      #region Constructor
      public EnableEvent(bool isEnabled) :
        base()
      {
        IsEnabled = isEnabled;
      }
      #endregion
    }
    private class ErrorEvent : StatefulObject.EventBase
    {
      #region Fields/properties
      public Exception Error { get; }
      #endregion

      #region Constructor
      public ErrorEvent(Exception error) :
        base()
      {
        Error = error;
      }
      #endregion
    }
    #endregion

    #region Constants
    /// <summary>
    /// Seconds during which a Failed state answers with its stored error, and also the retry
    /// timer's minimum delay.
    /// </summary>
    private const double FailStateTTLInitial = 5;
    /// <summary>
    /// 3 * 60 = 180, used as the retry timer's maximum delay.
    /// </summary>
    private const double FailStateTTLMaximum = 3 * 60;
    private const double StatusTTL = 60;
    #endregion

    #region Fields/properties
    /// <summary>
    /// Holds both status and manifest events that arrived during a status inquiry. On Ready they
    /// are queued again and handled against the new state.
    /// </summary>
    private readonly WaitableEventQueue<WaitableEvent> _readywaiters;
    /// <summary>
    /// Manifest events waiting for a manifest inquiry, completed with its result or with an error.
    /// </summary>
    private readonly WaitableEventQueue<GetManifestEvent> _manifestwaiters;
    /// <summary>
    /// Keeps the status warning to a single one per run of failures; entering Ready clears it
    /// again.
    /// </summary>
    private bool _wasfailed;

    private int ID { get; }
    /// <summary>The consumer of this local monitoring service.</summary>
    internal RepositoryMonitor Parent { get; }
    /// <summary>The repository we are monitoring.</summary>
    public IRepositoryLocator Repository { get; }
    #endregion
    private SigmoidTimer RetryDelay { get; }
    public bool IsEnabled { get; private set; }
    private ISecurityContext Security { get; }
    public string UserName { get => Security?.UserName ?? "anonymous"; }

    private TimerScheduler Timers { get => TimerScheduler.Instance; }

    #region Constructors
    public RepositorySessionMonitor(RepositoryMonitor parent, IRepositoryLocator repository, ISecurityContext security)
      : base()
    {
      Parent = parent;
      Repository = repository;
      ID = ObjectIDFactory.Allocate();
      IsEnabled = true;
      Security = security;
      // The retry delay is told of each success (on entering Ready) and each failure (in
      // ProcessError), and its Timeout schedules the next status attempt out of Failed.
      RetryDelay = new SigmoidTimer
      {
        MinimumDelay = FailStateTTLInitial,
        MaximumDelay = FailStateTTLMaximum
      };
      _readywaiters = new WaitableEventQueue<WaitableEvent>();
      _manifestwaiters = new WaitableEventQueue<GetManifestEvent>();
      // Each event type is routed to one handler; these handlers are the only places that call
      // SetState for the corresponding events.
      AddHandler<GetStatusEvent>(ProcessGetStatus);
      AddHandler<InquiryCompletedEvent>(ProcessInquiryCompleted);
      AddHandler<GetManifestEvent>(ProcessGetManifest);
      AddHandler<ManifestCompletedEvent>(ProcessManifestCompleted);
      AddHandler<EnableEvent>(ProcessEnable);
      AddHandler<ErrorEvent>(ProcessError);
    }
    #endregion

    public override string ToString()
    {
      // Produces the type name followed by the ID, for example RepositorySessionMonitor(7).
      return GetType().Name + "(" + ID.ToString() + ")";
    }

    #region Properties
    protected bool Verbose { get => ClassTrace.IsTraceEnabled(typeof(RepositoryMonitorVerboseTraceFlag)); }
    #endregion

    protected override bool ShowEvents { get => ClassTrace.IsTraceEnabled(typeof(RepositorySessionEventsTraceFlag)); }

    protected override bool ShowState { get => ClassTrace.IsTraceEnabled(typeof(RepositorySessionStateTraceFlag)); }

    #region Services
    /// <summary>
    /// The steps run in order, and an exception from the session status skips the manifest and
    /// settings steps. Manifest errors are caught inside PopulateManifest, so settings are still
    /// read after a manifest failure.
    /// </summary>
    public async Task<RepositoryMonitorStatus> GetStatus(bool nocache)
    {
      var location = Repository.Location;
      var result = new RepositoryMonitorStatus();
      result.Location = location;
      result.DisplayName = Repository.GetDisplayName();
      result.HostName = Repository.HostName;
      try
      {
        // Step 1.
        result.Session = await GetSessionStatus(nocache);
        // Step 2. 
        await PopulateManifest(result);
        // Step 3.
        await PopulateSettings(result);
      }
      catch (Exception e)
      {
        // The report is still returned, with the location fields filled and the failure recorded
        // here, instead of the exception propagating to the caller.
        result.ConnectError = e;
      }
      return result;
    }
    public Task<RepositorySessionStatus> GetSessionStatus(bool nocache)
    {
      // The returned task finishes only when a handler completes the event, either immediately or
      // later from a waiter queue.
      var e = new GetStatusEvent(nocache);
      QueueEvent(e);
      return e.Task;
    }
    public Task<IManifestEntry> GetManifest()
    {
      var e = new GetManifestEvent();
      QueueEvent(e);
      return e.Task;
    }
    /// <summary>A method to test the refresh mechanisim.</summary>
    public void Expire()
    {
      // Resetting Expires to default makes IsExpired true, so the next GetStatus starts a new
      // inquiry. Other states are left unchanged.
      if (State is Ready s)
        s.Expires = default;
    }
    public void SetShouldConnect(bool enable)
    {
      QueueEvent(new EnableEvent(enable));
    }
    #endregion

    protected override void OnEnterState(StateBase snew)
    {
      base.OnEnterState(snew);
      // The continuations run outside the state machine and report back only by queuing events.
      if (State is StatusInquiry) InquiryStart().ContinueWith(InquiryCompleted);
      else if (State is ManifestInquiry) ManifestStart().ContinueWith(ManifestCompleted);
      else if (State is Ready r)
      {
        // Each Ready entry counts as a success for the retry delay and re-arms a refresh one
        // second after the cached status expires (60 + 1).
        RetryDelay.Report(true);
        _wasfailed = false;
        SucceedWaiters(r.ManifestError, r.Manifest);
        ScheduleStatusRequest(StatusTTL + 1);
      }
      else if (State is Disabled)
      {
        IsEnabled = false;
        // Every waiting caller gets a cancellation error, because no inquiry result will arrive
        // for them while disabled.
        FailWaiters(new OperationCanceledException("E5184-05: operation cancelled."));
      }
      else if (State is Failed f)
      {
        FailWaiters(f.Error);
        // The scheduled request carries NoCache, so it bypasses the Failed error cache and starts
        // a new status inquiry.
        ScheduleStatusRequest(RetryDelay.Timeout);
      }
    }
    private void ScheduleStatusRequest(double timeout)
    {
      // No caller awaits this event's task; it exists only to drive a new inquiry.
      Timers.SetTimeout(this, timeout, () => QueueEvent(new GetStatusEvent(true)));
    }
    protected override void OnExitState(StateBase sold)
    {
      base.OnExitState(sold);
      // Only leaving Failed cancels the pending retry timer for this monitor.
      if (sold is Failed)
        Timers.CancelTimeout(this);
    }
    private void SucceedWaiters(Exception error, IManifestEntry manifest)
    {
      // Ready waiters are handed back to the event queue rather than completed, so each one is
      // re-run against the Ready state that was just entered.
      _readywaiters.Requeue((e) => QueueEvent(e));
      // Step 1. Propagate service results to all who currently are waiting for availability.
      _manifestwaiters.Complete(error, (e) => e.Result = manifest);
    }
    private void FailWaiters(Exception error)
    {
      // Both queues are emptied with the same error, for use in Disabled and Failed.
      _readywaiters.Complete(error);
      _manifestwaiters.Complete(error);
    }
    #region Action methods
    private void Initialize()
    {
      // The first status or manifest request moves the machine out of Initial by starting a status
      // inquiry; later calls leave the state unchanged.
      if (State is Initial)
        SetState(new StatusInquiry());
    }
    private void ProcessGetStatus(GetStatusEvent e)
    {
      var noenqueue = false;
      Exception error = null;
      try
      {
        Initialize();
        // During a manifest inquiry a status request also waits; it is answered from the cache
        // when the inquiry returns to the previous Ready state.
        if (State is StatusInquiry || State is ManifestInquiry)
          noenqueue = _readywaiters.Enqueue(e); // Step 1. API call is placed on a waitable queue.
        else if (State is Ready r)
        {
          if (e.NoCache || r.IsExpired)
          {
            SetState(new StatusInquiry());
            noenqueue = _readywaiters.Enqueue(e); // Step 1. API call is placed on a waitable queue.
          }
          else
            e.Result = r.SessionStatus;
        }
        else if (State is Failed f)
        {
          // Example: if the state entered Failed at time T, a cached call at T plus 3 seconds gets
          // the stored error, and one at T plus 5 seconds or later starts a new inquiry.
          if (e.NoCache || (f.TimeEntered.AddSeconds(FailStateTTLInitial)) <= DateTime.UtcNow)
          {
            SetState(new StatusInquiry());
            noenqueue = _readywaiters.Enqueue(e); // Step 1. API call is placed on a waitable queue.
          }
          else
            error = f.Error;
        }
        else throw new InvalidOperationException("E4629-02: session status unavailable in state [" + State?.ToString() + "].");
      }
      /// All errors are repackaged as warnings. Repository sessions are expected to be sometimes in an error state.
      catch (Exception x)
      {
        // A warning is logged only for the first exception since the last Ready; later ones still
        // fail the caller, but without logging.
        if (!_wasfailed)
        {
          _wasfailed = true;
          Warning(true, "W4831-04: DORLERIA repository session monitor STATUS error:", x);
        }
        error = x;
      }
      // An event that was queued is completed later by SucceedWaiters or FailWaiters. Any other
      // event is completed here, with or without an error. A queued event is answered by the
      // inquiry it waits for, so it asks for no further one when it is queued again in Ready.
      if (noenqueue)
        e.NoCache = false;
      if (!noenqueue)
        e.Complete(error);
    }
    private void ProcessInquiryCompleted(InquiryCompletedEvent e)
    {
      if (State is StatusInquiry)
      {
        // Disabling during an inquiry lands here: the result is dropped and the machine moves to
        // Disabled instead of Ready.
        if (IsEnabled) SetState(new Ready(e.Status)); // Step 1. State is immutible by design.
        else SetState(new Disabled());
      }
      else ReportUnhandledEvent(e);
    }
    private void ProcessManifestCompleted(ManifestCompletedEvent e)
    {
      if (State is ManifestInquiry c)
      {
        if (IsEnabled)
        {
          // The manifest is stored on the previous Ready state, and any earlier manifest error is
          // cleared before that state is re-entered.
          var n = c.Previous;
          n.Manifest = e.Result;
          n.ManifestError = null;
          SetState(n);
        }
        else
        {
          SetState(new Disabled());
        }
      }
      else ReportUnhandledEvent(e);
    }
    private void ProcessGetManifest(GetManifestEvent e)
    {
      var noenqueue = false;
      Exception error = null;
      try
      {
        Initialize();
        // A manifest needs a Ready state, so a request during a status inquiry waits to be
        // requeued when Ready is entered. Requests in Failed or Disabled fall through to the
        // exception.
        if (State is StatusInquiry)
          noenqueue = _readywaiters.Enqueue(e); // Step 1. API call is placed on a waitable queue.
        else if (State is Ready r)
        {
          // Step 2. We make sure the proper inquiry is pending on behalf of this API call.
          SetState(new ManifestInquiry(r));
          // A manifest request in Ready always starts a new manifest inquiry; nothing is answered
          // from cache.
          noenqueue = _manifestwaiters.Enqueue(e);
        }
        else if (State is ManifestInquiry)
        {
          noenqueue = _manifestwaiters.Enqueue(e);
        }
        else throw new InvalidOperationException("E4629-03: manifest unavailable in state [" + State?.ToString() + "].");
      }
      catch (Exception x)
      {
        error = x;
      }
      if (!noenqueue)
        e.Complete(error);
    }
    private void ProcessEnable(EnableEvent e)
    {
      if (IsEnabled != e.IsEnabled)
      {
        IsEnabled = e.IsEnabled;
        // A pending inquiry already ends in Ready now that IsEnabled is set again.
        if (e.IsEnabled)
        {
          // Enabling restarts a status inquiry from any settled state, including Disabled, Ready,
          // Failed and Initial.
          if (!(State is Inquiry))
            SetState(new StatusInquiry());
        }
        else
        {
          // An inquiry already in progress is left to finish, and its completion handler then
          // moves to Disabled.
          if ((State is Ready) || (State is Failed) || (State is Initial))
            SetState(new Disabled());
        }
      }
    }
    private void ProcessError(ErrorEvent e)
    {
      // The error is counted as a failure for the retry delay before the state is chosen.
      var error = e.Error.PruneToSignificant();
      RetryDelay.Report(false);
      // A failed manifest inquiry returns to the previous Ready state with ManifestError set, so
      // the session status stays usable. Any other state except Failed moves to Failed.
      if (State is Failed)
        ReportUnhandledEvent(e);
      else if (State is ManifestInquiry m)
      {
        var n = m.Previous;
        Warning(Verbose, "W4831-05: repository manifest inquiry failed:", error);
        n.ManifestError = error;
        SetState(n);
      }
      else SetState(new Failed(error));
    }
    #endregion
    #region Task bodies
    private async Task<RepositorySessionStatus> InquiryStart()
    {
      Trace(Verbose, "M4832-08: repository " + Repository.Location.Quote() + " start STATUS inquiry ...");
      // The repository is queried with this monitor's security context, so the status is for that
      // user.
      return await Repository.GetStatus(Security);
    }
    private void InquiryCompleted(Task<RepositorySessionStatus> t)
    {
      // A faulted task reports the task exception, while a completed task can still carry an error
      // inside its status; each case becomes an ErrorEvent.
      var error = t.Exception;
      if (error != null)
        QueueEvent(new ErrorEvent(error)); // TPL error.
      else
      {
        var serror = t.Result.Error;
        if (serror != null)
          QueueEvent(new ErrorEvent(serror)); // DORLERIA error.
        else QueueEvent(new InquiryCompletedEvent(t.Result));
      }
    }
    /// <summary>
    /// The manifest is looked up by this repository's location with the Authored trust relation,
    /// through the parent's trust collection.
    /// </summary>
    private Task<IManifestEntry> ManifestStart()
    {
      /// This request goes back to the parent container and asks for the manifest from the monitor of the container.
      return Parent.Collections.Trust.Lookup(Repository.Location, TrustRelation.Authored);
    }
    private void ManifestCompleted(Task<IManifestEntry> t)
    {
      // A faulted lookup becomes an ErrorEvent; any other result, including null, completes the
      // manifest inquiry.
      var error = t.Exception;
      if (error != null)
        QueueEvent(new ErrorEvent(error)); // TPL error.
      else QueueEvent(new ManifestCompletedEvent(t.Result));
    }
    #endregion
    #region Post work
    private async Task PopulateManifest(RepositoryMonitorStatus result)
    {
      IPublicationManifest manifest;
      try
      {
        var entry = await GetManifest();
        // A null entry and an entry without a manifest both count as Unavailable rather than as an
        // error.
        if (entry != null && (manifest = entry.Manifest) != null)
        {
          result.Manifest = manifest;
          // The manifest's display name replaces the one taken from the repository locator in
          // GetStatus.
          result.DisplayName = manifest.DisplayName;
          result.ManifestStatus = RepositoryManifestStatus.Available;
        }
        else result.ManifestStatus = RepositoryManifestStatus.Unavailable;
      }
      catch (Exception x)
      {
        // The error is written to the report rather than rethrown, so GetStatus continues to the
        // settings step.
        Warning(Verbose, "W4841-14: DORLERIA manifest inquiry failed: " + x.Message, x);
        result.ManifestStatus = RepositoryManifestStatus.Error;
        result.ManifestError = x;
      }
    }
    private async Task PopulateSettings(RepositoryMonitorStatus result)
    {
      var preferences = Parent.Preferences;
      if (preferences != null)
      {
        // The session is stored before reading the settings, and both steps are skipped when the
        // parent has no preferences.
        await preferences.Update(result.Session); // Remember this repository session.
        result.Settings = await preferences.GetSettings(Repository);
      }
    }
    #endregion
  }
}
