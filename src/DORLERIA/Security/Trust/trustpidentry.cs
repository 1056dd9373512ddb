/*
 * Groups the per-relation pivots of one publication identifier. Each pivot is created the first
 * time its relation is added, fetched or peeked, and creation is guarded by a lock on the map.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DORLERIA.Security.Trust;

internal class TrustPidEntry {
  private readonly Dictionary<TrustRelation, TrustPivot> _latestinfos;
  public DORLERIATrustMonitor Monitor { get; }
  public string PID { get; }

  public TrustPidEntry(DORLERIATrustMonitor monitor, string pid) {
    this.PID = pid;
    this.Monitor = monitor;
    _latestinfos = new();
  }  

  /// <summary>
  /// Relation None is rejected; the pivot decides whether the info replaces its current one.
  /// </summary>
  public bool Add(TrustPidInfo info) {
    var result = false;
    var trelation = info.Relation;
    if (trelation == TrustRelation.None)
      throw new ArgumentException();
    result = this.GetPivot(trelation).Add(info);
    return result;
  }

  public Task<TrustPidInfo> Get(TrustRelation relation) => GetPivot(relation).GetCurrent();

  /// <summary>
  /// Reads only the cached value and never starts a search.
  /// </summary>
  public TrustPidInfo? TryGet(TrustRelation relation) => GetPivot(relation).TryGetCurrent();

  private TrustPivot GetPivot(TrustRelation relation) {
    TrustPivot? result;
    lock (_latestinfos)
      if (!_latestinfos.TryGetValue(relation, out result)) {
        result = new(this, relation);
        _latestinfos[relation] = result;
      }
    return result;
  }
}
