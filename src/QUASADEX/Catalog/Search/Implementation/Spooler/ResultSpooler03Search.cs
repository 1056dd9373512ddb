/*
 * On entering Searching, this layer asks the manager for the search objects that match the catalog
 * and the search keys. It starts an asynchronous fetch on each one. Each callback queues a
 * CaptureResultsEvent. If no objects are found, or an exception is thrown, it logs a warning and
 * queues an ErrorEvent, which moves the machine to Failed.
 */
using QUASADEX.Interfaces;

using System;
using System.Linq;

namespace QUASADEX.Catalog.Search.Implementation.Spooler
{
  internal abstract class ResultSpooler03Search : ResultSpooler02Arguments
  {
    #region ENTER STATES
    protected override void OnEnterSearching()
    {
      base.OnEnterSearching();
      try
      {
        var sobjects = Manager.GetSearchObjects(Catalog, SearchKeys);
        if (!sobjects.Any())
        {
          throw new ArgumentException("E2228-04: result spooler did not find any search-objects.");
        }

        foreach (var sobject in sobjects)
        {
          StartSearch(sobject);
        }
      }
      catch (Exception ex)
      {
        Warning("W2131-02: result spooler search failed [" + ex.GetType().Name + "]:", ex);
        // The error is queued instead of set directly, so the move to Failed goes through
        // ProcessError and its state check.
        QueueEvent(new ErrorEvent(ex));
      }
    }
    #endregion

    #region INTERNAL METHODS
    void StartSearch(ICatalogSearchObject searchobject)
    {
      // The callback only queues an event, so the results are handled through the machine and not
      // inside the fetch.
      searchobject.BeginGetResultItems(s => SearchCompleted(searchobject, s), null);
    }

    private void SearchCompleted(ICatalogSearchObject searchobject, CatalogResultItemSource s)
    {
      QueueEvent(new CaptureResultsEvent(searchobject, s));
    }
    #endregion
  }
}
