/*
 * Holds the current trust info for one identifier and relation, plus a lazily created completion
 * source through which callers await it. The first read of Current runs ValidateCurrent: cached
 * info completes the task at once, otherwise the monitor's Search runs and its result is stored
 * and published. Add replaces both the info and the lazy source. GetCurrent starts one new search
 * when the awaited entry turns out to be discarded.
 */
using System;
using System.Threading.Tasks;
using Common;

namespace DORLERIA.Security.Trust;

internal class TrustPivot {
  private TrustPidInfo? _current;
  /// <summary>
  /// Replaced on every invalidate or accepted add; the default Lazy mode runs ValidateCurrent at
  /// most once per instance.
  /// </summary>
  private Lazy<TaskCompletionSource<TrustPidInfo?>> _completion = default!;
  private object SyncRoot { get; }
  public Task<TrustPidInfo?> Current => _completion.Value.Task;
  public TrustPidEntry Parent { get; }
  public TrustRelation Relation { get; }

  public TrustPivot(TrustPidEntry parent, TrustRelation relation) {
    this.Parent = parent;
    this.SyncRoot = new();
    this.Relation = relation;
    this.InvalidateCurrent();
  }

  protected bool Verbose => false;

  public override string ToString() => this.GetType().Name;

  private void Trace(bool condition, string message, params object[] data) {
    if (condition)
      Common.Log.Create(LogSeverity.Information)
        .WithHeader("[{0,-30}] {1}", this, message)
        .WithData(data).Submit();
  }

  private void Check(bool condition, string? message = null) {
    if (!condition)
      throw new ApplicationException(message ?? "E4516-09: trust manager check.");
  }

  private void InvalidateCurrent(TrustPidInfo? info = null) {
    // Clears the cached info and replaces the lazy wrapper. The info argument is not used.
    _current = null;
    _completion = new(this.ValidateCurrent);
  }

  /// <summary>
  /// A failed search faults the task with its aggregate exception, so awaiting Current rethrows it.
  /// A successful search also caches the result for TryGetCurrent.
  /// </summary>
  private TaskCompletionSource<TrustPidInfo?> ValidateCurrent() {
    var result = new TaskCompletionSource<TrustPidInfo?>();
    if (_current == null)
      _ = this.Parent.Monitor.Search(this.Parent.PID, this.Relation)
        .ContinueWith(t => {
          var ex = t.Exception;
          if (ex != null)
            result.TrySetException(ex);
          else {
            _current = t.Result;
            result.TrySetResult(t.Result);
          }
        });
    else
      result.SetResult(_current);
    return result;
  }

  /// <summary>
  /// Accepts info at least as new as the current one. Example: with current info at 10:00, new info
  /// at 10:00 is accepted and new info at 09:59 is refused. With no current info the comparison
  /// time is default(DateTime), so any info is accepted.
  /// </summary>
  public bool Add(TrustPidInfo info) {
    var result = false;
    this.Trace(this.Verbose, $"M4518-13: pivot [{info}] add ...");
    lock (this.SyncRoot) {
      var currenttime = _current?.PublicationTime ?? default;
      if (currenttime <= info.PublicationTime) {
        _current = info;
        _completion = new(this.ValidateCurrent);
        result = true;
      }
    }
    return result;
  }

  /// <summary>
  /// Retries only once; a second discarded entry is returned to the caller, and
  /// DORLERIATrustMonitor.Lookup checks it again.
  /// </summary>
  public async Task<TrustPidInfo?> GetCurrent() {
    var current = await this.Current;
    if (current!.Entry.WasDiscarded) {
      this.InvalidateCurrent();
      current = await this.Current;
    }
    return current;
  }

  public TrustPidInfo? TryGetCurrent() => _current;
}
