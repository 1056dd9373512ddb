/*
 * Keeps security contexts indexed two ways: by certificate identifier, where each entry analyses
 * one certificate once, and by user name, where each entry holds the chosen context and the
 * lookups waiting for it. Public calls become Lookup or Register events that the StatefulObject
 * base queues and passes to the handlers added in the constructor. A registration runs analysis on
 * a background task, which files the context under its user name and then releases both
 * certificate and user waiters. A lookup with a factory may start a resolver whose result returns
 * as a Register or ResolverError event.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Security.Cryptography.X509Certificates;
using System.Collections.Generic;

using DORLERIA.Validation;
using DORLERIA.Diagnostics;

using Common;
using Common.Logging;
using Common.Stateful;
using Serialization.BER;
using Security.Context;

using DORLERIA_Key = DORLERIA.Diagnostics.DORLERIACertificateManagerTraceFlag;

namespace DORLERIA.Security
{
  public class DORLERIACertificateManager: StatefulObject, ICertificateManager
  {
    /// <summary>
    /// Maps a user name to its entry. Access is guarded by locking the dictionary itself.
    /// </summary>
    readonly Dictionary<string, UserEntry> _contextmap;
    /// <summary>
    /// Maps a certificate identifier to its entry. Entries are created on first request, and this
    /// class never removes them.
    /// </summary>
    readonly Dictionary<string, CertificateEntry> _certmap;

    public IEnumerable<ISecurityContext> Contexts => GetContexts();

    protected int ID {
      get; private set;
    }

    public IAONProtectionService Protection {
      get; private set;
    }

    /// <summary> Creates a new instance of this context manager. </summary>
    public DORLERIACertificateManager(IAONProtectionService protection = null)
    {
      ID = ObjectIDFactory.Allocate();
      _contextmap = new Dictionary<string, UserEntry>();
      _certmap = new Dictionary<string, CertificateEntry>();

      // Without a supplied service a warning is logged and a PfxProtectionService is used, so
      // Protection is never null.
      if (protection == null)
        Warning(true, "W5073-13: protection service SHOULD be provided.");

      Protection = protection ?? new PfxProtectionService();

      AddHandler<LookupEvent>(ProcessLookup);
      AddHandler<RegisterEvent>(ProcessRegister);
      AddHandler<ResolverErrorEvent>(ProcessResolverError);
    }

    protected bool Verbose => ClassTrace.IsTraceEnabled(typeof(DORLERIA_Key));

    public override string ToString()
    {
      return GetType().Name + "(" + ID.ToString() + ")";
    }

    private void ProcessResolverError(ResolverErrorEvent e)
    {
      // Passing false means a resolver error for an unknown user is dropped rather than creating
      // an entry.
      var entry = Get_U_Entry(e.UserName, false);

      if (entry != null)
        entry.SetFailed(e.Error);
    }

    private void ProcessRegister(RegisterEvent e)
    {
      string identifier;
      Exception exception = null;
      ISecurityContext security = e.Security;
      bool success = false;

      try
      {
        identifier = e.Security.CertificateIdentifier;
        // Entries are shared per identifier, so repeated registrations of one certificate join the
        // same analysis.
        var entry = Get_C_Entry(identifier);
        success = entry.Enqueue(e);
      }
      catch (Exception ex)
      {
        exception = ex;
      }

      // True means the event was queued for AnalyzeWork to complete. False, or a caught exception,
      // means it must be completed here.
      if (!success)
        e.Complete(exception);
    }

    private void ProcessLookup(LookupEvent e)
    {
      bool complete = false;
      Exception error = null;

      try
      {
        // Only lookups that bring a factory may create the user entry. A malformed name throws and
        // is reported through error.
        var entry = Get_U_Entry(e.UserName, e.Factory != null);

        // An unknown user fails with FileNotFoundException unless NoThrow is set. In that case the
        // lookup completes with a null result and no error.
        if (entry != null)
        {
          if (e.Factory != null)
            entry.UseFactory(e.Factory);

          // TrySatisfy returns true on every path, so for a known user this handler never
          // completes the event itself; the entry either queues it or completes it through
          // CompleteRequest.
          complete = entry.TrySatisfy(e);
        }
        else if (!e.NoThrow)
          error = new System.IO.FileNotFoundException($"E4428-05: security context {e.UserName.Quote()} was not found.");
        else
          e.Result = null;
      }
      catch (Exception ex)
      {
        error = ex;
      }

      if (!complete)
        e.Complete(error);
    }


    /// <summary> Adds a new ISecurityContext to this manager </summary>
    public ISecurityContext LoadCertificate(Stream source)
    {
      // Blocks until registration finishes. A failure surfaces from Task.Result as an
      // AggregateException.
      return LoadCertificateAsync(source).Result;
    }

    /// <summary> Adds a new ISecurityContext to this manager </summary>
    public Task<ISecurityContext> LoadCertificateAsync(Stream source)
    {
      // read certificate content ...
      var certificate = source.ReadAllBytes();

      // compute certificate identifier ...
      string identifier = certificate.ToSHA1().ToHexLower();
      // Reading the bytes leaves the stream at its end, and Protection.Load reads it again inside
      // the factory, so the stream must be seekable and rewound here.
      source.Position = 0;

      // get certificate entry
      var entry = Get_C_Entry(identifier);
      // The identifier is the lowercase hex of the SHA-1 of the raw bytes: 40 characters for a
      // 20-byte hash. The load factory does not run when this entry already has a user or a load
      // in progress.
      var register = entry.Enqueue(identifier, () => Protection.Load(source));
      return register.Task;
    }

    public ISecurityContext RegisterContext(ISecurityContext context)
    {
      context = context ?? throw new ArgumentNullException(nameof(context));
      return RegisterContextAsync(context).Result;
    }

    public Task<ISecurityContext> RegisterContextAsync(ISecurityContext context)
    {
      context = context ?? throw new ArgumentNullException(nameof(context));
      var evt = new RegisterEvent(context);
      // ProcessRegister handles the event. Its task completes when analysis of the certificate
      // finishes, or at once if that certificate's user is already known.
      return QueueEvent(evt).Task;
    }

    /// <summary> Looks up a security context by it's user name </summary>
    public ISecurityContext LookupContext(string username, bool nothrow = false)
    {
      // With no factory, the lookup never creates an entry, so it only finds users already
      // registered.
      var eventarg = new LookupEvent(username, nothrow: nothrow);
      QueueEvent(eventarg).WaitAndValidate();
      return eventarg.Result;
    }

    public Task<ISecurityContext> LookupContextAsync(string username, Func<Task<ISecurityContext>> factory)
    {
      // Because a factory is given, ProcessLookup creates a missing user entry. UseFactory then
      // decides whether the factory actually runs.
      var eventarg = new LookupEvent(username, factory: factory, nothrow: false);
      return QueueEvent(eventarg).Task;
    }

    private IEnumerable<ISecurityContext> GetContexts()
    {
      // Takes a snapshot under the lock. OfType drops entries whose Security is still null, so
      // users still being resolved are left out.
      lock (_contextmap)
        return _contextmap.Values.Select(e => e.Security).OfType<ISecurityContext>().ToList();
    }

    private CertificateEntry Get_C_Entry(string certid)
    {
      CertificateEntry result;

      // The lock makes concurrent callers for one identifier share a single entry.
      lock (_certmap)
      {
        if (_certmap.TryGetValue(certid, out result) == false)
        {
          result = new CertificateEntry(this, certid);
          _certmap.Add(certid, result);
        }
      }

      return result;
    }

    /// <summary>
    /// The name is validated before the map is touched, so a malformed name throws even when
    /// createif is false. An unknown name yields null unless createif is set.
    /// </summary>
    private UserEntry Get_U_Entry(string username, bool createif)
    {
      if (!UserNameValidator.IsValidUserName(username))
        throw new ArgumentException("E5028-04: username malformed.");

      UserEntry result;

      lock (_contextmap)
      {
        if (_contextmap.TryGetValue(username, out result) == false && createif)
        {
          result = new UserEntry(this, username);
          _contextmap.Add(username, result);
          Trace(Verbose, "M4512-11: certificate " + username.Quote() + " added.");
        }
      }

      return result;
    }

    /// <summary>
    /// Runs on the task started by CertificateEntry.Enqueue. It files the context under its
    /// UserName and lets SetSecurity decide whether it replaces an existing one, then rethrows any
    /// failure for AnalyzeWork to record.
    /// </summary>
    private UserEntry AnalyzeCertificate(ISecurityContext argument)
    {
      UserEntry entry;

      try
      {
        var username = argument.UserName;
        entry = this.Get_U_Entry(username, true);

        if (entry.SetSecurity(argument))
          Trace(Verbose, "M4516-03: user " + username.Quote() + " security [" + entry.Security + "] set.");

        DORLERIAStatisticsCollector.ReportEvent(GetType(), "AnalyzeSuccess", argument?.ToString(), null);
      }
      catch (Exception ex)
      {
        DORLERIAStatisticsCollector.ReportEvent(GetType(), "AnalyzeError", argument?.ToString(), ex);
        throw;
      }

      return entry;
    }

    private void CompleteRequest(LookupEvent e, Exception error)
    {
      // Completion is handed to DeferredCompletionWorker rather than run inline in the caller.
      DeferredCompletionWorker.Instance.QueueWork(() => e.Complete(error));
    }

    /// <summary> A traced event </summary>
    private class LookupEvent: WaitableEventTask<ISecurityContext>
    {
      /// <summary>
      /// When set, a missing user completes the lookup with a null result instead of an error.
      /// </summary>
      public bool NoThrow { get; }

      /// <summary> A function for creating new security contexts </summary>
      public Func<Task<ISecurityContext>> Factory { get; }

      public string UserName { get; }

      public LookupEvent(string username, Func<Task<ISecurityContext>> factory = null, bool nothrow = false)
      {
        UserName = username;
        Factory = factory;
        NoThrow = nothrow;
      }

      public override void Complete(Exception error = null)
      {
        base.Complete(error);
      }

      public override string ToString() => GetType().Name;
    }

    /// <summary>
    /// Serves both as an explicit registration and, with null Security, as a waiter on a
    /// certificate load already in progress.
    /// </summary>
    private class RegisterEvent : WaitableEventTaskBase<ISecurityContext>
    {
      public ISecurityContext Security { get; }

      public RegisterEvent(ISecurityContext security)
      {
        Security = security;
      }
    }

    private class CertificateEvent : EventBase
    {
      private CertificateEntry certificateEntry;
      private Exception error;

      public CertificateEvent(CertificateEntry certificateEntry, Exception error)
      {
        this.certificateEntry = certificateEntry;
        this.error = error;
      }
    }

    private class ResolverErrorEvent : EventBase
    {
      public string UserName { get; }
      public Exception Error { get; }

      public ResolverErrorEvent(string username, Exception error)
      {
        UserName = username;
        Error = error;
      }
    }

    /// <summary>
    /// Holds per-certificate state: _current is the first context offered, User is set once
    /// analysis succeeds, and _waiters holds registrations until AnalyzeWork completes them.
    /// </summary>
    private class CertificateEntry
    {
      private readonly object _syncroot;
      private ISecurityContext _current;
      private readonly WaitableEventQueue<RegisterEvent> _waiters;

      public string ID { get; }

      public ISecurityContext Current => _current;

      public Exception Error { get; private set; }

      private DORLERIACertificateManager Parent { get; }

      public UserEntry User { get; private set; }

      public CertificateEntry(DORLERIACertificateManager parent, string certid)
      {
        ID = certid;
        Parent = parent;
        _syncroot = new object();
        _waiters = new WaitableEventQueue<RegisterEvent>();
      }

      /// <summary>
      /// Returns true when the event was queued, so the caller must not complete it, and false when
      /// it was answered at once from User.
      /// </summary>
      public bool Enqueue(RegisterEvent e)
      {
        bool result;

        lock (_syncroot)
        {
          // Only the first context offered for this certificate is analysed. Later ones wait for
          // that result.
          if (_current == null)
            _current = e.Security;

          if (User == null)
          {
            // When the queue holds exactly one event, this is the first waiter and it starts
            // AnalyzeWork. Later waiters join the same run.
            result = _waiters.Enqueue(e);

            // first eventarg requires the start of the certificate analyzation thread.
            if (_waiters.Count == 1)
              Task.Factory.StartNew(AnalyzeWork);

            result = true;
          }
          else
          {
            // The certificate is already analysed, so the event receives the user's current
            // context rather than its own.
            e.Result = User.Security;
            result = false;
          }
        }

        // Calling SetSecurity with the existing context keeps it but clears the user's error and
        // request flag. It also releases waiting lookups unless a factory is pending.
        if (!result)
          User.SetSecurity(User.Security);

        return result;
      }

      /// <summary>
      /// Returns an event that is already complete when the user is known, a waiter when a load is
      /// in progress, or the event for a fresh load run through factory.
      /// </summary>
      public RegisterEvent Enqueue(string certid, Func<ISecurityContext> factory)
      {
        RegisterEvent result = null;
        RegisterEvent toComplete = null;

        lock (_syncroot)
        {
          if (User != null)
          {
            // we have it completed
            result = new RegisterEvent(User.Security);
            result.Result = User.Security;
            toComplete = result;
          }
          else if (Error != null)
          {
            // the analyzer has failed!
            toComplete = result;
          }
          else if (_current != null)
          {
            // Another load holds _current, so this caller waits on a blank event that AnalyzeWork
            // fills with User.Security.
            result = new RegisterEvent(null);
            _waiters.Enqueue(result);
          }
          else
          {
            // a new entry for the given certificate is required and started its load ...
          }
        }

        if (null == result)
        {
          // The factory, which parses the stream, runs outside the lock so other callers on this
          // entry are not held meanwhile.
          var security = factory.Invoke();
          result = new RegisterEvent(security);

          // False means analysis finished between the checks above and this call, so the event
          // already holds a result and is completed here.
          if (Enqueue(result) == false)
            toComplete = result;
        }

        if (toComplete != null)
          toComplete.Complete(Error);

        return result;
      }

      private void AnalyzeWork()
      {
        // Whether analysis succeeds or fails, every queued registration is completed afterwards,
        // with Error and with User?.Security as its result.
        try
        {
          // Current is read without the lock; it was set before this task was started.
          var user = Parent.AnalyzeCertificate(Current);
          lock (_syncroot)
          {
            User = user;
            Error = null;
          }
        }
        catch (Exception ex)
        {
          Error = ex;
        }

        // complete request ...
        _waiters.Complete(Error, e => e.Result = User?.Security);
      }
    }

    /// <summary>
    /// Holds per-user state: Security is the chosen context, Error is the last failure, and
    /// _waiters holds lookups while neither is set or a factory is running.
    /// </summary>
    private class UserEntry
    {
      /// <summary>
      /// Stops a second factory from starting while a request is outstanding. SetSecurity and
      /// SetFailed reset it.
      /// </summary>
      private bool _wasrequested = false;
      private readonly object _syncroot;
      private WaitableEventQueue<LookupEvent> _waiters;
      private bool _factorypending;

      protected DORLERIACertificateManager Parent { get; }

      public string UserName { get; }

      public ISecurityContext Security { get; private set; }

      public Exception Error { get; private set; }

      private bool IsPending => Security == null && Error == null;

      public UserEntry(DORLERIACertificateManager parent, string username)
      {
        _syncroot = new object();
        _waiters = new WaitableEventQueue<LookupEvent>();

        UserName = username;
        Parent = parent;
      }

      /// <summary>
      /// Starts the factory only when the user has no context and no request is outstanding. The
      /// factory's task reports back through OnFactoryComplete, and a synchronous throw fails the
      /// entry at once.
      /// </summary>
      public bool UseFactory(Func<Task<ISecurityContext>> factory)
      {
        bool running = false;

        lock (_syncroot)
        {
          if (Security == null && !_wasrequested)
          {
            //  we erase any error state ...
            Error = null;
            _wasrequested = true;
            running = true;
          }
        }

        if (running)
        {
          // While this flag is set, SetSecurity holds its waiters back and TrySatisfy queues every
          // lookup.
          _factorypending = true;
          try
          {
            factory.Invoke().ContinueWith(OnFactoryComplete);
          }
          catch (Exception ex)
          {
            _factorypending = false;
            SetFailed(ex);
          }
        }

        return running;
      }

      /// <summary>
      /// Rejects null. It keeps the current context unless none is set or the new one has a private
      /// key the current lacks. For example, a keyless current context meets a new one with a key:
      /// it is replaced and true is returned. When both have keys, a warning is logged and false is
      /// returned.
      /// </summary>
      public bool SetSecurity(ISecurityContext security)
      {
        bool result = false;

        security = security ?? throw new ArgumentNullException(nameof(security));

        lock (_syncroot)
        {
          _wasrequested = false;

          //  we erase any error state ...
          Error = null;

          // For the same instance nothing changes, but waiters are still released below.
          if (Security == security)
          {
            // nothing to do ...
          }
          else if (Security == null || (!Security.HasPrivateKey && security.HasPrivateKey))
          {
            Security = security;
            result = true;
          }
          else
            Parent.Warning(false, $"R4516-24: security [{security}], [{Security}] was not used.");
        }

        // Waiters are completed even when the offered context was rejected, and they receive the
        // kept Security.
        if (_factorypending == false)
          _waiters.Complete(null, e => e.Result = Security);

        return result;
      }

      public bool TrySatisfy(LookupEvent e)
      {
        bool result = false;

        lock (_syncroot)
        {
          if (_factorypending)
          {
            Parent.Trace(true, LogSeverity.Debug, "M5043-12: factory is pending, enqueue ...");
            _waiters.Enqueue(e);
          }
          else if (Security == null && Error == null)
          {
            Parent.Trace(true, LogSeverity.Debug, "M5043-12: inquiry seems pending ...");
            _waiters.Enqueue(e);
          }
          else
            result = true;
        }

        if (result)
        {
          e.Result = Security;
          Parent.CompleteRequest(e, Error);
        }

        return true;
      }

      /// <summary>
      /// Unlike SetSecurity, this releases waiters even while a factory is pending, passing the
      /// error and no result.
      /// </summary>
      public void SetFailed(Exception error)
      {
        lock (_syncroot)
        {
          // we replace any error set ...
          Error = error;
          _wasrequested = false;
        }

        _waiters.Complete(Error, null);
      }

      /// <summary>
      /// Results are not applied here but queued back to the manager as events, so they pass
      /// through ProcessRegister or ProcessResolverError. A null result, or one for another user
      /// name, becomes an error event.
      /// </summary>
      private void OnFactoryComplete(Task<ISecurityContext> t)
      {
        _factorypending = false;

        // A canceled task becomes a TaskCanceledException, and a faulted one passes its
        // AggregateException.
        Exception error = t.IsCanceled ? new TaskCanceledException(t) : (Exception)t.Exception;
        if (error != null)
        {
          // queue to suspending task ...
          Parent.QueueEvent(new ResolverErrorEvent(UserName, error));
        }
        else
        {
          var security = t.Result;
          if (security != null)
          {
            if (security.UserName == UserName)
            {
              // provide the new context to our suspending tasks ...
              Parent.QueueEvent(new RegisterEvent(t.Result));
            }
            else
              Parent.QueueEvent(new ResolverErrorEvent(UserName, new InvalidOperationException("E4512-13: certificate resolver result mismatch.")));
          }
          else
            Parent.QueueEvent(new ResolverErrorEvent(UserName, new FileNotFoundException($"E4512-16: certificate resolver did not return a result for {UserName.Quote()}.")));
        }
      }
    }
  }
}
