/*
 * Stores streams as files under a local directory, keyed by the SHA-256 digest of their content.
 * Writers copy input into a temporary file while hashing it, then pass that file to the
 * LocalStreamEntry for the digest, which moves it into place; readers get their stream from the
 * same entry. Entries are created on first use and held in a dictionary under a lock, so one key
 * maps to one entry per repository. Each file path is built from the Base32 form of the key, split
 * into two two-character directory levels under "content".
 */
using Common;
using Security.Streams;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace DORLERIA.Streams.Caching
{
  using Abstract;
  using Data;
  /*
   * LocalStreamRepository -- Derived from DORLERIA Reposiotry
   * ---------------------------------------------------
   * 
   * Simplistic file-based sample repository implementation. Container-agnostic.
   */
  public class LocalStreamRepository : IStreamRepository, IRepository, ILocalStreamRepository
  {
    #region Construction and Properties
    //
    //
    // Construction
    //
    static int _seed = 0;
    public LocalStreamRepository(string localdirectory)
    {
      // The ID comes from a static counter incremented atomically, so each instance gets a
      // distinct number for trace output; it is taken before the directory check, which throws if
      // the directory is missing.
      ID = Interlocked.Increment(ref _seed);
      if (!Directory.Exists(localdirectory)) throw new DirectoryNotFoundException($"E4259-27: directory {localdirectory.Quote()} was not found.");
      LocalCacheDirectory = localdirectory;
      _entries = new Dictionary<StreamKey, LocalStreamEntry>();
      Trace(Verbose, $"M4374-09: LSR local directory is {LocalCacheDirectory.Quote()}.",Log.GetStackTrace());
    }
    public int ID { get; }
    protected virtual bool Verbose => ClassTrace.IsTraceEnabled(typeof(DORLERIA.Diagnostics.DORLERIALocalStreamRepositoryTraceFlag));
    public string Location { get => "."; }
    public string LocalCacheDirectory { get; }
    public string PhysicalLocation { get => LocalCacheDirectory; }
    public override string ToString() => $"{GetType().Name}({ID})";
    protected void Trace(bool condition, LogSeverity severity, string message, params object[] data)
    {
      if (condition)
        Log.Create(severity)
          .WithHeader("[{0,-30}] {1}", this, message)
          .WithData(data)
          .Submit();
    }
    protected void Trace(bool condition, string message, params object[] data)
    {
      if (condition) Trace(true, LogSeverity.Debug, message, data);
    }
    protected void Check(bool condition, string message= null) { if (!condition) throw new ApplicationException(message ?? $"M4312-04: LSR check error."); }
    #endregion
    #region IStreamRepository implementation
    //
    public Stream Get(byte[] streamkey, object parameter = null)
    {
      return ReadFile(streamkey);
    } 
    public bool Head(byte[] streamkey, object parameter = null)
    {
      return GetLocalStream(streamkey).Exists();
    }
    public byte[] Put(Stream stream, object parameter = null)
    {
      // The finally block deletes the temporary file in every case; after a successful install the
      // entry has already moved or deleted it, and File.Delete does not throw for a missing file.
      var temporaryfilename = GetTemporaryFile();
      byte[] digest;
      try {
        using (var destination = new FileStream(temporaryfilename, FileMode.Create))
        {
          using (var digeststream = new SHA256DigestWriteStream(destination))
          {
            stream.CopyTo(digeststream);
            // The digest is read after the full copy, so it covers every byte written and becomes
            // the key returned to the caller.
            digest = digeststream.GetDigest();
          }
        }
        // Blocks until the entry has checked the digest and finished installing.
        InstallFile(digest, temporaryfilename);
      } finally {
        File.Delete(temporaryfilename);
      }
      return digest;
    }
    public CacheInstallResult InstallFile(byte[] streamkey, string filename)
    {
      return GetLocalStream(streamkey).InstallFile(filename);
    } 
    public Task<CacheInstallResult> InstallFileAsync(byte[] streamkey, string filename)
    {
      return GetLocalStream(streamkey).InstallFileAsync(filename);
    } 
    //
    public async Task<CacheInstallResult> InstallStreamAsync(Stream source)
    {
      var temporaryfile = GetTemporaryFile();
      CacheInstallResult result;
      byte[] streamkey;
      try {
        using (var destination = File.Open(temporaryfile, FileMode.Create)) 
        {
          using (var digeststream = new SHA256DigestWriteStream(destination)) {
            await source.CopyToAsync(digeststream);
            streamkey = digeststream.GetDigest();
          }
        }
        result = await GetLocalStream(streamkey).InstallFileAsync(temporaryfile);
      } finally {
        File.Delete(temporaryfile);
      }
      return result;
    }
    //
    public Stream ReadFile(byte[] streamkey)
    {
      var stream = GetLocalStream(streamkey).GetStream();
      return stream;
    }
    public string GetTemporaryFile()
    {
      var filename = Path.GetTempFileName();
      Trace(false, $"M4258-11: using temporary file {filename.Quote()}.",Log.GetStackTrace());
      return filename;
    } 
    public async Task<bool> Delete(byte[] streamkey)
    {
      var entry = GetLocalStream(streamkey);
      // GetLocalStream creates an entry when none exists, and Unload reports true only when a file
      // was actually removed, so deleting an absent key yields false.
      return (entry != null) && (await entry.Unload());
    }
    const string CONTENT = "content";
    internal string[] DeriveCacheDirectory(byte[] streamkey)
    {
      var str = streamkey.ToBase32();
      // For example, a key whose Base32 form starts "ABCD" maps to content/AB/CD, and
      // DeriveCacheFileName appends the full Base32 string plus ".mob".
      return new string[] { CONTENT, str.Substring(0, 2), str.Substring(2, 2) };
    }
    internal string DeriveCacheFileName(byte[] streamkey)
    {
      var path = new List<string>();
      path.Add(LocalCacheDirectory);
      path.AddRange(DeriveCacheDirectory(streamkey));
      path.Add(streamkey.ToBase32()+".mob");
      return Path.Combine(path.ToArray());
    }
    //
    //
    private LocalStreamEntry GetLocalStream(byte[] streamkey, bool createif = true)
    {
      // Only 32-byte keys are accepted; any other length throws before the dictionary is touched.
      Check(32 == streamkey.Length, "E4312-05: LSR requires 256-bit stream-key.");
      var key = StreamKeyManager.LoadKey(streamkey);
      lock (_entries) {
        // Lookup and insert happen under one lock, so two threads asking for the same key share
        // one entry; with createif false, a missing key returns null.
        if (!_entries.TryGetValue(key, out var entry) && createif) { 
          entry = new LocalStreamEntry(this, key);
          _entries.Add(key, entry);
        }
        return entry;
      }
    }
    internal void TryCleanupCacheDirectory(byte[] streamkey)
    {
      String[] segments = DeriveCacheDirectory(streamkey);
      // Walks from the deepest directory upward, for example CD, then AB, then content, and stops
      // at the first failure, such as a directory that still holds files.
      for (int i = segments.Length; 0 < i; i--)
        if (!TryCleanupCacheDirectory(segments.Take(i)))
          break;
    }
    private bool TryCleanupCacheDirectory(IEnumerable<string> segments)
    {
      var filename = Path.Combine(segments.Prepend(LocalCacheDirectory).ToArray());
      Trace(Verbose, $"M4917-06: try cleanup {filename.Quote()} ...");
      try
      {
        Directory.Delete(filename);
        return true;
      } catch (Exception ex)
      {
        Trace(Verbose, LogSeverity.Error, $"W4916-06: LSR directory {filename.Quote()} cleanup error: ", ex);
        return false;
      }
    }
    private readonly Dictionary<StreamKey, LocalStreamEntry> _entries;
    #endregion
  }
}
