/*
 * Rates the catalog results by collecting the items handed in through WithItems and ordering them
 * by descending score. The ordering happens on the first Read after the items change and is then
 * cached. Read returns one page of the ordered list, skip then count, and logs a debug summary of
 * that page. Arguments that are not CatalogResultItem are logged and ignored.
 */
using QUASADEX.Commands.Catalog.Results;
using QUASADEX.Interfaces;

using Common;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace QUASADEX.Catalog.Search.Rating
{
  internal class SearchResultRatingAgent : IRatingAgent
  {
    readonly PublicationResultRatingAgency _agency;
    readonly RatingAgentParameters _parameters;
    readonly Queue<CatalogResultItem> _pending;
    readonly HashSet<byte[]> _arguments;
    readonly StringBuilder _report;
    CatalogResultItem[] _results;

    public SearchResultRatingAgent(PublicationResultRatingAgency agency, RatingAgentParameters parameters)
    {
      _agency = agency ?? throw new ArgumentNullException();
      _parameters = parameters ?? throw new ArgumentNullException();
      _results = null;
      _pending = new Queue<CatalogResultItem>();
      _arguments = new HashSet<byte[]>(_parameters.Digests, new Common.ByteArrayComparer());
      _report = new StringBuilder();
    }

    public IRatingAgent WithItems(IEnumerable<object> arguments)
    {
      // Clearing the cache makes the next Read sort again. The pending queue is kept, so items
      // from earlier calls are included too.
      _results = null;
      foreach (var arg in arguments)
      {
        if (arg is CatalogResultItem item)
        {
          _pending.Enqueue(item);
        }
        else
        {
          Common.Log.Warning("W3409-12: search result rating argument [" + arg + "] was not supported, ignored.");
        }
      }
      return (this);
    }

    public IEnumerable<object> Read(int maxcount, int skip)
    {
      // With 25 items, skip 10 and maxcount 10, the page holds items 11 to 20. The page is built
      // lazily over the cached array.
      var list = ValidateResults().Skip(skip).Take(maxcount);
      Common.Log.CreateDebug().WithHeader("M2550-05: SRR result (" + skip + ", " + maxcount + ") scorelist " + list.Count() + " items:")
                                .WithData(list.OfType<CatalogResultItem>().Select(r => string.Format("- {0,-30} {1}", r.Title, r.Score)).ToSeparatorList("\n"))
                                .WithData(_report?.ToString())
                                .Submit();

      return (list);
    }

    void Report(string message) => _report.AppendLine(message);

    IEnumerable<object> ValidateResults()
    {
      var r = _results;
      if (r == null)
      {
        // Sorts the pending items by descending score into an array. OrderByDescending is stable,
        // so items with equal scores keep their queue order.
        r = (_results != null) ? _results.Concat(_pending).OrderByDescending(GetItemScore).ToArray() : _pending.OrderByDescending(GetItemScore).ToArray();

        // The sorted array is cached until WithItems is called again.
        _results = r;
      }
      return (r);
    }

    private double GetItemScore(CatalogResultItem item) => item.Score;
  }
}
