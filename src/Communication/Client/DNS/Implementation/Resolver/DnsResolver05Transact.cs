/*
 * Routes transact events through a cache lookup, a pending queue and the network. A new event
 * first goes to the cache unless NoCache is set. Once the lookup is done, or when caching is off,
 * the event is queued as pending, and the resolver starts connecting if it is still in its initial
 * state. Pending events become send-request events whenever the state is Available, and each one
 * adds its response to the cache when it completes.
 */
using System;

namespace Communication.Client.DNS.Implementation.Resolver {

  public abstract class DnsResolver05Transact
    : DnsResolver04Network
  {
    private readonly Common.WaitableEventQueue<DnsResolver00.TransactEvent> _pendingrequests;

    public DnsResolver05Transact() {
      _pendingrequests = new Common.WaitableEventQueue<DnsResolver00.TransactEvent>();
      AddHandler<DnsResolver00.TransactEvent>(ProcessTransact);
    }

    protected override void OnStateChanged( DnsResolver00.StateBase sold, DnsResolver00.StateBase snew ) {
      base.OnStateChanged(sold, snew);
      // When the state becomes Available, events that are still pending are handed back to the
      // event queue.
      if (State is DnsResolver00.Available)
        _pendingrequests.Requeue(e => QueueEvent(e));
    }

    private void ProcessTransact( DnsResolver00.TransactEvent e ) {
      bool halt = false;
      Exception error = null;
      try {
        if (e.Response != null) {
        }
        else if (!e.NoCache && !e.WasCacheLookupPerformed) {
          DispatchToCache(e);
          halt = true;
        }
        else {
          if (State is DnsResolver00.Initial)
            SetState(new DnsResolver00.Connect());
          e.OnComplete += (sender, u) => OnTransactComplete(e);
          _pendingrequests.Enqueue(e);
          FlushPending();
          halt = true;
        }
      }
      catch(Exception ex) {
        error = ex;
      }
      // halt marks events handed on to the cache or to the pending queue, which complete
      // elsewhere. All other events complete here, including those that threw, with the caught
      // error or null.
      if (!halt) {
        e.Complete(error);
      } 
    }

    private void OnTransactComplete( DnsResolver00.TransactEvent e ) {
      AddToCache(e.Response);
    }

    private void FlushPending() {
      if (State is DnsResolver00.Available) {
        while (0 < _pendingrequests.Count) {
          QueueEvent(new DnsResolver00.SendRequestEvent(_pendingrequests.Dequeue()));
        }
      }
    }

  }

}
