/*
 * Caches trust information for each publication identifier and each trust relation, and resolves
 * it on demand. Callers either register manifest entries they already hold, or look an identifier
 * up. A lookup creates a missing entry, and its pivot then starts a Search that goes to the
 * certificate resolver for users or to the repository manifest resolver for publications. The
 * entry dictionary is shared state guarded by a lock on itself. Invalidate and Clear drop entries
 * so that the next lookup searches again, and all logging is gated by trace flags.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DORLERIA.Manifest;
using Common;

namespace DORLERIA.Security;

public class DORLERIATrustMonitor : ITrustMonitor {
  /// <summary>
  /// Holds one entry per identifier, and every read or write takes a lock on this dictionary.
  /// </summary>
  private readonly Dictionary<string, Trust.TrustPidEntry> _entries;
  public ICollectionManager Collections { get; }
  public DORLERIATrustMonitor(ICollectionManager collections) {
    this.Collections = collections ??
      throw new ArgumentNullException(nameof(collections));
    _entries = new();
  }

  /// <summary>
  /// When the monitor's own trace flag is on, tracking and warning output are enabled too.
  /// </summary>
  protected bool Verbose => 
    Common.ClassTrace.IsTraceEnabled(typeof(DORLERIA.Diagnostics.DORLERIATrustMonitorTraceFlag));

  protected bool ShowTracking =>
    this.Verbose || Common.ClassTrace.IsTraceEnabled(typeof(DORLERIA.Diagnostics.DORLERIAContactTrackingTraceFlag));

  protected bool ShowWarnings =>
    this.Verbose || Common.ClassTrace.IsTraceEnabled(typeof(DORLERIA.Diagnostics.DORLERIAWarningsTraceFlag));

  public override string ToString() => this.GetType().Name;

  private void Trace(bool condition, string message, params object[] data) {
    if (condition)
      this.Trace(true, LogSeverity.Information, message, data);
  }

  private void Trace(bool condition, LogSeverity severity, string message, params object[] data) {
    if (condition)
      Common.Log.Create(severity)
        .WithHeader("[{0,-30}] {1}", this, message)
        .WithData(data).Submit();
  }

  private void Warning(bool condition, string message, params object[] data) {
    if (condition)
      Common.Log.Create(LogSeverity.Warning)
        .WithHeader("[{0,-30}] {1}", this, message)
        .WithData(data).Submit();
  }

  /// <summary>
  /// Throws ApplicationException, with a default message, when the condition is false.
  /// </summary>
  private void Check(bool condition, string? message = null) {
    if (!condition)
      throw new ApplicationException(message ?? "E4516-09: trust manager check.");
  }

  /// <summary>
  /// Never blocks: the relation is implied from the identifier, no entry is created and no search
  /// is started. It returns null until an entry has been registered or an earlier lookup has
  /// finished.
  /// </summary>
  public Manifest.IManifestEntry TryLookup(string pid) {
    Manifest.IManifestEntry result = null!;
    var relation = this.ImplyRelation(pid);
    var trustentry = this.GetEntry(pid, false);
    if (trustentry != null)
      result = trustentry.TryGet(relation)?.Entry!;
    this.Trace(this.Verbose, $"M4521-03: @{nameof(TryLookup)}({pid}, {relation}) => {(result == null ? "(no result)" : result.ToString().SQLIDQuote())}");
    return result!;
  }

  public async Task<Manifest.IManifestEntry> Lookup(string pid, TrustRelation relation) {
    Manifest.IManifestEntry result = null!;
    var retrycount = 0;
    // GetEntry with createif true always yields an entry, so the loop ends only through a break. A
    // discarded manifest entry drops the whole identifier, and the next pass creates a fresh entry
    // that searches again. With retrycount at 0, 1 and 2 there are at most three fetches, and the
    // third discarded result is logged and returned as it is.
    for (Trust.TrustPidEntry? entry; (entry = this.GetEntry(pid, true)) != null; ) {
      result = (await entry.Get(relation)).Entry;
      if (!result.WasDiscarded)
        break;
      this.Invalidate(pid);
      if (retrycount++ >= 2) {
        Common.Log.Restraint("R4539-24: #####: dicarded mentry {0}!", result.Path.ToRootedPath());
        break;
      }
      await Task.Delay(50);
    }
    return result!;
  }

  /// <summary>
  /// Builds the info from the manifest and stores it under its own identifier, creating the entry
  /// if needed. Returns true when the pivot accepted it as current, which is logged at Notice
  /// severity.
  /// </summary>
  public bool Register(Manifest.IManifestEntry mentry) {
    var info = Trust.TrustPidInfo.Create(mentry);
    var added = this.GetEntry(info.PID, true).Add(info);
    this.Trace(this.ShowTracking, added ? LogSeverity.Notice : LogSeverity.Information, $@"M4516-11: DORLERIA trust {info.PID.Quote(default(QuoteFormat))} -> ({info.Manifest.Template}, {info.PublicationTime.ToString("u")}, {info.Manifest.GetPropertyText("Version")})");
    return added;
  }

  /// <summary>
  /// Removes the entry for all relations at once; blank identifiers are ignored.
  /// </summary>
  public void Invalidate(string pid) {
    if (!string.IsNullOrWhiteSpace(pid))
      lock (_entries)
        _entries.Remove(pid);
  }

  public void Clear() {
    lock (_entries)
      _entries.Clear();
  }

  /// <summary>
  /// Returns null unless the manifest came from the publication cache source.
  /// </summary>
  private DORLERIA.Publications.PublicationEntry? GetPublicationEntry(Manifest.IManifestEntry mentry) {
    DORLERIA.Publications.PublicationEntry? result = null;
    if (mentry.Source is DORLERIA.Publications.PublicationCacheManifestSource source)
      result = source.GetPublicationEntry(mentry.Path);
    return result;
  }

	/// <summary>
	/// A null or empty identifier throws. With createif false, an unknown identifier yields null.
	/// </summary>
	private Trust.TrustPidEntry? GetEntry(string pid, bool createif) {
    if (string.IsNullOrEmpty(pid))
      throw new ArgumentException("E4518-14: missing publication-identifier.");
		Trust.TrustPidEntry? result;
		lock (_entries)
			if (!_entries.TryGetValue(pid, out result) && createif) {
        result = new(this, pid);
        _entries.Add(pid, result);
        this.Trace(this.Verbose, $@"M4516-12: DORLERIA trust entry {pid.Quote(default(QuoteFormat))} created.", Common.Log.GetStackTrace());
      }
    return result;
  }

  /// <summary>
  /// Example: "a:b" implies Publication, and "a" implies User.
  /// </summary>
  private TrustRelation ImplyRelation(string pid) {
    return pid.Contains(':') ? TrustRelation.Publication : TrustRelation.User;
  }

  /// <summary>
  /// Called by pivots that have no current info. Relations other than User and Publication throw
  /// NotSupportedException. Every failure is rethrown, and all but FileNotFoundException are also
  /// logged as warnings when enabled.
  /// </summary>
  internal async Task<Trust.TrustPidInfo> Search(string pid, TrustRelation relation) {
    Trust.TrustPidInfo result;
    try {
      result = relation switch {
        TrustRelation.User => await this.SearchUser(pid),
        TrustRelation.Publication => await this.SearchRepository(pid),
        _ => throw new NotSupportedException($"E4519-15: search relation {relation} not supported.")
      };
      this.Trace(this.Verbose, $"M4519-08: DORLERIA trust search ({pid}, {relation}) => [{result}]");
    } catch (Exception ex) {
      if (ex is not FileNotFoundException)
        this.Warning(this.ShowWarnings, $"W4521-04: DORLERIA trust search ({pid}, {relation}) failed:", ex);
      throw ex.PreserveStackTrace();
    }
    return result;
  }

  /// <summary>
  /// Resolves the user's certificate, takes the manifest path from the result and loads that entry
  /// from the manifest cache. Without a path it throws FileNotFoundException carrying the lookup
  /// error.
  /// </summary>
  private async Task<Trust.TrustPidInfo> SearchUser(string username) {
    var resolver = new DORLERIACertificateResolver(this.Collections);
    var lookupresult = await resolver.Lookup(username, new());
    var mpath = lookupresult.GetManifestEntry()?.Path;
    Trust.TrustPidInfo result;
    if (mpath != null) {
      var mentry = await this.Collections.ManifestCache.GetEntry(mpath);
      result = Trust.TrustPidInfo.Create(mentry);
    } else
      throw new FileNotFoundException("E4518-13: user manifest was not found.", lookupresult.Error);
    return result;
  }

  /// <summary>
  /// Locates the repository by its URI and searches its manifest with the collection's default
  /// security; a null manifest becomes RepositoryManifestException.
  /// </summary>
  private async Task<Trust.TrustPidInfo> SearchRepository(string repositoryuri) {
    var security = this.Collections.DefaultSecurity;
    var repository = Repositories.RepositoryManager.Instance.GetRepositoryLocator(repositoryuri);
    var resolver = new Manifest.DORLERIARepositoryManifestResolver(this.Collections);
    var mentry = await resolver.SearchRepositoryManifest(repository, security);
    if (mentry == null)
      throw new Exceptions.RepositoryManifestException($@"E4519-16: repository {repository.Location.Quote(default(QuoteFormat))} manifest not found.");
    var result = Trust.TrustPidInfo.Create(mentry);
    return result;
  }
}
