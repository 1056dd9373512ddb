/*
 * Blocks the caller until the spooler completes, by queueing a WaitEvent and waiting on it.
 */
using QUASADEX.Interfaces;

using Common;


namespace QUASADEX.Catalog.Search.Implementation.Spooler
{
  internal abstract class ResultSpooler0Z : ResultSpooler06Waiters
  {
    public void WaitReady()
    {
      QueueEvent(new WaitEvent()).WaitAndValidate();
    }
  }
}
