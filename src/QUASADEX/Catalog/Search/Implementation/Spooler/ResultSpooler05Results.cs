/*
 * Gathers the captured catalog items by publication key, merging repeated keys by adding their
 * scores. Each capture event satisfies its search object's key, and the last one queues
 * CompletedEvent. A read that arrives while Searching is put off: it is queued again after a
 * WaitEvent, so it runs once the search completes. Otherwise the collected items go to a fresh
 * rating agent, which returns the requested page.
 */
using QUASADEX.Catalog.Search.Rating;
using QUASADEX.Commands.Catalog.Results;
using QUASADEX.Interfaces;

using Common;

using System;
using System.Collections.Generic;
using System.Linq;

namespace QUASADEX.Catalog.Search.Implementation.Spooler
{
  internal abstract class ResultSpooler05Results : ResultSpooler04Rating
  {
    /// <summary>
    /// Both collections hold the same entries: the dictionary finds an entry by publication key,
    /// and the sorted set keeps them in comparer order for reading.
    /// </summary>
    readonly Dictionary<SessionIdentifier, ResultEntry> _entries;
    readonly SortedSet<ResultEntry> _results;
    /// <summary>
    /// The number of distinct publication keys captured so far.
    /// </summary>
    int _resultcount;

    public override int ResultCount => _resultcount;

    protected ResultSpooler05Results()
    {
      _entries = new Dictionary<SessionIdentifier, ResultEntry>();
      _results = new SortedSet<ResultEntry>(new ResultEntryComparer());
    }
    #region RESULT COMPARER
    protected class ResultEntryComparer : IComparer<ResultEntry>
    {
      public int Compare(ResultEntry x, ResultEntry y)
      {
        // Orders entries by publication key bytes first; on equal keys, the newer UpdateTime sorts
        // first because the arguments are swapped.
        var s = Common.ByteArrayComparer.CompareS(x.Item.PublicationKey.Data, y.Item.PublicationKey.Data);
        if (s == 0)
        {
          s = y.Item.UpdateTime.CompareTo(x.Item.UpdateTime);
        }
        return (s);
      }
    }

    protected class ResultEntry
    {
      readonly HashSet<ICatalogSearchObject> _sources;

      public Commands.Catalog.Results.CatalogResultItem Item { get; }
      public double Score => Item.Score;

      public ResultEntry(ICatalogSearchObject source, Commands.Catalog.Results.CatalogResultItem firstitem)
      {
        // The entry's Item starts as a clone of the first item, and later items only add to its
        // score.
        Item = firstitem.Clone();

        this._sources = new HashSet<ICatalogSearchObject>() { source };
      }

      public void AddItem(ICatalogSearchObject source, Commands.Catalog.Results.CatalogResultItem item)
      {
        _sources.Add(source);
        // Scores add up across sources, so 0.4 and then 0.3 give 0.7. A repeat from the same
        // source still adds its score.
        Item.Score += item.Score;
      }
    }
    #endregion

    protected override void ProcessCaptureResults(CaptureResultsEvent e)
    {
      var sobj = e.SearchObject;

      try
      {
        // Calls the source to fetch the items, and keeps only those marked as publications.
        var items = e.Source();
        foreach (var item in items.Where(u => u.IsPublication))
        {
          CaptureCatalogItem(sobj, item);
        }
      }
      catch (Exception ex)
      {
        // A failing source is logged and its key is still satisfied below, so completion is
        // signalled for it.
        Warning("W2227-09: failed to process result items:\n" + ex.ToSummaryString());
      }

      if (SatisfySearchKey(sobj.SearchKey))
      {
        QueueEvent(new CompletedEvent());
      }
    }

    protected sealed override void ProcessReadResults(ReadResultsEvent e)
    {
      // Only Searching defers the read; in Initial the read goes ahead at once over whatever has
      // been collected.
      if (State is Searching)
      {
        // we need to wait until the search terminate.
        var wait = new WaitEvent();
        // The waiters layer holds this WaitEvent until the spooler completes, and then this
        // handler puts the same read back in the queue.
        wait.OnComplete += (sender, u) => QueueEvent(e); // to reprocess.

        QueueEvent(wait);
      }
      else
      {
        var r = CreateRatingAgent();
        // The agent gets the items in key order and sorts them by score itself.
        var rr = r.WithItems(_results.Select(u => u.Item));
        // Top is passed as the maximum count and Skip as the offset, matching Read's parameters.
        var raw = rr.Read(e.Top, e.Skip);
        var result = raw.OfType<CatalogResultItem>().ToArray();

        e.Result = result;
        e.Complete(null);
      }
    }

    void CaptureCatalogItem(ICatalogSearchObject sobj, CatalogResultItem item)
    {
      var pubkey = item.PublicationKey;
      // An item with no publication key cannot be merged, so it is logged by its content key and
      // dropped.
      if (pubkey is null)
      {
        Warning("W2637-19: result spooler catalog result " + Common.DigestFormatter.To7String(item.ContentKey.Data) + " has no publication-key, ignored.");
      }
      else
      {
        var key = new SessionIdentifier(pubkey);
        if (!_entries.TryGetValue(key, out var entry))
        {
          entry = new ResultEntry(sobj, item);
          Trace("M3409-08: spooler result [" + Common.DigestFormatter.To7String(item.PublicationKey.Data) + "] " + entry.Score.ToString("0.000") + " ...");
          _entries.Add(key, entry);
          _results.Add(entry);
        }
        else
        {
          entry.AddItem(sobj, item);
        }

        _resultcount = _entries.Count;
      }
    }
  }
}
