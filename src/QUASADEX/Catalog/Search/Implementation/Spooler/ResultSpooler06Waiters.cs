/*
 * Holds WaitEvents until the spooler reaches a Completed state. It then completes all of them
 * together, passing the terminal state's error, which is null on success. A wait that arrives
 * after completion is completed at once.
 */
using QUASADEX.Interfaces;


namespace QUASADEX.Catalog.Search.Implementation.Spooler
{
  internal abstract class ResultSpooler06Waiters : ResultSpooler05Results
  {
    readonly Common.WaitableEventQueue<WaitEvent> _waiters;

    protected ResultSpooler06Waiters() : base()
    {
      _waiters = new Common.WaitableEventQueue<WaitEvent>();
    }

    protected override void ProcessWait(WaitEvent e)
    {
      if (State is Completed)
      {
        e.Complete(null);
      }
      else
      {
        _waiters.Enqueue(e);
      }
    }

    protected override void OnEnterCompleted(Completed state)
    {
      base.OnEnterCompleted(state);
      _waiters.Complete(state.Error, null);
    }
  }
}
