/*
 * Keeps one message channel as an event-driven state machine. A read queued through EnqueueRead
 * moves it from Initial to Setup, which registers an anchor-key listener with the first
 * repository's notification service. It then moves to Fetching, which pages through publications
 * after LastAttachment and hands each batch to the parent spooler. When the search finishes,
 * queued readers go back to the parent and the channel rests in Idle until the next read or anchor
 * notification. The async work methods report only by queuing events, so every state change
 * happens inside a registered handler.
 */
using DORLERIA.Diagnostics;
using DORLERIA.Notifications;
using DORLERIA.Publications;
using DORLERIA.Publications.Data;
using DORLERIA.Repositories;
using Common;
using Common.Collections;
using Common.Stateful;
using Security.Context;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace DORLERIA.Messages
{
  internal class MessageChannelEntry : StatefulObject
  {
    /// <summary>
    /// Pending readers: passed back to the parent when a search ends, or completed with an error on
    /// entering Failed or Disposing.
    /// </summary>
    private readonly WaitableEventQueue<WaitableEvent> _waiters;
    /// <summary>
    /// Dispose requests; all are completed together on entering Final.
    /// </summary>
    private readonly WaitableEventQueue<WaitableEvent> _disposewaiters;
    private readonly Lazy<string> _channeluri;
    private readonly OrderedSet<IRepositoryLocator> _repositories;
    /// <summary>
    /// SHA-256 of the channel URI, computed on first access, so an error from GetChannelURI
    /// surfaces there rather than in the constructor.
    /// </summary>
    private readonly Lazy<byte[]> _anchorkey;

    public byte[] AnchorKey => _anchorkey.Value;

    private IRepositoryAccessContext RAC { get; }

    public ISecurityContext Security => Parameters.Security;

    public string QueueIdentifier => Parameters.QueueIdentifier;

    /// <summary>
    /// True once LastFetchCompleted is over 5 seconds old; at 12:00:04 after a 12:00:00 completion
    /// it is false, and EnqueueRead queues nothing.
    /// </summary>
    private bool ShouldFetch => LastFetchCompleted.AddSeconds(5d) < DateTime.UtcNow;

    public DateTime LastFetchCompleted { get; private set; }

    public DateTime LastAttachment { get; private set; }

    private INotificationService Notifications { get; set; }

    public ChannelParameters Parameters { get; }

    private IMessageSpoolerToEntry Parent { get; }

    private string URI => _channeluri.Value;

    public MessageChannelEntry(IMessageSpoolerToEntry parent, ChannelParameters p)
    {
      Parent = parent;
      Parameters = p ?? throw new ArgumentNullException("p");
      RAC = new SimpleRepositoryAccessContext(this.Security);
      _anchorkey = new Lazy<byte[]>(ValidateAnchorKey);
      _channeluri = new Lazy<string>(ValidateChannelURI);
      _waiters = new WaitableEventQueue<WaitableEvent>();
      _disposewaiters = new WaitableEventQueue<WaitableEvent>();
      _repositories = new OrderedSet<IRepositoryLocator>();
      // Order matters: SetupWork takes its notification service from the first repository.
      _repositories.AddRange(p.Repositories);
      AddHandler<EnqueueWaiterEvent>(ProcessEnqueueWaiter);
      AddHandler<SearchCompleteEvent>(ProcessSearchComplete);
      AddHandler<SetupCompleteEvent>(ProcessSetupComplete);
      AddHandler<ErrorEvent>(ProcessError);
      AddHandler<DisposeEvent>(ProcessDispose);
      AddHandler<DisposeCompleteEvent>(ProcessDisposeComplete);
      AddHandler<AnchorNotificationEvent>(ProcessAnchorNotification);
    }

    private bool Verbose => ClassTrace.IsTraceEnabled(typeof(MessageSpoolerVerboseTraceFlag));

    private bool ShowSearch => ClassTrace.IsTraceEnabled(typeof(MessageChannelSearchTraceFlag));

    public override string ToString() => "Channel(" + DigestFormatter.To7String(AnchorKey) + ")";

    private string ValidateChannelURI()
    {
      return PublicationOperations.GetChannelURI(Parameters);
    }

    private byte[] ValidateAnchorKey()
    {
      return URI.ToSHA256();
    }

    public MessageChannelEntry WithRepository(IRepositoryLocator repository)
    {
      _repositories.Add(repository);
      return this;
    }

    public MessageChannelEntry WithBinding(MessageChannelBinding binding)
    {
      // Keeps the later time: a binding at 10:05 raises 10:00 to 10:05, while one at 09:00 leaves
      // it at 10:00.
      LastAttachment = LastAttachment < binding.LastAttachment ? binding.LastAttachment : LastAttachment;
      return this;
    }

    protected override void Dispose(bool disposing)
    {
      // Only queues the request; base disposal runs later, on entering Final.
      QueueEvent(new DisposeEvent());
    }

    /// <summary>
    /// The task completes when Final is reached, or at once if the channel is already Final.
    /// </summary>
    public Task DisposeAsync() => ((WaitableEventTask<int>)QueueEvent(new DisposeEvent())).Task;

    protected override void OnEnterState(StateBase snew)
    {
      base.OnEnterState(snew);
      if (snew is Setup)
      {
        // SetupWork and SearchWork are async void and return at their first await; their outcome
        // comes back as queued events.
        SetupWork();
      }
      else if (snew is Fetching)
      {
        SearchWork();
      }
      else if (snew is Failed failed)
      {
        _waiters.Complete(failed.Error, null);
      }
      else if (snew is Disposing)
      {
        _waiters.Complete(new ObjectDisposedException("MessageChannelEntry"), null);
        CleanupWork();
      }
      else if (snew is Final)
      {
        // Completed before base.Dispose, which this class calls only here.
        _disposewaiters.Complete(null, null);
        base.Dispose(true);
      }
    }

    private void ProcessEnqueueWaiter(EnqueueWaiterEvent e)
    {
      bool queued = false;
      Exception error = null;
      try
      {
        // A first read on a new channel starts setup, then falls into the Setup branch below so
        // the reader is still queued.
        if (State is Initial)
        {
          SetState(new Setup());
        }
        if (State is Idle)
        {
          queued = _waiters.Enqueue(e.EventToQueue);
          SetState(new Fetching());
        }
        else if (State is Setup || State is Fetching)
        {
          queued = _waiters.Enqueue(e.EventToQueue);
        }
        else
        {
          // Failed, Disposing and Final reject reads; no handler leaves Failed, so only dispose
          // remains from there.
          throw new InvalidOperationException("E4619-04: cannot read in state [" + State?.ToString() + "].");
        }
      }
      catch (Exception ex)
      {
        error = ex;
      }
      // A reader that was not queued is completed at once, with the thrown error, or with null if
      // Enqueue returned false.
      if (!queued)
      {
        e.EventToQueue.Complete(error);
      }
    }

    private void ProcessSearchComplete(SearchCompleteEvent e)
    {
      if (State is Fetching)
      {
        // SearchCompleteEvent.Result is not read; the waiters alone are handed on.
        _waiters.Requeue(Parent.QueueEvent);
        SetState(new Idle());
      }
      else
      {
        ReportUnhandledEvent(e);
      }
    }

    private void ProcessSetupComplete(SetupCompleteEvent e)
    {
      if (State is Setup)
      {
        // Readers that arrived during setup start a fetch straight away.
        if (0 < _waiters.Count)
        {
          SetState(new Fetching());
        }
        else
        {
          SetState(new Idle());
        }
      }
      else
      {
        ReportUnhandledEvent(e);
      }
    }

    private void ProcessDispose(DisposeEvent e)
    {
      if (State is Final)
      {
        e.Complete(null);
      }
      else if (State is Disposing)
      {
        _disposewaiters.Enqueue(e);
      }
      else
      {
        // From any other state, Initial and Failed included, disposal starts.
        _disposewaiters.Enqueue(e);
        SetState(new Disposing());
      }
    }

    private void ProcessDisposeComplete(DisposeCompleteEvent e)
    {
      if (State is Disposing)
      {
        SetState(new Final());
      }
      else
      {
        ReportUnhandledEvent(e);
      }
    }

    private void ProcessAnchorNotification(AnchorNotificationEvent e)
    {
      // Ignored outside Idle; a running search keeps looping until an empty batch, so it picks up
      // new publications anyway.
      if (State is Idle)
      {
        SetState(new Fetching());
      }
    }

    private void ProcessError(ErrorEvent e)
    {
      // Errors arriving in other states are dropped.
      if (State is Fetching || State is Setup)
      {
        SetState(new Failed(e.Error));
      }
    }

    public bool EnqueueRead(WaitableEvent e)
    {
      // The caller must handle false: the event was neither queued nor completed.
      bool fetch = ShouldFetch;
      if (fetch)
      {
        QueueEvent(new EnqueueWaiterEvent(e));
      }
      return fetch;
    }

    public MessageChannelBinding GetBinding()
    {
      MessageChannelBinding binding = new MessageChannelBinding();
      binding.AnchorKey = AnchorKey;
      binding.OwnerName = this.Security.UserName;
      binding.AnchorKind = Parameters.AnchorKind;
      binding.QueueIdentifier = QueueIdentifier;
      // Each locator is cast to IRepository, so a locator that is not one throws here.
      binding.Repositories = _repositories.Select(r => ((IRepository)r).Location).ToList();
      binding.LastAttachment = LastAttachment;
      return binding;
    }

    private void OnAnchorNotify(object sender, NotificationEventArgs e)
    {
      // The listener only queues an event, so the state changes on the entry's own event path, not
      // on the notifier's.
      QueueEvent(new AnchorNotificationEvent());
    }

    private async void SetupWork()
    {
      Trace(Verbose, "M4620-16: channel " + URI.Quote(default(QuoteFormat)) + " setup ...");
      try
      {
        // First() throws on an empty repository set, which becomes an ErrorEvent and sends the
        // channel to Failed.
        IRepositoryLocator repository = _repositories.First();
        // A service found by an earlier setup is reused.
        this.Notifications = this.Notifications ?? await repository.GetProperty<INotificationService>(this.Security, null);
        await this.Notifications.RegisterListener(AnchorKey, OnAnchorNotify);
        QueueEvent(new SetupCompleteEvent());
      }
      catch (Exception ex)
      {
        QueueEvent(new ErrorEvent(ex));
      }
    }

    private async void SearchWork()
    {
      // Snapshot used after the loop to tell whether the cursor moved.
      DateTime lastattachment = LastAttachment;
      int totaltransferred = 0;
      PublicationRecord[] records;
      PublicationSearchResult presult;
      try
      {
        while (true)
        {
          Trace(ShowSearch, "M4620-05: search " + DigestFormatter.To20String(AnchorKey) + " after " + LastAttachment.ToString("O") + "  ...");
          // Each pass searches forward from the current LastAttachment, limited to the message
          // content type, so successive passes page through newer publications.
          presult = await new SearchTask(RAC)
            .WithAnchor(AnchorKey)
            .WithDirection(true)
            .WithTimeParameters(LastAttachment, null)
            .WithRepositories(_repositories)
            .WithContentType("x-application/message-4530-05")
            .Start();
          records = presult.Publications;
          // Only an empty batch ends the loop, so every fetch makes one final search that finds
          // nothing.
          if (records.Length == 0)
          {
            break;
          }
          Trace(ShowSearch, "M4620-05: transfer " + records.Length + " publication(s) to spooler ...");
          await Parent.ApplySearchResult(this, presult);
          // Moves the cursor to the last record's time: a batch ending at 10:07 makes the next
          // pass start at 10:07.
          LastAttachment = records.LastOrDefault()?.PublicationTime ?? LastAttachment;
          totaltransferred += records.Length;
        }
        Trace(ShowSearch, "M4620-05: search fetched " + totaltransferred + " record(s).");
        // The parent is told of a change only when the cursor advanced.
        if (lastattachment < LastAttachment)
        {
          Parent.SetModified(this);
        }
        // presult here is the final, empty result.
        QueueEvent(new SearchCompleteEvent(presult));
      }
      catch (Exception ex)
      {
        QueueEvent(new ErrorEvent(ex));
      }
    }

    private void CleanupWork()
    {
      try
      {
        // Notifications stays null if setup never obtained the service, and then there is nothing
        // to unregister.
        if (this.Notifications != null)
        {
          this.Notifications.UnRegisterListener(AnchorKey, OnAnchorNotify);
        }
      }
      catch (Exception ex)
      {
        Warning(true, "W4620-17: cleanup error: " + ex.Message, ex);
      }
      // Queued even after a cleanup error, so disposal always goes on to Final.
      QueueEvent(new DisposeCompleteEvent());
    }

    private class Setup : StateBase
    {
    }

    private class Idle : StateBase
    {
    }

    private class Fetching : StateBase
    {
    }

    private class Failed : StateBase
    {
      /// <summary>
      /// Kept so that entering Failed can complete every pending reader with this exception.
      /// </summary>
      public Exception Error { get; }

      public Failed(Exception error)
      {
        Error = error;
      }
    }

    private class Disposing : StateBase
    {
    }

    private class EnqueueWaiterEvent : EventBase
    {
      public WaitableEvent EventToQueue { get; }

      public EnqueueWaiterEvent(WaitableEvent e)
      {
        EventToQueue = e;
      }
    }

    private class SearchCompleteEvent : EventBase
    {
      public PublicationSearchResult Result { get; }

      public SearchCompleteEvent(PublicationSearchResult result)
      {
        Result = result;
      }
    }

    private class AnchorNotificationEvent : EventBase
    {
    }

    private class SetupCompleteEvent : EventBase
    {
    }

    /// <summary>
    /// Waitable, unlike the other events, so DisposeAsync can await it and later callers can queue
    /// behind it.
    /// </summary>
    private class DisposeEvent : WaitableEventTaskBase<int>
    {
    }

    private class DisposeCompleteEvent : EventBase
    {
    }

    private class ErrorEvent : EventBase
    {
      public Exception Error { get; }

      public ErrorEvent(Exception error)
      {
        Error = error;
      }
    }
  }
}
