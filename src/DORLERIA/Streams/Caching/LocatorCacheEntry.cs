/*
 * Caches the stream locators of one stream key, one per content offset, each built on first
 * request by a caller-supplied factory. ReadLocator adds a lazy entry under the lock but reads its
 * value outside it, so the factory runs at most once per offset without blocking lookups for other
 * offsets.
 */
using Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DORLERIA.Streams.Caching
{
  internal class LocatorCacheEntry
  {
    public StreamKey Key { get; }
    public byte[] StreamKey { get { return Key.Digest; } }
    //
    //
    public LocatorCacheEntry(StreamKey key)
    {
      Key = key ?? throw new ArgumentNullException(nameof(key));
      _entries = new Dictionary<long, Entry>();
    }
    //
    // Add (or just get) a locator from the cache
    //
    public IStreamLocator ReadLocator(long contentoffset, Func<IStreamLocator> factory)
    {
      Entry entry;
      lock (_entries)
      {
        if (!_entries.TryGetValue(contentoffset, out entry))
        {
          // A Lazy with default thread safety keeps an exception thrown by the factory, so later
          // reads of this offset rethrow it.
          entry = new Entry(() => CreateLocator(contentoffset, factory));
          _entries.Add(contentoffset, entry);
          Trace(Verbose, $"M4291-29: DORLERIA locator {StreamKey.To20String()} added to locator cache.");
        }
      }
      // Reading outside the lock lets a slow factory run without holding up other offsets.
      return entry.Locator;
    }
    private IStreamLocator CreateLocator(long contentoffset, Func<IStreamLocator> factory)
    {
      var locator = factory();
      Trace(Verbose, $"M4300-10: locator cache loaded ({StreamKey.To20String()}, {contentoffset}) as [{locator}]:", locator.ToDebugString());
      return locator;
    }
    //
    //
    protected bool Verbose => false;
    public override string ToString() => $"{GetType().Name}({StreamKey.To7String()})";
    protected void Trace(bool condition, string message, params object[] data)
    {
      if (condition)
        Common.Log.CreateDebug()
          .WithHeader("[{0,-30}] {1}", this, message)
          .WithData(data)
          .Submit(); 
    }
    //
    private class Entry
    {
      public IStreamLocator Locator { get { return _locator.Value; } }
      public Entry(Func<IStreamLocator> factory)
      {
        _locator = new Lazy<IStreamLocator>(factory);
      }
      private readonly Lazy<IStreamLocator> _locator;
    }
    private Dictionary<long, Entry> _entries;
  }
}
