/*
 * Keeps two content-compared sets of search-key digests: every key requested, and the keys whose
 * search has not yet reported. The search layer reads the first set, and each captured result
 * removes its key from the second.
 */
using QUASADEX.Interfaces;

using System.Collections.Generic;
using System.Linq;

namespace QUASADEX.Catalog.Search.Implementation.Spooler
{
  internal abstract class ResultSpooler02Arguments : ResultSpooler01State
  {
    readonly HashSet<byte[]> _searchkeys;
    readonly HashSet<byte[]> _pendingkeys;
    protected override IEnumerable<byte[]> SearchKeys => (_searchkeys);

    protected ResultSpooler02Arguments()
    {
      _searchkeys = new HashSet<byte[]>(new Common.ByteArrayComparer());
      _pendingkeys = new HashSet<byte[]>(new Common.ByteArrayComparer());
    }

    protected void AddSearchKeys(IEnumerable <byte[]> digests)
    {
      foreach (var d in digests)
      {
        _searchkeys.Add(d);
        _pendingkeys.Add(d);
      }
    }

    /// <summary>
    /// Returns true once no keys are pending. With keys A and B, satisfying A gives false and
    /// satisfying B gives true. Any later call, even with an unknown key, also gives true.
    /// </summary>
    protected bool SatisfySearchKey(byte[] digest)
    {
      _pendingkeys.Remove(digest);
      return (!_pendingkeys.Any());
    }
  }
}
