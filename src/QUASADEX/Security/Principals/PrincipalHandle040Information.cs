/*
 * Answers information inquiries, recognizes and resolves principal queries, and keeps display
 * names by origin for a principal handle. GetInformation either summarizes every entry held by the
 * information manager or blocks on a keyed query. Entry changes come back through the manager
 * callback into OnApplyInformationChanges. There a common-name entry can set the Announcement
 * display name, and a delayed notify trigger is scheduled that later sends a change notification.
 * QueryPrincipal fills the _ownids digests the first time they are needed and uses them to
 * recognize itself before it runs a resolve command on the target. _displaynames is shared by the
 * event handlers and the name getters and is locked on itself at every access.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Common;
using Security;

using QUASADEX.Commands.Identity;
using QUASADEX.Commands.Identity.Results;

namespace QUASADEX.Security.Principals
{
  using QUASADEX.Commands;
  using QUASADEX.Commands.Catalog;
  using QUASADEX.Commands.Publication;
  using QUASADEX.Commands.Storage;
  using QUASADEX.Commands.Workspace;
  using QUASADEX.Interfaces;
  using QUASADEX.Converter;
  using static QUASADEX.Converter.CommonConverters;
  using QUASADEX.Identity;
  using QUASADEX.Identity.Information;
  using QUASADEX.Identity.Abstract;
  using QUASADEX.StereoTypes.Notifications;
  using QUASADEX.StereoTypes.Information;
  using Extensions;
  using Scheduling;
  using Diagnostics;

  public abstract class PrincipalHandle040Information : PrincipalHandle030Signatures, IObjectInformationSource, IInformationManagerCallback
  {
    #region RESOLUTION

    /// <summary>
    /// Display names keyed by their origin; an origin with no usable text has no entry at all
    /// rather than a null value.
    /// </summary>
    private readonly Dictionary<DisplayNameOrigin, string>
      _displaynames;

    private readonly Dictionary<Type, DateTime>
      _already;

    /// <summary>
    /// Session identifier digests that stand for this principal; ByteArrayComparer makes equal byte
    /// contents from different arrays match, which the Overlaps test in QueryPrincipal needs.
    /// </summary>
    private readonly HashSet<byte[]>
      _ownids;

    private string
      _assignedname;

    public override string AssignedName
    {
      get => _assignedname;
      // Stores the raw value only; it does not add anything to _displaynames, so DisplayName and
      // BuildDisplayName are unaffected.
      set => SetAssignedName(value);
    }

    /// <summary>
    /// Sealed so every read goes through GetDisplayName, which can block on the information manager
    /// and the event queue.
    /// </summary>
    public sealed override string DisplayName => GetDisplayName();

    private IdentityInformationManager InformationManager { get; }

    public PrincipalHandle040Information(IExecutionTarget target) : base(target)
    {
      _already = new Dictionary<Type, DateTime>();
      _ownids = new HashSet<byte[]>(new ByteArrayComparer());
      _displaynames = new Dictionary<DisplayNameOrigin, string>();
      InformationManager = new IdentityInformationManager(this);

      // NotifyTriggerEvent is queued by the delayed callback in OnApplyInformationChanges;
      // GetDisplayNameEvent is queued or run inline by GetDisplayName.
      this.AddHandler<NotifyTriggerEvent>(ProcessNotifyTrigger);
      this.AddHandler<GetDisplayNameEvent>(ProcessGetDisplayName);
    }

    #endregion

    #region SERVICES

    /// <summary>
    /// A null identifier returns a one-element array with the summary; otherwise the call blocks
    /// until the inquiry finishes and returns its results, or an empty array when the result list
    /// is null.
    /// </summary>
    public sealed override IEnumerable<object> GetInformation(object identifier, string instance, object format)
    {
      object[] results;

      if (identifier == null)
      {
        results = new object[] { GetInformationSummary() };
      }
      else
      {
        var key = new InformationKeyFactory()
          .WithIdentifier(identifier)
          .WithInstance(instance)
          .Result;
        var request = new InformationInquiryEvent(key);

        // +++ D3607-09: to circumvent lack of nested event call support,
        // processing handles queued event inline to block caller until result
        // available.

        InformationManager
          .BeginQuery(request)
          .WaitAndValidate()
          ;
        
        results = request.Result.Results?.ToArray() ?? new object[0];
      }

      Trace(
        ShowInquiry,
        $"R3606-21: information ({identifier}) inquiry results:",
        ObjectDebugFormatter.ToDebugString(results),
        Log.GetStackTrace()
        );

      return results;
    }

    /// <summary>
    /// Wraps each information manager entry as an IdentityInformationEntryResult, so the summary
    /// describes entries and their states, not a single value.
    /// </summary>
    private object GetInformationSummary()
    {
      var result = new Commands.Identity.Results.IdentityInformationCollection();

      result.Entries = InformationManager.Entries
        .Select(e => ConvertToEntryResult(e))
        .ToList();

      return result;
    }

    public sealed override void InvalidateInformation(params object[] arguments)
    {
      InformationManager.InvalidateInformation(arguments);
    }

    /// <summary>
    /// Accepts a DigestCollection or an identifier string and returns this handle when any digest
    /// matches _ownids. For a string it otherwise executes IdentityResolveCommand and returns the
    /// extracted principal. A non-matching DigestCollection returns null because process is cleared
    /// and no command runs. Null or any other argument type throws ArgumentException.
    /// </summary>
    public override ISecurityPrincipal QueryPrincipal(object argument)
    {
      ISecurityPrincipal result = null;
      var actor = (ISecurityPrincipal) this;
      bool Select()
      {
        var todo = false;

        // Lazy fill: if UpdateCatalogIdentifiers produces no keys, the set stays empty and the
        // next query tries again.
        if (_ownids.Count == 0)
        {
          UpdateCatalogIdentifiers();
        }

        DigestCollection digests;
        const bool  forward = true;
        var process = forward;

        if (argument is DigestCollection given)
        {
          digests = given;
          process = false;
        }
        else if (argument is string text)
        {
          digests = GetDigestOfIdentifier(text);
        }
        else if (argument == null)
        {
          throw new ArgumentException("E2670-03: principal query argument required.");
        }
        else
        {
          throw new ArgumentException($"E2161-65: unable to search for [{argument}].");
        }

        lock (Lock)
        {
          if (_ownids.Overlaps(digests.Digests))
          {
            result = this;
          }
          else
          {
            // ShouldResolve may replace actor; the actor is passed to the command only when it
            // returns true, otherwise Actor is null.
            todo = ShouldResolve(ref actor);
          }
        }

        if (result == null && process)
        {
          var cmd = new IdentityResolveCommand();
          cmd.Name = digests;
          cmd.Actor = todo ? actor : null;
          Target.ExecuteExtract(cmd, out result);
        }

        return todo;
      }

      Select();

      return result;
    }

    void IInformationManagerCallback.NotifyInformationEntryChanged(IInformationEntry entry)
    {
      OnApplyInformationChanges(entry);
    }
    #endregion

    #region event handling

    private class GetDisplayNameEvent : PrincipalWaitableEvent
    {
      public string Result;
    }

    /// <summary>
    /// The exception is handed to Complete instead of being thrown, so a caller waiting on the
    /// event sees the failure.
    /// </summary>
    private void ProcessGetDisplayName(GetDisplayNameEvent e)
    {
      Exception error = null;

      try
      {
        e.Result = GetMostSignificantDisplayName();
      }
      catch (Exception x)
      {
        error = x;
      }

      e.Complete(error);
    }

    /// <summary>
    /// A failed assignment is only logged, so the earlier name for that origin is kept.
    /// </summary>
    protected sealed override void ProcessSetDisplayName(SetDisplayNameEvent e)
    {
      try
      {
        AssignDisplayName(e.Title, e.Which);
      }
      catch (Exception x)
      {
        Warning($"W2243-34: principal display-name failed to set [{x.GetType().Name}]:", x);
      }
    }

    private void ProcessNotifyTrigger(NotifyTriggerEvent e)
    {
      Target.SendNotification(
        this,
        new IdentityInformationChangeNotificationStereoType(),
        this
        );
    }

    protected override void OnApplyInformationChanges(IInformationEntry entry)
    {
      base.OnApplyInformationChanges(entry);

      // Only the last TitleElement counts. For example, results [A, B] set the Announcement name
      // from B.
      if (entry.Key.Class == typeof(PersonaCommonNameInformation))
      {
        var title = entry.Results.OfType<TitleElement>().LastOrDefault();

        if (title != null)
        {
          AssignDisplayName(title, DisplayNameOrigin.Announcement);
        }
      }

      // The notification is deferred by 0.3 and re-enters through the event queue, so the send
      // runs in event processing rather than in this callback.
      Scheduler.SetTimeout(
        "notify",
        0.3,
        () => QueueEvent(new NotifyTriggerEvent())
        );
    }
    #endregion

    #region display-name

    /// <summary>
    /// Assignment wins over Announcement, and QualifiedName is used when neither exists. Other
    /// origins are ignored here, unlike in GetMostSignificantDisplayName.
    /// </summary>
    protected override object BuildDisplayName()
    {
      string displayname = null;
      var order = new[] { DisplayNameOrigin.Assignment, DisplayNameOrigin.Announcement };

      lock (_displaynames)
      {
        foreach (var o in order)
        {
          if (_displaynames.TryGetValue(o, out displayname))
          {
            break;
          }
        }
      }

      // A failed TryGetValue leaves displayname null, so the fallback applies after a full loop
      // with no match.
      return displayname ?? QualifiedName;
    }

    private string GetDisplayName()
    {
      var e = new GetDisplayNameEvent();

      // While events are being processed, waiting on a queued event cannot work, for the same
      // nested-call reason as in GetInformation, so the handler runs inline.
      if (IsProcessing)
      {
        LogMessageExtensions
          .WithStackTrace(
            Log.CreateRestraint().WithHeader("M3607-02: get display-name inline:")
            )
          .Submit();
        ProcessGetDisplayName(e);
      }
      else
      {
        // The common-name query runs first so that any Announcement name it yields is applied
        // before the queued read.
        var query = new InformationInquiryEvent(
          new InformationKeyFactory()
            .WithIdentifier(new PersonaCommonNameInformation())
            .Result
          );

        InformationManager
          .BeginQuery(query)
          .WaitAndValidate();

        QueueEvent(e).WaitAndValidate();
      }

      return e.Result;
    }

    private void SetAssignedName(string value)
    {
      _assignedname = value;
    }

    /// <summary>
    /// The entry with the largest DisplayNameOrigin value wins, and the result is null when none is
    /// set, unlike BuildDisplayName.
    /// </summary>
    private string GetMostSignificantDisplayName()
    {
      lock (_displaynames)
      {
        return _displaynames
          .OrderByDescending(e => e.Key)
          .Select(e => e.Value)
          .FirstOrDefault();
      }
    }
    #endregion

    #region catalog

    protected override void UpdateCatalogIdentifiers()
    {
      var list = new List<string>();

      // KeyID is always included, and Name is added only once the handle is ready.
      list.Add(KeyID);

      if (IsReady)
      {
        // +++ R3606-15: note that service might optimize certificate digests to
        // principal-handle query. also providing name here reduces cost but
        // results in incomplete set of collected principal-handles.

        list.Add(Name);
      }

      var qualifier = QualifierFactory.CreatePrincipalCertificateKeyword(list.ToArray());
      var keys = QualifierConverter.TranslateToSessionIdentifiers(qualifier);

      // The set is replaced rather than merged, so digests from an earlier, larger list do not
      // linger.
      _ownids.Clear();

      foreach (var key in keys)
      {
        _ownids.Add(key.Data);
      }

      if (ShowIdentifiers)
      {
        Log.Debug(
          "M2161-64: principal [{0}] associated digests:\n- keys: {1}\n- qualifier: {2}",
          this,
          keys.ToSeparatorList(),
          QualifierConverter.ConvertToDebugString(qualifier)
          );
      }
    }
    #endregion

    #region private

    /// <summary>
    /// Items takes an array copy of the entry results at the time of the call.
    /// </summary>
    private IdentityInformationEntryResult ConvertToEntryResult(IInformationEntry entry)
    {
      var result = new IdentityInformationEntryResult()
      {
        Class = entry.Key.Class,
        Instance = entry.Key.Instance,
        Service = entry.Key.Service,
        State = entry.State,
        LastCompleted = entry.LastCompleted,
        Items = entry.Results.ToArray()
      };

      return result;
    }

    /// <summary>
    /// Evaluates expressions in mail relay settings inside a target context and marks them as
    /// coming from the principal; any other argument is returned unchanged.
    /// </summary>
    private object AdjustPrincipalInformationElement(object argument)
    {
      if (argument is Commands.Mail.Elements.MailRelaySettingsElement mc)
      {
        using (var ec = Target.CreateContext())
        {
          mc = (Commands.Mail.Elements.MailRelaySettingsElement) ExpressionConverter.EvaluateExpressions(ec, mc);
          mc.Origin = Commands.Mail.Elements.MailRelaySettingsOrigin.Principal;
          argument = mc;
        }
      }

      return argument;
    }

    private void AssignDisplayName(TitleElement title, DisplayNameOrigin which)
    {
      string text;

      using (var ec = Target.CreateContext())
      {
        text = ContentConverter.ConvertToString(ec, title);
        // Empty or whitespace-only text becomes null, which removes that origin's entry below.
        text = string.IsNullOrWhiteSpace(text) ? null : text.Trim();

        Trace(
          ShowDisplayName,
          $"R3606-20: assign display-name {text.Quote()} from [{which}] ...");

        lock (_displaynames)
        {
          if (text != null)
          {
            _displaynames[which] = text;
          }
          else
          {
            _displaynames.Remove(which);
          }
        }
      }

      // Queued after every call, even when the stored name did not change.
      QueueEvent(new DisplayNameChangedEvent());
    }

    /// <summary>
    /// Untrusted names use the default locator, and the fixed domain compared case-insensitively
    /// uses the identity locator. Other trusted names use the default locator only while the
    /// control flag's trace is enabled.
    /// </summary>
    private object GetInformationSearchCascade()
    {
      object result;

      if (IsTrustedName == false)
      {
        result = new DefaultStorageLocator();
      }
      else if (Domain.Name.Equals("home-domain.example", StringComparison.InvariantCultureIgnoreCase))
      {
        result = new IdentityInformationStorageLocator();
      }
      else if (Common.ClassTrace.IsTraceEnabled(typeof(SecuritySearchUseDefaultCatalogControlFlag)))
      {
        result = new DefaultStorageLocator();
      }
      else
      {
        result = new IdentityInformationStorageLocator();
      }

      return result;
    }
    #endregion
  }
}
